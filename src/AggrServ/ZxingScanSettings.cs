using System.ComponentModel;

namespace AggrServ
{
    /// <summary>
    /// The barcode scanner's tuning, shown on the policy page; it is not saved.
    /// </summary>
    public class ZxingScanSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by setters that PropertyChanged.Fody weaves into the auto-properties below.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public int DelayBetweenAnalyzingFrames { get; set; }
        public int DelayBetweenContinuousScans { get; set; }
        public int InitialDelayBeforeAnalyzingFrames { get; set; }
        public bool UseNativeScan { get; set; }
        public bool AutoRotate { get; set; }
        public bool TryHarder { get; set; }
        public bool TryInverted { get; set; }

        /// <summary>
        /// The scanner's own delays (ms); a policy's PDF417 code reads best with TryHarder.
        /// </summary>
        public void SetDefaults()
        {
            DelayBetweenAnalyzingFrames = 150;
            DelayBetweenContinuousScans = 1000;
            InitialDelayBeforeAnalyzingFrames = 300;
            UseNativeScan = false;
            AutoRotate = true;
            TryHarder = true;
            TryInverted = false;
        }
    }
}
