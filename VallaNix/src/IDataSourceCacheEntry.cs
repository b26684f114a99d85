/*
 * Declares Bluetooth availability states and a cache entry contract with an async
 * refresh-if-outdated operation and a last refresh time.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Preferences;

namespace VallaNix
{
    internal enum BluetoothStatus
    {
        NoAdapter,
        Disabled,
        Enabled
    }

    interface IDataSourceCacheEntry
    {
        Task RefreshIfOutdatedAsync();
        DateTime? RefreshedDt { get; set; }
    }
}
