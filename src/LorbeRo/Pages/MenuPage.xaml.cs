/*
 * Menu page whose layout is loaded from its XAML at construction.
 */
using Xamarin.Forms;

namespace LorbeRo.Pages
{
    public partial class MenuPage : ContentPage
    {
        public MenuPage()
        {
            InitializeComponent();
        }
    }
}
