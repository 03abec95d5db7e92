/*
 * User feedback contract: show and hide a loading indicator, show error, success and titled
 * messages and timed toasts, and ask for a confirmation that returns the choice as a bool.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LorbeRo.Services
{
	public interface IDialogService
	{
		Task ShowLoading(string msg);
        Task ShowError(string msg);
        Task ShowSuccess(string msg);
        Task HideLoading();
        Task Toast(string text, TimeSpan duration);
		Task<bool> ConfirmAsync(string title, string message, string okText, string cancelText);
        Task ShowMessage (string msg, string title);
    }
}
