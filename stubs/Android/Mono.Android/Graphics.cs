// Stands in for Mono.Android's Android.Graphics (Bitmap, BitmapFactory, Canvas, Paint, ColorMatrix, Matrix, Color), doing the image work with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { Argb = argb; }
        public int Argb { get; }
    }

    public class Bitmap
    {
        internal readonly SKBitmap Sk;

        internal Bitmap(SKBitmap sk) { Sk = sk; }

        public int Width => Sk.Width;
        public int Height => Sk.Height;

        public void Recycle() => Sk.Dispose();

        public class Config
        {
            internal readonly SKColorType Type;
            Config(SKColorType type) { Type = type; }
            public static readonly Config Rgb565 = new Config(SKColorType.Rgb565);
        }

        public class CompressFormat
        {
            internal readonly SKEncodedImageFormat Format;
            CompressFormat(SKEncodedImageFormat format) { Format = format; }
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
        }

        public static Bitmap CreateBitmap(int width, int height, Config config) =>
            new Bitmap(new SKBitmap(new SKImageInfo(width, height, config.Type, config.Type == SKColorType.Rgb565 ? SKAlphaType.Opaque : SKAlphaType.Premul)));

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height) =>
            CreateBitmap(source, x, y, width, height, null, false);

        /// <summary>The part (x, y, width, height) of the source, transformed by the matrix into a bitmap that fits its bounds.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
                throw new ArgumentException($"x + width must be <= bitmap.width() and y + height must be <= bitmap.height() ({x}, {y}, {width}, {height} of {source.Width}x{source.Height})");
            var matrix = m?.Sk ?? SKMatrix.Identity;
            var bounds = matrix.MapRect(new SKRect(0, 0, width, height));
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), source.Sk.ColorType, source.Sk.AlphaType);
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint { FilterQuality = filter ? SKFilterQuality.Low : SKFilterQuality.None })
            {
                canvas.Clear();
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(ref matrix);
                canvas.DrawBitmap(source.Sk, SKRect.Create(x, y, width, height), SKRect.Create(0, 0, width, height), paint);
            }
            return new Bitmap(result);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight, src.Sk.ColorType, src.Sk.AlphaType), filter ? SKFilterQuality.Low : SKFilterQuality.None));

        /// <summary>
        /// This stub applies no range check to quality, whereas Android throws
        /// IllegalArgumentException when quality is outside 0 to 100.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream) => Sk.Encode(stream, format.Format, quality);
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>Null when the data is not an image; with InJustDecodeBounds only the size is read into the options.</summary>
        static Bitmap Decode(Func<Stream> open, Options opts)
        {
            using (var stream = open())
            using (var codec = stream == null ? null : SKCodec.Create(stream))
            {
                if (codec == null)
                {
                    if (opts != null) opts.OutWidth = opts.OutHeight = -1;
                    return null;
                }
                if (opts != null)
                {
                    opts.OutWidth = codec.Info.Width;
                    opts.OutHeight = codec.Info.Height;
                    if (opts.InJustDecodeBounds)
                        return null;
                }
                var sk = SKBitmap.Decode(codec);
                return sk == null ? null : new Bitmap(sk);
            }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts) =>
            Decode(() => new MemoryStream(data, offset, length), opts);

        public static Bitmap DecodeFile(string pathName, Options opts) =>
            Decode(() => File.Exists(pathName) ? File.OpenRead(pathName) : null, opts);

        /// <summary>
        /// The res argument is ignored, and a missing id throws NotFoundException here, whereas
        /// Android's decodeResource catches the failure to open the resource and returns null.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) =>
            Decode(() => Android.Content.Res.Resources.Open(id), null);
    }

    public class Matrix
    {
        internal SKMatrix Sk = SKMatrix.Identity;

        public bool PostRotate(float degrees)
        {
            Sk = Sk.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }
    }

    public class ColorMatrix
    {
        internal readonly float[] Values = { 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0 };

        /// <summary>0 maps each colour to its grey level (weights 0.213, 0.715, 0.072), 1 leaves it.</summary>
        public void SetSaturation(float sat)
        {
            float inv = 1 - sat, r = 0.213f * inv, g = 0.715f * inv, b = 0.072f * inv;
            float[] rows = { r + sat, g, b, r, g + sat, b, r, g, b + sat };
            for (int i = 0; i < 3; i++)
                Array.Copy(rows, i * 3, Values, i * 5, 3);
        }
    }

    public class ColorFilter
    {
        internal SKColorFilter Sk;
    }

    public class ColorMatrixColorFilter : ColorFilter
    {
        public ColorMatrixColorFilter(ColorMatrix matrix) { Sk = SKColorFilter.CreateColorMatrix(matrix.Values); }
    }

    public class Paint
    {
        internal ColorFilter Filter;

        public ColorFilter SetColorFilter(ColorFilter filter) => Filter = filter;
    }

    public class Canvas
    {
        readonly Bitmap bitmap;

        public Canvas(Bitmap bitmap) { this.bitmap = bitmap; }

        public void DrawBitmap(Bitmap bmp, float left, float top, Paint paint)
        {
            using (var canvas = new SKCanvas(bitmap.Sk))
            using (var sk = new SKPaint { ColorFilter = paint?.Filter?.Sk })
                canvas.DrawBitmap(bmp.Sk, left, top, sk);
        }
    }
}
