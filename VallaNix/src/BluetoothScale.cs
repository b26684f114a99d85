/*
 * Connects to a scale over a Bluetooth RFCOMM socket, retries failed connects, and polls the
 * socket for ASCII text that it hands to Parse. ConnectAsync selects this scale in ScaleManager,
 * opens the socket and starts ReadAsync without awaiting it. Disconnect and ReadAsync share the
 * socket and the read cancellation token. If Bluetooth is off, a connect request is parked in
 * pendingConnect and BluetoothStatusChanged resumes it once the adapter reports Enabled.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Android.Bluetooth;

using Java.Util;
using Newtonsoft.Json.Linq;

namespace VallaNix
{

    /// <summary>
    /// Carries a string resource id for the message; the base message is left null, so the text is
    /// known only through ErrorMsgId.
    /// </summary>
    class BluetoothScaleException : Exception
    {
        public int ErrorMsgId { get; protected set; }
        public BluetoothScaleException(int errorMsgId, Exception innerException) : base(null, innerException)
        {
            ErrorMsgId = errorMsgId;
        }
    }

    class LoadMasterBluetoothScale : LoadmasterScale
    {
        public bool IsCurrentScale => ScaleManager.Current.CurrentScale == this;

        public static readonly UUID SppUuid = UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");

        string address;
        string name;

        BluetoothDevice device;
        BluetoothSocket socket;

        /// <summary>
        /// Set when a connect was requested while Bluetooth was disabled; BluetoothStatusChanged
        /// uses it to start that connect later.
        /// </summary>
        bool pendingConnect;
        CancellationTokenSource readCancellTokenSource;

        public override string Name => name;
        /// <summary>
        /// Resource id of the last connect or read failure, returned by StatusTextId while Status
        /// is Error.
        /// </summary>
        int errorMsgId;
        public override int StatusTextId
        {
            get
            {
                // A disabled adapter takes precedence over every scale state, Error included.
                if (ScaleManager.Current.BluetoothStatus == BluetoothStatus.Disabled)
                    return Resource.String.scaleBluettothNotActivated;
                else if (Status == ScaleStatus.Error)
                    return errorMsgId;
                else
                    return base.StatusTextId;
            }
        }

        public string Address => address;

        public LoadMasterBluetoothScale(string name, string address)
        {
            this.name = name;
            this.address = address;
        }

        public LoadMasterBluetoothScale(BluetoothDevice device)
        {
            this.device = device;
            this.name = device.Name;
            this.address = device.Address;
        }

        public override Task ConnectAsync()
        {
            return ConnectAsync(2);
        }
        /// <summary>
        /// Each failure disconnects and calls itself with one fewer retry, so the public overload's
        /// 2 gives up to three attempts: 2 fails, 1 fails, 0 fails, then Status becomes Error and a
        /// BluetoothScaleException is thrown. A TaskCanceledException maps to the not-found
        /// message, anything else to the generic error.
        /// </summary>
        private async Task ConnectAsync(int numReconnects)
        {
            try
            {
                ScaleManager.Current.Log($"BluetoothScale connecting to: {Name}, {address}");
                if (ScaleManager.Current.BluetoothStatus == BluetoothStatus.Disabled)
                {
                    // No connect is attempted here; the request to enable Bluetooth returns at
                    // once.
                    pendingConnect = true;
                    ScaleManager.Current.EnableBluetooth(R2MSApp.MainActivity);
                    return;
                }
                pendingConnect = false;
                // An Android discovery scan that is still running can slow or disturb the RFCOMM
                // connect.
                ScaleManager.Current.CancelDiscovery();
                if (!IsCurrentScale)
                    ScaleManager.Current.SelectScale(this);
                Status = ScaleStatus.Connecting;
                if (device == null)
                    device = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(address);
                socket = device.CreateRfcommSocketToServiceRecord(SppUuid);
                await socket.ConnectAsync();
                // Not awaited; ReadAsync's own catch handles read failures and sets the error
                // status.
                _ = ReadAsync();
                ScaleManager.Current.Log("BluetoothScale connected");
                Status = ScaleStatus.Connected;
            }
            catch (Exception ex)
            {
                Disconnect();
                if (numReconnects > 0)
                {
                    int c;
                    await ConnectAsync(c = numReconnects - 1);
                }
                else
                {
                    Utils.AutoLog(ex);
                    if (ex is TaskCanceledException)
                        errorMsgId = Resource.String.scaleNotFound;
                    else
                        errorMsgId = Resource.String.scaleErr;
                    Status = ScaleStatus.Error;
                    throw new BluetoothScaleException(errorMsgId, ex);
                }
            }
        }

        /// <summary>
        /// The read token is cancelled before the socket closes, so ReadAsync's catch sees a
        /// requested cancellation and leaves Status alone. Status ends NotConnected even when no
        /// socket exists.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                if (socket != null)
                {
                    ScaleManager.Current.Log($"BluetoothScale disconnecting");
                    readCancellTokenSource?.Cancel();
                    if (socket.IsConnected)
                        socket.Close();
                    socket = null;
                    ScaleManager.Current.Log($"BluetoothScale disconnected");
                }
                Status = ScaleStatus.NotConnected;
            }
            catch (Exception ex)
            {
                Status = ScaleStatus.Error;
                Utils.AutoLog(ex);
                ScaleManager.Current.Log(ex.Message);
            }
        }

        public void BluetoothStatusChanged(BluetoothStatus status)
        {
            switch (status)
            {
                case BluetoothStatus.Enabled:
                    // Only a deferred connect is resumed; any status other than Enabled marks the
                    // scale as not connected.
                    if (pendingConnect) ConnectAsync();
                    break;
                default:
                    Status = ScaleStatus.NotConnected;
                    break;
            }
        }

        private async Task ReadAsync()
        {
            try
            {
                ScaleManager.Current.Log($"BluetoothScale begin read");
                // A fresh token per read loop, so a cancellation from an earlier Disconnect does
                // not stop this one.
                readCancellTokenSource = new CancellationTokenSource();
                while (socket?.IsConnected == true)
                {
                    // Sized to the socket's reported maximum packet, or 256 bytes when it reports
                    // none; one read may hold only part of what the scale sent.
                    int size = socket.MaxReceivePacketSize > 0 ? socket.MaxReceivePacketSize : 256;
                    byte[] inputBuffer = new byte[size];

                    int len = await socket.InputStream.ReadAsync(inputBuffer, 0, inputBuffer.Length, readCancellTokenSource.Token);
                    if (len > 0)
                    {
                        string display = Encoding.ASCII.GetString(inputBuffer, 0, len);
                        Parse(display);
                    }

                    // Reads are spaced by 250 ms, so the socket is read at most about four times
                    // per second.
                    await Task.Delay(250);
                }
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
                // The error is reported only when the token was not cancelled; cancellation by
                // Disconnect is the expected way out of the loop.
                if (readCancellTokenSource?.IsCancellationRequested != true)
                {
                    Disconnect();
                    errorMsgId = Resource.String.scaleErr;
                    Status = ScaleStatus.Error;
                }
            }
        }
    }
}
