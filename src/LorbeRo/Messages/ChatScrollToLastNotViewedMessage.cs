/*
 * Adds nothing to BaseTaskMessage: it carries a task, an optional id and text.
 */
namespace LorbeRo.Messages
{
    public class ChatScrollToLastNotViewedMessage : BaseTaskMessage
    {
        
    }
}
