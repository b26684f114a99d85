// Stand-in for the Zebra EMDK binding's Symbol.XamarinEMDK.Barcode.BarcodeManager: hands out the device's barcode scanners.
namespace Symbol.XamarinEMDK.Barcode
{
    public class BarcodeManager : Java.Lang.Object
    {
        private Scanner _scanner;

        /// <summary>
        /// Names a scanner of the device (Java enum).
        /// </summary>
        public sealed class DeviceIdentifier : Java.Lang.Object
        {
            private DeviceIdentifier()
            {
            }

            public static DeviceIdentifier Default { get; } = new DeviceIdentifier();
        }

        internal BarcodeManager()
        {
        }

        /// <summary>
        /// The device's one built-in scanner, the same object on each call.
        /// </summary>
        public Scanner GetDevice(DeviceIdentifier deviceIdentifier)
        {
            return _scanner ?? (_scanner = new Scanner());
        }

        /// <summary>
        /// Called when the manager's feature is released: the scanner stops reading.
        /// </summary>
        internal void Release()
        {
            _scanner?.Disable();
        }
    }
}
