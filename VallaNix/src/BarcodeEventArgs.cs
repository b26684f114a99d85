using System;

namespace VallaNix
{
    public class BarcodeEventArgs : EventArgs
    {
        public BarcodeEventArgs(string data)
        {
            Data = data;
        }

        /// <summary>
        /// The text the barcode holds.
        /// </summary>
        public string Data { get; private set; }
    }
}
