/*
 * Adds no members, so it holds only the inherited Message text.
 */
namespace LorbeRo.Messages.Dialog
{
    public class CancelledMessage : BaseMessage
    {
    }
}
