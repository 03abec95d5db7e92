/*
 * Adds nothing to BaseTaskListMessage, so it carries a DocTask list and text.
 */
using TaltaRex.Models.TaskModels;

namespace LorbeRo.Messages
{
    public class TaskListOutRefreshMessage : BaseTaskListMessage
    {
    }
}
