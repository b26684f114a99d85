using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Util;

namespace VallaNix
{
    /// <summary>
    /// Resolves colours from the current theme.
    /// </summary>
    static class ColorUtils
    {
        public static ColorStateList ColorStateListFromAttribute(Context context, int attribute)
        {
            using (var value = new TypedValue())
            {
                context.Theme.ResolveAttribute(attribute, value, true);
                // A theme attribute may point to a resource or hold the colour inline; when no
                // resource id is set, Data holds the colour itself.
                if (value.ResourceId == 0)
                    return ColorStateList.ValueOf(new Color(value.Data));
                var resourceId = value.ResourceId;
                return ContextCompat.GetColorStateList(context, resourceId);
            }
        }

        /// <summary>
        /// Returns color from attribute. Attibute should has value for example: R.Attribute.ColorPrimaryDark
        /// </summary>
        /// <param name="context"></param>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public static Color ColorFromAttribute(Context context, int attribute)
        {
            using (var value = new TypedValue())
            {
                context.Theme.ResolveAttribute(attribute, value, true);
                if (value.ResourceId == 0)
                    return new Color(value.Data);
                var resourceId = value.ResourceId;

                return ColorFromResource(context, resourceId);
            }
        }

        public static Color ColorFromResource(Context context, int resourceId)
        {
            return new Color(ContextCompat.GetColor(context, resourceId));
        }

        public static ColorStateList TextColorPrimary(this Context context)
        {
            return ColorStateListFromAttribute(context, Android.Resource.Attribute.TextColorPrimary);
        }

        public static ColorStateList TextColorHint(Context context)
        {
            return ColorStateListFromAttribute(context, Android.Resource.Attribute.TextColorHint);
        }
    }
}
