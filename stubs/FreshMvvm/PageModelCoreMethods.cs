// Stands in for FreshMvvm's IPageModelCoreMethods: a page model pushes and pops page models on its page's navigation.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    /// <summary>
    /// Offers only pushing and popping; the library's interface also has alerts, popping to the
    /// root and more PushPageModel overloads.
    /// </summary>
    public interface IPageModelCoreMethods
    {
        Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel;

        Task PopPageModel(bool modal = false, bool animate = true);

        Task PopPageModel(object data, bool modal = false, bool animate = true);
    }

    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        readonly Page _currentPage;
        readonly FreshBasePageModel _currentPageModel;

        public PageModelCoreMethods(Page currentPage, FreshBasePageModel currentPageModel)
        {
            _currentPage = currentPage;
            _currentPageModel = currentPageModel;
        }

        public async Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            var pageModel = FreshIOC.Container.Resolve<T>();
            pageModel.PreviousPageModel = _currentPageModel;
            var page = FreshPageModelResolver.BindPageModel(pageModel, data);
            if (modal)
                await _currentPage.Navigation.PushModalAsync(page, animate);
            else
                await _currentPage.Navigation.PushAsync(page, animate);
        }

        public async Task PopPageModel(bool modal = false, bool animate = true)
        {
            if (modal)
                await _currentPage.Navigation.PopModalAsync(animate);
            else
                await _currentPage.Navigation.PopAsync(animate);
        }

        /// <summary>Pops, then hands the data back to the page model that pushed this one.</summary>
        public async Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            await PopPageModel(modal, animate);
            _currentPageModel.PreviousPageModel?.ReverseInit(data);
        }
    }
}
