/*
 * Shows an image given either a file path or raw bytes.
 */
namespace TaltaRex.Services
{
	public interface IImageViewer
	{
		void ShowImage(string imgPath);
		void ShowImage(byte[] bytes);
	}
}
