// Stands in for Mono.Android's Android.App: the application, activities with their lifecycle, services, notifications and dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Stubs;
using Stubs.Headless;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label, Icon, Theme;
        public bool MainLauncher, NoHistory;
        public ConfigChanges ConfigurationChanges;
        public ScreenOrientation ScreenOrientation;
        public LaunchMode LaunchMode;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }

        internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        protected Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        /// <summary>The app's [Application] object, set before its OnCreate.</summary>
        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Add(callback);
    }

    public class Activity : Context
    {
        internal bool Started, Resumed;

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();

        internal ActivityAttribute Attribute => (ActivityAttribute)GetType().GetCustomAttributes(typeof(ActivityAttribute), true).FirstOrDefault() ?? new ActivityAttribute();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public void RunOnUiThread(Action action) => MainLoop.Post(action);

        public void Finish() => MainLoop.Post(() => AndroidHost.Finish(this));

        public void FinishAffinity() => MainLoop.Post(() => { foreach (var a in AndroidHost.Stack.ToArray().Reverse()) AndroidHost.Finish(a); });

        /// <summary>
        /// This stub ignores nonRoot and always returns true. On Android, when nonRoot is false,
        /// the task moves only if this activity is the task's root, and otherwise the call returns
        /// false.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            MainLoop.Post(AndroidHost.ToBack);
            return true;
        }

        static void Each(Action<Application.IActivityLifecycleCallbacks> call)
        {
            foreach (var c in ((Application)Application.Context).Callbacks) call(c);
        }

        internal void PerformCreate(Bundle bundle) { OnCreate(bundle); Each(c => c.OnActivityCreated(this, bundle)); }
        internal void PerformStart(bool restart)
        {
            if (restart) OnRestart();
            OnStart(); Started = true; Each(c => c.OnActivityStarted(this));
        }
        internal void PerformResume() { OnResume(); Resumed = true; Each(c => c.OnActivityResumed(this)); }
        internal void PerformPause() { if (!Resumed) return; OnPause(); Resumed = false; Each(c => c.OnActivityPaused(this)); }
        internal void PerformStop() { if (!Started) return; OnStop(); Started = false; Each(c => c.OnActivityStopped(this)); }
        internal void PerformDestroy() { OnDestroy(); Each(c => c.OnActivityDestroyed(this)); }
        internal void PerformNewIntent(Intent intent) { PerformPause(); OnNewIntent(intent); PerformResume(); }
    }

    public abstract class Service : Context { }

    public enum NotificationImportance { Default = 3, Max = 5 }

    public enum NotificationVisibility { Public = 1 }

    [Flags]
    public enum NotificationDefaults { All = -1 }

    public class NotificationChannel
    {
        /// <summary>
        /// The importance is dropped in this stub, while Android keeps it on the channel and uses
        /// it to decide how that channel's notifications interrupt.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; }
        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool AllowBubbles { get; private set; }
        public void SetAllowBubbles(bool allow) => AllowBubbles = allow;
    }

    /// <summary>A built notification; the phone's console shows its title and text.</summary>
    public class Notification
    {
        public int Id { get; internal set; }
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    public class NotificationManager
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // Here a channel whose id is already registered is ignored entirely, whereas Android
            // updates the existing channel's name and description.
            lock (channels)
                if (!channels.ContainsKey(channel.Id))
                    channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            lock (channels)
                if (!channels.ContainsKey(notification.ChannelId))
                {
                    Android.Util.Log.Error("NotificationService", $"No Channel found for id={id} channel={notification.ChannelId}");
                    return;
                }
            notification.Id = id;
            AndroidHost.Show(notification);
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000 }

    public class PendingIntent
    {
        readonly Context context;
        readonly Intent intent;

        PendingIntent(Context context, Intent intent) { this.context = context; this.intent = intent; }

        /// <summary>
        /// The requestCode and flags are ignored here. On Android they decide whether an existing
        /// PendingIntent is reused or updated, and from Android 12 leaving out both FLAG_IMMUTABLE
        /// and FLAG_MUTABLE throws.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);

        internal void Send() => context.StartActivity(intent);
    }

    public class AlertDialog
    {
        public class Builder
        {
            string title, message, positive, negative;
            EventHandler<DialogClickEventArgs> onPositive, onNegative;

            public Builder(Context context) { }

            public Builder SetTitle(string text) { title = text; return this; }
            public Builder SetMessage(string text) { message = text; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { positive = text; onPositive = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { negative = text; onNegative = handler; return this; }

            /// <summary>Asks on the phone's console (a Forms alert on the current page) and runs the chosen button's handler.</summary>
            public AlertDialog Show()
            {
                var dialog = new AlertDialog();
                MainLoop.Post(async () =>
                {
                    var yes = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, positive, negative);
                    (yes ? onPositive : onNegative)?.Invoke(dialog, new DialogClickEventArgs());
                });
                return dialog;
            }
        }
    }
}
