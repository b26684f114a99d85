// Stand-in for Xamarin.Android's Android.Content.Context and ContextWrapper: resources, strings,
// preferences, folders, system services, activities, services and broadcasts, all served in
// process by the device stand-in (Android.Runtime.AndroidDevice).
using System;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768,
        MultiProcess = 4,
    }

    [Flags]
    public enum Bind
    {
        None = 0,
        AutoCreate = 1,
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";
        public const string BluetoothService = "bluetooth";
        public const string VibratorService = "vibrator";
        public const string WindowService = "window";
        public const string PowerService = "power";
        public const string AlarmService = "alarm";
        public const string ClipboardService = "clipboard";
        public const string TelephonyService = "phone";
        public const string WifiService = "wifi";

        public virtual Context ApplicationContext => AndroidDevice.Application;
        public virtual Resources Resources => Resources.Instance;
        public virtual Resources.Theme Theme => Resources.Instance.NewTheme();
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual string PackageName => AndroidDevice.PackageName;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual Looper MainLooper => Looper.MainLooper;

        public virtual Java.IO.File FilesDir => Folder("files");
        public virtual Java.IO.File CacheDir => Folder("cache");
        public virtual Java.IO.File DataDir => Folder("");
        public virtual Java.IO.File NoBackupFilesDir => Folder("no_backup");
        public virtual Java.IO.File ExternalCacheDir => Folder(Path.Combine("external", "cache"));
        public virtual Java.IO.File GetExternalFilesDir(string type) => Folder(Path.Combine("external", "files", type ?? ""));
        public virtual Java.IO.File GetDir(string name, FileCreationMode mode) => Folder("app_" + name);
        public virtual Java.IO.File GetDatabasePath(string name) => new Java.IO.File(Folder("databases"), name);

        static Java.IO.File Folder(string relative)
        {
            var path = Path.Combine(AndroidDevice.DataDir, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public Java.Lang.ICharSequence GetText(int resId) => new Java.Lang.String(GetString(resId));

        public Java.Lang.ICharSequence GetTextFormatted(int resId) => GetText(resId);

        public int GetColor(int id) => Resources.GetColor(id, null);

        public ColorStateList GetColorStateList(int id) => Resources.GetColorStateList(id, null);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        /// <summary>The system service of that name (input method, layout inflater, notifications, location...), or null.</summary>
        public virtual Java.Lang.Object GetSystemService(string name) => AndroidDevice.GetSystemService(this, name);

        public virtual void StartActivity(Intent intent) => ActivityStack.StartActivity(this, intent, -1, null);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual ComponentName StartService(Intent service) => ServiceHost.StartService(this, service);

        public virtual ComponentName StartForegroundService(Intent service) => StartService(service);

        public virtual bool StopService(Intent service) => ServiceHost.StopService(service);

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => ServiceHost.BindService(this, service, conn);

        public virtual void UnbindService(IServiceConnection conn) => ServiceHost.UnbindService(conn);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => BroadcastHub.Register(receiver, filter);

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => BroadcastHub.Unregister(receiver);

        public virtual void SendBroadcast(Intent intent) => BroadcastHub.Send(this, intent);

        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

        public virtual Permission CheckCallingOrSelfPermission(string permission) => Permission.Granted;

        public virtual Stream OpenFileInput(string name) => File.OpenRead(Path.Combine(FilesDir.Path, name));

        public virtual Stream OpenFileOutput(string name, FileCreationMode mode) => new FileStream(Path.Combine(FilesDir.Path, name), mode == FileCreationMode.Append ? FileMode.Append : FileMode.Create);

        public virtual bool DeleteFile(string name)
        {
            var file = Path.Combine(FilesDir.Path, name);
            if (!File.Exists(file))
                return false;
            File.Delete(file);
            return true;
        }
    }

    /// <summary>A context that hands its calls to another; with none given, the application's behaviour.</summary>
    public class ContextWrapper : Context
    {
        public ContextWrapper(Context @base)
        {
            BaseContext = @base;
        }

        protected ContextWrapper()
        {
        }

        public Context BaseContext { get; private set; }

        protected virtual void AttachBaseContext(Context @base)
        {
            BaseContext = @base;
        }

        internal void Attach(Context @base) => AttachBaseContext(@base);
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
        Keyboard = 16,
        KeyboardHidden = 32,
        Locale = 4,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        Locked = 14,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0,
        Activities = 1,
        MetaData = 128,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode => VersionCode;
    }

    public class NameNotFoundException : Java.Lang.Exception
    {
        public NameNotFoundException(string message) : base(message) { }
    }

    /// <summary>The installed app's own package; activities outside the app always resolve.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string message) : base(message) { }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != AndroidDevice.PackageName)
                throw new NameNotFoundException(packageName);
            var version = AndroidDevice.AppAssembly?.GetName().Version ?? new Version(1, 0);
            return new PackageInfo { PackageName = packageName, VersionName = version.ToString(3), VersionCode = version.Major * 10000 + version.Minor * 100 + version.Build };
        }

        public PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);

        public bool HasSystemFeature(string name) => true;
    }
}
