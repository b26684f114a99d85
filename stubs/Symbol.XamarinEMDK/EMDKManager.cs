// Stand-in for the Zebra EMDK binding's Symbol.XamarinEMDK.EMDKManager: the entry to the EMDK service of a Zebra device.
// The stand-in acts as a Zebra device with EMDK installed: every request succeeds, and the listener's OnOpened comes
// after the call returns, posted to the caller's SynchronizationContext (the UI thread), or to the thread pool when
// there is none, as the service's callback comes on a device.
using System.Threading;
using Android.Content;
using Symbol.XamarinEMDK.Barcode;
using Symbol.XamarinEMDK.SerialComm;

namespace Symbol.XamarinEMDK
{
    public class EMDKManager : Java.Lang.Object
    {
        private BarcodeManager _barcodeManager;
        private SerialCommMgr _serialCommMgr;

        /// <summary>
        /// Told when the EMDK service has opened the manager, and when it has closed it.
        /// </summary>
        public interface IEMDKListener
        {
            void OnOpened(EMDKManager manager);
            void OnClosed();
        }

        /// <summary>
        /// The EMDK features a manager hands out (Java enum).
        /// </summary>
        public sealed class FEATURE_TYPE : Java.Lang.Object
        {
            private FEATURE_TYPE()
            {
            }

            public static FEATURE_TYPE Barcode { get; } = new FEATURE_TYPE();
            public static FEATURE_TYPE Serialcomm { get; } = new FEATURE_TYPE();
        }

        private EMDKManager()
        {
        }

        /// <summary>
        /// Requests the manager; it arrives later through <paramref name="listener"/>'s OnOpened.
        /// </summary>
        public static EMDKResults GetEMDKManager(Context context, IEMDKListener listener)
        {
            var manager = new EMDKManager();
            var uiContext = SynchronizationContext.Current;
            if (uiContext != null)
            {
                uiContext.Post(_ => listener.OnOpened(manager), null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(_ => listener.OnOpened(manager));
            }
            return new EMDKResults(EMDKResults.STATUS_CODE.Success);
        }

        /// <summary>
        /// The feature's manager (BarcodeManager or SerialCommMgr), the same one until it is released.
        /// </summary>
        public Java.Lang.Object GetInstance(FEATURE_TYPE featureType)
        {
            if (featureType == FEATURE_TYPE.Barcode)
            {
                return _barcodeManager ?? (_barcodeManager = new BarcodeManager());
            }
            if (featureType == FEATURE_TYPE.Serialcomm)
            {
                return _serialCommMgr ?? (_serialCommMgr = new SerialCommMgr());
            }
            return null;
        }

        /// <summary>
        /// Releases every feature this manager handed out.
        /// </summary>
        public void Release()
        {
            Release(FEATURE_TYPE.Barcode);
            Release(FEATURE_TYPE.Serialcomm);
        }

        /// <summary>
        /// Releases one feature: its scanner is disabled, its serial port closed.
        /// </summary>
        public void Release(FEATURE_TYPE featureType)
        {
            if (featureType == FEATURE_TYPE.Barcode && _barcodeManager != null)
            {
                _barcodeManager.Release();
                _barcodeManager = null;
            }
            else if (featureType == FEATURE_TYPE.Serialcomm && _serialCommMgr != null)
            {
                _serialCommMgr.Close();
                _serialCommMgr = null;
            }
        }
    }
}
