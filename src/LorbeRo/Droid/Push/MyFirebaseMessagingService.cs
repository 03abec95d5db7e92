/*
 * Handles Firebase messages for the Android app. A new token goes to MainActivity.SaveToken and
 * then to the server through the IAisService resolved from FreshIOC, but only once a login result
 * exists. Each incoming message gets its title and body from the notification payload or else from
 * the data keys, and its optional JSON in key "my" becomes a PushCustom. Everything then goes to
 * PushProcessor.ProcessPush together with the app active and foreground flags, and
 * SendNotification is passed as the display callback. SendNotification posts a notification whose
 * tap opens the app with the custom string as the "custom" extra.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using Android.Graphics;


using Android.OS;

using Android.Util;
using Firebase.Messaging;
using FreshMvvm;
using TaltaRex;
using Newtonsoft.Json;
using LorbeRo.Models;
using LorbeRo.Services;

namespace LorbeRo.Droid.Push
{
    /// <summary>
    /// The service is not exported; besides the Firebase messaging event it also declares a
    /// boot-completed filter.
    /// </summary>
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";


        #region  proecss data

        public override void OnNewToken(string newToken)
        {
            base.OnNewToken(newToken);

            Log.Debug(TAG, "OnNewToken");
            // The token is handed to MainActivity before the upload, so it reaches MainActivity
            // even when the send below is skipped.
            MainActivity.SaveToken(newToken);
            SendRegistrationToAppServer(newToken);

        }

        // Sends only when an IAisService is resolved and already holds a login result; being async
        // void, it cannot be awaited and its caller does not see its exceptions.
        public static async void SendRegistrationToAppServer(string token)
        {
            var ais = FreshIOC.Container.Resolve<IAisService>();
            
            if (ais != null)
            {
                if (ais.GetLoginResult() != null)
                {
                    Log.Debug(TAG, "ais.SendToken");
                    await ais.SendToken(token);
                }
                else {
                    Log.Debug(TAG, "loginResult is null !");
                }
			}
        }

        // Logs the key count and then each key and value with its index; it returns at once when
        // the dictionary or its key collection is null.
        public void LogData(IDictionary<string, string> data)
        {
            if (data?.Keys == null) return;
            // Copying the keys to a list gives each logged pair a stable index.
            List<string> keyList = data.Keys.ToList();

            Log.Debug(TAG, $"data keys count = {keyList.Count}");

            for (int i = 0; i < keyList.Count; i++)
            {
                string key = keyList[i];
                var val = data[key];

                Log.Debug(TAG, $"# key ({i}) {key} = {val}");
            }
        }

        #endregion

        public override void OnMessageReceived(RemoteMessage msg)
        {

            Log.Debug(TAG, "## OnMessageReceived");

            // Both flags are read as soon as the message arrives and are passed unchanged to the
            // processor.
            var isActive = GlobalSettings.IsAppActive;
            var isForeground = GlobalSettings.getIsAppForeground();

            Log.Debug(TAG, $"isAppActive = {isActive}");
            Log.Debug(TAG, $"isAppForeground = {isForeground}");

            IDictionary<string, string> data = msg.Data; LogData(data);

            string message = "";
            string title = "";

            // A notification payload takes priority: its Body and Title are used and the data keys
            // are ignored; without one, each missing data key leaves an empty string.
            RemoteMessage.Notification notification = msg.GetNotification();

            if (notification != null)
            {

                message = notification.Body;
                title = notification.Title;

            }
            else {
                if (data.ContainsKey("message"))
                {
                    message = data["message"];
                }

                if (data.ContainsKey("title"))
                {
                    title = data["title"];
                }
            }


            PushCustom custom = null;


            // The custom part is optional: a missing or empty "my" value leaves custom null and
            // processing continues.
            if (data.ContainsKey("my"))
            {
                var customJson = data["my"];
                if (!String.IsNullOrEmpty(customJson))
                {
                    try
                    {
                        custom = JsonConvert.DeserializeObject<PushCustom>(customJson);
                    }
                    catch (Exception e)
                    {
                        Log.Debug(TAG, $"Error deserialize custom object: {e.Message}");
                        // Malformed custom JSON drops the whole message, so ProcessPush is not
                        // called for it.
                        return;
                    }
                }
            }                      



            Log.Debug(TAG, $"Message: {message}");
            Log.Debug(TAG, $"Title: {title}");

            // SendNotification is passed as the callback the processor can use to show the
            // message.
            PushProcessor.ProcessPush(title, message, custom, SendNotification, isActive, isForeground);
            
        }



        // Builds a high-priority, auto-cancelling notification on MainActivity.CHANNEL_ID. The
        // content intent is set twice, and the later one built from resultIntent replaces the
        // first.
        void SendNotification(string message, string title = "SeldeVan Agent", string custom = null)
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent,
                                                          PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

            Bitmap bitmap = BitmapFactory.DecodeResource(Resources, Resource.Mipmap.smallicon);
            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                                      .SetContentTitle(title)
                                      .SetContentText(message)
                                      .SetSmallIcon(ApplicationInfo.Icon)
                                      .SetLargeIcon(bitmap)
                                      .SetAutoCancel(true)
                                      .SetDefaults((int)NotificationDefaults.All)
                                      .SetVisibility((int)NotificationVisibility.Public)
                                      .SetPriority((int)NotificationImportance.Max)
									  .SetContentIntent(pendingIntent);

            // BigTextStyle lets a long message expand beyond a single line.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                var style = new NotificationCompat.BigTextStyle();
                style.BigText(message);

                notificationBuilder.SetStyle(style);
            }

            Intent resultIntent;


            // While the app is active, a tap reopens MainActivity; otherwise the package launch
            // intent starts the app normally.
            if (GlobalSettings.IsAppActive)
                resultIntent = new Intent(Android.App.Application.Context, typeof(MainActivity));
            else
                resultIntent = this.PackageManager.GetLaunchIntentForPackage(Application.Context.PackageName);


            // An empty value and the literal text "null" are both skipped, so the "custom" extra
            // is added only when it has content.
            if (!String.IsNullOrEmpty(custom) && !custom.Equals("null"))
            {

                App.Dbg("resultIntent.PutExtra(, custom);", true);
                App.Dbg(custom, true);
                resultIntent.PutExtra("custom", custom);
            }
            else {
                App.Dbg($"Custom Is Empty !", true);
            }


            // UpdateCurrent replaces the extras of an existing matching PendingIntent, so a tap
            // delivers the latest custom value; every notification uses request code 0.
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(Application.Context, 0, resultIntent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            notificationBuilder.SetContentIntent(resultPendingIntent);

            var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;

            // Channels exist only from Android O on; the channel is created with this id before
            // each notification is posted.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel(MainActivity.CHANNEL_ID, "MainChannel", NotificationImportance.Max);
                channel.LockscreenVisibility = NotificationVisibility.Public;
                channel.SetAllowBubbles(true);
                notificationManager.CreateNotificationChannel(channel);
            }

            var notification = notificationBuilder.Build();
            // Fixed id 0 makes each new notification replace the previous one instead of stacking.
            notificationManager.Notify(0, notification);
        }
    }
}
