// Stand-in for the Zebra EMDK binding's Symbol.XamarinEMDK.Barcode.Scanner (the built-in barcode reader).
// There is no scan engine: the host hands each code in with Scanner.DeliverScan(code) (its `scan CODE`). Like the
// trigger on a device, it reaches the last enabled scanner whose read is pending; that read ends with the Data event
// (the one code) and then Status Idle. Enable and CancelRead report Idle too. The events come after the call that
// caused them, posted to the SynchronizationContext that was current at Enable (the UI thread), or to the thread pool
// when there was none.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Symbol.XamarinEMDK.Barcode
{
    public class Scanner : Java.Lang.Object
    {
        private static readonly List<Scanner> _enabledScanners = new List<Scanner>();

        private SynchronizationContext _eventContext;
        private ScannerConfig _config = new ScannerConfig();

        /// <summary>
        /// How a read is started (Java enum): Hard waits for the trigger, SoftAlways starts at once.
        /// </summary>
        public sealed class TriggerTypes : Java.Lang.Object
        {
            private TriggerTypes()
            {
            }

            public static TriggerTypes Hard { get; } = new TriggerTypes();
            public static TriggerTypes SoftAlways { get; } = new TriggerTypes();
        }

        public class DataEventArgs : EventArgs
        {
            public DataEventArgs(ScanDataCollection p0)
            {
                P0 = p0;
            }

            public ScanDataCollection P0 { get; }
        }

        public class StatusEventArgs : EventArgs
        {
            public StatusEventArgs(StatusData p0)
            {
                P0 = p0;
            }

            public StatusData P0 { get; }
        }

        public event EventHandler<DataEventArgs> Data;
        public event EventHandler<StatusEventArgs> Status;

        internal Scanner()
        {
        }

        public bool IsEnabled { get; private set; }
        public bool IsReadPending { get; private set; }
        public TriggerTypes TriggerType { get; set; } = TriggerTypes.Hard;
        public ScannerInfo ScannerInfo { get; } = new ScannerInfo();

        /// <summary>
        /// Hands <paramref name="code"/> to the last enabled scanner with a pending read, as if it had been scanned;
        /// false when no scanner is reading.
        /// </summary>
        public static bool DeliverScan(string code)
        {
            Scanner scanner;
            lock (_enabledScanners)
            {
                scanner = _enabledScanners.FindLast(s => s.IsReadPending);
                if (scanner == null)
                {
                    return false;
                }
                scanner.IsReadPending = false;
            }
            var scanData = new ScanDataCollection(new List<ScanDataCollection.ScanData> { new ScanDataCollection.ScanData(code) });
            scanner.Post(() =>
            {
                scanner.Data?.Invoke(scanner, new DataEventArgs(scanData));
                scanner.Status?.Invoke(scanner, new StatusEventArgs(new StatusData(StatusData.ScannerStates.Idle)));
            });
            return true;
        }

        public void Enable()
        {
            lock (_enabledScanners)
            {
                _eventContext = SynchronizationContext.Current;
                IsEnabled = true;
                _enabledScanners.Remove(this);
                _enabledScanners.Add(this);
            }
            PostIdle();
        }

        public void Disable()
        {
            lock (_enabledScanners)
            {
                IsEnabled = false;
                IsReadPending = false;
                _enabledScanners.Remove(this);
            }
        }

        /// <summary>
        /// Starts a read; it ends when a code is delivered or the read is cancelled.
        /// </summary>
        public void Read()
        {
            lock (_enabledScanners)
            {
                IsReadPending = true;
            }
        }

        public void CancelRead()
        {
            lock (_enabledScanners)
            {
                if (!IsReadPending)
                {
                    return;
                }
                IsReadPending = false;
            }
            PostIdle();
        }

        public ScannerConfig GetConfig()
        {
            return _config;
        }

        public void SetConfig(ScannerConfig config)
        {
            _config = config;
        }

        private void PostIdle()
        {
            Post(() => Status?.Invoke(this, new StatusEventArgs(new StatusData(StatusData.ScannerStates.Idle))));
        }

        private void Post(Action raise)
        {
            if (_eventContext != null)
            {
                _eventContext.Post(_ => raise(), null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(_ => raise());
            }
        }
    }
}
