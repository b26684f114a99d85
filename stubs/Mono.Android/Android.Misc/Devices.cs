// Stand-in for the device parts of Xamarin.Android the app uses. Bluetooth: the paired devices
// come from the environment variable VALLANIX_BLUETOOTH_DEVICES ("Name|AA:BB:CC:DD:EE:FF|host:port",
// ';' between devices) and a socket to one is a TCP connection to its host:port on this machine,
// so the scale's bytes are what a program listening there sends. Location: updates go to the
// listeners the app registered when the host feeds a position (AndroidDevice.FeedLocation).
// Gestures: the signature pad's strokes come from the host's taps on it. Also the EXIF reader,
// MediaStore/OpenableColumns names, default preferences and MIME types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using SkiaSharp;

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";

        static BluetoothAdapter _default;
        readonly List<BluetoothDevice> _devices;

        BluetoothAdapter()
        {
            var setting = System.Environment.GetEnvironmentVariable("VALLANIX_BLUETOOTH_DEVICES") ?? "";
            _devices = setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(BluetoothDevice.FromSetting).Where(d => d != null).ToList();
        }

        /// <summary>The phone's Bluetooth adapter, on, with the devices the setting names.</summary>
        public static BluetoothAdapter DefaultAdapter => _default ?? (_default = new BluetoothAdapter());

        /// <summary>
        /// Always true in this stub, while Android reports whether the adapter is actually switched
        /// on.
        /// </summary>
        public bool IsEnabled => true;
        public bool IsDiscovering { get; private set; }
        public ICollection<BluetoothDevice> BondedDevices => _devices.ToList();

        public static bool CheckBluetoothAddress(string address) => address != null && System.Text.RegularExpressions.Regex.IsMatch(address, "^([0-9A-F]{2}:){5}[0-9A-F]{2}$");

        public BluetoothDevice GetRemoteDevice(string address)
        {
            if (!CheckBluetoothAddress(address))
                throw new Java.Lang.IllegalArgumentException(address + " is not a valid Bluetooth address");
            return _devices.FirstOrDefault(d => d.Address == address) ?? new BluetoothDevice("", address, null);
        }

        /// <summary>Finds the set devices: ActionFound for each, then ActionDiscoveryFinished, as broadcasts.</summary>
        public bool StartDiscovery()
        {
            IsDiscovering = true;
            var context = AndroidDevice.Application;
            // Every ActionFound broadcast goes out during this call, and only for the devices from
            // the setting. On Android the scan runs on its own for several seconds and also
            // reports unpaired devices nearby.
            context.SendBroadcast(new Intent(ActionDiscoveryStarted));
            foreach (var device in _devices)
                context.SendBroadcast(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, device));
            // ActionDiscoveryFinished is sent later from the main looper, and only if
            // CancelDiscovery has not cleared IsDiscovering by then.
            Looper.MainLooper.Post(() =>
            {
                if (!IsDiscovering)
                    return;
                IsDiscovering = false;
                context.SendBroadcast(new Intent(ActionDiscoveryFinished));
            });
            return true;
        }

        public bool CancelDiscovery()
        {
            // Cancelling here sends no ActionDiscoveryFinished, because the posted callback
            // returns early once IsDiscovering is false. Android broadcasts that action when
            // discovery is cancelled.
            IsDiscovering = false;
            return true;
        }
    }

    public sealed class ParcelUuid : Java.Lang.Object, IParcelable
    {
        public ParcelUuid(Java.Util.UUID uuid)
        {
            Uuid = uuid;
        }

        public Java.Util.UUID Uuid { get; }
        public override string ToString() => Uuid.ToString();
    }

    /// <summary>A device the setting names: a serial-port (SPP) device behind a TCP endpoint.</summary>
    public class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionUuid = "android.bluetooth.device.action.UUID";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraUuid = "android.bluetooth.device.extra.UUID";

        static readonly Java.Util.UUID SerialPortUuid = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");

        internal BluetoothDevice(string name, string address, string endpoint)
        {
            Name = name;
            Address = address;
            Endpoint = endpoint;
        }

        internal static BluetoothDevice FromSetting(string entry)
        {
            var parts = entry.Split('|');
            return parts.Length < 3 ? null : new BluetoothDevice(parts[0].Trim(), parts[1].Trim().ToUpperInvariant(), parts[2].Trim());
        }

        internal string Endpoint { get; }
        public string Name { get; }
        public string Address { get; }

        public ParcelUuid[] GetUuids() => Endpoint == null ? null : new[] { new ParcelUuid(SerialPortUuid) };

        /// <summary>Looks up the device's services: an ActionUuid broadcast follows.</summary>
        public bool FetchUuidsWithSdp()
        {
            var uuids = GetUuids();
            var intent = new Intent(ActionUuid).PutExtra(ExtraDevice, this);
            if (uuids != null)
                intent.PutExtra(ExtraUuid, uuids[0]);
            AndroidDevice.Application.SendBroadcast(intent);
            return true;
        }

        /// <summary>
        /// The uuid argument is ignored. Every socket connects to the device's TCP endpoint, while
        /// Android uses the uuid to find the service on the device.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
        public override string ToString() => Address;
        public override bool Equals(object obj) => obj is BluetoothDevice d && d.Address == Address;
        public override int GetHashCode() => Address.GetHashCode();
    }

    /// <summary>An RFCOMM socket: a TCP connection to the device's endpoint on this machine.</summary>
    public sealed class BluetoothSocket : Java.Lang.Object, IDisposable
    {
        readonly TcpClient _client = new TcpClient();
        NetworkStream _stream;

        internal BluetoothSocket(BluetoothDevice device)
        {
            RemoteDevice = device;
        }

        public BluetoothDevice RemoteDevice { get; }
        public bool IsConnected => _stream != null && _client.Connected;
        public int MaxReceivePacketSize => 990;
        public Stream InputStream => _stream ?? throw new Java.IO.IOException("socket not connected");

        public async Task ConnectAsync()
        {
            var endpoint = RemoteDevice.Endpoint ?? throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            int colon = endpoint.LastIndexOf(':');
            try
            {
                await _client.ConnectAsync(endpoint.Substring(0, colon), int.Parse(endpoint.Substring(colon + 1))).ConfigureAwait(false);
            }
            catch (SocketException ex)
            {
                throw new Java.IO.IOException("read failed, socket might closed or timeout: " + ex.Message);
            }
            _stream = _client.GetStream();
        }

        public void Close()
        {
            _stream = null;
            _client.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }
}

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    public class Location : Java.Lang.Object, IParcelable
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
        /// <summary>
        /// Always true in this stub. Android's Location reports true only after an accuracy has
        /// been set.
        /// </summary>
        public bool HasAccuracy => true;

        public float DistanceTo(Location dest)
        {
            var results = new float[1];
            DistanceBetween(Latitude, Longitude, dest.Latitude, dest.Longitude, results);
            return results[0];
        }

        /// <summary>The great-circle distance in metres.</summary>
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            const double earthRadius = 6371008.8;
            double dLat = (endLatitude - startLatitude) * Math.PI / 180;
            double dLon = (endLongitude - startLongitude) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(startLatitude * Math.PI / 180) * Math.Cos(endLatitude * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // This is the haversine formula on a sphere of mean radius: one degree of latitude
            // gives 6371008.8 × π / 180 ≈ 111195 m. Android computes on the WGS84 ellipsoid and
            // also fills in bearings when results is longer than one; this stub only writes
            // results[0].
            results[0] = (float)(earthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }

        public override string ToString() => $"Location[{Provider} {Latitude:0.000000},{Longitude:0.000000}]";
    }

    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Location location);
    }

    public class GnssStatus : Java.Lang.Object
    {
        public abstract class Callback : Java.Lang.Object
        {
            public virtual void OnFirstFix(int ttffMillis) { }
            public virtual void OnSatelliteStatusChanged(GnssStatus status) { }
        }
    }

    /// <summary>Delivers the positions the host feeds to the listeners the app registered.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        internal static readonly LocationManager Instance = new LocationManager();
        readonly List<(string Provider, ILocationListener Listener)> _listeners = new List<(string, ILocationListener)>();

        public bool IsProviderEnabled(string provider) => true;

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            // minTime and minDistance are ignored, so every position that Deliver receives reaches
            // the listener.
            lock (_listeners)
                _listeners.Add((provider, listener));
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_listeners)
                _listeners.RemoveAll(l => l.Listener == listener);
        }

        /// <summary>A new position: every registered listener's OnLocationChanged, on the UI thread.</summary>
        internal void Deliver(double latitude, double longitude)
        {
            List<(string Provider, ILocationListener Listener)> listeners;
            lock (_listeners)
                listeners = _listeners.ToList();
            foreach (var entry in listeners)
                entry.Listener.OnLocationChanged(new Location(entry.Provider ?? GpsProvider) { Latitude = latitude, Longitude = longitude, Accuracy = 5 });
        }
    }
}

