/*
 * Code-behind for a content page whose layout loads from XAML in InitializeComponent.
 */
using FreshMvvm;
using LorbeRo.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorbeRo
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
