/*
 * Code-behind for a XAML-compiled page whose three slider handlers copy each slider's new value
 * into the matching delay on the ScanSettings of the page's bound model.
 */
using System;
using FreshMvvm;
using LorbeRo.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorbeRo.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanPassportPage : ContentPage {
        public ScanPassportPage () {
            InitializeComponent ();
        }

        public void OnSliderValueChanged_DelayBetweenContinuousScans (Object sender, ValueChangedEventArgs e) {
            // The explicit cast requires the bound page model to be a GivePolicyPageModel, even
            // though the page is a scan page.
            var pageModel = (GivePolicyPageModel)this.GetModel ();
            // The cast to int drops the fraction, so a slider value of 250.7 is stored as 250.
            pageModel.ScanSettings.DelayBetweenContinuousScans = (int)e.NewValue;
        }

        public void OnSliderValueChanged_DelayBetweenAnalyzingFrames (Object sender, ValueChangedEventArgs e) {
            var pageModel = (GivePolicyPageModel)this.GetModel ();
            pageModel.ScanSettings.DelayBetweenAnalyzingFrames = (int)e.NewValue;
        }

        public void OnSliderValueChanged_InitialDelayBeforeAnalyzingFrames (Object sender, ValueChangedEventArgs e) {
            var pageModel = (GivePolicyPageModel)this.GetModel();
			pageModel.ScanSettings.InitialDelayBeforeAnalyzingFrames = (int)e.NewValue;
		}
	}
}