namespace Android.Gestures
{
    public class GestureStroke : Java.Lang.Object
    {
        internal readonly List<PointF> Points;

        internal GestureStroke(IEnumerable<PointF> points)
        {
            Points = points.ToList();
        }
    }

    public class Gesture : Java.Lang.Object, IParcelable
    {
        readonly List<GestureStroke> _strokes = new List<GestureStroke>();

        public IList<GestureStroke> Strokes => _strokes.ToList();
        public int StrokesCount => _strokes.Count;
        public void AddStroke(GestureStroke stroke) => _strokes.Add(stroke);
    }

    /// <summary>
    /// The signature pad. Each tap of the host draws one stroke across it (a zigzag on its own row)
    /// and raises GestureEvent; the strokes are drawn in GestureColor.
    /// </summary>
    public class GestureOverlayView : Android.Widget.FrameLayout
    {
        public class GestureEventArgs : EventArgs
        {
        }

        const int PadHeight = 600;
        public GestureOverlayView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<GestureEventArgs> GestureEvent;

        public Gesture Gesture { get; set; }
        public int GestureColor { get; set; } = unchecked((int)0xFFFFFF00);
        public float GestureStrokeWidth { get; set; } = 12;

        public void Clear(bool animated)
        {
            // The animated argument is ignored and the pad clears at once. Android fades the
            // gesture out when animated is true.
            Gesture = null;
            DestroyDrawingCache();
        }

