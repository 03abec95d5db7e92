/*
 * Shows help content and handles the back button: with no previous page model it opens the task
 * list and consumes the press, otherwise default navigation runs.
 */
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorbeRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Requires the bound page model to be a HelpPageModel.
            if ((this.GetModel() as PageModels.HelpPageModel).PreviousPageModel == null)
            {
                App.Menu.ShowTasks();
                // Returning true stops the default back navigation.
                return true;
            }
            return false;
        }
    }
}
