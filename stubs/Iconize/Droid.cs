// Stands in for Iconize's Android start-up (Plugin.Iconize, FormsPlugin.Iconize.Droid): the icon font modules the app registers.
using System.Collections.Generic;

namespace Plugin.Iconize
{
    public class IconModule
    {
    }

    public static class Iconize
    {
        public static readonly Modules Registered = new Modules();

        public static Modules With(IconModule module)
        {
            return Registered.With(module);
        }

        public class Modules : List<IconModule>
        {
            public Modules With(IconModule module)
            {
                Add(module);
                return this;
            }
        }
    }
}

namespace Plugin.Iconize.Fonts
{
    public class FontAwesomeModule : IconModule
    {
    }

    public class MaterialModule : IconModule
    {
    }
}

namespace FormsPlugin.Iconize.Droid
{
    public static class IconControls
    {
        /// <summary>
        /// Both ids are ignored and nothing is set up here, unlike the real Init.
        /// </summary>
        public static void Init(int toolbarId, int tabLayoutId)
        {
        }
    }
}
