// Stand-in for the Zebra EMDK binding's Symbol.XamarinEMDK.Barcode.ScannerInfo: what kind of scanner a device has.
namespace Symbol.XamarinEMDK.Barcode
{
    public class ScannerInfo : Java.Lang.Object
    {
        /// <summary>
        /// The kinds of scan engine (Java enum); the stand-in's device has a 2D imager.
        /// </summary>
        public sealed class DeviceType : Java.Lang.Object
        {
            private DeviceType()
            {
            }

            public static DeviceType Imager { get; } = new DeviceType();
        }

        internal ScannerInfo()
        {
        }

        public DeviceType GetDeviceType()
        {
            return DeviceType.Imager;
        }
    }
}
