// Stand-in for the Zebra EMDK binding's Symbol.XamarinEMDK.Barcode.ScanDataCollection: the codes one read decoded.
using System.Collections.Generic;

namespace Symbol.XamarinEMDK.Barcode
{
    public class ScanDataCollection : Java.Lang.Object
    {
        private readonly IList<ScanData> _scanData;

        /// <summary>
        /// One decoded code.
        /// </summary>
        public class ScanData : Java.Lang.Object
        {
            internal ScanData(string data)
            {
                Data = data;
            }

            public string Data { get; }
        }

        internal ScanDataCollection(IList<ScanData> scanData)
        {
            _scanData = scanData;
        }

        public IList<ScanData> GetScanData()
        {
            return _scanData;
        }
    }
}