        /// <summary>A tap on the pad: draws the next stroke and raises GestureEvent, then Click.</summary>
        public override bool PerformClick()
        {
            if (!Enabled)
                return false;
            var gesture = Gesture ?? new Gesture();
            int row = gesture.StrokesCount;
            int width = Math.Max(Width, 200);
            int height = Math.Max(Height, PadHeight);
            float top = height * (0.2f + 0.15f * (row % 5));
            // The stroke has nine points from 10% to 90% of the width, and they alternate between
            // top and top plus 10% of the height. For example, on the first tap with width 200 and
            // height 600: top is 120, x runs 20, 40 … 180, and y alternates 120 and 180. The sixth
            // stroke reuses the first row.
            var points = Enumerable.Range(0, 9).Select(i => new PointF(width * (0.1f + 0.1f * i), top + (i % 2 == 0 ? 0 : height * 0.1f)));
            gesture.AddStroke(new GestureStroke(points));
            Gesture = gesture;
            DestroyDrawingCache();
            GestureEvent?.Invoke(this, new GestureEventArgs());
            base.PerformClick();
            return true;
        }

        internal override int MinimumLayoutHeight => PadHeight;

        public override void Draw(Canvas canvas)
        {
            if (Gesture == null)
                return;
            var paint = new Paint(PaintFlags.AntiAlias) { Color = new Color(GestureColor), StrokeWidth = GestureStrokeWidth };
            paint.SetStyle(Paint.Style.Stroke);
            foreach (var stroke in Gesture.Strokes)
            {
                var path = new Android.Graphics.Path();
                path.MoveTo(stroke.Points[0].X, stroke.Points[0].Y);
                foreach (var point in stroke.Points.Skip(1))
                    path.LineTo(point.X, point.Y);
                canvas.DrawPath(path, paint);
            }
        }
    }
}

namespace Android.Media
{
    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        Rotate180 = 3,
        Rotate90 = 6,
        Rotate270 = 8,
    }

    /// <summary>Reads a picture's EXIF orientation (through SkiaSharp).</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        readonly int _orientation;

        public ExifInterface(Java.IO.FileDescriptor fileDescriptor) : this(File.OpenRead(fileDescriptor.Path), true)
        {
        }

        public ExifInterface(Stream inputStream) : this(inputStream, false)
        {
        }

        ExifInterface(Stream stream, bool dispose)
        {
            try
            {
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                buffer.Position = 0;
                using (var codec = SKCodec.Create(buffer))
                    _orientation = codec == null ? (int)Orientation.Undefined : (int)codec.EncodedOrigin;
            }
            finally
            {
                if (dispose)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// Only the orientation tag is read. Any other tag, or an orientation of 0, gives
        /// defaultValue, while Android's ExifInterface reads every tag in the file.
        /// </summary>
        public int GetAttributeInt(string tag, int defaultValue) => tag == TagOrientation && _orientation != 0 ? _orientation : defaultValue;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }

    public static class OpenableColumns
    {
        public const string DisplayName = "_display_name";
        public const string Size = "_size";
    }

}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        /// <summary>The app's default preferences file, named &lt;package&gt;_preferences as on Android.</summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => context.GetSharedPreferences(AndroidDevice.PackageName + "_preferences", FileCreationMode.Private);
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["jpg"] = "image/jpeg",
            ["jpeg"] = "image/jpeg",
            ["png"] = "image/png",
            ["gif"] = "image/gif",
            ["bmp"] = "image/bmp",
            ["webp"] = "image/webp",
            ["pdf"] = "application/pdf",
            ["txt"] = "text/plain",
            ["log"] = "text/plain",
            ["html"] = "text/html",
            ["xml"] = "text/xml",
            ["json"] = "application/json",
            ["zip"] = "application/zip",
            ["apk"] = "application/vnd.android.package-archive",
            ["mp4"] = "video/mp4",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension) => extension != null && Types.TryGetValue(extension, out var type) ? type : null;

        public string GetExtensionFromMimeType(string mimeType) => Types.FirstOrDefault(t => string.Equals(t.Value, mimeType, StringComparison.OrdinalIgnoreCase)).Key;
    }
}
