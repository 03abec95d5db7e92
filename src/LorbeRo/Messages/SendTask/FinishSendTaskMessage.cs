/*
 * Empty class with no base type of its own, so it carries no data.
 */
namespace LorbeRo.Messages.SendTask
{
    public class FinishSendTaskMessage
    {
    }
}
