/*
 * Code-behind for a compiled XAML page that overrides the back button: without a task on its page
 * model, it shows the task list instead of navigating back.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FreshMvvm;

using SignaturePad.Forms;

using LorbeRo.Pages;
using LorbeRo.PageModels;

namespace LorbeRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignPage : ContentPage
    {
        public SignPage ()
		{
			InitializeComponent ();
		}

        protected override bool OnBackButtonPressed()
        {
            // The as-cast yields null for any other model, which falls through to default back
            // handling.
            var model = this.GetModel() as SignPageModel;
            if (model != null && !model.HasTask)
            {
                App.Menu.ShowTasks();
                // Returning true marks the press handled, so default back navigation is skipped.
                return true;
            }
            else
                return false;
        }
    }
}
