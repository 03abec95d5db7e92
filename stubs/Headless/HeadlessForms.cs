// Stands in for Xamarin.Forms' platform start-up (placeholder until the screen's stand-in lands).
namespace Stubs.Headless
{
    public static class HeadlessForms
    {
        public static void Init() { }
        public static void LoadApplication(Xamarin.Forms.Application app) { }
    }
}
