/*
 * Code-behind for a Xamarin.Forms page whose slider handlers each copy the slider's new value,
 * truncated to an int, into one delay setting on the page model's ScanSettings and show it in the
 * matching label. Each handler gets the model through FreshMvvm's GetModel and casts it, so the
 * page must be bound to a GivePolicyPageModel with non-null ScanSettings before any slider moves.
 */
using FreshMvvm;
using LorbeRo.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorbeRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GivePolicyPage : ContentPage
    {
        public GivePolicyPage ()
        {
            InitializeComponent();
        }

        public void OnSliderValueChanged_DelayBetweenAnalyzingFrames(object sender, ValueChangedEventArgs e)
        {
            var pageModel = (GivePolicyPageModel)this.GetModel();

            // The cast truncates toward zero, so a slider value of 149.8 is stored and shown as
            // 149.
            var delay = (int)e.NewValue;
            pageModel.ScanSettings.DelayBetweenAnalyzingFrames = delay;

            Lbl_DelayBetweenAnalyzingFrames.Text = delay.ToString();
        }

        public void OnSliderValueChanged_DelayBetweenContinuousScans(object sender, ValueChangedEventArgs e)
        {
            var pageModel = (GivePolicyPageModel)this.GetModel();

            var delay = (int)e.NewValue;
            pageModel.ScanSettings.DelayBetweenContinuousScans = delay;

            Lbl_DelayBetweenContinuousScans.Text = delay.ToString();
        }

        public void OnSliderValueChanged_InitialDelayBeforeAnalyzingFrames(object sender, ValueChangedEventArgs e)
        {
            var pageModel = (GivePolicyPageModel)this.GetModel();

            var delay = (int)e.NewValue;
            pageModel.ScanSettings.InitialDelayBeforeAnalyzingFrames = delay;

            Lbl_InitialDelayBeforeAnalyzingFrames.Text = delay.ToString();
        }
    }
}
