/*
 * Adds no members to BaseMessage, so it holds only Message text.
 */
using TaltaRex.Models.TaskModels;

namespace LorbeRo.Messages
{
    public class BusyStopTaskListOutMessage : BaseMessage
    {
    }
}
