// Stand-in for Xamarin.Android's Android.Content.Res: the app's resources (strings, colours,
// identifiers by name), the configuration and the theme's attributes.
using System;
using System.Globalization;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
        public int ScreenWidthDp { get; set; } = 411;
        public int ScreenHeightDp { get; set; } = 731;
        public int DensityDpi { get; set; } = 420;
        public Android.Content.Res.Orientation Orientation { get; set; } = Android.Content.Res.Orientation.Portrait;
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public class NotFoundException : Java.Lang.RuntimeException
    {
        public NotFoundException(string message) : base(message) { }
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int color)
        {
            DefaultColor = color;
        }

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color.ToArgb());
    }

    /// <summary>The app's resources, read from its Resource class and embedded values XML.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public Configuration Configuration { get; } = new Configuration();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public static Resources System => Instance;

        public string GetString(int id)
        {
            return ResourceTable.GetString(id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        public string GetString(int id, params Java.Lang.Object[] formatArgs)
        {
            var args = formatArgs == null ? null : Array.ConvertAll(formatArgs, a => Java.Lang.Object.ToObject(a));
            return ResourceTable.Format(GetString(id), args);
        }

        public Java.Lang.ICharSequence GetText(int id) => new Java.Lang.String(GetString(id));

        public string[] GetStringArray(int id) => ResourceTable.GetStringArray(id) ?? throw new NotFoundException("Array resource ID #0x" + id.ToString("x"));

        public int GetColor(int id) => GetColor(id, null);

        public int GetColor(int id, Theme theme) => ResourceTable.GetColor(id) ?? throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));

        public ColorStateList GetColorStateList(int id, Theme theme) => new ColorStateList(GetColor(id, theme));

        public float GetDimension(int id) => 0;

        public int GetDimensionPixelSize(int id) => 0;

        /// <summary>The id of the resource of that name and type ("string", "id", "layout"...), or 0.</summary>
        public int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.IdOf(defType, name);

        public string GetResourceEntryName(int resid) => ResourceTable.NameOf(resid) ?? throw new NotFoundException("#0x" + resid.ToString("x"));

        public string GetResourceName(int resid) => AndroidDevice.PackageName + ":" + ResourceTable.KindOfId(resid) + "/" + GetResourceEntryName(resid);

        public Theme NewTheme() => new Theme();

        /// <summary>The app theme's attributes: the text colours the app resolves.</summary>
        public class Theme : Java.Lang.Object
        {
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                switch (resid)
                {
                    case Android.Resource.Attribute.TextColorPrimary:
                        outValue.ResourceId = Android.Resource.Color.PrimaryTextLight;
                        break;
                    case Android.Resource.Attribute.TextColorHint:
                        outValue.ResourceId = Android.Resource.Color.SecondaryTextLight;
                        break;
                    default:
                        return false;
                }
                outValue.Data = ResourceTable.GetColor(outValue.ResourceId) ?? 0;
                outValue.Type = DataType.IntColorArgb8;
                return true;
            }
        }
    }
}

namespace Android.Util
{
    public enum DataType
    {
        Null = 0,
        Reference = 1,
        String = 3,
        IntColorArgb8 = 28,
    }

    public class TypedValue : Java.Lang.Object
    {
        public int Data { get; set; }
        public int ResourceId { get; set; }
        public DataType Type { get; set; }
        public int AssetCookie { get; set; }

        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            return unit == ComplexUnitType.Dip || unit == ComplexUnitType.Sp ? value * metrics.Density : value;
        }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;
        public float ScaledDensity { get; set; } = 2.625f;
        public int DensityDpi { get; set; } = 420;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Xdpi { get; set; } = 420;
        public float Ydpi { get; set; } = 420;
    }

    /// <summary>The attributes of an XML layout element, as the inflater hands them to a view's constructor.</summary>
    public interface IAttributeSet : IJavaObject
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string name);
        bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue);
        int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue);
        int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue);
        int IdAttributeResourceValue(int defaultValue);
    }

    /// <summary>Log output goes to standard error, one line a message.</summary>
    public static class Log
    {
        static int Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine($"{level}/{tag}: {msg}");
            return 0;
        }

        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        public static int Error(string tag, string format, params object[] args) => Write("E", tag, string.Format(CultureInfo.InvariantCulture, format, args));
        public static int Wtf(string tag, string msg) => Write("F", tag, msg);
    }
}
