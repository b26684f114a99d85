/*
 * Wraps the EMDK barcode API so the rest of the app sees only the CodeReceived and Error events of
 * IBarcodeScanner. The constructor only requests the EMDK manager. The scanner is set up later in
 * OnOpened, which calls InitScanner to hook the data and status handlers, enable the default
 * device and apply feedback settings with a hard trigger. Each time the scanner reports Idle, a
 * new read is armed, so every trigger press can decode. StartScan and StopScan switch between a
 * software-started read and waiting for the button. Apart from the constructor, failures are
 * reported through Error rather than thrown.
 */
using Android.Content;
using Symbol.XamarinEMDK;
using Symbol.XamarinEMDK.Barcode;
using System;

namespace VallaNix
{
    // https://techdocs.zebra.com/emdk-for-xamarin/7-0/tutorial/implementbarcodefeature/
    public class ZebraBarcodeScanner : Java.Lang.Object, EMDKManager.IEMDKListener, IBarcodeScanner
    {
        private EMDKManager emdkManager;
        private BarcodeManager barcodeManager;
        private Scanner scanner;
        /// <summary>
        /// Set to true only after SetConfigs finishes without an exception. While it is false,
        /// Scanner_Status calls SetConfigs again on each Idle status.
        /// </summary>
        private bool configsSet;

        public event EventHandler<BarcodeErrorEventArgs> Error;
        public event EventHandler<BarcodeEventArgs> CodeReceived;

        public ZebraBarcodeScanner(Android.Content.Context context)
        {
            // The manager is not returned here but delivered later through OnOpened on this
            // listener. Until then scanner is null, so StartScan or StopScan end in a caught
            // exception that is raised as Error.
            EMDKResults results = EMDKManager.GetEMDKManager(context,this);
            if (results.StatusCode != EMDKResults.STATUS_CODE.Success) 
            {
                throw new Exception("ZebraBarcodeScanner error getting EMDKManager: " + results.StatusString + ", " + results.ExtendedStatusMessage);
            }
        }

        /// <summary>
        /// Releases the whole manager. The scanner and barcodeManager fields are left as they are.
        /// </summary>
        public void OnClosed()
        {
            if (emdkManager != null)
            {
                emdkManager.Release();
                emdkManager = null;
            }
        }

        public void OnOpened(EMDKManager manager)
        {
            emdkManager = manager;
            InitScanner();
        }

        /// <summary>
        /// If the manager, the barcode feature or the device is missing, the method returns without
        /// raising Error, and scanner stays null.
        /// </summary>
        public void InitScanner()
        {
            try 
            {
                if (emdkManager != null) 
                {
                    barcodeManager = emdkManager.GetInstance(EMDKManager.FEATURE_TYPE.Barcode) as BarcodeManager;
                    if (barcodeManager != null) 
                    {
                        scanner = barcodeManager.GetDevice(BarcodeManager.DeviceIdentifier.Default);
                        if (scanner != null)
                        {
                            scanner.Data += Scanner_Data;
                            scanner.Status += Scanner_Status;
                            scanner.Enable();
                            SetConfigs();
                        }
                    }
                }
            }
            catch (Exception ex) 
            {
                Error?.Invoke(this, new BarcodeErrorEventArgs(ex));
            }
        }
        /// <summary>
        /// Handler removal and Disable failures are reported, but the barcode feature is still
        /// released and the fields cleared afterwards, so InitScanner can run again.
        /// </summary>
        public void DeinitScanner()
        {
            if (emdkManager != null) 
            {
                if (scanner != null) 
                {
                    try 
                    {
                        scanner.Data -= Scanner_Data;
                        scanner.Status -= Scanner_Status;
                        scanner.Disable();
                    }
                    catch (Exception ex) 
                    {
                        Error?.Invoke(this, new BarcodeErrorEventArgs(ex));
                    }
                }
                if(barcodeManager != null) 
                {
                    emdkManager.Release(EMDKManager.FEATURE_TYPE.Barcode);
                }
                barcodeManager = null;
                scanner = null;
            }
        }

        private void Scanner_Data(object sender, Scanner.DataEventArgs e)
        {
            try 
            {
                // One Data event may carry several decoded items, and each raises its own
                // CodeReceived. An exception stops the loop, so the remaining items in that event
                // are not raised.
                foreach (var data in e.P0.GetScanData())
                {
                    CodeReceived?.Invoke(this, new BarcodeEventArgs(data.Data));
                }
            }
            catch (Exception ex) 
            {
                Error?.Invoke(this, new BarcodeErrorEventArgs(ex));
            }
        }

        private void SetConfigs()
        {
            try 
            {
                // The current configuration is read, changed and written back with SetConfig, so
                // settings not touched here keep their device values.
                ScannerConfig config = scanner.GetConfig();
                ScannerInfo.DeviceType deviceType = scanner.ScannerInfo.GetDeviceType();
                // When action button is pressed the scanner will not only scan the code, 
                // but it will also do one or both of the feedback events for a valid scan.

                config.ScanParams.DecodeAudioFeedbackMode = ScannerConfig.DecodeAudioFeedbackMode.Both;
                config.ScanParams.DecodeHapticFeedback = true;
                config.ScanParams.DecodeLEDFeedback = true;

                // Once all configuration has been done it is submitted to the scanning instance to apply.
                scanner.SetConfig(config);
                // The trigger type is set after SetConfig, so configsSet becomes true only when
                // both steps succeed.
                scanner.TriggerType = Scanner.TriggerTypes.Hard;
                configsSet = true;
            }
            catch (Exception ex) 
            {
                Error?.Invoke(this, new BarcodeErrorEventArgs(ex));
            }
        }

        private void Scanner_Status(object sender, Scanner.StatusEventArgs e)
        {
            // Only the Idle state is handled. A finished read does not re-arm itself, so a new
            // Read is started here whenever nothing is pending.
            if (e.P0.State == StatusData.ScannerStates.Idle) 
            {
                try 
                {
                    if (scanner.IsEnabled && !scanner.IsReadPending) 
                    {
                        if (!configsSet) 
                        {
                            SetConfigs();
                        }
                        // IsReadPending is checked again because SetConfigs may have run since the
                        // first check. In Soft mode nothing is armed here, and StartScan issues
                        // the read itself.
                        if (scanner.TriggerType == Scanner.TriggerTypes.Hard && !scanner.IsReadPending)
                        {
                            scanner.Read();
                        }
                    }
                }
                catch (Exception ex) 
                {
                    Error?.Invoke(this, new BarcodeErrorEventArgs(ex));
                }
            }

        }

        public void StartScan() 
        {
            try {
                // SoftAlways lets Read start decoding without a button press. Any pending
                // hard-trigger read is cancelled first so this Read starts fresh.
                scanner.TriggerType = Scanner.TriggerTypes.SoftAlways;
                if (scanner.IsReadPending) {
                    scanner.CancelRead();
                }
                scanner.Read();
            }
            catch (Exception ex) 
            {
                Error?.Invoke(this, new BarcodeErrorEventArgs(ex));
            }
        }

        public void StopScan() 
        {
            try {
                scanner.CancelRead();
                // When in SoftAlways mode, it can cause a bad Barcode event to be immediately issued.
                // This Hard TriggerType then forces the next scan to be manually initiated by a button press.
                scanner.TriggerType = Scanner.TriggerTypes.Hard;
            }
            catch (Exception ex) 
            {
                Error?.Invoke(this, new BarcodeErrorEventArgs(ex));
            }
        }
    }
}
