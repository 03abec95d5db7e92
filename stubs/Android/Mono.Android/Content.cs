// Stands in for Mono.Android's Android.Content (context, intents, clipboard), Android.Content.PM and Android.Content.Res (the APK's manifest and resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views.InputMethods;
using Stubs;
using Stubs.Headless;

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";
        public const string ClipboardService = "clipboard";
        public const string InputMethodService = "input_method";

        static readonly Dictionary<string, object> services = new Dictionary<string, object>
        {
            [NotificationService] = new NotificationManager(),
            [ClipboardService] = new ClipboardManager(),
            [InputMethodService] = new InputMethodManager(),
        };

        public Context ApplicationContext => Application.Context;
        public string PackageName => Resources.Package;
        public PackageManager PackageManager { get; } = new PackageManager();
        public ApplicationInfo ApplicationInfo => new ApplicationInfo { Icon = Resources.GetIdentifier((string)Resources.Manifest.Root.Element("application")?.Attribute(Resources.Ns + "icon")) };
        public Resources Resources { get; } = new Resources();
        public Java.IO.File FilesDir => new Java.IO.File(Phone.Dir("files"));

        public object GetSystemService(string name) => services.TryGetValue(name, out var service) ? service : null;

        /// <summary>An intent for an activity of the app starts it (on the main thread, as Android does); ACTION_VIEW of a file shows which file would open.</summary>
        public void StartActivity(Intent intent)
        {
            if (intent.Component != null)
                MainLoop.Post(() => AndroidHost.Launch(intent));
            else if (intent.Action == Intent.ActionView)
                Phone.Print($"[open] {intent.Data?.FilePath ?? intent.Data?.ToString()} ({intent.Type})");
            else
                throw new ActivityNotFoundException($"No Activity found to handle Intent {{ act={intent.Action} }}");
        }

        /// <summary>The app declares no broadcast receivers of its own, so a broadcast reaches none of its code.</summary>
        public void SendBroadcast(Intent intent) => Android.Util.Log.Debug("ActivityManager", $"broadcast {intent.Action} {intent.Data}");

        /// <summary>Nothing starts a service on this phone, so there is none to stop.</summary>
        public bool StopService(Intent service) => false;
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, ClearTop = 0x4000000, NewTask = 0x10000000 }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";

        readonly Bundle extras = new Bundle();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }

        internal Type Component { get; }
        public string Action { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }

        /// <summary>A copy of the extras, or null when there are none (as Android gives).</summary>
        public Bundle Extras => extras.KeySet().Count == 0 ? null : new Bundle(extras);

        public Intent PutExtra(string name, string value) { extras.PutString(name, value); return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
    }

    public class DialogClickEventArgs : EventArgs { }

    public class ClipData
    {
        ClipData(string label, string text) { Label = label; Text = text; }
        public string Label { get; }
        public string Text { get; }
        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }

    public class ClipboardManager
    {
        ClipData clip;

        /// <summary>The clip the phone holds; setting it tells the console what was copied.</summary>
        public ClipData PrimaryClip
        {
            get => clip;
            set { clip = value; Phone.Print($"[clipboard] {value.Text}"); }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Portrait = 1 }

    public enum LaunchMode { SingleTop = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    public class ApplicationInfo
    {
        public int Icon { get; set; }
    }

    public class PackageManager
    {
        /// <summary>The intent a launcher tap sends: the MainLauncher activity of the installed package, in a new task.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != Resources.Package)
                return null;
            var launcher = Phone.AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return launcher == null ? null : new Intent(Application.Context, launcher).SetAction(Intent.ActionMain).AddFlags(ActivityFlags.NewTask);
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>The APK's resources: the files under the app's Droid/Resources (carried in the app assembly as res/...) and the ids of its Resource class.</summary>
    public class Resources
    {
        internal static readonly XNamespace Ns = "http://schemas.android.com/apk/res/android";

        static XDocument manifest;
        static Dictionary<int, string> names;

        internal static XDocument Manifest => manifest ??= XDocument.Load(Phone.AppAssembly.GetManifestResourceStream("AndroidManifest.xml"));

        internal static string Package => (string)Manifest.Root.Attribute("package");

        /// <summary>"type/name" of each id the app's Resource class declares.</summary>
        static Dictionary<int, string> Names => names ??= Phone.AppAssembly.GetTypes()
            .Where(t => t.IsNested && t.DeclaringType.Name == "Resource")
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int))
                .Select(f => (id: (int)f.GetValue(null), name: t.Name.ToLowerInvariant() + "/" + f.Name)))
            .ToDictionary(p => p.id, p => p.name);

        /// <summary>The id of a reference such as "@drawable/icon" (0 when there is none).</summary>
        internal static int GetIdentifier(string reference) =>
            Names.FirstOrDefault(p => "@" + p.Value == reference?.Replace('.', '_')).Key;

        /// <summary>The file of a resource reference ("@xml/file_paths") or id, from any of its configuration folders.</summary>
        internal static Stream Open(string reference)
        {
            var parts = reference.TrimStart('@').Split('/');
            var name = Phone.AppAssembly.GetManifestResourceNames().FirstOrDefault(n =>
                n.Split('/')[0] == "res" && n.Split('/')[1].Split('-')[0] == parts[0] && Path.GetFileNameWithoutExtension(n) == parts[1]);
            return name == null ? throw new NotFoundException("Resource " + reference) : Phone.AppAssembly.GetManifestResourceStream(name);
        }

        internal static Stream Open(int id) =>
            Names.TryGetValue(id, out var name) ? Open(name) : throw new NotFoundException($"Resource ID #0x{id:x}");

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
