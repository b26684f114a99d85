// Stand-in for Xamarin.Android's Android.Text: text-change event arguments, the editable text,
// input types and input filters.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192,
        TextVariationPassword = 128,
        TextVariationEmailAddress = 32,
        TextFlagMultiLine = 131072,
        TextFlagCapSentences = 16384,
        TextFlagNoSuggestions = 524288,
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
        void Clear();
        IEditable Append(string text);
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        /// <summary>The text; ToString() gives it as a string.</summary>
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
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

namespace Android.Text.Style
{
    /// <summary>Placeholder: the app imports this namespace and uses no type of it.</summary>
    public class StyleSpan : Java.Lang.Object
    {
    }
}
