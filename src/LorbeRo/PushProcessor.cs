/*
 * Handles incoming push notifications and taps on them. ProcessPush logs the payload and, while
 * the app is active, lets task actions trigger state processing and an agent update check through
 * AgentUpdatesProcessor. It passes non-empty messages to the caller's notification callback and
 * can speak the message in the background. ProcessPushCustomClick later uses the same payload type
 * to open the task the push refers to.
 */
using TaltaRex.Models.TaskModels;
using FreshMvvm;
using Newtonsoft.Json;
using Plugin.TextToSpeech;
using Plugin.TextToSpeech.Abstractions;
using LorbeRo.Models;
using LorbeRo.Services;
using System;
using System.Linq;
using System.Threading.Tasks;



namespace LorbeRo
{
    public class PushProcessor
    {
        public static void ProcessPush(string title, string message, PushCustom custom, Action<string, string, string> showNotificationAction, bool isAppActive, bool isAppForeground)
        {
            // Serialized before the null check so the raw payload can be logged and handed to the
            // callback; Newtonsoft turns a null payload into the text "null".
            var customJson = JsonConvert.SerializeObject(custom);
            App.Dbg("ProcessPush");
            App.Dbg(customJson);

            // Without a payload the notification is shown even when the message is empty, unlike
            // the branches below.
            if (custom == null)
            {
                showNotificationAction(message, title, customJson);
                return;
            }

            // The switch has only a default branch, so every action value takes this path.
            switch (custom.Action)
            {
                default:
                    if (isAppActive)
                    {
                        switch (custom.Action)
                        {
                            // A state change is applied first and then updates are checked; a new
                            // message only triggers the update check.
                            case PushCustomAction.NewTaskState:
                                ProcessNewTaskState(custom);
                                RunAgentUpdatesRefreshing();
                                break;
                            case PushCustomAction.NewTaskMessage:
                                RunAgentUpdatesRefreshing();
                                break;
                        }
                        // In foreground and background alike, a notification appears only for a
                        // non-empty message, so pushes with no text just drive the refresh above.
                        if (isAppForeground)
                        {
                            if (!string.IsNullOrEmpty(message))
                            {
                                showNotificationAction(message, title, customJson);
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(message))
                            {
                                showNotificationAction(message, title, customJson);
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(message))
                        {
                            showNotificationAction(message, title, customJson);
                        }
                    }

                    break;
            }

            // Speech runs on the thread pool, so ProcessPush returns without waiting. It speaks
            // only when an installed voice matches both SPEAK_LANGUAGE and SPEAK_COUNTRY exactly;
            // otherwise nothing is spoken.
            if (custom.DoSpeak)
            {
                Task.Run(async () =>
                {
                    var locales = await CrossTextToSpeech.Current.GetInstalledLanguages();
                    App.Dbg($"GetInstalledLanguages Count = {locales.Count()}");

                    if (locales.Any(locale => string.Equals(locale.Language, custom.SPEAK_LANGUAGE) && string.Equals(locale.Country, custom.SPEAK_COUNTRY)))
                        await CrossTextToSpeech.Current.Speak(message, new CrossLocale { Language = custom.SPEAK_LANGUAGE, Country = custom.SPEAK_COUNTRY });
                });
            }
        }


        public static void RunAgentUpdatesRefreshing() 
        {
            AgentUpdatesProcessor.RunCheckAgentUpdates();
        }


        public static void ProcessNewTaskState(PushCustom custom)
        {
            AgentUpdatesProcessor.ProcessNewTaskState(custom);
        }

        /// <summary>
        /// Opens the task from a tapped notification; payloads without a TASKID, or with other
        /// actions, do nothing. The second OpenOutTask argument is true for new messages and false
        /// for state changes.
        /// </summary>
        public static void ProcessPushCustomClick(PushCustom custom)
        {
            if (custom == null)
                return;

            if (!custom.TASKID.HasValue)
                return;

            if (custom.Action == PushCustomAction.NewTaskMessage)
                Base.Current.OpenOutTask(custom.TASKID.Value, true);

            if (custom.Action == PushCustomAction.NewTaskState)
                Base.Current.OpenOutTask(custom.TASKID.Value, false);          
        }
    }
}
