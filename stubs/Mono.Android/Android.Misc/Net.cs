// Stand-in for Xamarin.Android's Android.Net: uris (file://, content://, http(s)://, tel:...) and
// the connectivity service, which reports this machine's network as connected.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable, Java.Lang.IComparable
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
            int colon = text.IndexOf(':');
            int slash = text.IndexOf('/');
            if (colon > 0 && (slash < 0 || colon < slash))
                Scheme = text.Substring(0, colon);
            var rest = Scheme == null ? text : text.Substring(colon + 1);
            int hash = rest.IndexOf('#');
            if (hash >= 0)
            {
                Fragment = System.Uri.UnescapeDataString(rest.Substring(hash + 1));
                rest = rest.Substring(0, hash);
            }
            SchemeSpecificPart = System.Uri.UnescapeDataString(rest);
            if (rest.StartsWith("//", StringComparison.Ordinal))
            {
                rest = rest.Substring(2);
                int end = rest.IndexOfAny(new[] { '/', '?' });
                Authority = end < 0 ? rest : rest.Substring(0, end);
                rest = end < 0 ? "" : rest.Substring(end);
            }
            else if (Scheme != null && !rest.StartsWith("/", StringComparison.Ordinal))
                return;
            int question = rest.IndexOf('?');
            if (question >= 0)
            {
                Query = System.Uri.UnescapeDataString(rest.Substring(question + 1));
                rest = rest.Substring(0, question);
            }
            EncodedPath = rest;
            Path = System.Uri.UnescapeDataString(rest);
        }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + EncodePath(file.AbsolutePath));

        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + Encode(ssp) + (fragment == null ? "" : "#" + Encode(fragment)));

        public static string Encode(string s) => s == null ? null : System.Uri.EscapeDataString(s);

        public static string Decode(string s) => s == null ? null : System.Uri.UnescapeDataString(s);

        internal static string EncodePath(string path) => string.Join("/", path.Split('/').Select(System.Uri.EscapeDataString));

        public string Scheme { get; }
        public string SchemeSpecificPart { get; }
        public string Authority { get; }
        public string Host => Authority?.Split(':')[0];
        public string Path { get; }
        public string EncodedPath { get; }
        public string Query { get; }
        public string Fragment { get; }
        public IList<string> PathSegments => (Path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        public string LastPathSegment => PathSegments.LastOrDefault();
        public bool IsAbsolute => Scheme != null;

        public int CompareTo(Java.Lang.Object another) => string.CompareOrdinal(_text, another?.ToString());
        public override string ToString() => _text;
        public override bool Equals(object obj) => obj is Uri u && u._text == _text;
        public override int GetHashCode() => _text.GetHashCode();
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Ethernet = 9,
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
        public bool IsConnectedOrConnecting => true;
        public bool IsAvailable => true;
        public ConnectivityType Type => ConnectivityType.Wifi;
        public string TypeName => "WIFI";
    }

    public class Network : Java.Lang.Object
    {
    }

    public class NetworkCapabilities : Java.Lang.Object
    {
        public bool HasTransport(TransportType transportType) => transportType == TransportType.Wifi;
        public bool HasCapability(NetCapability capability) => true;
    }

    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1,
        Ethernet = 3,
    }

    public enum NetCapability
    {
        Internet = 12,
        Validated = 16,
    }

    /// <summary>This machine's network, always connected.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
        public Network ActiveNetwork => new Network();
        public NetworkCapabilities GetNetworkCapabilities(Network network) => new NetworkCapabilities();
    }
}

namespace Android.Net.Wifi.P2p
{
    /// <summary>Placeholder: the app imports this namespace and uses no type of it.</summary>
    public class WifiP2pManager : Java.Lang.Object
    {
    }
}
