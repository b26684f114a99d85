// Stand-in for Xamarin.Android's SharedPreferences (kept as XML files under the app's data
// folder, shared_prefs/<name>.xml), the content resolver (file and FileProvider uris on the
// host's file system) and its cursor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.Content
{
    public interface ISharedPreferences : IJavaObject
    {
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IJavaObject
    {
        bool Commit();
        void Apply();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
    }

    /// <summary>One preferences file, loaded once and written back on each commit.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> _files = new Dictionary<string, SharedPreferences>();
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        readonly string _path;

        SharedPreferences(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            foreach (var e in XDocument.Load(path).Root.Elements())
            {
                var key = (string)e.Attribute("name");
                var value = (string)e.Attribute("value");
                switch (e.Name.LocalName)
                {
                    case "string": _values[key] = e.Value; break;
                    case "int": _values[key] = int.Parse(value); break;
                    case "long": _values[key] = long.Parse(value); break;
                    case "boolean": _values[key] = bool.Parse(value); break;
                }
            }
        }

        internal static SharedPreferences Get(string name)
        {
            lock (_files)
            {
                if (!_files.TryGetValue(name, out var prefs))
                    _files[name] = prefs = new SharedPreferences(Path.Combine(AndroidDevice.DataDir, "shared_prefs", name + ".xml"));
                return prefs;
            }
        }

        T Read<T>(string key, T defValue)
        {
            // A stored value of another type gives the default here, while Android throws
            // ClassCastException.
            lock (_values)
                return key != null && _values.TryGetValue(key, out var value) && value is T t ? t : defValue;
        }

        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public string GetString(string key, string defValue) => Read(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Apply(Dictionary<string, object> changes)
        {
            lock (_values)
            {
                foreach (var change in changes)
                {
                    if (change.Value == null)
                        _values.Remove(change.Key);
                    else
                        _values[change.Key] = change.Value;
                }
                var root = new XElement("map", _values.OrderBy(v => v.Key).Select(v => ToXml(v.Key, v.Value)));
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                new XDocument(root).Save(_path);
            }
        }

        static XElement ToXml(string key, object value)
        {
            switch (value)
            {
                case string s: return new XElement("string", new XAttribute("name", key), s);
                case bool b: return new XElement("boolean", new XAttribute("name", key), new XAttribute("value", b ? "true" : "false"));
                default: return new XElement(value is long ? "long" : "int", new XAttribute("name", key), new XAttribute("value", value));
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _owner;
            readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            ISharedPreferencesEditor Put(string key, object value)
            {
                _changes[key] = value;
                return this;
            }

            public bool Commit()
            {
                // The pending changes stay in the editor after a commit and are applied again by
                // the next one; Android clears them once committed.
                _owner.Apply(_changes);
                // Always true here, because a failed write throws instead; Android's commit
                // returns false when the write fails.
                return true;
            }

            /// <summary>
            /// Writes the file at once on the calling thread, while Android's apply updates memory
            /// at once and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
        }
    }

    /// <summary>Opens the files behind file:// and FileProvider content:// uris.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        /// <summary>The host path of a file:// or content:// uri that this stand-in handed out.</summary>
        internal static string PathOf(Android.Net.Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            if (uri.Scheme == "content")
            {
                var path = uri.Path ?? "";
                return path.StartsWith(Android.Support.V4.Content.FileProvider.RootSegment, StringComparison.Ordinal)
                    ? path.Substring(Android.Support.V4.Content.FileProvider.RootSegment.Length)
                    : path;
            }
            return uri.Path;
        }

        public Android.OS.ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
        {
            var path = PathOf(uri);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(uri.ToString());
            return new Android.OS.ParcelFileDescriptor(path);
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            var path = PathOf(uri);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(uri.ToString());
            return File.OpenRead(path);
        }

        public string GetType(Android.Net.Uri uri) => Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(PathOf(uri)).TrimStart('.').ToLowerInvariant());

        /// <summary>One row with the file's display name, size and MIME type (as a document provider gives).</summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // Projection, selection and sort order are ignored, so the row always has all three
            // columns; Android returns only the projected columns.
            var path = PathOf(uri);
            if (!File.Exists(path))
                return null;
            return new Android.Database.FileCursor(new Dictionary<string, string>
            {
                [Android.Provider.OpenableColumns.DisplayName] = Path.GetFileName(path),
                [Android.Provider.OpenableColumns.Size] = new FileInfo(path).Length.ToString(),
                ["mime_type"] = GetType(uri),
            });
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IJavaObject
    {
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        bool MoveToFirst();
    }

    /// <summary>A one-row cursor over named values.</summary>
    internal sealed class FileCursor : Java.Lang.Object, ICursor
    {
        readonly List<KeyValuePair<string, string>> _columns;
        int _position = -1;

        public FileCursor(IDictionary<string, string> row)
        {
            _columns = row.ToList();
        }

        public int GetColumnIndex(string columnName) => _columns.FindIndex(c => c.Key == columnName);
        /// <summary>
        /// Off the row this throws InvalidOperationException, while Android throws
        /// CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) => _position == 0 ? _columns[columnIndex].Value : throw new InvalidOperationException("Cursor is not on a row.");
        public bool MoveToFirst() { _position = 0; return true; }
    }
}
