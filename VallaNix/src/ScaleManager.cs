/*
 * Keeps the app's single scale connection and its settings, and runs Bluetooth discovery to find
 * scales. ScaleManager.Current is a lazily created singleton whose constructor registers a
 * broadcast receiver for Bluetooth intents and restores the interface type, logging flag and saved
 * Bluetooth scale from shared preferences. Changing InterfaceType stops Bluetooth work, stores the
 * choice, then starts Bluetooth (reusing a saved scale or discovering), creates a serial scale, or
 * clears the scale. Discovered and paired devices without known UUIDs are queued and queried one
 * at a time over SDP, and only devices offering the scale's SPP UUID raise ScaleFound.
 */
namespace VallaNix
{
    using Android;
    using Android.Bluetooth;
    using Android.Content;
    using Android.OS;
    using Android.Support.V4.Content;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using VallaNix.Configuration;

    /// <summary>
    /// Carries a newly found Bluetooth scale to ScaleFound subscribers.
    /// </summary>
    internal class ScaleEventArgs : EventArgs
    {
        public LoadMasterBluetoothScale Scale { get; set; }

        public ScaleEventArgs(LoadMasterBluetoothScale scale)
        {
            this.Scale = scale;
        }
    }

    /// <summary>
    /// Manages everything related to scale connection
    /// </summary>
    internal class ScaleManager
    {
        // settings key
        const string PrefInterfaceType = "ScaleInterface";
        /// <summary>
        /// These key strings are what is stored on the device, so changing them loses previously
        /// saved settings.
        /// </summary>
        const string PrefLoggingEnabled = "ScaleLoggingEnabled";
        const string PrefBtAdderss = "ScaleBtAdsress";
        const string PrefBtName = "ScaleBtName";

        // bluetooth
        Stack<BluetoothDevice> devicesWithoutUuids;
        /// <summary>
        /// Request code passed to StartActivityForResult when asking the user to enable Bluetooth.
        /// </summary>
        const int RequestEnableBluetooth = 1; // Arbitrary value, hardcoded
        /// <summary>
        /// Created once in the constructor and registered with the application context for the
        /// lifetime of the singleton.
        /// </summary>
        BluetoothBroadcastReceiver broadcastReceiver;

        // other props
        ScaleInterfaceType _interfaceType;
        /// <summary>
        /// Backing field; assigning CurrentScale instead also saves the Bluetooth name and address,
        /// which StartBluetooth avoids by clearing this field directly.
        /// </summary>
        LoadmasterScale _currentScale;
        bool _loggingEnabled;
        /// <summary>
        /// Stays true through the whole sequence of scanning plus queued UUID lookups, not only
        /// while the adapter is scanning.
        /// </summary>
        public bool IsDiscovering { get; private set; }
        // This is used when user tries to start discovery, but has disabled Bluetooth
        // This handles automatically starting the discovery after Bluetooth is enabled
        bool pendingDiscovery;

        // singleton
        static Lazy<ScaleManager> currentInstance = new Lazy<ScaleManager>();
        public static ScaleManager Current { get { return currentInstance.Value; } }

        // public props
        public ScaleInterfaceType InterfaceType
        {
            get { return _interfaceType; }
            set
            {
                // Assigning the current value does nothing, so reselecting the same type does not
                // restart Bluetooth.
                if (_interfaceType != value)
                {
                    // Leaving Bluetooth first cancels discovery and disconnects the scale, before
                    // the new type is stored.
                    if (_interfaceType == ScaleInterfaceType.Bluetooth)
                    {
                        StopBluetooth();
                    }

                    _interfaceType = value;
                    R2MSApp.WriteToSharedPreferences(PrefInterfaceType, (int)value);

                    if (_interfaceType == ScaleInterfaceType.Bluetooth)
                    {
                        StartBluetooth();
                    }
                    else if(_interfaceType == ScaleInterfaceType.Serial)
                    {
                        // Assigning through CurrentScale also persists the change.
                        CurrentScale = new ZebraSerialScale();
                    }
                    else
                    {
                        CurrentScale = null;
                    }
                }

            }
        }
        public LoadmasterScale CurrentScale
        {
            get { return _currentScale; }
            set
            {
                // Every assignment is saved, so selecting a serial scale or null clears the stored
                // Bluetooth name and address and no Bluetooth scale is restored at next startup.
                _currentScale = value;
                SaveBluetoothScale();
            }
        }
        public bool LoggingEnabled
        {
            get { return _loggingEnabled; }
            set
            {
                _loggingEnabled = value;
                R2MSApp.WriteToSharedPreferences(PrefLoggingEnabled, value);
            }
        }

