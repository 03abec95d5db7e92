/*
 * Task detail page whose constructor loads the layout defined in its XAML.
 */
using Xamarin.Forms;

namespace LorbeRo.Pages
{
    public partial class TaskDetailPage : ContentPage
    {
        public TaskDetailPage()
        {
            InitializeComponent();
        }
    }
}
