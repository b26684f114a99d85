// Stand-in for Xamarin.Android's Android.Content intents, intent filters, component names,
// broadcast receivers, service connections and dialog callbacks.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        GrantWriteUriPermission = 2,
        GrantPersistableUriPermission = 64,
        SingleTop = 536870912,
        NewTask = 268435456,
        ClearTop = 67108864,
        NewDocument = 524288,
    }

    /// <summary>What to start or what happened: action, data, type, flags, component and extras.</summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionInstallPackage = "android.intent.action.INSTALL_PACKAGE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }

        Bundle ExtrasForWrite => _extras ?? (_extras = new Bundle());

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public Intent SetType(string type) { Type = type; Data = null; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        /// <summary>
        /// The category is dropped in this stub; Android stores it on the intent and uses it in
        /// choosing the activity that handles it.
        /// </summary>
        public Intent AddCategory(string category) => this;

        public Intent PutExtra(string name, string value) { ExtrasForWrite.PutString(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { ExtrasForWrite.PutStringArray(name, value); return this; }
        public Intent PutExtra(string name, int value) { ExtrasForWrite.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { ExtrasForWrite.PutLong(name, value); return this; }
        public Intent PutExtra(string name, double value) { ExtrasForWrite.PutDouble(name, value); return this; }
        public Intent PutExtra(string name, bool value) { ExtrasForWrite.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { ExtrasForWrite.PutParcelable(name, value); return this; }
        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) { ExtrasForWrite.Put(name, value); return this; }

        public bool HasExtra(string name) => _extras?.ContainsKey(name) == true;
        public string GetStringExtra(string name) => _extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => _extras?.GetInt(name, defaultValue) ?? defaultValue;
        public long GetLongExtra(string name, long defaultValue) => _extras?.GetLong(name, defaultValue) ?? defaultValue;
        public double GetDoubleExtra(string name, double defaultValue) => _extras?.GetDouble(name, defaultValue) ?? defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras?.GetBoolean(name, defaultValue) ?? defaultValue;
        public Java.Lang.Object GetParcelableExtra(string name) => _extras?.GetParcelable(name);

        /// <summary>The activity that would handle this intent: the app's own, or one outside the app.</summary>
        public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm) => Component ?? new ComponentName("android", Action ?? "");

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Component != null) parts.Add("cmp=" + Component.ClassName);
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    /// <summary>What StartActivity throws on a device when no activity handles the intent; here an outside activity takes every intent the app does not handle.</summary>
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public sealed class ComponentName : Java.Lang.Object, IParcelable
    {
        /// <summary>
        /// The package name is ignored here, while Android's ComponentName keeps it as its
        /// PackageName.
        /// </summary>
        public ComponentName(string pkg, string cls)
        {
            ClassName = cls;
        }

        public ComponentName(Context pkg, Type cls)
        {
            Type = cls;
            ClassName = cls.FullName;
        }

        public string ClassName { get; }
        internal System.Type Type { get; }
    }

    public class IntentFilter : Java.Lang.Object, IParcelable
    {
        readonly List<string> _actions = new List<string>();

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action) => _actions.Add(action);
        public bool HasAction(string action) => _actions.Contains(action);
    }

    /// <summary>Receives broadcast intents: those sent in the process that match its filters, or addressed to it.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public interface IServiceConnection : IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
    }

    /// <summary>A dialog button was pressed.</summary>
    public class DialogClickEventArgs : EventArgs
    {
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
    }

    /// <summary>Clipboard data; only its type is named by the app.</summary>
    public class ClipData : Java.Lang.Object, IParcelable
    {
    }
}
