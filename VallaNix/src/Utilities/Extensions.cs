using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;

namespace VallaNix.Utilities
{
    /// <summary>
    /// Extension methods the screens share.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The .NET object an adapter item or a spinner's selected item holds: the item itself
        /// when it is a T, else the instance its Java wrapper carries; null when neither is a T.
        /// </summary>
        public static T Cast<T>(this object item) where T : class
        {
            if (item is T value)
            {
                return value;
            }
            return item?.GetType().GetProperty("Instance")?.GetValue(item) as T;
        }

        /// <summary>
        /// Focuses the view and opens the soft keyboard for it.
        /// </summary>
        public static void RequestFocusAndShowSoftInput(this View view)
        {
            view.RequestFocus();
            var inputMethodManager = (InputMethodManager)view.Context.GetSystemService(Context.InputMethodService);
            inputMethodManager.ShowSoftInput(view, ShowFlags.Implicit);
        }

        /// <summary>
        /// Each item followed by its children, and theirs, e.g. cargos with their subtypes.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> children)
        {
            return items.SelectMany(item => new[] { item }.Concat((children(item) ?? Enumerable.Empty<T>()).Flatten(children)));
        }
    }
}
