using System;
using System.Threading.Tasks;
using FreshMvvm;
using LorbeRo.Models;
using TaltaRex;

namespace LorbeRo
{
    /// <summary>
    /// What a push about an outgoing task sets off.
    /// </summary>
    public static class AgentUpdatesProcessor
    {
        /// <summary>
        /// Fetches the agent updates at once instead of waiting for the next poll; like the poll, it
        /// only logs an error.
        /// </summary>
        public static void RunCheckAgentUpdates()
        {
            var ais = FreshIOC.Container.Resolve<IAisService>();
            Task.Run(async () =>
            {
                try
                {
                    var updates = await ais.DoAgentUpdates();
                    updates?.Log();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            });
        }

        /// <summary>
        /// The push names only the task; its new state comes with the agent updates run next.
        /// </summary>
        public static void ProcessNewTaskState(PushCustom custom)
        {
            App.Dbg($"New state of task {custom.TASKID}");
        }
    }
}
