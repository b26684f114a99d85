/*
 * Carries a barcode error to event handlers, built from either a caught exception, whose message
 * it copies, or a plain message.
 */
using System;


namespace VallaNix
{
    public class BarcodeErrorEventArgs : EventArgs
    {
        public BarcodeErrorEventArgs(Exception e)
        {
            Exception = e;
            Message = e.Message;
        }

        /// <summary>
        /// Built this way, Exception stays null, so handlers should check it before use.
        /// </summary>
        public BarcodeErrorEventArgs(string msg)
        {
            Message = msg;
        }

        public Exception Exception { get; private set; }

        public string Message { get; private set; }
    }


}
