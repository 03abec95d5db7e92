/*
 * Code-behind for a list cell whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorbeRo.CustomCells
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class IncomingMessageViewCell : ViewCell
    {
        public IncomingMessageViewCell ()
        {
            // Loads the layout declared in XAML; without this call the cell has no content.
            InitializeComponent ();
        }
    }
}
