/*
 * Copies the given text to the system clipboard.
 */
namespace LorbeRo.Services
{
    public  interface IClipboardService
    {
        void CopyToClipboard(string text);
    }
}
