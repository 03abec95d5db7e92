/*
 * Wraps the Acr.UserDialogs singleton behind IDialogService so callers can show loading
 * indicators, alerts, confirmations and toasts; the alert and success paths hide any loading
 * indicator before showing their message.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace LorbeRo.Services
{
    public class DialogService : IDialogService
    {
        /// <summary>
        /// This has no await, so it runs synchronously and returns an already completed task; the
        /// indicator stays until HideLoading is called.
        /// </summary>
        public async Task ShowLoading(string msg)
        {
            UserDialogs.Instance.ShowLoading(msg);
        }

        public async Task ShowError(string msg)
        {
            await ShowMessage(msg, "Ошибка !");
        }

        public async Task ShowMessage(string msg, string title)
        {
            // Hiding first keeps the loading indicator from being left up behind the alert.
            await HideLoading();
            await UserDialogs.Instance.AlertAsync(msg, title, "ОК");
        }

        public async Task ShowSuccess(string msg)
        {
            await HideLoading();
            await Toast(msg, TimeSpan.FromSeconds(3));
        }

        public async Task HideLoading()
        {
            UserDialogs.Instance.HideLoading();
        }

        public async Task<bool> ConfirmAsync(string title, string message, string okText, string cancelText)
        {
            // The library takes the message before the title, so the arguments are swapped here.
            return await UserDialogs.Instance.ConfirmAsync(message, title, okText, cancelText);
        }
        public async Task Toast(string text, TimeSpan duration)
        {
            UserDialogs.Instance.Toast(text, duration);
        }
    }
}
