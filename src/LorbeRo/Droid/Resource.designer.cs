#pragma warning disable 1591
namespace LorbeRo.Droid {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public partial class Drawable
        {

            // aapt resource value: 0x7F020000
            public const int icon = 2130837504;
        }

        public partial class Layout
        {

            // aapt resource value: 0x7F030000
            public const int Tabbar = 2130903040;

            // aapt resource value: 0x7F030001
            public const int Toolbar = 2130903041;
        }

        public partial class Mipmap
        {

            // aapt resource value: 0x7F040000
            public const int smallicon = 2130968576;
        }

        public partial class Style
        {

            // aapt resource value: 0x7F050000
            public const int MyTheme = 2131034112;

            // aapt resource value: 0x7F050001
            public const int MyTheme_Splash = 2131034113;

            static Style()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Style()
            {
            }
        }
    }
}
#pragma warning restore 1591
