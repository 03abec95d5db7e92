/*
 * Wraps the Media plugin to capture a photo with the camera or pick one from the gallery, and
 * turns each failure into an exception carrying a Russian message for the user. TakePhoto first
 * asks for camera permission, then initializes the plugin and checks that the camera exists and
 * supports capture, and only then shoots. PickPhoto skips the permission step. Both return the
 * plugin's MediaFile. They keep full resolution when maxWidthHeight is 0 and bound the size
 * otherwise. ConvertOrientation turns a MediaFile into a byte array of its rotated image.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;

namespace TaltaRex.Addins
{
    public static class ImageHelper
    {
        public static async Task<MediaFile> TakePhoto(int maxWidthHeight = 0, int quality = 100)
        {
            LorbeRo.App.Dbg("Asking camera permission...");
            bool perm = await LorbeRo.Funcs.AskPermission(Permission.Camera, "Приложению нужен доступ к Камере, чтобы делать фотографии объектов ! Если вы не дадите доступ - дальнейшая работа будет невозможна !",true);
            // A first refusal gets one more prompt. Only a second refusal reaches the throw below.
            if (!perm)
            {
                perm = await LorbeRo.Funcs.AskPermission(Permission.Camera, "Приложению нужен доступ к Камере, чтобы делать фотографии объектов ! Если вы не дадите доступ - дальнейшая работа будет невозможна !", true);
            }

            if (!perm)
            {
                string errMesg = "Дальнейшее продолжение невозможно !\nПриложению нужен доступ к Камере !";
                // On iOS the message adds a hint to enable camera access in Settings.
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                    errMesg += "\nВключите доступ к камере в Настройках";

                throw new Exception(errMesg);
            }
            else
            {
                LorbeRo.App.Dbg("Asked permission");
            }

            try
            {
                // Initialization is awaited before the availability checks below read
                // CrossMedia.Current. Its failure is rethrown as a new exception with the original
                // message appended.
                await CrossMedia.Current.Initialize();
            }
            catch (Exception ex)
            {
                LorbeRo.App.Dbg(ex);
                throw new Exception("Ошибка инициализации: " + ex.Message);
            }

            if (!CrossMedia.Current.IsCameraAvailable)
            {
                LorbeRo.App.Dbg("!!! Камера недоступна !!!");
                throw new Exception("Камера недоступна !!");
            }

            if (!CrossMedia.Current.IsTakePhotoSupported)
            {
                LorbeRo.App.Dbg("!!! Получение фото недоступно !!");
                throw new Exception("Получение фото недоступно !!");
            }

            MediaFile file = null;
            LorbeRo.App.Dbg("Taking photo...");

            try
            {
                // Each capture uses the same directory and file name. MaxWidthHeight applies only
                // when maxWidthHeight is nonzero: for example, 1024 bounds the larger side to 1024
                // pixels, while 0 keeps the full photo.
                file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test.jpg",
                    RotateImage = true,
                    DefaultCamera = CameraDevice.Rear,
                    PhotoSize = maxWidthHeight == 0 ? PhotoSize.Full : PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = maxWidthHeight,
                    CompressionQuality = quality,
                });
            }
            catch (Exception ex)
            {
                LorbeRo.App.Dbg("TakePhotoAsync Exception: " + ex.Message);
                // A bare throw keeps the original exception and stack trace after logging.
                throw;
            }

            LorbeRo.App.Dbg("Photo taked");

            return file;
        }

        /// <summary>
        /// Copies the stream returned by GetStreamWithImageRotatedForExternalStorage into memory
        /// and returns all of its bytes. The source stream is disposed before the array is
        /// returned.
        /// </summary>
        static byte[] ConvertOrientation(MediaFile file)
        {
            int len = (int)file.GetStream().Length;
            byte[] bytes = new byte[16 * 1024];

            using (MemoryStream outs = new MemoryStream())
            {
                int bytesRead = 0;
                var instr = file.GetStreamWithImageRotatedForExternalStorage();
                // Read returns 0 at end of stream, which ends the loop. Each pass writes only
                // bytesRead bytes, so a short final chunk is copied exactly.
                while ((bytesRead = instr.Read(bytes, 0, bytes.Length)) > 0)
                    outs.Write(bytes, 0, bytesRead);
                instr.Dispose();
                instr = null;
                return outs.ToArray();
            }
        }

        public static async Task<MediaFile> PickPhoto(int maxWidthHeight = 0, int quality = 100)
        {
            try
            {
                await CrossMedia.Current.Initialize();
            }
            catch (Exception ex)
            {
                LorbeRo.App.Dbg(ex);
                throw new Exception("Ошибка инициализации: " + ex.Message);
            }

            // No permission is requested before picking, and only pick support is checked.
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                LorbeRo.App.Dbg("!!! Получение фото недоступно !!");
                throw new Exception("Получение фото недоступно !!");
            }

            MediaFile file = null;

            try
            {
                file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = maxWidthHeight == 0 ? PhotoSize.Full : PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = maxWidthHeight,
                    CompressionQuality = quality,
                });
            }
            catch (Exception ex)
            {
                LorbeRo.App.Dbg("TakePhotoAsync Exception: " + ex.Message);
                throw;
            }

            return file;
        }
    }
}
