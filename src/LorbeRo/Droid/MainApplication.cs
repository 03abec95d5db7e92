using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;
using LorbeRo.Droid;
using LorbeRo.Droid.Push;
using Xamarin.Forms;

[assembly: Dependency(typeof(ImageViewerImpl))]
[assembly: Dependency(typeof(ImageSizeMeter))]
[assembly: Dependency(typeof(StartupPushProcessor))]

namespace LorbeRo.Droid
{
    /// <summary>
    /// Keeps the current activity and the app's active and foreground state from the activity
    /// lifecycle, and the extras of a push the app was started with.
    /// </summary>
    [Application]
    public class MainApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
    {
        public static MainApplication Current { get; private set; }

        /// <summary>
        /// Set by SplashActivity from its launch intent; read once after login.
        /// </summary>
        public Bundle OnCreateBundle { get; set; }

        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Current = this;
            RegisterActivityLifecycleCallbacks(this);
        }

        /// <summary>
        /// Hands the startup extras to MainActivity on the UI thread, once.
        /// </summary>
        public void ProcessStartupBundle()
        {
            var bundle = OnCreateBundle;
            OnCreateBundle = null;

            if (bundle == null || MainActivity.Current == null)
                return;

            MainActivity.Current.RunOnUiThread(() => MainActivity.ProcessBundle(bundle));
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = activity;
            GlobalSettings.ActivitiesCount++;
        }

        public void OnActivityDestroyed(Activity activity)
        {
            GlobalSettings.ActivitiesCount--;
        }

        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
            GlobalSettings.StartedActivitiesCount++;
        }

        public void OnActivityStopped(Activity activity)
        {
            GlobalSettings.StartedActivitiesCount--;
        }

        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }
    }
}
