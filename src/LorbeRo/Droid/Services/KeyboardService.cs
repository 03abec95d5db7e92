/*
 * Hides the Android soft keyboard for the shared code, which reaches it through the dependency
 * service.
 */
using Android.Content;
using Android.Views.InputMethods;
using LorbeRo.Droid.Services;
using LorbeRo.Services;

[assembly: Xamarin.Forms.Dependency(typeof(KeyboardService))]

namespace LorbeRo.Droid.Services
{
    public class KeyboardService : IKeyboardService
    {
        public void HideKeyboard()
        {
            var activity = MainActivity.Current;
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            // It passes the window token of the current activity's decor view, so the keyboard
            // closes whichever view in that window has focus.
            inputMethodManager.HideSoftInputFromWindow(activity.Window.DecorView.WindowToken, HideSoftInputFlags.None);
        }
    }
}
