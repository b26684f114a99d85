/*
 * Describes a barcode scanner that is set up and torn down, starts and stops scans, and raises
 * events for codes and errors.
 */
using System;

namespace VallaNix
{
    public interface IBarcodeScanner
    {
        event EventHandler<BarcodeErrorEventArgs> Error;
        event EventHandler<BarcodeEventArgs> CodeReceived;

        void InitScanner();
        void DeinitScanner();
        void StartScan();
        void StopScan();
    }
}
