/*
 * Empty BaseMessage subclass, so it carries only the inherited Message text.
 */
namespace LorbeRo.Messages
{
    public class BusyStartTaskListInMessage : BaseMessage
    {
    }
}
