/*
 * Puts plain text on the Android clipboard for the shared code, which reaches it through the
 * dependency service named in the assembly attribute.
 */
using Android.Content;
using LorbeRo.Droid.Services;
using LorbeRo.Services;

[assembly: Xamarin.Forms.Dependency(typeof(ClipboardService))]

namespace LorbeRo.Droid.Services
{
    public class ClipboardService : IClipboardService
    {
        public void CopyToClipboard(string text)
        {
            var clipboardManager = (ClipboardManager)Android.App.Application.Context.GetSystemService(Context.ClipboardService);
            clipboardManager.PrimaryClip = ClipData.NewPlainText("text", text);
        }
    }
}
