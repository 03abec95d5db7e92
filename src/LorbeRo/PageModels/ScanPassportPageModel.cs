/*
 * Lets the user photograph a passport, keep the image in memory and send it to the server.
 * GetPassportCommand takes a photo through ImageHelper, reads it into Bytes and deletes the photo
 * file from the device. SendPassportCommand asks for confirmation, posts Bytes through the AIS
 * service and reads the returned task id. ClearCommand drops the image. HasBytes follows Bytes, so
 * the view can switch between capture and preview.
 */
using TaltaRex;
using TaltaRex.Addins;
using FreshMvvm;
using LorbeRo.Addins;
using LorbeRo.Pages;
using LorbeRo.Services;
using System;
using System.IO;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace LorbeRo.PageModels
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class ScanPassportPageModel : BasePageModel
    {
        private readonly IAisService _aisService;
        private readonly ICacheService _cache;
        private readonly IDialogService _dialog;

        private byte[] _bytes;

        public byte[] Bytes
        {
            get => _bytes;
            set
            {
                if (Equals(Bytes, value))
                    return;
                _bytes = value;
                // HasBytes is computed from Bytes and has no setter of its own, so its change has
                // to be raised here whenever Bytes changes.
                RaisePropertyChanged(nameof(HasBytes));
                RaisePropertyChanged();
            }
        }

        public bool HasBytes => Bytes != null;

        public ScanPassportPageModel(IAisService aisService, ICacheService cache, IDialogService dialog)
        {
            _aisService = aisService;
            _cache = cache;
            _dialog = dialog;
        }

        /// <summary>
        /// A new Command is built on every read of this property.
        /// </summary>
        public Command GetPassportCommand => new Command(async () =>
        {
            MediaFile mf = null;
            mf = await ImageHelper.TakePhoto(1600, 70);
            if (mf == null)
                return;
            var stream = mf.GetStream();
            if (stream == null) return;
            // The path is read before the media file is disposed, so the photo file can still be
            // deleted after its contents are copied.
            var filePath = mf.Path;
            mf.Dispose();
            var imageBytes = await stream.GetBytes();
            if (imageBytes == null)
                return;
            stream.Dispose();
            // delete from device
            if (File.Exists(filePath))
                File.Delete(filePath);
            // Bytes is set only after the stream is read and the file removed, so the preview
            // shows an image that no longer depends on the device file.
            Bytes = imageBytes;
        });

        public Command SendPassportCommand => new Command(async () =>
        {
            var yes = await _dialog.ConfirmAsync("Внимание !", "Отправить фото документа ?", "ОК", "Отмена");
            if (!yes)
                return;
            var passportBytes = Bytes;
            // A null or zero-length image is reported to the user, and nothing is sent.
            if (passportBytes == null || passportBytes.Length == 0)
            {
                await _dialog.ShowError("Нечего отправлять");
                return;
            }

            await _dialog.ShowLoading("Отправка документа на сервер... Ждите...");
            string taskId;
            try
            {
                taskId = await _aisService.SendPassport(passportBytes, _dialog);
            }
            catch (Exception ex)
            {
                await _dialog.ShowError("Ошибка отправки: " + ex.Message);
                return;
            }
            // The service returns the task id as a string. "0" and "2" are treated as recognition
            // failures with different messages. Any other value counts as success.
            if (taskId.Equals("0"))
            {
                await _dialog.ShowError("Документ не может быть распознан");
                return;
            }
            if (taskId.Equals("2"))
            {
                await _dialog.ShowError("Документ не распознан. Попробуйте еще");
                return;
            }
            await _dialog.ShowSuccess("Отправлено !");

            // After a successful send, control moves to the task list page through the service.
            _aisService.ShowTaskListPage();
        });
        public Command ClearCommand => new Command(() =>
        {
            Bytes = null;
        });
    }
}
