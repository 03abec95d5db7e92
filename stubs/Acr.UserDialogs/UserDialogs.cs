// Stands in for Acr.UserDialogs: alerts, confirms, action sheets and prompts on the top Forms page (the console answers them), loading and toasts printed.
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum InputType
    {
        Number
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string value)
        {
            Ok = ok;
            Value = value;
        }

        public bool Ok { get; }

        public string Value { get; }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        int _loading;

        /// <summary>Dialogs go through the Forms pages, so no activity is needed.</summary>
        public static void Init(Func<Android.App.Activity> topActivityFactory)
        {
        }

        public void ShowLoading(string title)
        {
            Interlocked.Exchange(ref _loading, 1);
            Phone.Print("[loading] " + title);
        }

        public void HideLoading()
        {
            if (Interlocked.Exchange(ref _loading, 0) == 1)
                Phone.Print("[loading done]");
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer)
        {
            Phone.Print("[toast] " + title);
            // The toast is only printed and dismissTimer is ignored, so the returned disposable
            // does nothing, unlike Acr.UserDialogs, where the toast is shown for that time and
            // disposing it dismisses it.
            return Disposable.Empty;
        }

        public Task AlertAsync(string message, string title, string okText = null)
        {
            return Device.InvokeOnMainThreadAsync(() => TopPage.Current.DisplayAlert(title, message, okText ?? "OK"));
        }

        public Task<bool> ConfirmAsync(string message, string title, string okText, string cancelText)
        {
            return Device.InvokeOnMainThreadAsync(() => TopPage.Current.DisplayAlert(title, message, okText, cancelText));
        }

        /// <summary>Gives the text of the button chosen.</summary>
        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken, params string[] buttons)
        {
            // cancelToken is ignored in this stub, unlike Acr.UserDialogs, where cancelling it
            // closes the open sheet.
            return Device.InvokeOnMainThreadAsync(() => TopPage.Current.DisplayActionSheet(title, cancel, destructive, buttons));
        }

        public async Task<PromptResult> PromptAsync(string message, string title, string okText, string cancelText, string placeholder, InputType inputType)
        {
            var keyboard = inputType == InputType.Number ? Keyboard.Numeric : Keyboard.Default;
            var value = await Device.InvokeOnMainThreadAsync(() => TopPage.Current.DisplayPromptAsync(title, message, okText, cancelText, placeholder, -1, keyboard));
            return new PromptResult(value != null, value ?? string.Empty);
        }
    }
}