        public event EventHandler BluetoothStatusChanged;
        public event EventHandler DiscoveryStatusChanged;
        public event EventHandler CurrentScaleChanged;
        public event EventHandler<ScaleEventArgs> ScaleFound;


        public BluetoothStatus BluetoothStatus
        {
            get
            {
                // No adapter means the device has no Bluetooth; otherwise the adapter's enabled
                // flag decides.
                if (BluetoothAdapter.DefaultAdapter == null)
                    return BluetoothStatus.NoAdapter;
                if (BluetoothAdapter.DefaultAdapter.IsEnabled)
                    return BluetoothStatus.Enabled;
                return BluetoothStatus.Disabled;
            }
        }

        public ScaleManager()
        {
            broadcastReceiver = new BluetoothBroadcastReceiver(this);
            LoadSettings();
        }

        /// <summary>
        /// The previous scale is disconnected before it is replaced, and subscribers are told only
        /// after the new one is stored.
        /// </summary>
        public void SelectScale(LoadMasterBluetoothScale scale)
        {
            CurrentScale?.Disconnect();
            CurrentScale = scale;
            CurrentScaleChanged?.Invoke(this, new EventArgs());
        }

        public void EnableBluetooth(Android.App.Activity activity)
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            // Does nothing when there is no adapter or it is already on; the user's answer arrives
            // later as a state-change broadcast, not through this call.
            if (adapter != null && !adapter.IsEnabled)
            {
                Log("ScaleManager ask to enable bluetooth");
                var enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                activity.StartActivityForResult(enableBtIntent, RequestEnableBluetooth);
            }
        }

