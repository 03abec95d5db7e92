/*
 * Empty BaseMessage subclass whose only data is the inherited Message text.
 */
using TaltaRex.Models.TaskModels;

namespace LorbeRo.Messages
{
    public class BusyStopTaskListInMessage : BaseMessage
    {
    }
}
