/*
 * Drives a signature capture page for a document task. Init stores the task, finds the
 * SignaturePadView named padView on the current page and starts a 100 ms poll that copies the
 * pad's points. Appearing hides the pad's built-in labels and restarts the poll if hiding stopped
 * it. When the page disappears with a drawn signature, the pad is rendered to JPEG, resized with
 * SignMaxWidthHeight and SignQuality, and stored on the task's SignaturePhoto; outgoing tasks also
 * get a thumbnail. The task is then saved to the cache. AttachSignCommand uploads the same
 * rendered bytes to the server instead. Pad is set in Init, and StrokeWidth, ClearCommand and both
 * view handlers dereference it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using Plugin.ImageEdit;
using Plugin.Messaging;
using LorbeRo.Services;
using SignaturePad.Forms;
using Xamarin.Forms;
using TaltaRex.Models.TaskModels;
using TaltaRex;
using TaltaRex.Services;



namespace LorbeRo.PageModels
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class SignPageModel : BasePageModel
    {
        private readonly IAisService _aisService;
        private readonly ICacheService _cache;
        private readonly IDialogService _dialog;

        /// <summary>
        /// HasTask and NoTask are derived from Task, so the Task setter raises both of them.
        /// </summary>
        public bool HasTask => Task != null;
        public bool NoTask => !HasTask;

        private DocTask _task;

        public DocTask Task
        {
            get => _task;
            set
            {
                if (Equals(_task, value))
                    return;
                _task = value;
                RaisePropertyChanged(nameof(HasTask));
                RaisePropertyChanged(nameof(NoTask));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This value is passed to ToJpeg when the signature is encoded; it starts at 100.
        /// </summary>
        private int _signQuality = 100;

        public int SignQuality
        {
            get => _signQuality;
            set
            {
                if (_signQuality == value)
                    return;
                _signQuality = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This is a public field, not a property, so changing it raises no notification.
        /// GetSignBytesNew reads it on every call.
        /// </summary>
        public int SignMaxWidthHeight = 800;

        private bool _isByScreenShot = true;

        public bool IsByScreenShot
        {
            get => _isByScreenShot;
            set
            {
                if (_isByScreenShot == value)
                    return;
                _isByScreenShot = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Has no backing field and reads and writes Pad directly, so using it before SetContent
        /// has assigned Pad throws a null reference exception.
        /// </summary>
        public float StrokeWidth
        {
            get => Pad.StrokeWidth;
            set
            {
                if (StrokeWidth == value)
                    return;
                Pad.StrokeWidth = value;
                RaisePropertyChanged();
            }
        }

        public SignaturePadView Pad;
        /// <summary>
        /// Holds the last snapshot of the pad's points taken by UpdatePoints.
        /// </summary>
        public IEnumerable<Point> Points;
        // While the page is hidden the poll stops; it starts again when the page shows.
        private bool _hidden, _pollStopped;

        public SignPageModel(IAisService aisService, ICacheService cache, IDialogService dialog)
        {
            _aisService = aisService;
            _cache = cache;
            _dialog = dialog;
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            _hidden = false;
            // The poll restarts only if it stopped because the page was hidden, so a running timer
            // is never doubled. A poll that ended because the pad was cleared stays stopped.
            if (_pollStopped)
            {
                _pollStopped = false;
                Device.StartTimer(TimeSpan.FromMilliseconds(100), UpdatePoints);
            }
            // Hides the pad's caption, clear label, signature line and prompt, so only the drawing
            // surface is shown.
            Pad.CaptionLabel.IsVisible = false;
            Pad.ClearLabel.IsVisible = false;
            Pad.SignatureLine.IsVisible = false;
            Pad.SignaturePrompt.IsVisible = false;
        }

        public void SetContent()
        {
            Pad = GetPad();
        }

        public Command ClearCommand => new Command(() => { Pad.Clear(); });

        public override async void Init(object initData)
        {
            base.Init(initData);
            Task = (DocTask) initData;
            IsByScreenShot = true;
            SetContent();
            // Polls the pad every 100 ms to keep a copy of the last stroke points. The timer stops
            // once the pad becomes empty after holding points, so Points keeps the last drawing,
            // and while the page is hidden.
            Device.StartTimer(TimeSpan.FromMilliseconds(100), UpdatePoints);
        }

        /// <summary>
        /// Timer callback: returning true keeps Device.StartTimer repeating, and false ends it.
        /// Example: Points holds 40 points and the pad is cleared to 0. The method returns false,
        /// and Points keeps the 40. If the page is hidden, it sets _pollStopped so the appearing
        /// handler can restart the poll.
        /// </summary>
        private bool UpdatePoints()
        {
            if (_hidden)
            {
                _pollStopped = true;
                return false;
            }
            // Stops only when an earlier snapshot had points and the pad now reports an empty,
            // non-null list. Otherwise the snapshot is refreshed.
            if (Points != null && Points.Any() && Pad.Points != null && Pad.Points.Count() == 0)
                return false;
            Points = Pad.Points;
            return true;
        }

        public async Task<byte[]> GetAsBytesAsync()
        {
            // Renders the pad as a JPEG with black strokes on a white background.
            using var stream = await Pad.GetImageStreamAsync(SignatureImageFormat.Jpeg, Color.Black, Color.White, true, true);
            using var mems = new MemoryStream();
            await stream.CopyToAsync(mems);
            // The image is copied into memory, so both streams can be disposed before the bytes
            // are returned.
            return mems.ToArray();
        }

        public SignaturePadView GetPad()
        {
            // Looks up the view by its name on the current page and also stores it in Pad.
            Pad = CurrentPage.FindByName<SignaturePadView>("padView");
            return Pad;
        }

        private async Task<byte[]> GetSignBytesFromScreenshot()
        {
            return await DependencyService.Get<IScreenshotManager>().CaptureElementAsync(Pad);
        }

        public async Task<byte[]> GetSignBytesNew()
        {
            // A blank pad gives null. Callers treat null or empty as nothing to send or store.
            if (Pad.IsBlank)
                return null;
            byte[] bytes = null;
            try
            {
                bytes = await GetAsBytesAsync();
            }
            catch (Exception ex)
            {
                // A render error is shown to the user. Bytes stays null, so the method returns
                // null.
                await _dialog.ShowError(ex.Message);
            }
            if (bytes == null || bytes.Length == 0)
                return null;
            var image = await CrossImageEdit.Current.CreateImageAsync(bytes);
            // Resizing and JPEG encoding run on a thread-pool thread, so the UI thread is not
            // blocked.
            return await System.Threading.Tasks.Task.Run(() => image.Resize(SignMaxWidthHeight).ToJpeg(SignQuality));
        }

        protected override async void ViewIsDisappearing(object sender, EventArgs e)
        {
            // This flag is set first, so the next poll tick stops the timer and marks it for
            // restart.
            _hidden = true;
            if (HasTask && !Pad.IsBlank)
            {
                var bytes = await GetSignBytesNew();
                if (bytes != null && bytes.Length != 0)
                {
                    // The signature is stored on the task under a fixed name, with the resized
                    // bytes. Outgoing tasks also get a Resize(128) thumbnail at quality 80.
                    Task.SignaturePhoto.tmp_name = "Подпись";
                    Task.SignaturePhoto.ResizedBytes = bytes;
                    if (Task.Direction == TaskDirection.Out)
                    {
                        var image = await CrossImageEdit.Current.CreateImageAsync(bytes);
                        await System.Threading.Tasks.Task.Run(() =>
                        {
                            var thumbBytes = image.Resize(128).ToJpeg(80);
                            Task.SignaturePhoto.ThumbBytes = thumbBytes;
                        });
                    }
                    // The task's callback runs after the signature is attached and before the task
                    // is saved to the cache.
                    Task.DoAfterSetSign?.Invoke();
                    await _cache.SaveSign(Task);
                }
            }
            // The base handler runs only after the awaits above have finished.
            base.ViewIsDisappearing(sender, e);
        }

        public Command AttachSignCommand => new Command(async () =>
        {
            var yes = await _dialog.ConfirmAsync("Внимание !", "Вы действительно хотите прикрепить подпись ?", "ОК",
                "Отмена");
            if (!yes)
                return;
            var signBytes = await GetSignBytesNew();
            if (signBytes == null || signBytes.Length == 0)
            {
                await _dialog.ShowError("Нечего отправлять");
                return;
            }

            await _dialog.ShowLoading("Отправка подписи на сервер... Ждите...");
            bool res;
            try
            {
                // Offline there is no agent info: reading its ID throws here, and the error dialog shows.
                var clnid = _aisService.GetAgentInfo().ID.Value;
                // AttachUserSign returns false on failure, which produces the generic error below.
                // Exceptions are caught separately and show their message.
                res = await _aisService.AttachUserSign(signBytes, clnid, _dialog);
            }
            catch (Exception ex)
            {
                await _dialog.ShowError("Ошибка отправки: " + ex.Message);
                return;
            }
            if (!res)
            {
                await _dialog.ShowError("Ошибка отправки");
                return;
            }
            await _dialog.ShowSuccess("Отправлено !");

            // After a successful upload, control moves to the task list page.
            _aisService.ShowTaskListPage();
        });
    }
}
