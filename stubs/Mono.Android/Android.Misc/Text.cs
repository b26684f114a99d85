// Stand-in for Xamarin.Android's Android.Text: text-change event arguments, input types and input
// filters.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text)
        {
            Text = text;
        }

        /// <summary>The text; ToString() gives it as a string.</summary>
        public IEnumerable<char> Text { get; }
    }

    public interface IInputFilter : IJavaObject
    {
        /// <summary>The text this filter lets through (a stand-in shortcut for Filter(...)).</summary>
        string FilterText(string text);
    }

    /// <summary>Limits the text to a number of characters.</summary>
    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; }

        public string FilterText(string text) => text != null && text.Length > Max ? text.Substring(0, Max) : text;
    }

}