        public void StartDiscovery(Android.App.Activity activity)
        {
            // bluetooth is off, but we want to discover => enable it
            if (BluetoothStatus == BluetoothStatus.Disabled)
            {
                // Remembered so OnBluetoothStatusChanged restarts discovery once the adapter
                // reports enabled; enabling happens asynchronously through the user's answer, so
                // the check below normally still sees Disabled right after the request.
                pendingDiscovery = true;
                EnableBluetooth(activity);
            }

            if (BluetoothStatus == BluetoothStatus.Enabled)
            {
                Log("ScaleManager start discovery");

                // just to make sure
                pendingDiscovery = false;

                // A fresh stack of devices awaiting an SDP UUID lookup; they are popped in
                // last-in, first-out order.
                devicesWithoutUuids = new Stack<BluetoothDevice>();

                // notify is first and then later in callback if required
                IsDiscovering = true;
                // Listeners hear of discovery before paired devices are reported, then again with
                // the adapter's actual start result.
                DiscoveryStatusChanged?.Invoke(this, new EventArgs());

                // Devices that are already paired, this is convenient information
                GetPairedDevices();

                // Now start discovery
                IsDiscovering = BluetoothAdapter.DefaultAdapter.StartDiscovery();

                DiscoveryStatusChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Stops the adapter scan and drops any pending discovery; devices already queued for UUID
        /// lookup stay in the stack.
        /// </summary>
        public void CancelDiscovery()
        {
            BluetoothAdapter.DefaultAdapter?.CancelDiscovery();
            IsDiscovering = false;
            pendingDiscovery = false;
        }

        /// <summary>
        /// Logs to the documents directory when logging is enabled
        /// </summary>
        public void Log(string msg)
        {
            try
            {
                if(LoggingEnabled)
                {
                    // Newlines and carriage returns are escaped so each message stays on a single
                    // line of the file.
                    msg = msg.Replace("\n", @"\n");
                    msg = msg.Replace("\r", @"\r");
                    File.AppendAllText(GetLogPath(), $"{DateTime.Now} {msg}" + "\n");
                }
            }
            catch(Exception ex)
            {
                ex.AutoLog();
            }
        }

        /// <summary>
        /// The file name holds the current year-month-day, so each day gets its own log file in the
        /// documents folder.
        /// </summary>
        string GetLogPath()
        {
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Log_" + DateTime.Now.ToString("yyyy-MM-dd") + "_scale.log");
        }

        /// <summary>
        /// A non-Bluetooth scale is disconnected and cleared through the field, so no preferences
        /// are written; the saved Bluetooth scale, if any, is then restored. With none saved,
        /// discovery starts; otherwise Bluetooth is only asked to be enabled.
        /// </summary>
        void StartBluetooth()
        {
            if (!(CurrentScale is LoadMasterBluetoothScale))
            {
                CurrentScale?.Disconnect();
                _currentScale = null;
            }
            LoadBluetoothScale(Android.App.Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private));
            if (CurrentScale == null)
                StartDiscovery(R2MSApp.MainActivity);
            else
                EnableBluetooth(R2MSApp.MainActivity);
        }
        /// <summary>
        /// Disconnects only a scale that is not already disconnected; the scale object stays
        /// selected.
        /// </summary>
        void StopBluetooth()
        {
            if (IsDiscovering)
                CancelDiscovery();
            if (CurrentScale != null && CurrentScale.Status != ScaleStatus.Disconnected)
                CurrentScale.Disconnect();
        }

        /// <summary>
        /// Runs from the constructor. The type is written to the field rather than the property, so
        /// loading neither starts Bluetooth nor writes the type back; Manual is used when nothing
        /// is stored.
        /// </summary>
        void LoadSettings()
        {
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
            this.LoggingEnabled = prefs.GetBoolean(PrefLoggingEnabled, false);
            _interfaceType = (ScaleInterfaceType)prefs.GetInt(PrefInterfaceType, (int)ScaleInterfaceType.Manual);
            if (InterfaceType == ScaleInterfaceType.Bluetooth)
                this.LoadBluetoothScale(prefs);
            else if (InterfaceType == ScaleInterfaceType.Serial)
                CurrentScale = new ZebraSerialScale();
        }

        /// <summary>
        /// A scale is created only when an address is stored; the stored name may be null.
        /// </summary>
        void LoadBluetoothScale(ISharedPreferences prefs)
        {
            var btName = prefs.GetString(PrefBtName, null);
            var btAddress = prefs.GetString(PrefBtAdderss, null);
            if (!string.IsNullOrEmpty(btAddress))
                CurrentScale = new LoadMasterBluetoothScale(btName, btAddress);
        }

        void SaveBluetoothScale()
        {
            var scale = this.CurrentScale as LoadMasterBluetoothScale;
            R2MSApp.WriteToSharedPreferences(PrefBtName, scale?.Name);
            R2MSApp.WriteToSharedPreferences(PrefBtAdderss, scale?.Address);
        }

        /// <summary>
        /// Add paired form device to list of scales
        /// </summary>
        void GetPairedDevices()
        {
            // Paired devices go through the same path as discovered ones, so any without cached
            // UUIDs are queued too.
            foreach (BluetoothDevice device in BluetoothAdapter.DefaultAdapter.BondedDevices)
                OnDeviceFound(device);
        }

        /// <summary>
        /// When the scan ends the queued devices are queried, and IsDiscovering stays true until
        /// that queue empties.
        /// </summary>
        void OnDiscoveryFinished()
        {
            FetchNextUuid();
        }

        /// <summary>
        /// Fetches next uuids
        /// </summary>
        public void FetchNextUuid()
        {
            try
            {
                if (devicesWithoutUuids.Any())
                {
                    var dev = devicesWithoutUuids.Pop();
                    // This can fail in some cases
                    // Probably becuase Android requireds pairing device for sdp
                    if (!dev.FetchUuidsWithSdp())
                    {
                        Utils.Log(NLog.Level.WARN, $"Failed to fetch UUID for device: {dev?.Name}");
                        FetchNextUuid();
                    }
                }
                else
                {
                    IsDiscovering = false;
                    OnDiscoveryStatusChanged();
                }
            }
            catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        void OnDeviceFound(BluetoothDevice device)
        {
            try
            {
                MaybeAddDevice(device, fetchUuids: true);
            }
            catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        void OnUuid(BluetoothDevice device)
        {
            try
            {
                MaybeAddDevice(device, fetchUuids: false);
                FetchNextUuid();
            }
            catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        /// <summary>
        /// With fetchUuids false, as in the UUID callback, a device still lacking UUIDs is dropped
        /// instead of queued again, which keeps the lookup chain finite. A device counts as a scale
        /// only if one of its UUIDs equals the scale's SPP UUID, and each match builds a new scale
        /// object, so one device may be reported more than once.
        /// </summary>
        void MaybeAddDevice(BluetoothDevice device, bool fetchUuids)
        {
            var uuids = device.GetUuids();
            if (uuids == null)
            {
                // if searching first time, uuids might be null
                // if paring, this is called without uuids
                if (fetchUuids)
                {
                    this.devicesWithoutUuids.Push(device);
                }
            }
            else if (uuids.Any(id => id.Uuid.Equals(LoadMasterBluetoothScale.SppUuid)))
            {
                var scale = new LoadMasterBluetoothScale(device);
                ScaleFound?.Invoke(this, new ScaleEventArgs(scale));
            }
        }

        void OnDiscoveryStatusChanged()
        {
            DiscoveryStatusChanged?.Invoke(this, new EventArgs());
        }

        void OnBluetoothStatusChanged()
        {
            try
            {
                Log($"ScaleManaget Bluetooth status changed: {BluetoothStatus}");

                BluetoothStatusChanged?.Invoke(this, new EventArgs());

                // when bluetooth is disabled
                if (CurrentScale is LoadMasterBluetoothScale scale)
                {
                    // A selected Bluetooth scale is passed the new adapter status.
                    scale.BluetoothStatusChanged(BluetoothStatus);
                }

                // This is if user tried to start discovery, but had it disabled
                if (BluetoothStatus == BluetoothStatus.Enabled && pendingDiscovery)
                {
                    // Resumes the discovery that StartDiscovery deferred while Bluetooth was off.
                    StartDiscovery(R2MSApp.MainActivity);
                }
            }
            catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        // Listen for devices found, discovery status, uuids, etc.
        class BluetoothBroadcastReceiver : BroadcastReceiver
        {
            ScaleManager manager;

            /// <summary>
            /// Each action gets its own IntentFilter registration, all on the application context.
            /// </summary>
            public BluetoothBroadcastReceiver(ScaleManager manager)
            {
                this.manager = manager;
                Register(BluetoothDevice.ActionFound);
                Register(BluetoothAdapter.ActionDiscoveryFinished);
                Register(BluetoothAdapter.ActionStateChanged);
                Register(BluetoothDevice.ActionUuid);
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // Routes each broadcast to the matching manager handler; found and UUID broadcasts
                // carry the device in ExtraDevice.
                switch (intent.Action)
                {
                    case BluetoothDevice.ActionFound:
                        manager.OnDeviceFound(GetDevice(intent));
                        break;
                    case BluetoothAdapter.ActionDiscoveryFinished:
                        manager.OnDiscoveryFinished();
                        break;
                    case BluetoothAdapter.ActionStateChanged:
                        manager.OnBluetoothStatusChanged();
                        break;
                    case BluetoothDevice.ActionUuid:
                        manager.OnUuid(GetDevice(intent));
                        break;
                    default:
                        break;
                }
            }

            void Register(string action)
            {
                var f = new IntentFilter(action);
                Android.App.Application.Context.RegisterReceiver(this, f);
            }

            private BluetoothDevice GetDevice(Intent intent)
            {
                return intent.GetParcelableExtra(BluetoothDevice.ExtraDevice) as BluetoothDevice;
            }

            private Java.Lang.Object GetUuid(Intent intent)
            {
                return intent.GetParcelableExtra(BluetoothDevice.ExtraUuid);
            }

        }
    }
}
