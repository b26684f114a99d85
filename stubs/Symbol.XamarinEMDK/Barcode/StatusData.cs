// Stand-in for the Zebra EMDK binding's Symbol.XamarinEMDK.Barcode.StatusData: a scanner's state change.
namespace Symbol.XamarinEMDK.Barcode
{
    public class StatusData : Java.Lang.Object
    {
        /// <summary>
        /// The states a scanner reports (Java enum). Idle: enabled, no read in progress.
        /// </summary>
        public sealed class ScannerStates : Java.Lang.Object
        {
            private ScannerStates()
            {
            }

            public static ScannerStates Idle { get; } = new ScannerStates();
        }

        internal StatusData(ScannerStates state)
        {
            State = state;
        }

        public ScannerStates State { get; }
    }
}
