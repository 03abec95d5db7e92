/*
 * Defines an about page whose hardware back button calls App.Menu.ShowTasks instead of navigating
 * back.
 */
using Xamarin.Forms;

namespace LorbeRo.Pages
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            App.Menu.ShowTasks();
            // Returning true marks the press as handled, so Xamarin.Forms skips its default back
            // navigation.
            return true;
        }
    }
}
