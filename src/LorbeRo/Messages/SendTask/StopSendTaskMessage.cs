/*
 * Empty class outside the BaseMessage hierarchy, so it holds no data.
 */
namespace LorbeRo.Messages.SendTask
{
    public class StopSendTaskMessage
    {
    }
}
