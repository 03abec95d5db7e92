// Stands in for Plugin.ImageEdit (Xamarin.Plugin.ImageEdit): decodes, resizes, crops, greys and encodes pictures through SkiaSharp.
using System;
using System.Threading.Tasks;
using Plugin.ImageEdit.Abstractions;
using SkiaSharp;

namespace Plugin.ImageEdit
{
    public static class CrossImageEdit
    {
        public static ImageEditImplementation Current { get; } = new ImageEditImplementation();
    }

    public class ImageEditImplementation
    {
        public Task<IEditableImage> CreateImageAsync(byte[] imageArray)
        {
            return Task.Run(() => (IEditableImage)new EditableImage(SKBitmap.Decode(imageArray) ?? throw new ArgumentException("The data is not a picture")));
        }
    }
}

namespace Plugin.ImageEdit.Abstractions
{
    public interface IEditableImage : IDisposable
    {
        int Width { get; }
        int Height { get; }
        IEditableImage Resize(int maxLength);
        IEditableImage Resize(int width, int height);
        IEditableImage Crop(int x, int y, int width, int height);
        IEditableImage ToMonochrome();
        byte[] ToJpeg(int quality);
    }

    /// <summary>Every change is made in place and returns the image itself.</summary>
    class EditableImage : IEditableImage
    {
        SKBitmap bitmap;

        public EditableImage(SKBitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;

        /// <summary>The longer side is limited to maxLength; a smaller image stays as it is.</summary>
        public IEditableImage Resize(int maxLength)
        {
            var scale = (double)maxLength / Math.Max(Width, Height);
            return scale >= 1 ? this : Resize((int)Math.Round(Width * scale), (int)Math.Round(Height * scale));
        }

        /// <summary>A side of 0 keeps the aspect ratio.</summary>
        public IEditableImage Resize(int width, int height)
        {
            if (width == 0)
                width = (int)Math.Round((double)Width * height / Height);
            if (height == 0)
                height = (int)Math.Round((double)Height * width / Width);
            return Replace(bitmap.Resize(new SKImageInfo(width, height), SKFilterQuality.High));
        }

        public IEditableImage Crop(int x, int y, int width, int height)
        {
            return Draw(width, height, null, new SKRect(x, y, x + width, y + height));
        }

        public IEditableImage ToMonochrome()
        {
            var grey = SKColorFilter.CreateColorMatrix(new float[]
            {
                0.299f, 0.587f, 0.114f, 0, 0,
                0.299f, 0.587f, 0.114f, 0, 0,
                0.299f, 0.587f, 0.114f, 0, 0,
                0, 0, 0, 1, 0
            });
            return Draw(Width, Height, grey, new SKRect(0, 0, Width, Height));
        }

        public byte[] ToJpeg(int quality)
        {
            using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, quality))
                return data.ToArray();
        }

        public void Dispose()
        {
            bitmap.Dispose();
        }

        IEditableImage Draw(int width, int height, SKColorFilter filter, SKRect source)
        {
            var result = new SKBitmap(width, height);
            using (filter)
            using (var paint = new SKPaint { ColorFilter = filter })
            using (var canvas = new SKCanvas(result))
                canvas.DrawBitmap(bitmap, source, new SKRect(0, 0, width, height), paint);
            return Replace(result);
        }

        IEditableImage Replace(SKBitmap result)
        {
            bitmap.Dispose();
            bitmap = result;
            return this;
        }
    }
}
