/*
 * Defines a base message that holds only a text Message, plus two subclasses: one adds a list of
 * DocTask objects, the other a single DocTask and a nullable integer TaskId.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TaltaRex.Models.TaskModels;

namespace LorbeRo.Messages
{
    public class BaseMessage
    {
        public string Message { get; set; }
    }

    public class BaseTaskListMessage : BaseMessage
    {
        public List<DocTask> TaskList { get; set; }
    }

    public class BaseTaskMessage : BaseMessage
    {
        public DocTask Task { get; set; }
        public int? TaskId { get; set; }
    }
}
