// Stand-in for Xamarin.Android's Android.Content intents, intent filters, component names,
// broadcast receivers, service connections and dialog callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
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
        NoHistory = 1073741824,
        SingleTop = 536870912,
        NewTask = 268435456,
        ClearTop = 67108864,
        ClearTask = 32768,
        NewDocument = 524288,
        ReorderToFront = 131072,
        NoAnimation = 65536,
    }

    /// <summary>What to start or what happened: action, data, type, categories, component and extras.</summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionInstallPackage = "android.intent.action.INSTALL_PACKAGE";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraBcc = "android.intent.extra.BCC";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";

        readonly List<string> _categories = new List<string>();
        Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public Intent(Intent original)
        {
            Action = original.Action;
            Data = original.Data;
            Type = original.Type;
            Flags = original.Flags;
            Component = original.Component;
            _categories.AddRange(original._categories);
            if (original._extras != null)
                _extras = new Bundle(original._extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public string Package { get; set; }
        public ICollection<string> Categories => _categories;
        public ClipData ClipData { get; set; }
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        Bundle ExtrasForWrite => _extras ?? (_extras = new Bundle());

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public Intent SetType(string type) { Type = type; Data = null; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { _categories.Add(category); return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }
        public bool HasCategory(string category) => _categories.Contains(category);

        public Intent PutExtra(string name, string value) { ExtrasForWrite.PutString(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { ExtrasForWrite.PutStringArray(name, value); return this; }
        public Intent PutExtra(string name, int value) { ExtrasForWrite.PutInt(name, value); return this; }
        public Intent PutExtra(string name, int[] value) { ExtrasForWrite.PutIntArray(name, value); return this; }
        public Intent PutExtra(string name, long value) { ExtrasForWrite.PutLong(name, value); return this; }
        public Intent PutExtra(string name, long[] value) { ExtrasForWrite.PutLongArray(name, value); return this; }
        public Intent PutExtra(string name, double value) { ExtrasForWrite.PutDouble(name, value); return this; }
        public Intent PutExtra(string name, float value) { ExtrasForWrite.PutFloat(name, value); return this; }
        public Intent PutExtra(string name, bool value) { ExtrasForWrite.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, bool[] value) { ExtrasForWrite.PutBooleanArray(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { ExtrasForWrite.PutParcelable(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { ExtrasForWrite.PutBundle(name, value); return this; }
        public Intent PutExtra(string name, Java.IO.ISerializable value) { ExtrasForWrite.PutSerializable(name, value); return this; }
        public Intent PutExtras(Bundle extras) { ExtrasForWrite.PutAll(extras); return this; }
        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) { ExtrasForWrite.Put(name, value); return this; }
        public Intent PutStringArrayListExtra(string name, IList<string> value) { ExtrasForWrite.PutStringArrayList(name, value); return this; }
        public void RemoveExtra(string name) => _extras?.Remove(name);

        public bool HasExtra(string name) => _extras?.ContainsKey(name) == true;
        public string GetStringExtra(string name) => _extras?.GetString(name);
        public string[] GetStringArrayExtra(string name) => _extras?.GetStringArray(name);
        public IList<string> GetStringArrayListExtra(string name) => _extras?.GetStringArrayList(name);
        public int GetIntExtra(string name, int defaultValue) => _extras?.GetInt(name, defaultValue) ?? defaultValue;
        public long GetLongExtra(string name, long defaultValue) => _extras?.GetLong(name, defaultValue) ?? defaultValue;
        public double GetDoubleExtra(string name, double defaultValue) => _extras?.GetDouble(name, defaultValue) ?? defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras?.GetBoolean(name, defaultValue) ?? defaultValue;
        public Java.Lang.Object GetParcelableExtra(string name) => _extras?.GetParcelable(name);
        public IList<IParcelable> GetParcelableArrayListExtra(string name) => _extras?.Get(name) as IList<IParcelable>;
        public Bundle GetBundleExtra(string name) => _extras?.GetBundle(name);
        public Java.IO.ISerializable GetSerializableExtra(string name) => _extras?.GetSerializable(name);

        /// <summary>The activity that would handle this intent: the app's own, or one outside the app.</summary>
        public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm) => Component ?? new ComponentName("android", Action ?? "");

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public static Intent CreateChooser(Intent target, Java.Lang.ICharSequence title) => CreateChooser(target, title?.ToString());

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

    /// <summary>Thrown by StartActivity when no activity handles the intent.</summary>
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public sealed class ComponentName : Java.Lang.Object, IParcelable
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context pkg, Type cls)
        {
            PackageName = AndroidDevice.PackageName;
            Type = cls;
            ClassName = cls.FullName;
        }

        public string PackageName { get; }
        public string ClassName { get; }
        internal System.Type Type { get; }
        public string ShortClassName => ClassName;
    }

    public class IntentFilter : Java.Lang.Object, IParcelable
    {
        readonly List<string> _actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action) => _actions.Add(action);
        public void AddCategory(string category) { }
        public int CountActions() => _actions.Count;
        public string GetAction(int index) => _actions[index];
        public bool HasAction(string action) => _actions.Contains(action);
        public int Priority { get; set; }
    }

    /// <summary>Receives broadcast intents: those sent in the process that match its filters, or addressed to it.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        public bool IsOrderedBroadcast => false;
        public int ResultCode { get; set; }
        public void AbortBroadcast() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataMimeType { get; set; }
        public int Priority { get; set; }
    }

    public interface IServiceConnection : IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public interface IDialogInterface : IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnClickListener : IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    /// <summary>Which dialog button or list item was pressed (negative numbers are the buttons).</summary>
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public DialogClickEventArgs(IDialogInterface dialog, int which) : this(which)
        {
            Dialog = dialog;
        }

        public IDialogInterface Dialog { get; }
        public int Which { get; }
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    /// <summary>Clipboard data; only its type is named by the app.</summary>
    public class ClipData : Java.Lang.Object, IParcelable
    {
        public class Item : Java.Lang.Object
        {
            public Item(string text) { Text = text; }
            public Item(Android.Net.Uri uri) { Uri = uri; }
            public string Text { get; }
            public Android.Net.Uri Uri { get; }
        }

        readonly List<Item> _items = new List<Item>();

        public int ItemCount => _items.Count;
        public Item GetItemAt(int index) => _items[index];
        public void AddItem(Item item) => _items.Add(item);
    }
}
