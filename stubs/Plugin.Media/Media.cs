// Stands in for Plugin.Media (Xam.Plugin.Media): the camera and the gallery ask on the phone's console for a picture file.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.ImageEdit.Abstractions;
using Plugin.Media.Abstractions;
using SkiaSharp;
using Stubs;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        /// <summary>
        /// Fixed at true here, where the plugin asks the device whether it has a camera.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        /// <summary>The shot is stored as the options name it, in the phone's Pictures folder.</summary>
        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var source = await TopPage.AskFile("Camera", "Picture file to take (empty: cancel)");
            if (source == null)
                return null;
            // A null Name makes Path.Combine throw, and an existing file of that name is
            // overwritten, where the plugin makes up a unique file name.
            var path = Path.Combine(Phone.Dir("Pictures", options.Directory ?? ""), options.Name);
            File.WriteAllBytes(path, Process(File.ReadAllBytes(source), options, options.RotateImage));
            return new MediaFile(path);
        }

        /// <summary>The picked file itself, or a processed copy when the options shrink or compress it.</summary>
        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            var source = await TopPage.AskFile("Gallery", "Picture file to pick (empty: cancel)");
            if (source == null)
                return null;
            var bytes = File.ReadAllBytes(source);
            var processed = Process(bytes, options, false);
            if (processed == bytes)
                return new MediaFile(Path.GetFullPath(source));
            var path = Path.Combine(Phone.Dir("Pictures", "temp"), Path.GetFileName(source));
            File.WriteAllBytes(path, processed);
            return new MediaFile(path);
        }

        /// <summary>Applies MaxWidthHeight, CompressionQuality and, if asked, the EXIF rotation; unchanged data comes back as is.</summary>
        internal static byte[] Process(byte[] bytes, PickMediaOptions options, bool rotate)
        {
            var max = options.PhotoSize == PhotoSize.MaxWidthHeight ? options.MaxWidthHeight ?? 0 : 0;
            using (var codec = SKCodec.Create(new MemoryStream(bytes)) ?? throw new ArgumentException("The file is not a picture"))
            {
                var degrees = !rotate ? 0 : codec.EncodedOrigin == SKEncodedOrigin.BottomRight ? 180
                    : codec.EncodedOrigin == SKEncodedOrigin.RightTop ? 90 : codec.EncodedOrigin == SKEncodedOrigin.LeftBottom ? 270 : 0;
                var size = codec.Info;
                if (degrees == 0 && options.CompressionQuality >= 100 && (max == 0 || Math.Max(size.Width, size.Height) <= max))
                    return bytes;
                var bitmap = SKBitmap.Decode(codec);
                if (degrees != 0)
                    bitmap = Rotate(bitmap, degrees);
                using (var image = new EditableImage(bitmap))
                    return (max == 0 ? image : image.Resize(max)).ToJpeg(Math.Min(options.CompressionQuality, 100));
            }
        }

        internal static SKBitmap Rotate(SKBitmap bitmap, int degrees)
        {
            var turned = degrees == 180 ? new SKBitmap(bitmap.Width, bitmap.Height) : new SKBitmap(bitmap.Height, bitmap.Width);
            using (var canvas = new SKCanvas(turned))
            {
                canvas.Translate(turned.Width / 2f, turned.Height / 2f);
                canvas.RotateDegrees(degrees);
                canvas.DrawBitmap(bitmap, -bitmap.Width / 2f, -bitmap.Height / 2f);
            }
            bitmap.Dispose();
            return turned;
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Full, MaxWidthHeight }

    public enum CameraDevice { Rear }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Defaults to false here, while the plugin defaults it to true, so callers that leave it
        /// unset get no EXIF rotation of the shot.
        /// </summary>
        public bool RotateImage { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        /// <summary>The picture turned upright as its EXIF orientation says.</summary>
        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            var bytes = File.ReadAllBytes(Path);
            return new MemoryStream(MediaImplementation.Process(bytes, new PickMediaOptions(), true));
        }

        public void Dispose()
        {
        }
    }
}
