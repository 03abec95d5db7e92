/*
 * Adds no members to BaseTaskMessage: it holds a DocTask, an optional TaskId and text.
 */
using TaltaRex.Models.TaskModels;

namespace LorbeRo.Messages
{
    public class OpenTaskChatMessage : BaseTaskMessage
    {
    }
}
