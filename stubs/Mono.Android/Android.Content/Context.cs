// Stand-in for Xamarin.Android's Android.Content.Context and ContextWrapper: resources, strings,
// preferences, folders, system services, activities, services and broadcasts, all served in
// process by the device stand-in (Android.Runtime.AndroidDevice).
using System;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1,
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";

        public virtual Context ApplicationContext => AndroidDevice.Application;
        public virtual Resources Resources => Resources.Instance;
        public virtual Resources.Theme Theme => Resources.Instance.NewTheme();
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual string PackageName => AndroidDevice.PackageName;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual Java.IO.File ExternalCacheDir => Folder(Path.Combine("external", "cache"));
        public virtual Java.IO.File GetExternalFilesDir(string type) => Folder(Path.Combine("external", "files", type ?? ""));

        static Java.IO.File Folder(string relative)
        {
            var path = Path.Combine(AndroidDevice.DataDir, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public string GetString(int resId) => Resources.GetString(resId);

        public int GetColor(int id) => Resources.GetColor(id, null);

        public ColorStateList GetColorStateList(int id) => Resources.GetColorStateList(id, null);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        /// <summary>The system service of that name (input method, layout inflater, notifications, location...), or null.</summary>
        public virtual Java.Lang.Object GetSystemService(string name) => AndroidDevice.GetSystemService(this, name);

        public virtual void StartActivity(Intent intent) => ActivityStack.StartActivity(this, intent, -1, null);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual ComponentName StartService(Intent service) => ServiceHost.StartService(this, service);

        public virtual bool StopService(Intent service) => ServiceHost.StopService(service);

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => ServiceHost.BindService(this, service, conn);

        /// <summary>
        /// An empty body in this stub; on Android it disconnects the connection from the service it
        /// was bound to.
        /// </summary>
        public virtual void UnbindService(IServiceConnection conn)
        {
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => BroadcastHub.Register(receiver, filter);

        public virtual void SendBroadcast(Intent intent) => BroadcastHub.Send(this, intent);

        /// <summary>
        /// Always Granted in this stub, while Android returns Denied for a permission the app does
        /// not hold.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;
    }

    /// <summary>A context over another; every context here serves the application's resources and services.</summary>
    public class ContextWrapper : Context
    {
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1,
        Sensor = 4,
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
        public string VersionName { get; set; }
    }

    /// <summary>The installed app's own package.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string message) : base(message) { }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Any other package name throws here, while Android returns the info of any installed
            // package.
            if (packageName != AndroidDevice.PackageName)
                throw new NameNotFoundException(packageName);
            // The version name comes from the app assembly's version, or 1.0.0 when there is none;
            // Android reads it from the package manifest.
            var version = AndroidDevice.AppAssembly?.GetName().Version ?? new Version(1, 0);
            return new PackageInfo { VersionName = version.ToString(3) };
        }

        public PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);
    }
}
