using System.Collections.Generic;
using System.Linq;
using FreshMvvm;
using Newtonsoft.Json;
using TaltaRex;
using TaltaRex.Models.TaskModels;
using LorbeRo.Messages;
using LorbeRo.Models.ChatModels;
using LorbeRo.Services;
using Xamarin.Forms;

namespace LorbeRo.Models.TaskModels
{
    /// <summary>
    /// What the server has new for the agent's outgoing tasks: state-log entries and chat
    /// messages with ids above the last known ones, and the operators' statistics.
    /// </summary>
    public class AgentUpdates
    {
        /// <summary>
        /// Entry of a task's state log: the state the task moved to and the operator handling it.
        /// </summary>
        public class TaskStateLog
        {
            public int ID { get; set; }
            public int TASK_ID { get; set; }
            public DocTaskState STATE { get; set; }
            public string OPERATOR_NAME { get; set; }
            public string OPERATOR_PHONE { get; set; }
        }

        public List<TaskStateLog> STATES { get; set; }
        public List<ChatMessage> MESSAGES { get; set; }
        public OperatorsStat STAT { get; set; }

        /// <summary>
        /// Applies the updates on the main thread: each new state entry to its outgoing task (saved
        /// to the cache), each new message to its task's chat (cached and announced with
        /// OnGetNewChatMessageMessage); the statistics are kept and sent with UpdStatMessage.
        /// Entries of tasks not on the phone are skipped.
        /// </summary>
        public void Process()
        {
            var ais = FreshIOC.Container.Resolve<IAisService>();
            var cache = FreshIOC.Container.Resolve<ICacheService>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                var tasks = ais.JustGetTaskListOut();
                foreach (var entry in (STATES ?? new List<TaskStateLog>()).OrderBy(entry => entry.ID))
                {
                    var task = tasks.FirstOrDefault(t => t.ID == entry.TASK_ID);
                    if (task == null || entry.ID <= task.LastStateLogId) continue;
                    task.State = entry.STATE;
                    task.OPERATOR_NAME = entry.OPERATOR_NAME;
                    task.OPERATOR_PHONE = entry.OPERATOR_PHONE;
                    task.LastStateLogId = entry.ID;
                    await cache.SaveTask(task);
                }
                foreach (var message in (MESSAGES ?? new List<ChatMessage>()).OrderBy(message => message.ID))
                {
                    var task = tasks.FirstOrDefault(t => t.ID == message.TASK_ID);
                    if (task == null || task.Messages.Any(m => m.ID == message.ID)) continue;
                    task.Messages.Add(message);
                    task.RaisePropertyChanged(nameof(task.UnreadedMessagesCount));
                    await cache.SaveTaskMessage(task, message);
                    MessagingCenter.Send(new OnGetNewChatMessageMessage { ChatMessage = message }, nameof(OnGetNewChatMessageMessage));
                }
                if (STAT != null)
                {
                    ais.SetOperatorsStat(STAT);
                    MessagingCenter.Send(new UpdStatMessage { Stat = STAT }, nameof(UpdStatMessage));
                }
            });
        }

        public void Log()
        {
            System.Diagnostics.Debug.WriteLine($"AgentUpdates: states={STATES?.Count ?? 0}, messages={MESSAGES?.Count ?? 0}, stat={STAT}");
        }
    }
}
