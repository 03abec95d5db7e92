// Stands in for FreshMvvm's FreshPageModelResolver and GetModel(): FooPageModel gets the page FooPage by name and is bound to it.
using System;
using System.Reflection;
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>() where T : FreshBasePageModel
        {
            return ResolvePageModel<T>(null);
        }

        public static Page ResolvePageModel<T>(object initData) where T : FreshBasePageModel
        {
            return ResolvePageModel(typeof(T), initData);
        }

        public static Page ResolvePageModel(Type type, object data)
        {
            return BindPageModel((FreshBasePageModel)FreshIOC.Container.Resolve(type), data);
        }

        /// <summary>
        /// The page is looked up in the page model's assembly ("PageModel" becomes "Page" in the full name).
        /// Init runs once CurrentPage is set and before the page gets the page model as its BindingContext.
        /// </summary>
        internal static Page BindPageModel(FreshBasePageModel pageModel, object data)
        {
            var type = pageModel.GetType();
            var name = type.FullName.Replace("PageModel", "Page");
            var pageType = type.Assembly.GetType(name) ?? throw new InvalidOperationException($"No page {name} for {type.FullName}");
            var page = (Page)Activator.CreateInstance(pageType, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DoNotWrapExceptions, null, null, null);

            pageModel.WireEvents(page);
            pageModel.CurrentPage = page;
            pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
            pageModel.Init(data);
            page.BindingContext = pageModel;
            return page;
        }
    }

    public static class FreshPageModelExtensions
    {
        public static FreshBasePageModel GetModel(this Page page)
        {
            return page.BindingContext as FreshBasePageModel;
        }
    }
}
