// Stands in for Mono.Android's Android.OS: bundles, the build version and the phone's storage folders.
using System.Collections.Generic;
using Stubs;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values;

        public Bundle() { values = new Dictionary<string, object>(); }
        public Bundle(Bundle b) { values = new Dictionary<string, object>(b.values); }

        public ICollection<string> KeySet() => values.Keys;
        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;
        public void PutString(string key, string value) => values[key] = value;
    }

    public enum BuildVersionCodes { JellyBean = 16, N = 24, O = 26, Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone runs Android 10.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public interface IBinder { }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        /// <summary>The phone's shared storage: the folder "sdcard" in its data folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.Dir("sdcard"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Phone.Dir("sdcard", type));
    }
}
