/*
 * Sets up the application. The constructor creates the shared Base instance, registers service
 * implementations in the FreshMvvm container, loads the XAML and subscribes to dialog messages. It
 * then makes the login page model the root page. The registrations must come first, because
 * SubscribeToMessages resolves IDialogService from that container. Messages sent through
 * MessagingCenter are shown by that one dialog service on the main thread. OnStart starts App
 * Center analytics and crash reporting except in design mode.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LorbeRo
{
    using System;
    using TaltaRex;
    using FreshMvvm;
    using Messages.Dialog;
    using Microsoft.AppCenter;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;

    using PageModels;
    using static PageModels.MenuPageModel;

    using TaltaRex.Services;
    using Services;

    using Xamarin.Forms.Xaml;

    public partial class App : Application
    {
        /// <summary>
        /// Created in the constructor and shared app-wide through this static field.
        /// </summary>
        public static Base Base;

        public static MenuContainer Menu;

        public App()
        {
            Base = new Base();
            FreshIOC.Container.Register<ICryptService, FendabexCryptService>();
            FreshIOC.Container.Register<ICacheService, CacheService>();
            FreshIOC.Container.Register<IDialogService, DialogService>();
            FreshIOC.Container.Register<IAisService, AisService>();

            InitializeComponent();
            ExperimentalFeatures.Enable("ShareFileRequest_Experimental");

            SubscribeToMessages();
            MainPage = FreshPageModelResolver.ResolvePageModel<LoginPageModel>();
        }

        public static void Dbg(object msg, bool pasteDate = true)
        {
            var s = msg.ToString();
            if (pasteDate)
            {
                s = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff") + " " + s;
            }
        }

        public static object GetResource(string name)
        {
            // Indexes the current application's resource dictionary, so callers need
            // InitializeComponent to have loaded the XAML resources first.
            return Current.Resources[name];
        }
        public static Color GetColor(string name)
        {
            var obj = GetResource(name);
            // Falls back to Color.Accent only when the lookup yields null; a stored value of
            // another type makes the cast throw.
            return obj != null ? (Color)obj : Color.Accent;
        }

        protected override void OnStart()
        {
            // Skipped in design mode so that previewers do not start App Center.
            if(!DesignMode.IsDesignModeEnabled)
			{
                AppCenter.Start("android=<android-app-secret>;" +
                    "ios=<ios-app-secret>",
                    typeof(Analytics), typeof(Crashes));
			}
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        void SubscribeToMessages()
		{
			// Resolved once and captured by every handler below, so all four message types share
			// the same dialog service.
			var dlg = FreshIOC.Container.Resolve<IDialogService>();

			MessagingCenter.Subscribe<CancelledMessage>(this, nameof(CancelledMessage), (message) =>
			{
				// Posted to the main thread because the dialog calls update the UI and a message
				// may be sent from any thread.
				Device.BeginInvokeOnMainThread(async () =>
				{
					await dlg.ShowSuccess(message.Message);
				});
			});

			MessagingCenter.Subscribe<ErrorMessage>(this, nameof(ErrorMessage), (message) =>
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await dlg.ShowError(message.Message);
				});
			});

			MessagingCenter.Subscribe<ProgressMessage>(this, nameof(ProgressMessage), (message) =>
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await dlg.ShowLoading(message.Message);
				});
			});

			MessagingCenter.Subscribe<SuccessMessage>(this, nameof(SuccessMessage), (message) =>
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await dlg.ShowSuccess(message.Message);
				});
			});
		}
    }
}
