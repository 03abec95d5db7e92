/*
 * Sends a task to the server by its ID and handles failure. SendTask looks the task up in the
 * incoming list, then the outgoing list, and calls the service's SendTask. Both a thrown exception
 * and a false result go to OnSendTaskError. That method reports the error, rolls the task state
 * back, saves it to the cache and shows an error message on the UI thread.
 */
using TaltaRex.Models.TaskModels;
using FreshMvvm;
using LorbeRo.Messages.Dialog;
using LorbeRo.Services;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LorbeRo.TaskRunners
{
    public class SendTaskRunner
    {
        public static async Task OnSendTaskError(DocTask task, string msg, Exception exception)
        {
            var aisService = FreshIOC.Container.Resolve<TaltaRex.IAisService>();
            // Tasks that are not real are reported with an empty TaskId alongside the message.
            aisService.TrackError(exception, new System.Collections.Generic.Dictionary<string, string>
            {
                { "TaskId", task.IsReal ? task.ID?.ToString() : "" },
                { "Msg", msg }
            });

            // Outgoing tasks return to New and every other direction to Ready; the changed state
            // is saved to the cache before the message is posted.
            if (task.Direction == TaskDirection.Out)
            {
                task.State = DocTaskState.New;
            }
            else
            {
                task.State = DocTaskState.Ready;
            }
            await FreshIOC.Container.Resolve<ICacheService>().SaveTask(task);
            string errmsg = string.Empty;
            if (!string.IsNullOrEmpty(msg))
            {
                errmsg = ": " + msg;
            }
            // MessagingCenter subscribers may touch the UI, so the message is sent on the main
            // thread. With msg "timeout" the text ends in ": timeout"; with an empty msg nothing
            // is appended.
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send(new ErrorMessage { Message = "Ошибка отправки таска" + errmsg }, nameof(ErrorMessage));
            });
        }

        public static async Task SendTask(int docTaskId)
        {
            var aisService = FreshIOC.Container.Resolve<TaltaRex.IAisService>();
            var tasksInner = aisService.JustGetTaskList();
            var sendTask = tasksInner.FirstOrDefault(task => task.ID == docTaskId);
            if (sendTask == null)
            {
                var tasksOut = aisService.JustGetTaskListOut();
                sendTask = tasksOut.FirstOrDefault(task => task.ID == docTaskId);
            }

            bool res = false;
            try
            {
                res = await aisService.SendTask(sendTask);
            }
            catch (Exception ex)
            {
                await OnSendTaskError(sendTask, $"Error SendTask {docTaskId}", ex);
                return;
            }
            App.Dbg($"SendTask result = {res}");
            if (!res)
                await OnSendTaskError(sendTask, $"Error SendTask {docTaskId}. Result = {res}", new Exception($"Error SendTask {docTaskId}. Result = {res}"));
        }


        /// <summary>
        /// The token is checked only by Task.Run before starting; it is not passed into SendTask,
        /// so a send already running continues.
        /// </summary>
        public async Task RunTask(CancellationToken token, int docTaskId)
        {
            await Task.Run(async () =>
            {
                await SendTask(docTaskId);
            }, token);
        }
    }
}
