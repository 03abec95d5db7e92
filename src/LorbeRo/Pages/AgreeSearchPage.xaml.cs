/*
 * Defines a Xamarin.Forms content page whose layout is declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorbeRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgreeSearchPage : ContentPage
    {
        public AgreeSearchPage()
        {
            // Builds the controls declared in XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
