/*
 * Builds a master-detail root page whose menu page is resolved from MenuPageModel through
 * FreshMvvm, has its model fill the menu, then stores the menu page and itself on Base.Current for
 * shared access.
 */
using Xamarin.Forms;

using LorbeRo.PageModels;
using FreshMvvm;

namespace LorbeRo.Pages
{
    public class RootPage:MasterDetailPage
    {
        public RootPage()
        {            
            var menuPage = FreshPageModelResolver.ResolvePageModel<MenuPageModel>(this);

            var menuModel = menuPage.GetModel() as MenuPageModel;

            FillMenu(menuModel);
            Base.Current.menu = menuPage;
            Base.Current.masterDetailPage = this;
        }        

        public bool NeedGestures
        {
            get
            {
                // Always reports true, since the getter has no condition.
                return true;
            }
        }

        public void FillMenu(MenuPageModel menuModel)
        {
            menuModel.FillMenu();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
    }
}
