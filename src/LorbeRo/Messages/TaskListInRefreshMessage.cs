/*
 * Adds no members: it holds a DocTask list plus the inherited Message text.
 */
using TaltaRex.Models.TaskModels;

namespace LorbeRo.Messages
{
    public class TaskListInRefreshMessage : BaseTaskListMessage
    {
    }
}
