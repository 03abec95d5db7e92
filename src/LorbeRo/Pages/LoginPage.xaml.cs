/*
 * Partial page class whose constructor builds its interface from XAML compiled at build time.
 */
namespace LorbeRo.Pages
{
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage
    {
        public LoginPage() { InitializeComponent(); }
    }
}
