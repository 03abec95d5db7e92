/*
 * Carries one integer DocTaskId and, because it does not derive from BaseMessage, no Message text.
 */
namespace LorbeRo.Messages.SendTask
{
    public class StartSendTaskMessage
    {
        public int DocTaskId { get; set; }
    }
}
