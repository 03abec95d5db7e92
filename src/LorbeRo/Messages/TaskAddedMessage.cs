/*
 * Adds nothing to BaseTaskMessage: it carries a DocTask, an optional id and text.
 */
using TaltaRex.Models.TaskModels;

namespace LorbeRo.Messages
{
    public class TaskAddedMessage : BaseTaskMessage
    {
    }
}
