/*
 * Hosts the Xamarin.Forms app as its single Android activity. OnCreate stores itself in Current,
 * installs crash handlers that write Fatal.log, and in debug builds shows the previous crash log.
 * It then initializes the plugins and Forms, subscribes to send-task messages and loads App.
 * StartRegistrationIntentService handles push setup: it checks Play Services, creates the
 * notification channel and resends the stored token to the server. Notification taps that reach a
 * running activity come through OnNewIntent into ProcessBundle, which acts on the "custom" extra.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using FormsPlugin.Iconize;
using FormsPlugin.Iconize.Droid;
using ImageCircle.Forms.Plugin.Droid;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using Plugin.Iconize;
using Plugin.Iconize.Fonts;
using Plugin.Permissions;
using Plugin.VersionTracking;
using LorbeRo.Messages.SendTask;
using LorbeRo.Models;
using LorbeRo.TaskRunners;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace LorbeRo.Droid
{
    [Activity(Label = "LorbeRo", Icon = "@drawable/icon", Theme = "@style/MyTheme",
        ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM
            .ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Log tag used for the Play Services availability messages.
        /// </summary>
        static readonly string TAG = "MainActivity";
        /// <summary>
        /// Channel ID registered by CreateNotificationChannel; notifications posted to this channel
        /// appear under it.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";

        /// <summary>
        /// Key under which SaveToken and GetToken store the push token in SecureStorage.
        /// </summary>
        public static string KeyCurrentToken = "current_token";

        public StringBuilder dbgBuilder;
        public TextWriter dbgWriter;
        public System.Diagnostics.TraceListener dbgListener;

        /// <summary>
        /// Set to the newest instance in OnCreate, so static and non-activity code can reach the
        /// activity.
        /// </summary>
        public static MainActivity Current { get; set; }

        /// <summary>
        /// Starts the SecureStorage write and returns without waiting for it to finish.
        /// </summary>
        public static void SaveToken(string value)
        {
            SecureStorage.SetAsync(KeyCurrentToken, value);
        }

        /// <summary>
        /// Blocks the calling thread until the async read completes. It returns null when nothing
        /// is stored under the key.
        /// </summary>
        public static string GetToken()
        {
            return SecureStorage.GetAsync(KeyCurrentToken).Result;
        }

        /// <summary>
        /// Returns whether Play Services is available. Only when it is does the method create the
        /// channel and resend a stored token; an empty or missing token is only logged.
        /// </summary>
        public bool StartRegistrationIntentService()
        {
            App.Dbg("StartRegistrationIntentService", true);

            bool isPlayServicesAvailable = IsPlayServicesAvailable();
            App.Dbg($"IsPlayServicesAvailable = {isPlayServicesAvailable}", true);

            if (isPlayServicesAvailable == true)
            {
                //Create a notification channel if on API 26+
                CreateNotificationChannel();
                string currentToken = GetToken();
                if (!string.IsNullOrEmpty(currentToken))
                {
                    App.Dbg("currentToken = " + currentToken, true);
                    Droid.Push.MyFirebaseMessagingService.SendRegistrationToAppServer(currentToken);
                }
                else
                {
                    App.Dbg("currentToken is null !", true);
                }
            }

            return isPlayServicesAvailable;
        }


        protected override void OnCreate(Bundle bundle)
        {
            Current = this;

            // These layouts must be set before base.OnCreate so the Forms activity inflates its
            // tab bar and toolbar from them.
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            // The handlers are registered early, so crashes during the remaining setup are still
            // written to Fatal.log.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            // Shows the log left by the previous crash, if any; the call exists only in DEBUG
            // builds.
            DisplayCrashReport();
            CrossVersionTracking.Current.Track();

            // The lambda is evaluated each time a dialog needs an activity, so it follows the
            // current Forms context.
            UserDialogs.Init(() => (Activity)Forms.Context);
            Forms.Init(this, bundle);
            IconControls.Init(0, 0);
            Iconize.With(new FontAwesomeModule()).With(new MaterialModule());

            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            global::Xamarin.Essentials.Platform.Init(this, bundle);
            ImageCircleRenderer.Init();

            // Keeps the display on while this window is visible.
            this.Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);

            App.Dbg("MainActivity OnCreate", true);

            // The returned task is not awaited; both subscriptions are registered synchronously
            // before LoadApplication runs.
            SubscribeToMyMessages();


            LoadApplication(new App());
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // Wraps the exception with a label that names its source, so the log shows which
            // handler caught it.
            LogUnhandledException(new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception));
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // If ExceptionObject is not an Exception, the wrapper's inner exception is null.
            LogUnhandledException(new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception));
        }

        /// <summary>
        /// Replaces Fatal.log with the latest exception and its time, so only the most recent crash
        /// is kept. It also writes the text to the Android error log. Every failure is swallowed
        /// because this runs inside crash handlers.
        /// </summary>
        internal static void LogUnhandledException(Exception exception)
        {
            try
            {
                string errorFilePath = Path.Combine(System.Environment
                    .GetFolderPath(System.Environment.SpecialFolder.Personal),
                    "Fatal.log");

                var errorMessage = string.Format("Time: {0}\r\nError: Unhandled Exception\r\n{1}",
                    DateTime.Now, exception.ToString());

                File.WriteAllText(errorFilePath, errorMessage);
                Log.Error("Crash Report", errorMessage);
            }
            catch
            {
                // just suppress any error logging exceptions
            }
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed from non-DEBUG
        /// builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void DisplayCrashReport()
        {
            string errorFilePath = Path.Combine(System.Environment
                .GetFolderPath(System.Environment.SpecialFolder.Personal),
                "Fatal.log");

            // With no crash log there is nothing to show.
            if (!File.Exists(errorFilePath))
            {
                return;
            }

            var errorText = File.ReadAllText(errorFilePath);
            new Android.App.AlertDialog.Builder(this)
                .SetPositiveButton("Clear",
                    (sender, args) =>
                    {
                        // Clear deletes the log; Close leaves it, so the same report appears again
                        // on the next launch.
                        File.Delete(errorFilePath);
                    })
                .SetNegativeButton("Close",
                    (sender, args) =>
                    {
                        // User pressed Close.
                    })
                .SetMessage(errorText)
                .SetTitle("Crash Report")
                .Show();
        }

        /// <summary>
        /// Has three outcomes. Success returns true. A user-resolvable error logs its description
        /// and returns false. Any other error also finishes the activity, then falls through to the
        /// same "not available" logging and returns false.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            string msg = "";
            var googleApiAvailability = GoogleApiAvailability.Instance;
            int resultCode = googleApiAvailability.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (googleApiAvailability.IsUserResolvableError(resultCode))
                    Log.Info(TAG, googleApiAvailability.GetErrorString(resultCode));
                else
                {
                    msg = "Sorry, this device is not supported";
                    Log.Info(TAG, msg);
                    App.Dbg(msg, true);
                    Finish();
                }

                msg = "Google Play Services is !!! NOT !!! available.";
                Log.Info(TAG, msg);
                App.Dbg(msg, true);
                return false;
            }
            else
            {
                msg = "Google Play Services is available.";
                Log.Info(TAG, msg);
                App.Dbg(msg, true);
                return true;
            }
        }

        /// <summary>
        /// Forwards permission results to both Xamarin.Essentials and the Permissions plugin, so
        /// requests made through either one complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Logs every extra, but acts only on the "custom" key. Its value is parsed as JSON into a
        /// PushCustom and handed to PushProcessor. A null bundle is ignored. A parse or processing
        /// failure is printed, and the loop continues with the remaining keys.
        /// </summary>
        public static void ProcessBundle(Bundle bundle)
        {
            if (bundle == null)
                return;

            App.Dbg("Extras:", true);
            foreach (var key in bundle.KeySet())
            {
                var val = bundle.Get(key);
                App.Dbg($"{key} = {val}", true);

                if (key == "custom")
                {
                    try
                    {
                        var customPush = JsonConvert.DeserializeObject<PushCustom>(val.ToString());
                        PushProcessor.ProcessPushCustomClick(customPush);
                    }
                    catch (Exception exc)
                    {
                        Console.WriteLine(exc);
                    }
                }
            }
        }

        /// <summary>
        /// With the SingleTop launch mode, an intent aimed at this activity while it is on top
        /// arrives here instead of creating a new instance. Intents without extras are ignored.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            if (intent == null)
                return;

            App.Dbg("MainActivity OnNewIntent", true);

            if (intent.Extras == null)
                return;

            ProcessBundle(intent.Extras);
        }

        public async Task SubscribeToMyMessages()
        {
            // The subscriber is this instance. A start message runs SendTaskRunner for the
            // message's DocTaskId.
            MessagingCenter.Subscribe<StartSendTaskMessage>(this, "StartSendTaskMessage", async (message) =>
            {
                await SendTaskRunner.SendTask(message.DocTaskId);
            });

            MessagingCenter.Subscribe<StopSendTaskMessage>(this, "StopSendTaskMessage", (message) =>
            {
                // A stop message stops SendTaskService through an explicit intent for that service
                // type.
                Intent intent = new Intent(this, typeof(LorbeRo.Droid.Services.SendTaskService));
                this.StopService(intent);
            });
        }

        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                //Notification channels are new in API 26 (and not a part of the support library). There is no need to create a notification channel on older versions of Android.
                return;
            }

            // Creating a channel again with the same ID does not add a duplicate, so this may run
            // on every registration.
            var channel = new NotificationChannel(CHANNEL_ID, "FCM Notifications", NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
