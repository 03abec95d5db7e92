/*
 * Code-behind for a Xamarin.Forms page; its constructor only loads the XAML-compiled layout.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorbeRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodePage : ContentPage
    {
        public BarcodePage ()
        {
            InitializeComponent ();
        }
    }
}
