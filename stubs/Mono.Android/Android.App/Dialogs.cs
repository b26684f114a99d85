// Stand-in for Xamarin.Android's dialogs: Dialog (shown dialogs are the screen's open dialogs, in
// AndroidDevice.OpenDialogs), AlertDialog with its Builder (title, message, buttons, view),
// and the date and time picker dialogs.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        bool _created;

        public Dialog(Context context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            Window = new Window(context);
        }

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        internal string TitleText { get; set; }

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        public void SetContentView(View view)
        {
            Window.Decor.Content.RemoveAllViews();
            Window.Decor.Content.AddView(view);
        }

        /// <summary>Shows the dialog on top of the screen.</summary>
        public virtual void Show()
        {
            if (IsShowing)
                return;
            if (!_created)
            {
                _created = true;
                OnCreate(null);
            }
            IsShowing = true;
            Window.Decor.SetWindowAttached(true);
            AndroidDevice.OpenDialogs.Add(this);
        }

        /// <summary>
        /// Hide leaves IsShowing true, so a later Show returns at once and the dialog is not put
        /// back on OpenDialogs; on Android, show() after hide() makes the dialog visible again.
        /// </summary>
        public void Hide()
        {
            AndroidDevice.OpenDialogs.Remove(this);
            Window.Decor.SetWindowAttached(false);
        }

        /// <summary>Closes the dialog; DismissEvent follows on the UI thread.</summary>
        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            AndroidDevice.OpenDialogs.Remove(this);
            Window.Decor.SetWindowAttached(false);
            Looper.MainLooper.Post(() => DismissEvent?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>Cancels the dialog (as back does): CancelEvent, then it is dismissed.</summary>
        public virtual void Cancel()
        {
            Looper.MainLooper.Post(() => CancelEvent?.Invoke(this, EventArgs.Empty));
            Dismiss();
        }

        /// <summary>
        /// Back always cancels here, since this stub has no cancelable flag; on Android,
        /// onBackPressed cancels only when the dialog is cancelable.
        /// </summary>
        public virtual void OnBackPressed() => Cancel();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>What the host shows and presses: title, message and buttons.</summary>
        internal virtual AlertController Alert => null;
    }

    /// <summary>The parts of an alert dialog, built into its views when it is first shown.</summary>
    internal sealed class AlertController
    {
        readonly Dialog _dialog;
        internal string Title;
        internal string Message;
        internal View CustomView;
        internal readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>(Comparer<int>.Create((a, b) => b.CompareTo(a)));
        internal readonly Dictionary<int, Button> ButtonViews = new Dictionary<int, Button>();

        public AlertController(Dialog dialog)
        {
            _dialog = dialog;
        }

        /// <summary>Builds the dialog's view: title, message, the given view, the buttons.</summary>
        internal void Install()
        {
            var context = _dialog.Context;
            var root = new LinearLayout(context);
            if (Message != null)
                root.AddView(new TextView(context) { Id = Android.Resource.Id.Message, Text = Message });
            if (CustomView != null)
            {
                (CustomView.Parent as ViewGroup)?.RemoveView(CustomView);
                root.AddView(CustomView);
            }
            foreach (var button in Buttons)
            {
                int which = button.Key;
                // Every button other than the positive one gets Button2 in this stub, whereas
                // Android gives a neutral button the button3 id.
                var view = new Button(context) { Id = which == (int)DialogButtonType.Positive ? Android.Resource.Id.Button1 : Android.Resource.Id.Button2, Text = button.Value.Text };
                view.Click += (s, e) => Press(which);
                ButtonViews[which] = view;
                root.AddView(view);
            }
            _dialog.SetContentView(root);
            _dialog.TitleText = Title;
        }

        internal void Press(int which)
        {
            if (Buttons.TryGetValue(which, out var button))
                button.Handler?.Invoke(_dialog, new DialogClickEventArgs());
            _dialog.Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        readonly AlertController _alert;

        protected internal AlertDialog(Context context) : base(context)
        {
            _alert = new AlertController(this);
        }

        internal override AlertController Alert => _alert;

        public void SetView(View view) => _alert.CustomView = view;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => _alert.Buttons[whichButton] = (text, handler);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _alert.Install();
        }

        public class Builder : AlertBuilderCore<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context)
            {
            }

            internal override AlertDialog NewDialog() => new AlertDialog(Context);
        }
    }

    /// <summary>Picks a date; OK hands the picker's date to the callback.</summary>
    public class DatePickerDialog : AlertDialog
    {
        public interface IOnDateSetListener : IJavaObject
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DatePicker view, int year, int monthOfYear, int dayOfMonth)
            {
                View = view;
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public DatePicker View { get; }
            public int Year { get; }
            /// <summary>Month from 0, as Android counts.</summary>
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }
            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            DateSet = callBack;
            SetView(DatePicker);
            SetButton((int)DialogButtonType.Positive, context.GetString(Android.Resource.String.Ok), (s, e) => DateSet?.Invoke(this, new DateSetEventArgs(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)));
            SetButton((int)DialogButtonType.Negative, context.GetString(Android.Resource.String.Cancel), (s, e) => Cancel());
        }

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth)
            : this(context, (s, e) => listener?.OnDateSet(e.View, e.Year, e.MonthOfYear, e.DayOfMonth), year, monthOfYear, dayOfMonth)
        {
        }

        public DatePicker DatePicker { get; }

        public event EventHandler<DateSetEventArgs> DateSet;
    }

    /// <summary>Picks a time of day; OK hands the picker's time to the callback.</summary>
    public class TimePickerDialog : AlertDialog
    {
        public interface IOnTimeSetListener : IJavaObject
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(TimePicker view, int hourOfDay, int minute)
            {
                View = view;
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public TimePicker View { get; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }

        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            // is24HourView is ignored in this stub; Android's TimePickerDialog uses it to set the
            // picker to 24-hour or 12-hour display.
            TimePicker = new TimePicker(context) { Hour = hourOfDay, Minute = minute };
            TimeSet = callBack;
            SetView(TimePicker);
            SetButton((int)DialogButtonType.Positive, context.GetString(Android.Resource.String.Ok), (s, e) => TimeSet?.Invoke(this, new TimeSetEventArgs(TimePicker, TimePicker.Hour, TimePicker.Minute)));
            SetButton((int)DialogButtonType.Negative, context.GetString(Android.Resource.String.Cancel), (s, e) => Cancel());
        }

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView)
            : this(context, (s, e) => listener?.OnTimeSet(e.View, e.HourOfDay, e.Minute), hourOfDay, minute, is24HourView)
        {
        }

        internal TimePicker TimePicker { get; }

        public event EventHandler<TimeSetEventArgs> TimeSet;

        public void UpdateTime(int hourOfDay, int minuteOfHour)
        {
            TimePicker.Hour = hourOfDay;
            TimePicker.Minute = minuteOfHour;
        }
    }

}

