/*
 * Measures, rescales, crops, grays and rotates images on Android with BitmapFactory and Bitmap,
 * returning either a Size or JPEG bytes. The size queries decode only the image bounds.
 * GetSignBytes and GetClnBytes decode the input into a Bitmap, derive new bitmaps from it and hand
 * the last one to GetBytesFromBitmap; GetClnBytes also routes its crop through
 * GetBlackAndWhite8BitBitmap. Both recycle their bitmaps after compressing, so none of them may be
 * touched afterwards.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using TaltaRex.Services;
using TaltaRex.Addins;
using Android.Graphics;
using static Android.Graphics.Bitmap;

namespace LorbeRo.Droid
{
    /// <summary>
    /// Implements <see cref="IImageSizeMeter"/> for Android.
    /// </summary>
    public class ImageSizeMeter : IImageSizeMeter
    {
        /// <summary>
        /// Returs a size of an image file.
        /// </summary>
        /// <param name="fileName">An image file name.</param>
        public Size GetImageSizeFromFile(string fileName)
        {
            // With InJustDecodeBounds set, DecodeFile fills only OutWidth and OutHeight and
            // allocates no pixels; if decoding fails Android reports -1 for both, giving a Size of
            // (-1, -1).
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(fileName, options);
            return new Size(options.OutWidth, options.OutHeight);
        }

        /// <summary>
        /// Returns a size of an image.
        /// </summary>
        /// <param name="bytes">An image represented by an array of bytes.</param>
		public Size GetImageSizeFromBytes(byte[] bytes)
		{
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);
			return new Size(options.OutWidth, options.OutHeight);
		}

        public byte[] GetSignBytes(byte[] bytes)
        {
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            var bmp = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);

            if (bmp == null)
            {
                bmp = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);
            }

            // Input that BitmapFactory cannot decode ends here with an exception.
            if (bmp == null)
            {
                throw new Exception("Cannot get Bitmap from bytes");
            }

            int bitmapWidth = bmp.Width;
            int bitmapHeight = bmp.Height;

            Size origSize = new Size(bitmapWidth, bitmapHeight);
            App.Dbg($"origSize = {origSize.Width} : {origSize.Height}");

            // The original size and this length go to SizeHelper.Resize; its Width and Height are
            // cast to int below, dropping any fraction.
            int reqLength = 800;
            Size newSize = SizeHelper.Resize(origSize, reqLength);

            App.Dbg($"newSize = {newSize.Width} : {newSize.Height}");
            // Passing false for filter scales by nearest-neighbour sampling rather than bilinear
            // filtering.
            Bitmap newImage = Bitmap.CreateScaledBitmap(bmp, (int)newSize.Width, (int)newSize.Height, false);
            var newBytes = GetBytesFromBitmap(newImage, CompressFormat.Jpeg, 100);
            // The native bitmaps are freed at once, not left to the collector.
            bmp.Recycle();
            newImage.Recycle();

            return newBytes;
        }

		public byte[] GetClnBytes(byte[] bytes, int reqWidth, int reqHeigth)
        {
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            var bmp = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);

            if (bmp == null)
            {
                bmp = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);
            }

            if (bmp == null)
            {
                throw new Exception("Cannot get Bitmap from bytes");
            }

            int bitmapWidth = bmp.Width;
            int bitmapHeight = bmp.Height;
            // Only portrait or square images pass; a landscape image throws with its actual width
            // and height in the message.
            if (bitmapWidth > bitmapHeight)
                throw new Exception($"Фото должно быть в портретном режиме ! ({bitmapWidth}:{bitmapHeight})");

            // The width is forced to reqWidth and the height scaled by the same factor, rounded
            // half up: 1200x1600 with reqWidth 600 gives ratio 1.3333, 600*1.3333+0.5 = 800.5,
            // truncated to 800.
            int newWidth = reqWidth;
            double ratio = (double)bitmapHeight / (double)bitmapWidth;
            int newHeight = (int)Math.Truncate(((double)reqWidth) * ratio + 0.5);

            Bitmap scaledImage = Bitmap.CreateScaledBitmap(bmp, newWidth, newHeight, false);
            // Centres the crop vertically: newHeight 800 and reqHeigth 600 give cropTop 100,
            // keeping rows 100 to 699; a reqHeigth above newHeight makes cropTop negative, which
            // CreateBitmap rejects with an exception.
            int cropTop = (newHeight - reqHeigth) / 2;

            Bitmap newImage = Bitmap.CreateBitmap(scaledImage, 0, cropTop, reqWidth, reqHeigth);
            Bitmap final = GetBlackAndWhite8BitBitmap(newImage);
            var newBytes = GetBytesFromBitmap(final, CompressFormat.Jpeg, 100);
            // The native bitmaps are freed at once, not left to the collector.
            bmp.Recycle();
            scaledImage.Recycle();
            newImage.Recycle();
            final.Recycle();
            return newBytes;
        }

        /// <summary>
        /// Draws src onto a new Rgb565 bitmap through a colour matrix with saturation 0, so every
        /// pixel becomes grey and alpha is not kept; the caller owns the returned bitmap and must
        /// recycle it, as GetClnBytes does.
        /// </summary>
        public Bitmap GetBlackAndWhite8BitBitmap(Bitmap src)
        {
            Bitmap bmpMonochrome = Bitmap.CreateBitmap(src.Width, src.Height, Bitmap.Config.Rgb565);
            Canvas canvas = new Canvas(bmpMonochrome);
            ColorMatrix colorMatrix = new ColorMatrix();
            colorMatrix.SetSaturation(0);
            Paint paint = new Paint();
            paint.SetColorFilter(new ColorMatrixColorFilter(colorMatrix));
            canvas.DrawBitmap(src, 0, 0, paint);
            return bmpMonochrome;
        }

        /// <summary>
        /// Rotates an image and returns a new image represented in an array of bytes.
        /// </summary>
        /// <param name="bytes">An original image.</param>
        /// <param name="degrees">Angle to rotate.</param>
		public async Task<byte[]> RotateImage(byte[] bytes, int degrees)
		{
            var src = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
            var dest = RotateBitmap(src, (float)degrees);
            return GetBytesFromBitmap(dest, CompressFormat.Jpeg, 100);
		}

		public static Bitmap RotateBitmap(Bitmap source, float angle)
        {
            Matrix matrix = new Matrix();
            matrix.PostRotate(angle);
            // With a rotation matrix the new bitmap takes the rotated bounds, so 90 degrees on
            // 400x300 yields 300x400; true enables filtering for smoother edges.
            return Bitmap.CreateBitmap(source, 0, 0, source.Width, source.Height, matrix, true);
        }

        public byte[] GetBytesFromBitmap(Bitmap bmp, CompressFormat format, int quality)
        {
            using (var stream = new MemoryStream())
            {
                // Quality 100 is the highest JPEG setting; the stream's contents are copied out
                // before it is disposed.
                bmp.Compress(format, quality, stream);
                return stream.ToArray();
            }
        }

		static double RadiansToDegrees(double angle)
		{
			return angle * (180.0 / Math.PI);
		}

		/// <summary>
		/// Converts degrees to radians, for example 90 becomes π/2, the inverse of RadiansToDegrees
		/// above.
		/// </summary>
		static double DegreesToRadians(double angle)
		{
			return Math.PI * angle / 180.0;
		}
    }
}
