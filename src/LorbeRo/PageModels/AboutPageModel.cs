/*
 * Exposes the running app's current version, read from version tracking, for binding on the about
 * page.
 */
using Plugin.VersionTracking;
using Xamarin.Essentials;

namespace LorbeRo.PageModels
{
    public class AboutPageModel:BasePageModel
    {
        public string CurVersion =>
            CrossVersionTracking.Current.CurrentVersion;
    }
}
