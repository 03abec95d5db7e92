using LorbeRo.Droid.Services;
using TaltaRex.Services;

[assembly: Xamarin.Forms.Dependency(typeof(CloseApplication))]

namespace LorbeRo.Droid.Services
{
    public class CloseApplication : ICloseApplication
    {
        /// <summary>
        /// Finishes every activity of the app; the process stays.
        /// </summary>
        public void closeApplication()
        {
            MainActivity.Current.FinishAffinity();
        }

        public void minimizeApp()
        {
            MainActivity.Current.MoveTaskToBack(true);
        }
    }
}
