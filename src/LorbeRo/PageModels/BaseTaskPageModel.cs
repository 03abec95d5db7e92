/*
 * Holds the shared logic for page models that work on one DocTask: its client photo, its
 * signature, and removing, cancelling, closing and sending the task. Init sets Task from the
 * navigation data, and every command after that reads and changes that same Task. Changes are
 * saved through _cache, server work goes through _aisService, and prompts go through _dialog and
 * UserDialogs. A client photo passes from GetPhotoBytes (capture) to FillClnPhoto (assembly and
 * location) to FillClnBytes (checks and conversion), and the caller then saves it to the cache.
 * Sending creates the task on the server when it is not yet real, then starts the upload by
 * message and waits for a finish message.
 */
using Acr.UserDialogs;
using TaltaRex;
using TaltaRex.Addins;
using TaltaRex.Models.TaskModels;
using TaltaRex.Services;
using Plugin.Geolocator.Abstractions;
using Plugin.ImageEdit;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Messaging;
using Plugin.Permissions.Abstractions;
using LorbeRo.Addins;
using LorbeRo.Extensions;
using LorbeRo.Messages.SendTask;
using LorbeRo.Models.TaskModels;
using LorbeRo.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TestExternalSd.StorageClasses;
using Xamarin.Forms;

namespace LorbeRo.PageModels
{
    public class BaseTaskPageModel : BasePageModel
    {
        /// <summary>
        /// Used for server and device-state calls: removing, cancelling, closing and creating
        /// tasks, checking location and connectivity, tracking events and fetching agent updates.
        /// It is used without null checks, so it must be assigned before any command runs.
        /// </summary>
        public IAisService _aisService;
        /// <summary>
        /// Local store for tasks and for their client photo and signature. Each photo or signature
        /// change in this class ends with a call on it, so the stored copy follows the in-memory
        /// one.
        /// </summary>
        public ICacheService _cache;
        /// <summary>
        /// Shows errors, successes, confirmations and the loading overlay. Like the other service
        /// fields, it is used without null checks.
        /// </summary>
        public IDialogService _dialog;

        DocTask _task;
        /// <summary>
        /// Raises a change notification only when the new value differs by Equals. Changes made
        /// inside the task (State, ClnPhoto, bytes) raise nothing here, so the send handler calls
        /// RaisePropertyChanged itself.
        /// </summary>
        public DocTask Task
        {
            get { return _task; }
            set
            {
                if (Equals(_task, value)) return;
                _task = value;
                RaisePropertyChanged();
            }
        }

        DocPhoto _sign;

