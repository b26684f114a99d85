using System;
using Android.OS;
using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Base of the screens that take codes from the built-in barcode reader of a Zebra device. The
    /// reader is on while the screen is resumed; each code read arrives on the UI thread in
    /// OnBarcodeReceived.
    /// </summary>
    public abstract class BarcodeReaderFragmentBase : V4AppFragmentBase
    {
        private IBarcodeScanner barcodeScanner;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Other devices have no built-in reader; there the camera reader is used instead.
            if (Utils.IsZebra())
            {
                try
                {
                    barcodeScanner = new ZebraBarcodeScanner(Activity);
                }
                catch (Exception ex)
                {
                    Log(ex, "The barcode reader could not be opened");
                }
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            if (barcodeScanner != null)
            {
                barcodeScanner.CodeReceived += BarcodeScanner_CodeReceived;
                barcodeScanner.Error += BarcodeScanner_Error;
                barcodeScanner.InitScanner();
            }
        }

        public override void OnPause()
        {
            if (barcodeScanner != null)
            {
                barcodeScanner.CodeReceived -= BarcodeScanner_CodeReceived;
                barcodeScanner.Error -= BarcodeScanner_Error;
                barcodeScanner.DeinitScanner();
            }

            base.OnPause();
        }

        /// <summary>
        /// Called for each code read; does nothing unless a screen overrides it.
        /// </summary>
        protected virtual void OnBarcodeReceived(string code)
        {
        }

        private void BarcodeScanner_CodeReceived(object sender, BarcodeEventArgs e)
        {
            // The reader raises its events on its own thread.
            Activity?.RunOnUiThread(() => OnBarcodeReceived(e.Data));
        }

        private void BarcodeScanner_Error(object sender, BarcodeErrorEventArgs e)
        {
            Log(Level.ERROR, "Barcode reader error: {0}", e.Message);
            Activity?.RunOnUiThread(() => (Activity as IScannerNotifications)?.ShowScannerNotification(e.Message, MainActivity.InfoMessageType.Error));
        }
    }
}
