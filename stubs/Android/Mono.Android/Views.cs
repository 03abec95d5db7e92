// Stands in for Mono.Android's Android.Views (views, the window), Android.Views.InputMethods and Android.Widget.TextView.
using Android.OS;

namespace Android.Views
{
    [System.Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80 }

    public class View
    {
        /// <summary>No view is attached to a window manager without a renderer.</summary>
        public IBinder WindowToken => null;
    }

    public class ViewGroup : View { }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }
        public View DecorView { get; } = new View();

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager
    {
        /// <summary>The console has no soft keyboard, so there is none to hide.</summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public float ShadowRadius { get; private set; }
        public float ShadowDx { get; private set; }
        public float ShadowDy { get; private set; }
        public Android.Graphics.Color ShadowColor { get; private set; }

        public void SetShadowLayer(float radius, float dx, float dy, Android.Graphics.Color color)
        {
            ShadowRadius = radius; ShadowDx = dx; ShadowDy = dy; ShadowColor = color;
        }
    }
}
