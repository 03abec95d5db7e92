/*
 * Captures the whole screen or a single visual element as image bytes, asynchronously.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TaltaRex.Services
{
public interface IScreenshotManager
    {
        Task<byte[]> CaptureAsync();
        Task<byte[]> CaptureElementAsync(VisualElement element);
    }
}
