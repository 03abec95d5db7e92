// Stands in for ZXing.Net.Mobile.Forms' Android start-up: nothing to prepare, the scanner needs no camera here.
namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}