namespace Android.Runtime
{
    /// <summary>What the framework's and the support library's AlertDialog.Builder do: collect the parts, then make the dialog.</summary>
    public abstract class AlertBuilderCore<TBuilder, TDialog> : Java.Lang.Object where TBuilder : AlertBuilderCore<TBuilder, TDialog> where TDialog : AlertDialog
    {
        readonly AlertController _parts = new AlertController(null);

        internal AlertBuilderCore(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }

        public TBuilder SetTitle(string title) { _parts.Title = title; return (TBuilder)this; }
        public TBuilder SetTitle(int titleId) => SetTitle(Context.GetString(titleId));
        public TBuilder SetMessage(string message) { _parts.Message = message; return (TBuilder)this; }
        public TBuilder SetMessage(int messageId) => SetMessage(Context.GetString(messageId));
        public TBuilder SetView(View view) { _parts.CustomView = view; return (TBuilder)this; }
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _parts.Buttons[(int)DialogButtonType.Positive] = (text, handler); return (TBuilder)this; }
        public TBuilder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Context.GetString(textId), handler);
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _parts.Buttons[(int)DialogButtonType.Negative] = (text, handler); return (TBuilder)this; }
        public TBuilder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Context.GetString(textId), handler);

        internal abstract TDialog NewDialog();

        public TDialog Create()
        {
            var dialog = NewDialog();
            var alert = dialog.Alert;
            alert.Title = _parts.Title;
            alert.Message = _parts.Message;
            alert.CustomView = _parts.CustomView;
            foreach (var button in _parts.Buttons)
                alert.Buttons[button.Key] = button.Value;
            return dialog;
        }

        public TDialog Show()
        {
            var dialog = Create();
            dialog.Show();
            return dialog;
        }
    }
}
