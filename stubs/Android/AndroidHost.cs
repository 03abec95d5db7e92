// Stands in for the Android system that runs the installed app: its process start, the activity task, FCM delivery and the notification shade.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Firebase.Messaging;
using Stubs.Headless;

namespace Stubs
{
    public static class AndroidHost
    {
        static Application application;
        static object process;
        static FirebaseMessagingService messaging;
        static readonly List<Notification> shown = new List<Notification>();

        /// <summary>The app's task: its activities, the top one last.</summary>
        internal static readonly List<Activity> Stack = new List<Activity>();

        public static IReadOnlyList<Activity> Activities => Stack;

        /// <summary>The notifications in the shade, the latest last.</summary>
        public static IReadOnlyList<Notification> Notifications { get { lock (shown) return shown.ToList(); } }

        /// <summary>
        /// A tap on the app's icon. The first one starts the app's process: its [Application] class (OnCreate) and its
        /// messaging service; then the MainLauncher activity starts. When the app's task is in the background it comes back instead.
        /// The process lives as long as the phone's main loop: after the phone was off, the app starts afresh.
        /// </summary>
        public static void Start() => MainLoop.Post(() =>
        {
            if (process != MainLoop.Queue)
            {
                process = MainLoop.Queue;
                Stack.Clear();
                lock (shown) shown.Clear();
                // Mono on Android answers SpecialFolder.Personal with the app's files folder.
                System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Phone.Dir("files"));
                var types = Phone.AppAssembly.GetTypes();
                var type = types.Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                application = (Application)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                Application.Context = application;
                application.OnCreate();
                var service = types.FirstOrDefault(t => t.IsSubclassOf(typeof(FirebaseMessagingService)));
                messaging = service == null ? null : (FirebaseMessagingService)Activator.CreateInstance(service);
            }
            var top = Stack.LastOrDefault();
            if (top == null)
                application.StartActivity(application.PackageManager.GetLaunchIntentForPackage(application.PackageName));
            else if (!top.Started)
            {
                top.PerformStart(true);
                top.PerformResume();
            }
        });

        /// <summary>An FCM message to the app's messaging service, on a worker thread as FCM delivers it; the task ends when the service has handled it.</summary>
        public static Task DeliverPush(string title, string body, IDictionary<string, string> data) => Task.Run(() =>
            messaging.OnMessageReceived(new RemoteMessage(data ?? new Dictionary<string, string>(),
                title == null && body == null ? null : new RemoteMessage.Notification(title, body))));

        /// <summary>Taps the latest notification: its intent goes to the app (an auto-cancel one leaves the shade). False when the shade is empty.</summary>
        public static bool TapLastNotification()
        {
            Notification last;
            lock (shown)
            {
                last = shown.LastOrDefault();
                if (last == null)
                    return false;
                if (last.AutoCancel)
                    shown.Remove(last);
            }
            last.ContentIntent?.Send();
            return true;
        }

        internal static void Show(Notification notification)
        {
            lock (shown)
            {
                shown.RemoveAll(n => n.Id == notification.Id);
                shown.Add(notification);
            }
            Phone.Print($"[notification] {notification.Title}: {notification.Text}");
        }

        /// <summary>FCM issues the app's token once, at its first start on this phone, when the app is up.</summary>
        internal static void AppLoaded()
        {
            var file = Path.Combine(Phone.Dir("fcm"), "token");
            if (messaging == null || File.Exists(file))
                return;
            var token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            File.WriteAllText(file, token);
            Task.Run(() => messaging.OnNewToken(token));
        }

        /// <summary>Starts an activity of the app as Android does: a SingleTop activity on top gets the intent; else a new one comes on top, and the one below stops (a NoHistory one finishes).</summary>
        internal static void Launch(Intent intent)
        {
            var top = Stack.LastOrDefault();
            if (top != null && top.GetType() == intent.Component && top.Attribute.LaunchMode == Android.Content.PM.LaunchMode.SingleTop)
            {
                if (!top.Started)
                    top.PerformStart(true);
                top.PerformNewIntent(intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            top?.PerformPause();
            Stack.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart(false);
            activity.PerformResume();
            if (top == null)
                return;
            top.PerformStop();
            if (top.Attribute.NoHistory)
                Finish(top);
        }

        internal static void Finish(Activity activity)
        {
            if (!Stack.Contains(activity))
                return;
            var wasTop = Stack.Last() == activity;
            activity.PerformPause();
            Stack.Remove(activity);
            var next = Stack.LastOrDefault();
            if (wasTop && next != null)
            {
                next.PerformStart(true);
                next.PerformResume();
            }
            activity.PerformStop();
            activity.PerformDestroy();
        }

        internal static void ToBack()
        {
            foreach (var activity in Stack)
            {
                activity.PerformPause();
                activity.PerformStop();
            }
        }
    }
}
