// Stand-in for ZXing.Net.Mobile's ZXing.Mobile.MobileBarcodeScanningOptions: how the camera scanner decodes.
namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        /// <summary>
        /// Spend more time to find harder codes.
        /// </summary>
        public bool? TryHarder { get; set; }
    }
}
