/*
 * Closes the application or minimizes it.
 */
namespace TaltaRex.Services
{
    public interface ICloseApplication
    {
        void closeApplication();
        void minimizeApp();
    }
}
