// Stand-in for Xamarin.Android's Android.Widget views: text views and edit texts that keep their
// text and raise TextChanged, buttons, compound buttons and radio groups that raise CheckedChange,
// image views, layouts, progress bars, toasts (recorded for the host) and the date/time pickers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
    }

    public class TextView : View
    {
        /// <summary>How the text is stored (a Java enum bound as a class).</summary>
        public sealed class BufferType : Java.Lang.Object
        {
            BufferType(string name) { _name = name; }
            readonly string _name;
            public static BufferType Normal { get; } = new BufferType("NORMAL");
            public static BufferType Spannable { get; } = new BufferType("SPANNABLE");
            public static BufferType Editable { get; } = new BufferType("EDITABLE");
            public override string ToString() => _name;
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }

        public interface IOnEditorActionListener : IJavaObject
        {
            bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e);
        }

        string _text = "";
        IInputFilter[] _filters = new IInputFilter[0];

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>The text; setting it raises BeforeTextChanged, TextChanged and AfterTextChanged.</summary>
        public string Text
        {
            get => _text;
            set => SetTextInternal(value);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => new Java.Lang.String(_text);
            set => SetTextInternal(value?.ToString());
        }

        public IEditable EditableText => new EditableBuffer(this);

        void SetTextInternal(string value)
        {
            value = value ?? "";
            foreach (var filter in _filters)
                value = filter.FilterText(value);
            var old = _text;
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, value.Length));
            _text = value;
            TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new EditableBuffer(this)));
            OnTextChangedInternal(old, value);
        }

        internal virtual void OnTextChangedInternal(string oldText, string newText)
        {
        }

        public void SetText(string text) => Text = text;
        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString();
        public void SetText(string text, BufferType type) => Text = text;
        public void SetText(char[] text, int start, int len) => Text = new string(text, start, len);
        public void Append(string text) => Text = _text + text;

        public string Hint { get; set; }
        public Java.Lang.ICharSequence HintFormatted
        {
            get => Hint == null ? null : new Java.Lang.String(Hint);
            set => Hint = value?.ToString();
        }
        public void SetHint(int resid) => Hint = Context.GetString(resid);

        public string Error { get; set; }
        public void SetError(string error, Android.Graphics.Drawables.Drawable icon) => Error = error;

        public float TextSize { get; set; } = 14;
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public int CurrentTextColor { get; private set; } = unchecked((int)0xDE000000);
        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();
        public void SetTextColor(ColorStateList colors) => CurrentTextColor = colors?.DefaultColor ?? CurrentTextColor;
        public void SetHintTextColor(Color color) { }
        public void SetHintTextColor(ColorStateList colors) { }
        public Typeface Typeface { get; set; }
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public void SetTypeface(Typeface tf) => Typeface = tf;
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public ImeAction ImeOptions { get; set; }
        public int MaxLines { get; set; } = int.MaxValue;
        public void SetEms(int ems) { }
        public void SetMaxWidth(int maxpixels) { }
        public void SetMinWidth(int minpixels) { }
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public void SetLines(int lines) => MaxLines = lines;
        public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;
        public void SetSingleLine() => SetSingleLine(true);
        public void SetAllCaps(bool allCaps) { }
        public void SetFilters(IInputFilter[] filters) => _filters = filters ?? new IInputFilter[0];
        public IInputFilter[] GetFilters() => _filters;
        public int LineCount => _text.Length == 0 ? 0 : Math.Min(MaxLines, _text.Split('\n').Length);
        public int Length() => _text.Length;
        public int SelectionStart { get; protected set; }
        public int SelectionEnd { get; protected set; }
        public bool HasSelection => SelectionStart != SelectionEnd;
        public int PaintFlags { get; set; }

        public void SetOnEditorActionListener(IOnEditorActionListener listener)
        {
            EditorAction += (s, e) => e.Handled = listener.OnEditorAction(this, e.ActionId, e.Event);
        }

        /// <summary>What the keyboard's action key does: raises EditorAction.</summary>
        public void OnEditorAction(ImeAction actionCode)
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(true, actionCode, null));
        }

        public override string ToString() => base.ToString() + " \"" + _text + "\"";

        sealed class EditableBuffer : Java.Lang.Object, IEditable
        {
            readonly TextView _owner;
            public EditableBuffer(TextView owner) { _owner = owner; }
            public char CharAt(int index) => _owner._text[index];
            public int Length() => _owner._text.Length;
            public override string ToString() => _owner._text;
            public void Clear() => _owner.Text = "";
            public IEditable Append(string text) { _owner.Append(text); return this; }
            public IEnumerator<char> GetEnumerator() => _owner._text.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = FocusableInTouchMode = true; }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = FocusableInTouchMode = true; }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Focusable = FocusableInTouchMode = true; }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Focusable = FocusableInTouchMode = true; }

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            if (start < 0 || start > Length() || stop < 0 || stop > Length())
                throw new Java.Lang.IllegalArgumentException("setSelection(" + start + ", " + stop + ") out of bounds for length " + Length());
            SelectionStart = start;
            SelectionEnd = stop;
        }

        public void SelectAll() => SetSelection(0, Length());

        internal override void OnTextChangedInternal(string oldText, string newText)
        {
            SelectionStart = SelectionEnd = newText.Length;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public abstract class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        public interface IOnCheckedChangeListener : IJavaObject
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        bool _checked;

        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>Checked state; a change raises CheckedChange.</summary>
        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (Parent as RadioGroup)?.OnChildChecked(this, value);
            }
        }

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener)
        {
            CheckedChange += (s, e) => listener.OnCheckedChanged(this, e.IsChecked);
        }

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>A tap toggles the button, then raises Click.</summary>
        public override bool PerformClick()
        {
            if (!Enabled)
                return false;
            Toggle();
            base.PerformClick();
            return true;
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Switch(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        /// <summary>A radio button only turns on when tapped.</summary>
        public override void Toggle()
        {
            if (!Checked)
                Checked = true;
        }
    }

    public class LinearLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }

        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;
        public GravityFlags Gravity { get; set; }
        public float WeightSum { get; set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;
    }

    public class FrameLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; }
        }

        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }
        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public GridLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public int ColumnCount { get; set; }
        public int RowCount { get; set; }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public void SmoothScrollBy(int dx, int dy) => ScrollY = Math.Max(0, ScrollY + dy);
        public void SmoothScrollTo(int x, int y) => ScrollY = y;
        public void ScrollTo(int x, int y) => ScrollY = y;
        public bool FullScroll(FocusSearchDirection direction) => true;
    }

    public enum FocusSearchDirection
    {
        Up = 33,
        Down = 130,
    }

    public class ImageView : View
    {
        public enum ScaleType
        {
            Center,
            CenterCrop,
            CenterInside,
            FitCenter,
            FitXy,
        }

        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The image resource last set (0 with a bitmap or none).</summary>
        internal int ImageResource { get; private set; }
        internal Bitmap ImageBitmap { get; private set; }

        public void SetImageResource(int resId)
        {
            ImageResource = resId;
            ImageBitmap = null;
        }

        public void SetImageBitmap(Bitmap bm)
        {
            ImageBitmap = bm;
            ImageResource = 0;
        }

        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
            ImageResource = 0;
            ImageBitmap = (drawable as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap;
        }

        public void SetImageURI(Android.Net.Uri uri) => SetImageBitmap(uri == null ? null : BitmapFactory.DecodeFile(ContentResolver.PathOf(uri)));
        public void SetColorFilter(Color color) { }
        public void SetColorFilter(ColorFilter filter) { }
        public void SetScaleType(ScaleType scaleType) { }
        public void SetAdjustViewBounds(bool adjustViewBounds) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; } = true;
    }

    public class RadioGroup : LinearLayout
    {
        public new class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }

        bool _updating;

        public RadioGroup(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId { get; private set; } = NoId;

        /// <summary>Checks the button with that id (unchecking the others); -1 clears the group.</summary>
        public void Check(int id)
        {
            if (id != NoId && id == CheckedRadioButtonId)
                return;
            if (id == NoId)
            {
                ClearCheck();
                return;
            }
            if (FindViewById(id) is RadioButton button)
                button.Checked = true;
            else
                SetChecked(id);
        }

        public void ClearCheck()
        {
            _updating = true;
            foreach (var button in Buttons())
                button.Checked = false;
            _updating = false;
            SetChecked(NoId);
        }

        IEnumerable<RadioButton> Buttons()
        {
            for (int i = 0; i < ChildCount; i++)
                if (GetChildAt(i) is RadioButton button)
                    yield return button;
        }

        internal void OnChildChecked(CompoundButton button, bool isChecked)
        {
            if (_updating || !isChecked)
                return;
            _updating = true;
            foreach (var other in Buttons().Where(b => b != button))
                other.Checked = false;
            _updating = false;
            SetChecked(button.Id);
        }

        void SetChecked(int id)
        {
            CheckedRadioButtonId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            if (child is RadioButton button && button.Checked)
                OnChildChecked(button, true);
        }
    }

    /// <summary>A short message; shown toasts are recorded for the host to print.</summary>
    public class Toast : Java.Lang.Object
    {
        public Toast(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public ToastLength Duration { get; set; }
        public View View { get; set; }
        internal string Text { get; private set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { Text = text, Duration = duration };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, context.GetString(resId), duration);
        public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => MakeText(context, text?.ToString(), duration);

        public void SetText(string text) => Text = text;
        public void SetText(int resId) => Text = Context.GetString(resId);
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }
        public void Show() => AndroidDevice.RecordToast(Text);
        public void Cancel() { }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Year { get; private set; }
        /// <summary>Month from 0 (January), as Android counts.</summary>
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }
        public long MinDate { get; set; }
        public long MaxDate { get; set; }
        public DateTime DateTime => new DateTime(Year, Month + 1, DayOfMonth);

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Hour { get; set; }
        public int Minute { get; set; }
        public int CurrentHour { get => Hour; set => Hour = value; }
        public int CurrentMinute { get => Minute; set => Minute = value; }
        public void SetIs24HourView(Java.Lang.Boolean is24HourView) { }
    }

}
