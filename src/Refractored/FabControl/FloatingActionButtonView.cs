using System;
using Xamarin.Forms;

namespace Refractored.FabControl
{
    /// <summary>
    /// A round button floating over the page; a tap raises Clicked.
    /// </summary>
    public class FloatingActionButtonView : View
    {
        public Color ColorNormal { get; set; }
        public Color ColorRipple { get; set; }
        public string ImageName { get; set; }

        public event EventHandler Clicked;

        public FloatingActionButtonView()
        {
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Clicked?.Invoke(this, EventArgs.Empty))
            });
        }
    }
}
