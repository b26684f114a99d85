// Stand-in for Xamarin.Android's Android.Widget views: text views and edit texts that keep their
// text and raise TextChanged, buttons, compound buttons and radio groups that raise CheckedChange,
// image views, layouts, progress bars, toasts (recorded for the host) and the date/time pickers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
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
            public override string ToString() => _name;
        }

        public class EditorActionEventArgs : EventArgs
        {
            public ImeAction ActionId { get; }
        }

        string _text = "";
        IInputFilter[] _filters = new IInputFilter[0];

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>The text (through the input filters); setting it raises TextChanged.</summary>
        public string Text
        {
            get => _text;
            set
            {
                value = value ?? "";
                foreach (var filter in _filters)
                    value = filter.FilterText(value);
                _text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(value));
                OnTextChangedInternal(value);
            }
        }

        internal virtual void OnTextChangedInternal(string newText)
        {
        }

        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetText(string text, BufferType type) => Text = text;

        public float TextSize { get; set; } = 14;
        public void SetTextColor(Color color) { }
        public void SetTextColor(ColorStateList colors) { }
        public ColorStateList TextColors { get; } = new ColorStateList();
        public void SetTypeface(Typeface tf, TypefaceStyle style) { }
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public int MaxLines { get; set; } = int.MaxValue;
        /// <summary>
        /// SetEms, SetMaxWidth, SetMinWidth and the SetTextColor and SetTypeface overloads have
        /// empty bodies in this stub, unlike Android, where they change the view's width, colour or
        /// font.
        /// </summary>
        public void SetEms(int ems) { }
        public void SetMaxWidth(int maxpixels) { }
        public void SetMinWidth(int minpixels) { }
        public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;
        public void SetFilters(IInputFilter[] filters) => _filters = filters ?? new IInputFilter[0];
        /// <summary>
        /// This stub counts lines by '\n' and caps the count at MaxLines, with no wrapping by
        /// width, unlike Android, which counts the laid-out lines. For example, "a\nb\nc" with
        /// MaxLines 2 gives 2.
        /// </summary>
        public int LineCount => _text.Length == 0 ? 0 : Math.Min(MaxLines, _text.Split('\n').Length);
        public int Length() => _text.Length;
        public int SelectionStart { get; protected set; }
        public int SelectionEnd { get; protected set; }

        public override string ToString() => base.ToString() + " \"" + _text + "\"";
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { FocusableInTouchMode = true; }

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            if (start < 0 || start > Length() || stop < 0 || stop > Length())
                throw new Java.Lang.IllegalArgumentException("setSelection(" + start + ", " + stop + ") out of bounds for length " + Length());
            SelectionStart = start;
            SelectionEnd = stop;
        }

        internal override void OnTextChangedInternal(string newText)
        {
            SelectionStart = SelectionEnd = newText.Length;
        }

        /// <summary>An edit text keeps its text over a view rebuild (Android's freezesText).</summary>
        protected override IParcelable OnSaveInstanceState()
        {
            var state = new Bundle();
            state.PutString("text", Text);
            return state;
        }

        protected override void OnRestoreInstanceState(IParcelable state) => Text = ((Bundle)state).GetString("text");
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        bool _checked;
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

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

        public virtual void Toggle() => Checked = !Checked;

        protected override IParcelable OnSaveInstanceState()
        {
            var state = new Bundle();
            state.PutBoolean("checked", Checked);
            return state;
        }

        protected override void OnRestoreInstanceState(IParcelable state) => Checked = ((Bundle)state).GetBoolean("checked");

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
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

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
        }

        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int ColumnCount { get; set; }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// The scroll here happens at once, and the only limit is a floor of 0. Android animates
        /// the scroll and keeps it within the content's scroll range. For example, ScrollY 10 with
        /// dy -30 gives 0.
        /// </summary>
        public void SmoothScrollBy(int dx, int dy) => ScrollY = Math.Max(0, ScrollY + dy);
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The bitmap last set (null after an image resource).</summary>
        internal Bitmap ImageBitmap { get; private set; }

        /// <summary>
        /// This stub loads no image for the resource. It only clears the stored bitmap.
        /// </summary>
        public void SetImageResource(int resId) => ImageBitmap = null;

        public void SetImageBitmap(Bitmap bm) => ImageBitmap = bm;

        /// <summary>
        /// Both SetColorFilter overloads are empty here, so no tint is applied, unlike Android.
        /// </summary>
        public void SetColorFilter(Color color) { }
        public void SetColorFilter(ColorFilter filter) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioGroup : LinearLayout
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }

        bool _updating;
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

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
        internal string Text { get; private set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { Text = text };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, context.GetString(resId), duration);
        /// <summary>
        /// Gravity and offsets are ignored in this stub. Android uses them to position the toast.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }
        public void Show() => AndroidDevice.RecordToast(Text);
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        /// <summary>
        /// Year, Month and DayOfMonth start at 0 in this stub, unlike Android, where a new picker
        /// shows the current date.
        /// </summary>
        public int Year { get; private set; }
        /// <summary>Month from 0 (January), as Android counts.</summary>
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }
        public long MinDate { get; set; }
        public long MaxDate { get; set; }

        /// <summary>
        /// UpdateDate stores the values as given, without checking them against MinDate or MaxDate,
        /// unlike Android, which keeps the date within that range.
        /// </summary>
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
        /// <summary>
        /// Hour and Minute start at 0 here, unlike Android, where a new picker shows the current
        /// time.
        /// </summary>
        public int Hour { get; set; }
        public int Minute { get; set; }
    }

}
