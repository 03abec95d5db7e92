/*
 * Acts as the launcher activity shown at startup. On creation it passes any intent extras to
 * MainApplication.Current and logs them. On resume it runs a short background delay and then
 * starts MainActivity. NoHistory keeps this activity off the back stack once the user leaves it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using LorbeRo.Droid;
using Application = Android.App.Application;

namespace TaltaRex.Droid
{
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        static readonly string TAG = "X:" + typeof(SplashActivity).Name;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            LorbeRo.App.Dbg("Splash OnCreate");

            // The extras are stored only when they exist and the application instance is set.
            // Otherwise they are dropped without notice.
            if (this.Intent.Extras != null)
            {
                LorbeRo.App.Dbg("this.Intent.Extras");
                if (MainApplication.Current != null)
                {
                    LorbeRo.App.Dbg("MainApplication.Current != null");
                    MainApplication.Current.OnCreateBundle = this.Intent.Extras;
                    LorbeRo.App.Dbg("Extras:");
                    foreach (var key in this.Intent.Extras.KeySet())
                    {
                        var value = this.Intent.Extras.Get(key);
                        LorbeRo.App.Dbg($"{key} = {value}");
                    }
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();


            // The 200 ms wait runs on a thread-pool thread, so the UI thread is not blocked.
            var task = new System.Threading.Tasks.Task(() =>
            {
                Log.Debug(TAG, "Performing some startup work that takes a bit of time.");
                System.Threading.Tasks.Task.Delay(200).Wait();
                Log.Debug(TAG, "Working in the background - important stuff.");
            });

            // The scheduler is captured here on the UI thread, so StartActivity runs back on the
            // main thread.
            task.ContinueWith(t =>
            {
                Log.Debug(TAG, "Work is finished - start MainActivity.");
                StartActivity(new Intent(Application.Context, typeof(MainActivity)));
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());

            // The Task constructor creates an unstarted task, so nothing runs and the continuation
            // never fires until Start is called.
            task.Start();
        }
    }
}
