// Stands in for ZXing.Net.Mobile.Forms' scanner page: when shown it asks on the phone's console for a picture file and decodes it with ZXing.Net.
using System;
using SkiaSharp;
using Stubs;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        readonly MobileBarcodeScanningOptions options;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            this.options = options ?? new MobileBarcodeScanningOptions();
            // With no overlay, this page is empty; the library's page always holds a camera view,
            // plus its default overlay when none is given.
            Content = customOverlay;
        }

        public event Action<Result> OnScanResult;

        public bool IsScanning { get; set; }

        public string DefaultOverlayTopText { get; set; }

        /// <summary>Scans picture after picture until a code is found and scanning is stopped; an empty answer leaves the page.</summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            while (IsScanning)
            {
                var path = await TopPage.AskFile(Title, "Picture file with the code (empty: cancel)", this);
                if (path == null)
                {
                    IsScanning = false;
                    await Navigation.PopAsync();
                    return;
                }
                var result = Decode(path);
                if (result != null)
                    OnScanResult?.Invoke(result);
                else
                    Phone.Print("Scanner: no code found in " + path);
            }
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }

        Result Decode(string path)
        {
            using (var picture = SKBitmap.Decode(path))
            {
                if (picture == null)
                    return null;
                using (var bitmap = picture.Copy(SKColorType.Bgra8888))
                {
                    var reader = new BarcodeReaderGeneric { AutoRotate = options.AutoRotate ?? false, TryInverted = options.TryInverted };
                    reader.Options.PossibleFormats = options.PossibleFormats;
                    reader.Options.TryHarder = options.TryHarder ?? false;
                    return reader.Decode(new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
                }
            }
        }
    }

    /// <summary>
    /// An empty grid, whereas the library's overlay shows top and bottom texts and a torch button.
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
    }

    /// <summary>
    /// Only the format is kept and nothing is drawn; the library's view also takes the value and
    /// options and renders the code.
    /// </summary>
    public class ZXingBarcodeImageView : View
    {
        public static readonly BindableProperty BarcodeFormatProperty =
            BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE);

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public System.Collections.Generic.List<BarcodeFormat> PossibleFormats { get; set; }
        public int DelayBetweenAnalyzingFrames { get; set; }
        public int DelayBetweenContinuousScans { get; set; }
        public int InitialDelayBeforeAnalyzingFrames { get; set; }
        public bool UseNativeScanning { get; set; }
        public bool? AutoRotate { get; set; }
        public bool? TryHarder { get; set; }
        public bool TryInverted { get; set; }
    }
}
