// The phone's screen as the stand-ins see it: the page on top, where devices ask the user (the console screen answers).
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Stubs
{
    public static class TopPage
    {
        public static Page Current
        {
            get
            {
                var page = Application.Current.MainPage;
                var modals = page.Navigation.ModalStack;
                if (modals.Count > 0)
                    page = modals.Last();
                while (true)
                {
                    if (page is FlyoutPage flyout)
                        page = flyout.Detail;
                    else if (page is NavigationPage nav)
                        page = nav.CurrentPage;
                    else if (page is TabbedPage tabs && tabs.CurrentPage != null)
                        page = tabs.CurrentPage;
                    else
                        return page;
                }
            }
        }

        /// <summary>Asks for a file on the page (the top page when null); an empty answer means cancelled (null).</summary>
        public static async Task<string> AskFile(string title, string message, Page page = null)
        {
            var answer = await Device.InvokeOnMainThreadAsync(() => (page ?? Current).DisplayPromptAsync(title, message));
            return string.IsNullOrWhiteSpace(answer) ? null : answer.Trim();
        }
    }
}
