/*
 * Empty BaseMessage subclass whose only data is the Message string.
 */
namespace LorbeRo.Messages.Dialog
{
    public class ProgressMessage : BaseMessage
    {
    }
}
