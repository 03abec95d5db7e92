// Stands in for Microsoft.AppCenter, .Analytics and .Crashes: the started services append events and errors to a log file in the phone's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stubs;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly HashSet<Type> Started = new HashSet<Type>();

        /// <summary>
        /// The app secret is ignored and nothing is sent, unlike AppCenter, which uses it to upload
        /// to its backend.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (Started)
                Started.UnionWith(services);
            foreach (var service in services)
                Log(service, "start");
        }

        /// <summary>A service that was not started drops what it is given.</summary>
        internal static void Log(Type service, string text, IDictionary<string, string> properties = null)
        {
            lock (Started)
            {
                if (!Started.Contains(service))
                    return;
                var props = properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
                File.AppendAllText(Path.Combine(Phone.Dir(), "appcenter.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {service.Name} {text}{props}\n");
            }
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Log(typeof(Analytics), name, properties);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
    }

    public static class Crashes
    {
        /// <summary>
        /// Attachments are dropped here; AppCenter uploads them with the error.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            AppCenter.Log(typeof(Crashes), exception.ToString(), properties);
        }
    }
}
