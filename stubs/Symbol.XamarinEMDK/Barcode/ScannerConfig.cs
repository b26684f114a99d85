// Stand-in for the Zebra EMDK binding's Symbol.XamarinEMDK.Barcode.ScannerConfig: a scanner's settings (kept, not acted on).
namespace Symbol.XamarinEMDK.Barcode
{
    public class ScannerConfig : Java.Lang.Object
    {
        /// <summary>
        /// Which sounds a good decode makes (Java enum).
        /// </summary>
        public sealed class DecodeAudioFeedbackMode : Java.Lang.Object
        {
            private DecodeAudioFeedbackMode()
            {
            }

            public static DecodeAudioFeedbackMode Both { get; } = new DecodeAudioFeedbackMode();
        }

        /// <summary>
        /// The feedback a good decode gives.
        /// </summary>
        public class ScanParameters : Java.Lang.Object
        {
            public ScannerConfig.DecodeAudioFeedbackMode DecodeAudioFeedbackMode { get; set; }
            public bool DecodeHapticFeedback { get; set; }
            public bool DecodeLEDFeedback { get; set; }
        }

        internal ScannerConfig()
        {
        }

        public ScanParameters ScanParams { get; } = new ScanParameters();
    }
}
