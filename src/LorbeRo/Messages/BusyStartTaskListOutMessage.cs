/*
 * Adds nothing to BaseMessage, so it carries just the Message string.
 */
namespace LorbeRo.Messages
{
    public class BusyStartTaskListOutMessage : BaseMessage
    {
    }
}
