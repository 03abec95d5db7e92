/*
 * A Xamarin.Forms ViewCell whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorbeRo.CustomCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutgoingMessageViewCell : ViewCell
    {
        public OutgoingMessageViewCell()
        {
            // Builds the cell's views from that XAML.
            InitializeComponent();
        }
    }
}
