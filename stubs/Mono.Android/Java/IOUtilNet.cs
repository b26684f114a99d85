// Stand-in for Xamarin.Android's Java.IO, Java.Util and Java.Net bindings: files map onto the
// host's file system (the app's data folder), UUIDs and locales onto .NET's.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Java.IO
{
    public interface ISerializable : Android.Runtime.IJavaObject
    {
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    /// <summary>An open file's descriptor; here the path of the file it reads.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }

    /// <summary>A path on the host's file system.</summary>
    public class File : Java.Lang.Object, ISerializable, Java.Lang.IComparable
    {
        public File(string pathname)
        {
            Path = pathname ?? throw new ArgumentNullException(nameof(pathname));
        }

        public File(string parent, string child) : this(parent == null ? child : System.IO.Path.Combine(parent, child))
        {
        }

        public File(File parent, string child) : this(parent?.Path, child)
        {
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath.TrimEnd('/'));
        public bool IsDirectory => Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);

        public bool Exists() => IsFile || IsDirectory;

        public bool CreateNewFile()
        {
            if (Exists())
                return false;
            Directory.CreateDirectory(Parent);
            using (System.IO.File.Create(Path)) { }
            return true;
        }

        public bool Delete()
        {
            if (IsFile)
                System.IO.File.Delete(Path);
            else if (IsDirectory && !Directory.EnumerateFileSystemEntries(Path).Any())
                Directory.Delete(Path);
            else
                return false;
            return true;
        }

        public bool RenameTo(File dest)
        {
            if (IsFile)
                System.IO.File.Move(Path, dest.Path, true);
            else if (IsDirectory)
                Directory.Move(Path, dest.Path);
            else
                return false;
            return true;
        }

        /// <summary>
        /// Permissions are left unchanged in this stub. The result only says whether the path
        /// exists, unlike Java, which changes the permission bits.
        /// </summary>
        public bool SetReadable(bool readable, bool ownerOnly) => Exists();

        /// <summary>
        /// Unlike Java, this stub does not check that the prefix is at least three characters long,
        /// so a shorter prefix does not throw IllegalArgumentException.
        /// </summary>
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            var dir = directory?.Path ?? System.IO.Path.GetTempPath();
            Directory.CreateDirectory(dir);
            var random = new Random();
            while (true)
            {
                var file = new File(dir, prefix + random.Next(100000000, int.MaxValue) + (suffix ?? ".tmp"));
                if (file.CreateNewFile())
                    return file;
            }
        }

        public override string ToString() => Path;
        public override bool Equals(object obj) => obj is File f && f.Path == Path;
        public override int GetHashCode() => Path.GetHashCode();
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _value;

        UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));
        public override string ToString() => _value.ToString("D");
        public override bool Equals(object obj) => obj is UUID u && u._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }

    public sealed class Locale : Java.Lang.Object
    {
        readonly CultureInfo _culture;

        internal Locale(CultureInfo culture)
        {
            _culture = culture;
        }

        public static Locale Default => new Locale(CultureInfo.CurrentCulture);

        public string Country
        {
            get
            {
                var name = _culture.Name;
                int dash = name.IndexOf('-');
                return dash < 0 ? "" : name.Substring(dash + 1);
            }
        }

        public override string ToString() => _culture.Name.Replace('-', '_');
    }
}
