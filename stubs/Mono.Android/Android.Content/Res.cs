// Stand-in for Xamarin.Android's Android.Content.Res: the app's resources (strings, colours,
// identifiers by name), the configuration and the theme's attributes.
using System;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
        public int ScreenWidthDp { get; set; } = 411;
    }

    public class NotFoundException : Java.Lang.RuntimeException
    {
        public NotFoundException(string message) : base(message) { }
    }

    public class ColorStateList : Java.Lang.Object
    {
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList();
    }

    /// <summary>The app's resources, read from its Resource class and embedded values XML.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public Configuration Configuration { get; } = new Configuration();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public string GetString(int id)
        {
            return ResourceTable.GetString(id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        public int GetColor(int id, Theme theme) => ResourceTable.GetColor(id) ?? throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));

        /// <summary>The colour's state list; the colour is looked up so a missing one fails as on Android.</summary>
        public ColorStateList GetColorStateList(int id, Theme theme)
        {
            GetColor(id, theme);
            return new ColorStateList();
        }

        /// <summary>The id of the resource of that name and type ("string", "id", "layout"...), or 0.</summary>
        public int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.IdOf(defType, name);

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
                return true;
            }
        }
    }
}

namespace Android.Util
{
    public class TypedValue : Java.Lang.Object
    {
        public int Data { get; set; }
        public int ResourceId { get; set; }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;
    }

    /// <summary>The attributes of an XML layout element, as the inflater hands them to a view's constructor.</summary>
    public interface IAttributeSet : IJavaObject
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    /// <summary>Log output goes to standard error, one line a message.</summary>
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine($"E/{tag}: {msg}");
            return 0;
        }
    }
}