        /// <summary>
        /// Assigned only in Init, from Task.SignaturePhoto. Nothing else in this class assigns it
        /// again.
        /// </summary>
        public DocPhoto Sign
        {
            get { return _sign; }
            set
            {
                if (Equals(_sign, value)) return;
                _sign = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The navigation data must be a DocTask or null. Any other type makes the cast throw. With
        /// null, an empty DocTask is created, so Task is never null after Init.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            if (initData != null)
            {
                Task = (DocTask)initData;
            }
            else
            {
                Task = new DocTask();
            }
            Sign = Task.SignaturePhoto;
        }

        /// <summary>
        /// Drops both byte arrays in memory before removing the cached copy, so the cache and
        /// memory both end up with no client photo.
        /// </summary>
        public async Task ClearCln()
        {
            Task.ClnPhoto.ResizedBytes = null;
            Task.ClnPhoto.ThumbBytes = null;
            await _cache.RemoveCln(Task);
        }

        /// <summary>
        /// Runs after the remove, cancel and close commands have set the final State. It removes
        /// the task locally and on the server, then leaves the page.
        /// </summary>
        public async Task RemoveTask()
        {
            await RemoveTaskOnly();
            await CoreMethods.PopPageModel(false, true);
        }

        /// <summary>
        /// The local cache entry, keyed by Task.GetId(), is removed first. If that call throws, the
        /// server removal is never reached.
        /// </summary>
        public async Task RemoveTaskOnly()
        {
            await _cache.RemoveTask(Task.GetId());
            await _aisService.RemoveTask(Task);
        }

        /// <summary>
        /// Works like ClearCln, but for the signature: it clears the in-memory bytes, then removes
        /// the cached signature.
        /// </summary>
        public async Task ClearSign()
        {
            Task.SignaturePhoto.ResizedBytes = null;
            Task.SignaturePhoto.ThumbBytes = null;
            await _cache.RemoveSign(Task);
        }

        /// <summary>
        /// The signature is drawn on SignPageModel, which gets this same Task as its init data.
        /// </summary>
        public async Task SetSign()
        {
            await CoreMethods.PushPageModel<SignPageModel>(Task, false, true);
        }

        /// <summary>
        /// Gets the platform IImageSizeMeter from DependencyService on every call and passes the
        /// degrees through unchanged.
        /// </summary>
        public async Task<byte[]> RotateImageBytes(byte[] imageBytes, int degrees)
        {
            var meter = DependencyService.Get<IImageSizeMeter>();
            return await meter.RotateImage(imageBytes, degrees);
        }

        /// <summary>
        /// The resized bytes are always rotated. The thumbnail is rotated only for outgoing tasks
        /// that already have one, since thumbnails are only made for outgoing tasks. The rotated
        /// signature is then saved to the cache.
        /// </summary>
        public async Task RotateSign(int degrees)
        {
            App.Dbg("rotate sign begin");
            Task.SignaturePhoto.ResizedBytes = await RotateImageBytes(Task.SignaturePhoto.ResizedBytes, degrees);
            if (Task.Direction == TaskDirection.Out && Task.SignaturePhoto.ThumbBytes != null)
            {
                Task.SignaturePhoto.ThumbBytes = await RotateImageBytes(Task.SignaturePhoto.ThumbBytes, degrees);
            }
            await _cache.SaveSign(Task);
            App.Dbg("rotate sign end");
        }

        public async Task RotateSignRight()
        {
            await RotateSign(90);
        }

        public async Task RotateSignLeft()
        {
            // Rotating 270 degrees clockwise gives a quarter turn counter-clockwise, so no
            // negative angle is needed.
            await RotateSign(270);
        }

        /// <summary>
        /// The getter builds a new Command on each access. With no signature, an editable task goes
        /// to signature capture. For an outgoing task whose non-null PlcParams has empty
        /// dictionaries, an error is shown instead. With a signature, an action menu is shown.
        /// </summary>
        public Command ShowSignMenuCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (Task.SignaturePhoto.IsEmpty)
                    {
                        if (Task.CanEdit)
                        {
                            if (Task.Direction == TaskDirection.Out)
                            {
                                if (Task.PlcParams != null)
                                {
                                    if (Task.PlcParams.IsDictsEmpty())
                                    {
                                        await _dialog.ShowError("Не заполнены параметры заявки !");
                                        return;
                                    }
                                }
                            }
                            await SetSign();
                        }
                    }
                    else
                    {
                        var STR_CANCEL = "Отмена";
                        var STR_SIGN_OPEN = "Открыть";
                        var STR_SIGN_REPLACE = "Заменить подпись";
                        var STR_SIGN_CLEAR = "Удалить подпись";
                        var STR_SIGN_ROTATE_LEFT = "Повернуть подпись против часовой";
                        var STR_SIGN_ROTATE_RIGHT = "Повернуть подпись по часовой";

                        // A read-only task gets only the open item. An editable task also gets
                        // replace, clear and both rotations.
                        var canEdit = Task.CanEdit;

                        var items = new string[] { STR_SIGN_OPEN };
                        if (canEdit)
                        {
                            items = new string[] { STR_SIGN_OPEN, STR_SIGN_REPLACE, STR_SIGN_CLEAR, STR_SIGN_ROTATE_RIGHT, STR_SIGN_ROTATE_LEFT };
                        }

                        var res = string.Empty;
                        // With one item the action sheet is skipped. For example, CanEdit false
                        // gives items = [open], so res = open and the image is shown at once.
                        if (items.Length > 1)
                        {
                            res = await UserDialogs.Instance.ActionSheetAsync(
                                    "Выберите действие",
                                    STR_CANCEL,
                                    null,
                                    null,
                                    items);
                        }
                        else
                        {
                            res = items[0];
                        }
                        App.Dbg(res);
                        // The cancel label comes back when the user picks the sheet's cancel
                        // button. No action runs and nothing is saved.
                        if (res == STR_CANCEL) return;
                        if (res == STR_SIGN_OPEN)
                        {
                            await ShowImage(Task.SignaturePhoto);
                        }
                        else if (res == STR_SIGN_CLEAR)
                        {
                            await ClearSign();
                        }
                        else if (res == STR_SIGN_REPLACE)
                        {
                            // Replacing clears the old signature and its cached copy first, so the
                            // sign page starts empty. If the user then backs out, the task is left
                            // with no signature.
                            await ClearSign();
                            await SetSign();
                        }
                        else if (res == STR_SIGN_ROTATE_RIGHT)
                        {
                            await RotateSignRight();
                        }
                        if (res == STR_SIGN_ROTATE_LEFT)
                        {
                            await RotateSignLeft();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The client-photo version of the signature menu, with the same parameter check but no
        /// rotation options.
        /// </summary>
        public Command ShowClnMenuCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (Task.ClnPhoto.IsEmpty)
                    {
                        if (Task.CanEdit)
                        {
                            if (Task.Direction == TaskDirection.Out)
                            {
                                if (Task.PlcParams != null)
                                {
                                    if (Task.PlcParams.IsDictsEmpty())
                                    {
                                        await _dialog.ShowError("Не заполнены параметры заявки !");
                                        return;
                                    }
                                }
                            }
                            // doNew is false, so conversion writes into the current ClnPhoto
                            // object. A thumbnail is made only for outgoing tasks.
                            Task.ClnPhoto = await FillClnPhoto(Task.ClnPhoto, false, Task.Direction == TaskDirection.Out);
                            // The display name is set whether or not a photo was actually
                            // captured.
                            Task.ClnPhoto.tmp_name = "Фото клиента";
                            // Saves only when conversion produced bytes. The null-conditional also
                            // covers a null photo.
                            if (Task.ClnPhoto?.ResizedBytes != null)
                            {
                                await _cache.SaveCln(Task);
                            }
                        }
                    }
                    else
                    {
                        var STR_CANCEL = "Отмена";
                        var STR_PHOTO_OPEN = "Открыть";
                        var STR_PHOTO_REPLACE = "Заменить фото";
                        var STR_PHOTO_CLEAR = "Удалить фото";

                        var canEdit = Task.CanEdit;

                        var items = new string[] { STR_PHOTO_OPEN };
                        if (canEdit)
                        {
                            items = new string[] { STR_PHOTO_OPEN, STR_PHOTO_REPLACE, STR_PHOTO_CLEAR };
                        }

                        var res = string.Empty;
                        if (items.Length > 1)
                        {
                            res = await UserDialogs.Instance.ActionSheetAsync(
                                    "Выберите действие",
                                    STR_CANCEL,
                                    null,
                                    null,
                                    items);
                        }
                        else
                        {
                            res = items[0];
                        }
                        App.Dbg(res);
                        if (res == STR_CANCEL) return;
                        if (res == STR_PHOTO_OPEN)
                        {
                            await ShowImage(Task.ClnPhoto);
                        }
                        else if (res == STR_PHOTO_CLEAR)
                        {
                            await ClearCln();
                        }
                        else if (res == STR_PHOTO_REPLACE)
                        {
                            // doNew is true, so the converted bytes go into a new DocPhoto. If
                            // capture or conversion fails, FillClnPhoto returns the current photo,
                            // so the old one stays.
                            Task.ClnPhoto = await FillClnPhoto(Task.ClnPhoto, true, Task.Direction == TaskDirection.Out);
                            if (Task.ClnPhoto?.ResizedBytes != null)
                            {
                                await _cache.SaveCln(Task);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Returns the input photo when nothing was taken or any step failed; callers dereference
        /// the result.
        /// </summary>
        public async Task<DocPhoto> FillClnPhoto(DocPhoto photo, bool doNew, bool fillThumbBytes)
        {
            DocPhoto img;
            try
            {
                // Takes a camera shot (not a gallery pick) with no GPS requirement, and lets
                // GetPhotoBytes show the loading overlay.
                var imageData = await GetPhotoBytes(false, true);
                // Null means the user cancelled, capture failed, or GPS was required but missing.
                // Any overlay that GetPhotoBytes may have shown is hidden before returning the
                // unchanged photo.
                if (imageData == null)
                {
                    await _dialog.HideLoading();
                    return photo;
                }

                // With doNew false, img is the object passed in, so conversion overwrites the
                // existing photo's bytes.
                img = new DocPhoto();
                if (!doNew)
                {
                    img = photo;
                }
                try
                {
                    System.Diagnostics.Stopwatch swTest = System.Diagnostics.Stopwatch.StartNew();
                    await FillClnBytes(img, imageData, fillThumbBytes);
                    App.Dbg("FillClnBytes = " + swTest.StopAndGet());
                }
                catch (Exception ex)
                {
                    await _dialog.ShowError("Ошибка преобраования фото: " + ex.Message);
                    // Conversion errors, such as the empty-image or landscape checks in
                    // FillClnBytes, are shown to the user, and the unconverted photo is returned.
                    return photo;
                }
                img.CREATE_DATE = DateTime.Now;
                App.Dbg("# Do permission location");
                var askLocationPermResult = await Funcs.AskPermission(Permission.Location);
                App.Dbg($"res = {askLocationPermResult}");
                // A position is requested only when the permission is granted and the service
                // reports location as both available and enabled.
                if (askLocationPermResult && _aisService.IsLocationAvailable() && _aisService.IsLocationEnabled())
                {
                    img.IsPositionGetting = true;
                    // This is not awaited, so the photo is returned at once with IsPositionGetting
                    // set. The position arrives later, sets IsPositionGetted, and saves the client
                    // photo to the cache again so the stored copy includes it.
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        var position = await Funcs.GetCurrentPosition();
                        img.Position = position;
                        img.IsPositionGetted = true;

                        if (Task.ClnPhoto.ResizedBytes != null)
                        {
                            await _cache.SaveCln(Task);
                        }
                    });
                }

                await _dialog.HideLoading();
                return img;
            }
            catch (Exception ex)
            {
                await _dialog.ShowError("Ошибка получения фото: " + ex.Message);
                return photo;
            }
        }

        /// <summary>
        /// Rejects images that are 0 or 1 pixel wide or high, and landscape images (width greater
        /// than height); square images pass. The crop start comes from a copy resized to 320 wide.
        /// For example, if that copy is 426 high, cropVal = (426 − 400) / 2 = 13 by integer
        /// division. A 400-row band is then cut from the full width, turned monochrome and encoded
        /// as JPEG at quality 100.
        /// </summary>
        public async Task FillClnBytes(DocPhoto img, byte[] imageData, bool fillThumbBytes)
        {
            using (var image = await CrossImageEdit.Current.CreateImageAsync(imageData))
            {
                // The work runs on the thread pool. Its exceptions come back through the await to
                // the inner catch in FillClnPhoto.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    if (image.Width == 0)
                    {
                        throw new Exception("Пустое фото !");
                    }
                    if (image.Height == 0)
                    {
                        throw new Exception("Пустое фото !");
                    }
                    if (image.Width == 1)
                    {
                        throw new Exception("Пустое фото !");
                    }
                    if (image.Height == 1)
                    {
                        throw new Exception("Пустое фото !");
                    }
                    // Photos must be portrait, so landscape input fails here instead of being
                    // cropped.
                    if (image.Width > image.Height)
                    {
                        throw new Exception("Фото должно быть в портретном режиме !");
                    }
                    var w320 = image.Resize(320, 0);
                    var newHeight = 400;
                    var cropVal = (w320.Height - newHeight) / 2;
                    image.Crop(0, cropVal, image.Width, newHeight);
                    image.ToMonochrome();
                    var bytes = image.ToJpeg(100);

                    img.ResizedBytes = bytes;
                    if (fillThumbBytes)
                    {
                        // The thumbnail is the processed image resized to 128 and encoded at
                        // quality 80. It is made only when the caller asks, which for the client
                        // photo means outgoing tasks.
                        img.ThumbBytes = image.Resize(128).ToJpeg(80);
                    }
                });
            }
        }

        /// <summary>
        /// Returns the photo's bytes, or null when the picker throws, nothing is picked, or GPS is
        /// required but off. Camera shots are deleted from disk after reading; gallery files are
        /// left alone.
        /// </summary>
        public async Task<byte[]> GetPhotoBytes(bool requireGps = false, bool showLoading = true, bool pickFromGallery = false, int maxWidthHeight = 0, int quality = 100)
        {
            MediaFile file = null;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            App.Dbg("picking photo...");
            try
            {
                if (pickFromGallery)
                {
                    file = await ImageHelper.PickPhoto(maxWidthHeight, quality);
                }
                else
                {
                    file = await ImageHelper.TakePhoto(maxWidthHeight, quality);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the camera or gallery are shown as an error and treated like a
                // cancelled pick.
                await _dialog.ShowError(ex.Message);
                return null;
            }
            App.Dbg("picked ! " + sw.StopAndGet());
            if (file == null)
                return null;

            App.Dbg("# Do permission location");
            var askLocationPermResult = await Funcs.AskPermission(Permission.Location);
            App.Dbg($"res = {askLocationPermResult}");
            // The availability and enabled checks, and with them the requireGps refusal, run only
            // when location permission is not granted.
            if (!askLocationPermResult)
            {
                if (!_aisService.IsLocationAvailable() || !_aisService.IsLocationEnabled())
                {
                    if (requireGps)
                    {
                        await _dialog.ShowError("Включите GPS !");
                        return null;
                    }
                }
            }


            // The overlay is shown only after every early return, so a cancelled or refused
            // capture never leaves it on screen.
            if (showLoading)
                await _dialog.ShowLoading("Обработка...");

            sw = System.Diagnostics.Stopwatch.StartNew();
            // The stream is taken before the MediaFile is disposed, and the path is copied out
            // because the file object is no longer used after that.
            var stream = file.GetStreamWithImageRotatedForExternalStorage();
            var filePath = file.Path;
            file.Dispose();
            App.Dbg("stream getted = " + sw.StopAndGet());

            sw = System.Diagnostics.Stopwatch.StartNew();
            var imageData = await StreamHelper.GetBytes(stream);
            stream.Dispose();

            // Only camera shots are temporary files that can be deleted. If deletion fails, an
            // error is shown, but the bytes already read are still returned.
            if (!pickFromGallery)
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception ex)
                {
                    await _dialog.ShowError("Ошибка удаления временного файла:" + ex.Message);
                }

            App.Dbg("bytes getted = " + sw.StopAndGet());
            App.Dbg("length = " + imageData.Length);
            return imageData;
        }

        /// <summary>
        /// A simpler client-photo entry point: it captures when empty and opens otherwise. It does
        /// not check CanEdit or the parameter dictionaries.
        /// </summary>
        public Command OpenOrCreateImageCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (Task.ClnPhoto.IsEmpty)
                    {
                        Task.ClnPhoto = await FillClnPhoto(Task.ClnPhoto, false, Task.Direction == TaskDirection.Out);
                        if (Task.ClnPhoto.ResizedBytes != null)
                        {
                            await _cache.SaveCln(Task);
                        }
                    }
                    else
                    {
                        await ShowImage(Task.ClnPhoto);
                    }
                });
            }
        }

        /// <summary>
        /// Puts the task back in the state it had before sending: New for outgoing tasks, Ready
        /// otherwise. The error text gets ": " plus the message only when one is given. For
        /// example, msg "timeout" adds ": timeout", and null adds nothing.
        /// </summary>
        public async Task OnSendTaskError(DocTask task, string msg)
        {
            if (Task.Direction == TaskDirection.Out)
            {
                Task.State = DocTaskState.New;
            }
            else
            {
                Task.State = DocTaskState.Ready;
            }
            await _cache.SaveTask(task);
            var str_msg = string.Empty;
            if (!string.IsNullOrEmpty(msg))
            {
                str_msg = ": " + msg;
            }
            await _dialog.ShowError("Ошибка отправки таска" + str_msg);
            return;
        }

        public async Task SaveTaskToCache()
        {
            await _cache.SaveTask(Task);
        }

        /// <summary>
        /// False for a null photo and for one that reports itself empty.
        /// </summary>
        public static bool PhotoExists(DocPhoto photo)
        {
            return !(photo == null || photo.IsEmpty);
        }

        /// <summary>
        /// Builds "&lt;dir&gt;/&lt;DOC.ID&gt;_cln.jpg". For example, DOC.ID 42 gives "42_cln.jpg"
        /// under dir.
        /// </summary>
        public static string GetPathCln(string dir, DocTask task)
        {
            var STR_CLN = "cln";

            var fileName = task.DOC.ID + $"_{STR_CLN}.jpg";
            return Path.Combine(dir, fileName);
        }

        /// <summary>
        /// Same layout as GetPathCln, ending in "_sign.jpg". DOC.ID 42 gives "42_sign.jpg".
        /// </summary>
        public static string GetPathSign(string dir, DocTask task)
        {
            var STR_SIGN = "sign";

            var fileName = task.DOC.ID + $"_{STR_SIGN}.jpg";

            return Path.Combine(dir, fileName);
        }

        /// <summary>
        /// Layout is root/SeldevanAgent/&lt;DOC.ID&gt;; with createIfNotExists false, the path is
        /// built without touching the disk.
        /// </summary>
        public static string GetTaskDir(string rootPath, DocTask task, bool createIfNotExists = true)
        {
            var STR_DIR_NAME = "SeldevanAgent";

            var subDir = Path.Combine(rootPath, STR_DIR_NAME);
            if (createIfNotExists)
            {
                if (!Directory.Exists(subDir))
                {
                    Directory.CreateDirectory(subDir);
                }
            }
            var rootDir = Path.Combine(subDir, task.DOC.ID.ToString());

            if (createIfNotExists)
            {
                if (!Directory.Exists(rootDir))
                {
                    Directory.CreateDirectory(rootDir);
                }
            }
            return rootDir;
        }

        /// <summary>
        /// Uses the storage root from GetRootPath, so the layout above sits on the SD-card path the
        /// platform helper returns.
        /// </summary>
        public static string GetTaskDir(DocTask task, bool createIfNotExists = true)
        {
            var rootPath = GetRootPath();
            return GetTaskDir(rootPath, task, createIfNotExists);
        }

        public static string GetRootPath()
        {
            return TaltaRex.Droid.VedroFuncs.GetSdCardPath();
        }

        /// <summary>
        /// Returns a user-facing label for where files are kept: the internal-storage label when no
        /// external SD card is found, otherwise the SD-card label.
        /// </summary>
        public static string GetRootName()
        {
            var pathName = string.Empty;
            if (!ExternalSdCardInfo.ExternalSdCardExists)
            {
                pathName = "Внутренний накопитель";
            }
            else
            {
                pathName = "SD-карта";
            }

            return pathName;
        }


        /// <summary>
        /// IsBusy is set for the duration of the server call and cleared on both the success and
        /// the error path. Updates are logged only when the call succeeded and returned a value.
        /// </summary>
        public Command GetAgentUpdatesCommand
        {
            get
            {
                return new Command(async () =>
                {
                    AgentUpdates agentUpdates = null;
                    try
                    {
                        IsBusy = true;
                        agentUpdates = await _aisService.DoAgentUpdates();
                    }
                    catch (Exception ex)
                    {
                        await _dialog.ShowError("Ошибка получения обновлений: " + ex.Message);
                        IsBusy = false;
                        return;
                    }
                    IsBusy = false;
                    agentUpdates?.Log();
                });
            }
        }

        /// <summary>
        /// After the first confirmation, an outgoing task's folder is checked for saved client or
        /// signature files, without creating the folder. If either exists, a second confirmation
        /// follows, and declining it cancels the whole removal, not just the file deletion.
        /// </summary>
        public Command RemoveTaskCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var res = await _dialog.ConfirmAsync("Внимание !", $"Вы действительно хотите удалить задание ?", "Да", "Нет");
                    if (!res) return;

                    //   ... удаление фото
                    if (Task.Direction == TaskDirection.Out)
                    {
                        var dir = GetTaskDir(Task, false);

                        var pathCln = GetPathCln(dir, Task);
                        var pathSign = GetPathSign(dir, Task);
                        if (File.Exists(pathCln) || File.Exists(pathSign))
                        {
                            res = await _dialog.ConfirmAsync("Внимание !", $"Имеются сохраненные фото. Удалить фото с диска ?", "Да", "Нет");
                            if (!res) return;
                            try
                            {
                                // Both deletes are attempted even if only one file exists.
                                // File.Delete does nothing for a missing file when the folder
                                // exists, which it does here. Any other failure is logged and
                                // rethrown, which ends the command before the task is removed.
                                File.Delete(pathCln);
                                File.Delete(pathSign);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                                throw;
                            }
                        }
                    }

                    // Canceled is set before removal, so the state is final when RemoveTask runs.
                    Task.State = DocTaskState.Canceled;
                    await RemoveTask();
                    await _dialog.ShowSuccess("Удалено");
                });
            }
        }

        /// <summary>
        /// Only a task known to the server (IsReal) is cancelled there, with an empty reason
        /// string. If that fails, the error is shown and the task stays. A task that is not real is
        /// simply removed locally and on the service.
        /// </summary>
        public Command CancelTaskCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var res = await _dialog.ConfirmAsync("Внимание !", $"Вы действительно хотите отказаться от задания ?", "Да", "Нет");
                    if (!res) return;

                    if (Task.IsReal)
                    {
                        await _dialog.ShowLoading("Ждите..");
                        try
                        {
                            await _aisService.CancelTask(Task.ID.ToString(), string.Empty);
                        }
                        catch (Exception ex)
                        {
                            await _dialog.ShowError("Ошибка отказа от таска : " + ex.Message);
                            return;
                        }
                    }

                    Task.State = DocTaskState.Canceled;
                    await RemoveTask();
                    await _dialog.ShowSuccess("Отказ выполнен");
                });
            }
        }

        /// <summary>
        /// The close event is tracked right after confirmation, before the server call, so it is
        /// logged even if closing then fails. A real task must have a non-null ID, since ID.Value
        /// is read.
        /// </summary>
        public Command CloseOutTaskCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var res = await _dialog.ConfirmAsync("Внимание !", $"Завершить задание ?", "Да", "Нет");
                    if (!res) return;
                    
                    _aisService.TrackEvent("close_out_task", new Dictionary<string, string>
                    {
                        { "TaskId", Task.IsReal ? Task.ID?.ToString() : "" },
                        { "TaskNote", Task.NOTE }
                    });

                    if (Task.IsReal)
                    {
                        await _dialog.ShowLoading("Ждите..");
                        try
                        {
                            await _aisService.Close_OutTask(Task.ID.Value);
                        }
                        catch (Exception ex)
                        {
                            await _dialog.ShowError("Ошибка завершения таска : " + ex.Message);
                            return;
                        }
                    }

                    Task.State = DocTaskState.Done;
                    await RemoveTask();
                    await _dialog.ShowSuccess("Задание завершено");
                });
            }
        }

        public Command ShowHelpCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await CoreMethods.PushPageModel<HelpPageModel>(true);
                });
            }
        }

        public Command CallOperatorCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // Checking null or empty first and then checking again after Trim also
                        // rejects a number made only of spaces. For example, "  " passes the first
                        // check and fails the second.
                        if (string.IsNullOrEmpty(Task.OPERATOR_PHONE))
                        {
                            await _dialog.ShowError("У оператора отсутствует номер телефона !");
                            return;
                        }

                        var num = Task.OPERATOR_PHONE.Trim();
                        if (string.IsNullOrEmpty(num))
                        {
                            await _dialog.ShowError("У оператора отсутствует номер телефона !");
                            return;
                        }
                        if (!await _dialog.ConfirmAsync("Внимание !", $"Позвонить оператору на номер {num} ?", "Да", "Нет")) return;
                        var phoneDialer = CrossMessaging.Current.PhoneDialer;
                        // If the device cannot place calls, nothing happens and no message is
                        // shown.
                        if (phoneDialer.CanMakePhoneCall)
                            phoneDialer.MakePhoneCall(num);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        await _dialog.ShowError("Ошибка вызова: " + ex.Message);
                        return;
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing unless the current page is a TabbedPage and a page exists at idx.
        /// </summary>
        public void ShowTabByIndex(int idx)
        {
            if (!(CurrentPage is TabbedPage p)) return;
            var page = p?.GetPageByIndex(idx);
            if (page == null) return;
            p.CurrentPage = page;
        }

        /// <summary>
        /// For a task that is not real and has no blobs, it switches to tab 1 instead of asking to
        /// send. Then come, in order: confirmation, the electronic-policy checks, the network
        /// check, the Wi-Fi confirmation, server creation when needed, and the upload handoff. Any
        /// failing step stops the command.
        /// </summary>
        public Command SendOutTaskCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var blobs = Task.GetBlobsForSend();
                    if (!Task.IsReal)
                    {
                        if (blobs == null || !blobs.Any())
                        {
                            ShowTabByIndex(1);
                            return;
                        }
                    }
                    var res = await _dialog.ConfirmAsync("Внимание !", $"Отправить задание ?", "Да", "Нет");
                    if (!res) return;
                    // Electronic-policy tasks always need a signature. They need a client photo
                    // unless they are filed through a representative. PlcParams is read without a
                    // null check here.
                    if (Task.PlcParams.IsEP)
                    {
                        if (!Task.IsSignExists)
                        {
                            await _dialog.ShowError("Для Электронного полиса - подпись клиента обязательна");
                            return;
                        }
                        if (!Task.IsClnExists && !Task.PlcParams.IsPredstavitel)
                        {
                            await _dialog.ShowError("Для Электронного полиса - фото клиента обязательно (при оформлении не через представителя)");
                            return;
                        }
                    }

                    var isConnected = await _aisService.IsConnected();
                    if (!isConnected)
                    {
                        await _dialog.ShowError("Отсутствует подключение к сети !");
                        return;
                    }

                    // With no Wi-Fi, the user must agree to send over the mobile network.
                    var isWifi = await _aisService.IsWifiConnected();
                    if (!isWifi)
                    {
                        res = await _dialog.ConfirmAsync("Внимание !",
                            $"Отсутствует подключение к Wi-Fi. Действительно хотите отправить задание по мобильной сети ?",
                            "Да", "Нет");
                        if (!res) return;
                    }

                    //   ... create task on server
                    int agentId = 0;
                    if (!Task.IsReal)
                    {
                        // This repeats the earlier blob check. It is now reached only by a real
                        // task... no, only by a task that is not real, and for it the earlier
                        // check already returned when there were no blobs.
                        if (blobs == null || !blobs.Any())
                        {
                            await _dialog.ShowError("Нечего отправлять. Нету ни одной фото");
                            return;
                        }
                        await _dialog.ShowLoading("Создание таска ...");
                        // ID.Value throws if the agent info has no ID. That happens inside the
                        // command, outside the try around the server call.
                        agentId = _aisService.GetAgentInfo().ID.Value;
                        try
                        {
                            Task.ID = await _aisService.CreateOutTask(Task, agentId);
                        }
                        catch (Exception ex)
                        {
                            await _dialog.ShowError("ОШибка создания таска: " + ex.Message);
                            return;
                        }

                        _aisService.TrackEvent("create_out_task_on_server", new Dictionary<string, string>
                        {
                            { "TaskId", Task.IsReal ? Task.ID?.ToString() : "" },
                            { "TaskNote", Task.NOTE }
                        });

                        App.Dbg($"new task id = {Task.ID}");
                        // An ID of 0 from CreateOutTask counts as a failed creation, even though
                        // no exception was thrown.
                        if (Task.ID == 0)
                        {
                            await _dialog.ShowError("ОШибка создания таска");
                            return;
                        }
                    }

                    // Uploading is set only after the task has a server ID. Once the finish
                    // message arrives, the handler below moves it to InQueue.
                    Task.State = DocTaskState.Uploading;

                    await _dialog.ShowLoading("Отправка таска на сервер... Ждите...");
                    // The upload runs elsewhere and reports back by message. The handler switches
                    // to the main thread, marks the task InQueue, saves it, leaves the page and
                    // unsubscribes so it fires only once; a handler left by an earlier send that
                    // never finished is dropped first.
                    MessagingCenter.Unsubscribe<FinishSendTaskMessage>(this, nameof(FinishSendTaskMessage));
                    MessagingCenter.Subscribe<FinishSendTaskMessage>(this, nameof(FinishSendTaskMessage), (mes) =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Task.State = DocTaskState.InQueue;
                            RaisePropertyChanged(nameof(Task));
                            await _cache.SaveTask(Task);
                            await CoreMethods.PopPageModel(false, true);
                            MessagingCenter.Unsubscribe<FinishSendTaskMessage>(this, nameof(FinishSendTaskMessage));
                        });
                    }, null);
                    // The upload side identifies the task only by this ID, so ID must be non-null
                    // here. Either the task was real already, or it was just created and checked
                    // above.
                    var startMes = new StartSendTaskMessage();
                    startMes.DocTaskId = Task.ID.Value;
                    MessagingCenter.Send(startMes, nameof(StartSendTaskMessage));
                });
            }
        }

        /// <summary>
        /// The menu depends on the task. A task that is not real gets remove. A real task gets
        /// cancel, and an outgoing one also gets send when IsNew, call when ShowChat, close when
        /// Processed, and refresh. Help is always last. For example, a real outgoing task with
        /// IsNew false, ShowChat true and state Processed gets [cancel, call, close, refresh,
        /// help].
        /// </summary>
        public Command ShowTaskActionsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var STR_CANCEL_TASK = "Отказаться от задания";
                    var STR_REMOVE_TASK = "Удалить задание";
                    var STR_SHOW_HELP = "Справка";
                    var STR_REFRESH = "Обновить";
                    var STR_CLOSE = "Завершить";
                    var STR_CALL_OPERATOR = "Позвонить оператору";
                    var STR_SEND = "Отправить";
                    var STR_CANCEL = "Отмена";

                    var items = new List<string>();
                    if (!Task.IsReal)
                    {
                        items.Add(STR_REMOVE_TASK);
                    }
                    else
                    {
                        items.Add(STR_CANCEL_TASK);
                        if (Task.Direction == TaskDirection.Out)
                        {
                            if (Task.IsNew)
                            {
                                items.Add(STR_SEND);
                            }
                            if (Task.ShowChat)
                            {
                                items.Add(STR_CALL_OPERATOR);
                            }
                            if (Task.State == DocTaskState.Processed)
                            {
                                items.Add(STR_CLOSE);
                            }
                            items.Add(STR_REFRESH);
                        }
                    }
                    items.Add(STR_SHOW_HELP);
                    var arr = items.ToArray();

                    var res = await UserDialogs.Instance.ActionSheetAsync(
                            "Выберите действие",
                            STR_CANCEL,
                            null,
                            null,
                            arr);
                    App.Dbg(res);
                    if (res == STR_CANCEL) return;
                    // The event is tracked for any returned text other than the cancel label.
                    _aisService.TrackEvent("task_actions_menu_command", new Dictionary<string, string>
                    {
                        { "CommandStr", res },
                    });
                    if (res == STR_CLOSE)
                    {
                        // Each getter builds a fresh Command, and Execute does not wait for its
                        // async body. So this menu command finishes while the chosen action is
                        // still running.
                        CloseOutTaskCommand.Execute(null);
                    }
                    else if (res == STR_SEND)
                    {
                        SendOutTaskCommand.Execute(null);
                    }
                    else if (res == STR_REFRESH)
                    {
                        GetAgentUpdatesCommand.Execute(null);
                    }
                    else if (res == STR_SHOW_HELP)
                    {
                        ShowHelpCommand.Execute(null);
                    }
                    else if (res == STR_REMOVE_TASK)
                    {
                        RemoveTaskCommand.Execute(null);
                    }
                    else if (res == STR_CANCEL_TASK)
                    {
                        CancelTaskCommand.Execute(null);
                    }
                    else if (res == STR_CALL_OPERATOR)
                    {
                        CallOperatorCommand.Execute(null);
                    }
                });
            }
        }
    }
}
