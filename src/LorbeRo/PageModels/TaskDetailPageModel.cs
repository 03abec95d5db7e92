/*
 * Backs a task detail page with two actions on the inherited Task. SendTaskCommand checks that
 * there is a client photo or a signature, asks for confirmation and requires a network connection,
 * asking again when only mobile data is available. It creates the task on the server if the task
 * is not yet real, marks it Uploading and hands off the upload through MessagingCenter. The task
 * is removed when a finish message arrives. SaveTaskCommand writes the photos into a task
 * directory, marks the task Saved and stores it in the cache. SaveTaskToDir is static, and it
 * passes each written photo path to VedroFuncs.ScanFile.
 */
using TaltaRex;
using TaltaRex.Models.TaskModels;
using TaltaRex.Services;
using FreshMvvm;
using Newtonsoft.Json;
using LorbeRo.Addins;
using LorbeRo.Messages.SendTask;
using LorbeRo.Pages;
using LorbeRo.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Messaging;
using Xamarin.Forms;

namespace LorbeRo.PageModels
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class TaskDetailPageModel : BaseTaskPageModel
    {
        /// <summary>
        /// Assigns the service fields declared in BaseTaskPageModel.
        /// </summary>
        public TaskDetailPageModel(IAisService aisService, ICacheService cache, IDialogService dialog)
        {
            _aisService = aisService;
            _cache = cache;
            _dialog = dialog;
        }

        public Command SendTaskCommand => new Command(async () =>
        {
            // Outgoing tasks are rejected before any other check.
            if (Task.Direction == TaskDirection.Out)
            {
                await _dialog.ShowError("Для исходящих тасков отправка пока не реализована !");
                return;
            }
            // The nested ifs report an error only when both the client photo and the signature are
            // missing or empty. Either one alone is enough to send.
            if (Task.ClnPhoto == null || Task.ClnPhoto.ResizedBytes == null || Task.ClnPhoto.ResizedBytes.Length == 0)
                if (Task.SignaturePhoto == null || Task.SignaturePhoto.ResizedBytes == null ||
                    Task.SignaturePhoto.ResizedBytes.Length == 0)
                {
                    await _dialog.ShowError("Нечего отправлять ! Нету ни подписи, ни фото.");
                    return;
                }
            var yes = await _dialog.ConfirmAsync("Внимание !", "Отправить задание ?",
                "Да", "Нет");
            if (!yes)
                return;
            // Connectivity is checked only after the user confirms. With no connection the send
            // stops; without Wi-Fi, the user must confirm a second time.
            var connected = await _aisService.IsConnected();
            if (!connected)
            {
                await _dialog.ShowError("Отсутствует подключение к сети !");
                return;
            }
            var wifi = await _aisService.IsWifiConnected();
            if (!wifi)
            {
                yes = await _dialog.ConfirmAsync("Внимание !",
                        "Отсутствует подключение к Wi-Fi. Действительно хотите отправить задание по мобильной сети ?", "Да",
                        "Нет");
                if (!yes)
                    return;
            }

            // A task that is not yet real is first created on the server, and its new ID replaces
            // the local one. An ID of 0, or any exception from reading the agent ID or creating
            // the task, stops the send.
            if (!Task.IsReal)
            {
                await _dialog.ShowLoading("Создание таска ...");
                try
                {
                    var clnId = _aisService.GetAgentInfo().ID.Value;
                    Task.ID = await _aisService.CreateTask(Task.DOC.ID.Value, clnId);
                }
                catch (Exception ex)
                {
                    await _dialog.ShowError("ОШибка создания таска: " + ex.Message);
                    return;
                }
                App.Dbg($"new task id = {Task.ID}", true);
                if (Task.ID == 0)
                {
                    await _dialog.ShowError("ОШибка создания таска");
                    return;
                }
            }

            // The state is set before the upload starts. The upload begins when
            // StartSendTaskMessage is sent with the task ID, and this command does not wait for it
            // to finish.
            Task.State = DocTaskState.Uploading;
            await _dialog.ShowLoading("Отправка таска на сервер... Ждите...");

            // Subscribe before sending, so the finish message cannot arrive before the handler
            // exists. The handler unsubscribes itself, so the task is removed only once per send,
            // and a handler left by an earlier send that never finished is dropped first.
            MessagingCenter.Unsubscribe<FinishSendTaskMessage>(this, "FinishSendTaskMessage");
            MessagingCenter.Subscribe<FinishSendTaskMessage>(this, "FinishSendTaskMessage",
                (mes) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await RemoveTask();
                        MessagingCenter.Unsubscribe<FinishSendTaskMessage>(this, "FinishSendTaskMessage");
                    });
                });
            MessagingCenter.Send(new StartSendTaskMessage()
            {
                DocTaskId = Task.ID.Value
            }, "StartSendTaskMessage");
        });
        public Command SaveTaskCommand => new Command(async () =>
        {
            // PhotoExists comes from the base class. At least one of the two photos must be
            // present to save.
            if (!PhotoExists(Task.ClnPhoto) && !PhotoExists(Task.SignaturePhoto))
            {
                await _dialog.ShowError("Нечего сохранять !");
                return;
            }
            var yes = await _dialog.ConfirmAsync("Внимание !", "Сохранить задание на диск ?",
                "Да", "Нет");
            if (!yes)
                return;

            try
            {
                var taskDir = GetTaskDir(Task, true);
                SaveTaskToDir(Task, taskDir);
                // The state changes to Saved only after the files are written without an
                // exception. The cache save follows.
                Task.State = DocTaskState.Saved;
                await _cache.SaveTask(Task);
                await _dialog.ShowMessage("Сохранено в: " + taskDir, "Внимание !");
            }
            catch (Exception ex)
            {
                await _dialog.ShowError("Ошибка сохранения таска: " + ex.Message);
                return;
            }
        });

        public static void SaveTaskToDir(DocTask task, string dir)
        {
            var clnPath = GetPathCln(dir, task);
            // Both paths are computed every time, but a file is written only for a photo that
            // exists. File.WriteAllBytes replaces any file already at that path.
            if (PhotoExists(task.ClnPhoto))
            {
                File.WriteAllBytes(clnPath, task.ClnPhoto.ResizedBytes);
                TaltaRex.Droid.VedroFuncs.ScanFile(clnPath);
            }
            var signPath = GetPathSign(dir, task);
            if (PhotoExists(task.SignaturePhoto))
            {
                File.WriteAllBytes(signPath, task.SignaturePhoto.ResizedBytes);
                TaltaRex.Droid.VedroFuncs.ScanFile(signPath);
            }
        }
    }
}
