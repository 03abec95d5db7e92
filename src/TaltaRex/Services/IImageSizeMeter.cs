/*
 * Measures image size from a file or from bytes, derives Cln and sign bytes, and rotates an image
 * by degrees asynchronously.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TaltaRex.Services
{
	public interface IImageSizeMeter
	{
		Size GetImageSizeFromFile(string fileName);
		Size GetImageSizeFromBytes(byte[] bytes);

		byte[] GetClnBytes(byte[] bytes, int reqWidth, int reqHeigth);
		byte[] GetSignBytes(byte[] bytes);
		Task<byte[]> RotateImage(byte[] bytes, int degrees);
	}
	
}
