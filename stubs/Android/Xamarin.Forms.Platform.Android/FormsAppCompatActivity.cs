// Stands in for Xamarin.Forms.Platform.Android: Forms.Init, FormsAppCompatActivity, PlatformEffect and Color.ToAndroid, on the headless Forms host.
using Android.App;
using Android.Content;
using Android.OS;
using Stubs;
using Stubs.Headless;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity that called Init.</summary>
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            HeadlessForms.Init();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            HeadlessForms.LoadApplication(application);
            AndroidHost.AppLoaded();
        }

        /// <summary>The app sleeps while its activity is in the background and resumes when it comes back.</summary>
        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            application?.SendResume();
        }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View> { }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((int)(self.A * 255) << 24 | (int)(self.R * 255) << 16 | (int)(self.G * 255) << 8 | (int)(self.B * 255));
    }
}
