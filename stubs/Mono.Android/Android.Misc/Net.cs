// Stand-in for Xamarin.Android's Android.Net: uris (file://, content://, http(s)://, tel:...) and
// the connectivity service, which reports this machine's network state.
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
            var rest = (Scheme == null ? text : text.Substring(colon + 1)).Split('#')[0];
            if (rest.StartsWith("//", StringComparison.Ordinal))
            {
                int end = rest.IndexOfAny(new[] { '/', '?' }, 2);
                rest = end < 0 ? "" : rest.Substring(end);
            }
            else if (Scheme != null && !rest.StartsWith("/", StringComparison.Ordinal))
                return;
            Path = System.Uri.UnescapeDataString(rest.Split('?')[0]);
        }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + EncodePath(file.AbsolutePath));

        public static string Encode(string s) => s == null ? null : System.Uri.EscapeDataString(s);

        internal static string EncodePath(string path) => string.Join("/", path.Split('/').Select(System.Uri.EscapeDataString));

        public string Scheme { get; }
        public string Path { get; }
        public IList<string> PathSegments => (Path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        public string LastPathSegment => PathSegments.LastOrDefault();
        public override string ToString() => _text;
        public override bool Equals(object obj) => obj is Uri u && u._text == _text;
        public override int GetHashCode() => _text.GetHashCode();
    }

    public class NetworkInfo : Java.Lang.Object
    {
        /// <summary>Whether a network interface of this machine other than loopback is up.</summary>
        public bool IsConnected => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
    }

    /// <summary>This machine's network.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>
        /// Never null in this stub. Android returns null when there is no active network.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
    }
}
