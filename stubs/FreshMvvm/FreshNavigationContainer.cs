// Stands in for FreshMvvm's FreshNavigationContainer: the navigation page that holds a page model's page.
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page page, string navigationPageName) : base(page)
        {
        }
    }
}
