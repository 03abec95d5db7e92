// Stands in for Xamarin.Forms.Platform.Android's start-up: the platform services Forms asks for, and the app's attachment to the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs.Headless
{
    public static class HeadlessForms
    {
        /// <summary>Outside assemblies the XAML names; their stand-ins live in the Stubs assembly.</summary>
        static readonly string[] Outside = { "ZXing.Net.Mobile.Forms", "SignaturePad.Forms", "ImageCircle.Forms.Plugin", "Plugin.InputKit", "FormsPlugin.Iconize" };
        static bool resolving;

        public static void Init()
        {
            Device.PlatformServices = new Services();
            Device.Info = new Info();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, Deserializer>();
            if (resolving)
                return;
            resolving = true;
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
                Outside.Contains(new AssemblyName(e.Name).Name) ? typeof(HeadlessForms).Assembly : null;
        }

        public static void LoadApplication(Application app)
        {
            app.DescendantAdded += (s, e) => Enable(e.Element);
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && app.MainPage != null)
                    Enable(app.MainPage);
            };
            app.ModalPushing += (s, e) =>
            {
                Enable(e.Modal);
                e.Modal.DescendantAdded += (s2, e2) => Enable(e2.Element);
            };
            Enable(app);
            ConsoleScreen.Current?.Attach(app);
            app.SendStart();
        }

        /// <summary>What a renderer does for each element: it marks it as shown (pages send their dialogs only then).</summary>
        static void Enable(Element element)
        {
            if (element is VisualElement v)
            {
                if (v.IsPlatformEnabled)
                    return;
                v.IsPlatformEnabled = true;
            }
            if (element is ScrollView sv)
                sv.ScrollToRequested += (s, e) => ((IScrollViewController)sv).SendScrollFinished();
            foreach (var child in ((IElementController)element).LogicalChildren)
                Enable(child);
        }

        class Services : IPlatformServices
        {
            public bool IsInvokeRequired => !MainLoop.IsMainThread;

            /// <summary>
            /// Always Light here; Android's platform services read the theme from the device's
            /// night-mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

            public Ticker CreateTicker() => new HeadlessTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    case NamedSize.Caption: return 12;
                    default: return 16;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

            /// <summary>
            /// Throws here, where Android hands out the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            /// <summary>
            /// Only prints the address; Android starts an activity to view it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Phone.Print("open: " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                var q = MainLoop.Queue;
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    if (!MainLoop.Post(q, () => timer.Change(callback() ? interval : Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan)))
                        timer.Dispose();
                }, null, interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication() => ConsoleScreen.Current?.Quit();

            /// <summary>
            /// Every view measures as 100 by 20 here, whatever its content or the constraints;
            /// Android measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        }

        class HeadlessTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => MainLoop.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        class Info : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// Empty here, so Device.Styles keys resolve to nothing, where Android supplies its
            /// system text styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class Deserializer : IDeserializer
        {
            /// <summary>
            /// Application.Properties live only in this static dictionary for the life of the
            /// process, where Forms on Android writes them to a file in isolated storage.
            /// </summary>
            static IDictionary<string, object> saved = new Dictionary<string, object>();

            public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                saved = new Dictionary<string, object>(properties);
                return Task.CompletedTask;
            }
        }
    }
}
