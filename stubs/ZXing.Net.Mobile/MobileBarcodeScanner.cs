// Stand-in for ZXing.Net.Mobile's ZXing.Mobile.MobileBarcodeScanner (the camera barcode scanner screen).
// There is no camera: Scan waits for the host. MobileBarcodeScanner.DeliverScan(code) (the host's `scan CODE`)
// completes the pending scan with a ZXing.Result of that text (format CODE_128), and MobileBarcodeScanner.GoBack()
// (the host's `back`) completes it with null, as leaving the scanner screen does. Both return false when no scan
// is pending.
using System.Text;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        private static readonly object _lock = new object();
        private static TaskCompletionSource<Result> _pendingScan;

        /// <summary>
        /// Called once with the app before any scan. The stand-in opens no camera screen, so it needs nothing from it.
        /// </summary>
        public static void Initialize(Android.App.Application app)
        {
        }

        /// <summary>
        /// Opens the scanner screen; the result is the scanned code, or null when the user goes back.
        /// </summary>
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var scan = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            TaskCompletionSource<Result> left;
            lock (_lock)
            {
                left = _pendingScan;
                _pendingScan = scan;
            }
            // A new scanner screen replaces one still open, which ends without a result.
            left?.TrySetResult(null);
            return scan.Task;
        }

        /// <summary>
        /// Completes the pending scan with <paramref name="code"/>; false when no scan is pending.
        /// </summary>
        public static bool DeliverScan(string code)
        {
            return Complete(new Result(code, Encoding.UTF8.GetBytes(code), new ResultPoint[0], BarcodeFormat.CODE_128));
        }

        /// <summary>
        /// Leaves the scanner screen: the pending scan ends with null; false when no scan is pending.
        /// </summary>
        public static bool GoBack()
        {
            return Complete(null);
        }

        private static bool Complete(Result result)
        {
            TaskCompletionSource<Result> scan;
            lock (_lock)
            {
                scan = _pendingScan;
                _pendingScan = null;
            }
            return scan != null && scan.TrySetResult(result);
        }
    }
}
