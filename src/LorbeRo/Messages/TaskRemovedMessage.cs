/*
 * Adds no members to BaseTaskMessage: it holds a task, an optional id and text.
 */
using TaltaRex.Models.TaskModels;

namespace LorbeRo.Messages
{
    public class TaskRemovedMessage : BaseTaskMessage
    {
    }
}
