/*
 * Camera page model whose only override forwards the appearing event to BasePageModel unchanged.
 */
using LorbeRo.Services;
using Xamarin.Forms;

namespace LorbeRo.PageModels
{
    public class CameraPageModel : BasePageModel
    {
        protected override void ViewIsAppearing(object sender, System.EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
        }
    }
}
