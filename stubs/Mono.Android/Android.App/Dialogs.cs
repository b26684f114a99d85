// Stand-in for Xamarin.Android's dialogs: Dialog (shown dialogs are the screen's open dialogs, in
// AndroidDevice.OpenDialogs), AlertDialog with its Builder (title, message, buttons, items, view),
// and the date and time picker dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        bool _created;
        bool _cancelable = true;

        public Dialog(Context context) : this(context, 0)
        {
        }

        public Dialog(Context context, int themeResId)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            Window = new Window(context);
        }

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(Context);
        public Activity OwnerActivity { get; set; }
        internal string TitleText { get; set; }

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;
        public event EventHandler<DialogKeyEventArgs> KeyPress;

        public void SetContentView(View view)
        {
            Window.Decor.Content.RemoveAllViews();
            Window.Decor.Content.AddView(view);
        }

        public void SetContentView(int layoutResID)
        {
            Window.Decor.Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.Decor.Content, true);
        }

        public void SetTitle(string title) => TitleText = title;
        public void SetTitle(int titleId) => TitleText = Context.GetString(titleId);
        public void SetTitle(Java.Lang.ICharSequence title) => TitleText = title?.ToString();
        public void SetCancelable(bool flag) => _cancelable = flag;
        public void SetCanceledOnTouchOutside(bool cancel) { }
        internal bool Cancelable => _cancelable;

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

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
            OnStart();
            IsShowing = true;
            Window.Decor.SetWindowAttached(true);
            AndroidDevice.OpenDialogs.Add(this);
            if (ShowEvent != null)
                Looper.MainLooper.Post(() => ShowEvent?.Invoke(this, EventArgs.Empty), 0, this);
        }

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
            OnStop();
            Looper.MainLooper.Post(() => DismissEvent?.Invoke(this, EventArgs.Empty), 0, this);
        }

        /// <summary>Cancels the dialog (as back does): CancelEvent, then it is dismissed.</summary>
        public virtual void Cancel()
        {
            Looper.MainLooper.Post(() => CancelEvent?.Invoke(this, EventArgs.Empty), 0, this);
            Dismiss();
        }

        public virtual void OnBackPressed()
        {
            if (_cancelable)
                Cancel();
        }

        internal bool DispatchKey(Keycode code)
        {
            if (KeyPress == null)
                return false;
            var args = new DialogKeyEventArgs(true, code, new KeyEvent(KeyEventActions.Up, code));
            KeyPress(this, args);
            return args.Handled;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        /// <summary>What the host shows and presses: title, message, buttons and list items.</summary>
        internal virtual AlertController Alert => null;
    }

    public class DialogKeyEventArgs : EventArgs
    {
        public DialogKeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
        {
            Handled = handled;
            KeyCode = keyCode;
            Event = e;
        }

        public bool Handled { get; set; }
        public Keycode KeyCode { get; }
        public KeyEvent Event { get; }
    }

    /// <summary>The parts of an alert dialog, built into its views when it is first shown.</summary>
    internal sealed class AlertController
    {
        internal const int PositiveId = 0x01020019;
        internal const int NegativeId = 0x0102001a;
        internal const int NeutralId = 0x0102001b;

        readonly Dialog _dialog;
        internal string Title;
        internal string Message;
        internal View CustomView;
        internal int CustomViewLayout;
        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemsHandler;
        internal int CheckedItem = -1;
        internal readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>(Comparer<int>.Create((a, b) => b.CompareTo(a)));
        internal readonly Dictionary<int, Button> ButtonViews = new Dictionary<int, Button>();
        internal ListView ListView;
        internal TextView MessageView;

        public AlertController(Dialog dialog)
        {
            _dialog = dialog;
        }

        /// <summary>Builds the dialog's view: title, message, the given view, the items, the buttons.</summary>
        internal void Install()
        {
            var context = _dialog.Context;
            var root = new LinearLayout(context) { Orientation = Orientation.Vertical };
            if (Message != null)
            {
                MessageView = new TextView(context) { Id = 0x0102000b, Text = Message };
                root.AddView(MessageView);
            }
            if (CustomView == null && CustomViewLayout != 0)
                CustomView = LayoutInflater.From(context).Inflate(CustomViewLayout, root, false);
            if (CustomView != null)
            {
                (CustomView.Parent as ViewGroup)?.RemoveView(CustomView);
                root.AddView(CustomView);
            }
            if (Items != null)
            {
                ListView = new ListView(context);
                ListView.Adapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleListItem1, Items);
                if (CheckedItem >= 0)
                {
                    ListView.ChoiceMode = ChoiceMode.Single;
                    ListView.SetItemChecked(CheckedItem, true);
                }
                ListView.ItemClick += (s, e) =>
                {
                    ItemsHandler?.Invoke(_dialog, new DialogClickEventArgs(_dialog, e.Position));
                    if (CheckedItem < 0)
                        _dialog.Dismiss();
                    else
                        ListView.SetItemChecked(e.Position, true);
                };
                ListView.Populate();
                root.AddView(ListView);
            }
            foreach (var button in Buttons)
            {
                int which = button.Key;
                var view = new Button(context) { Id = which == -1 ? PositiveId : which == -2 ? NegativeId : NeutralId, Text = button.Value.Text };
                view.SetOnClickListener(new ButtonListener(this, which));
                ButtonViews[which] = view;
                root.AddView(view);
            }
            _dialog.SetContentView(root);
            _dialog.TitleText = Title;
        }

        internal void Press(int which)
        {
            if (Buttons.TryGetValue(which, out var button))
                button.Handler?.Invoke(_dialog, new DialogClickEventArgs(_dialog, which));
            _dialog.Dismiss();
        }

        sealed class ButtonListener : Java.Lang.Object, View.IOnClickListener
        {
            readonly AlertController _owner;
            readonly int _which;

            public ButtonListener(AlertController owner, int which)
            {
                _owner = owner;
                _which = which;
            }

            public void OnClick(View v) => _owner.Press(_which);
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

        public Button GetButton(int whichButton) => _alert.ButtonViews.TryGetValue(whichButton, out var button) ? button : null;
        public ListView ListView => _alert.ListView;
        public void SetMessage(string message)
        {
            _alert.Message = message;
            if (_alert.MessageView != null)
                _alert.MessageView.Text = message;
        }

        public new void SetTitle(string title)
        {
            _alert.Title = title;
            base.SetTitle(title);
        }

        public void SetView(View view) => _alert.CustomView = view;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => _alert.Buttons[whichButton] = (text, handler);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _alert.Install();
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertController _parts = new AlertController(null);
            bool _cancelable = true;
            EventHandler _dismiss;
            EventHandler _cancel;

            public Builder(Context context)
            {
                Context = context;
            }

            public Builder(Context context, int themeResId) : this(context)
            {
            }

            public Context Context { get; }

            public Builder SetTitle(string title) { _parts.Title = title; return this; }
            public Builder SetTitle(int titleId) => SetTitle(Context.GetString(titleId));
            public Builder SetTitle(Java.Lang.ICharSequence title) => SetTitle(title?.ToString());
            public Builder SetMessage(string message) { _parts.Message = message; return this; }
            public Builder SetMessage(int messageId) => SetMessage(Context.GetString(messageId));
            public Builder SetMessage(Java.Lang.ICharSequence message) => SetMessage(message?.ToString());
            public Builder SetIcon(int iconId) => this;
            public Builder SetView(View view) { _parts.CustomView = view; return this; }
            public Builder SetView(int layoutResId) { _parts.CustomViewLayout = layoutResId; return this; }
            public Builder SetCancelable(bool cancelable) { _cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _parts.Buttons[-1] = (text, handler); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Context.GetString(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _parts.Buttons[-2] = (text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Context.GetString(textId), handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _parts.Buttons[-3] = (text, handler); return this; }
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(Context.GetString(textId), handler);
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { _parts.Items = items; _parts.ItemsHandler = handler; return this; }
            public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler) => SetItems(Context.Resources.GetStringArray(itemsId), handler);
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) { _parts.Items = items; _parts.CheckedItem = Math.Max(checkedItem, 0); _parts.ItemsHandler = handler; return this; }
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { _dismiss += (s, e) => listener.OnDismiss((IDialogInterface)s); return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { _cancel += (s, e) => listener.OnCancel((IDialogInterface)s); return this; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(Context);
                Fill(dialog.Alert);
                dialog.SetCancelable(_cancelable);
                if (_dismiss != null)
                    dialog.DismissEvent += _dismiss;
                if (_cancel != null)
                    dialog.CancelEvent += _cancel;
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }

            void Fill(AlertController target)
            {
                target.Title = _parts.Title;
                target.Message = _parts.Message;
                target.CustomView = _parts.CustomView;
                target.CustomViewLayout = _parts.CustomViewLayout;
                target.Items = _parts.Items;
                target.ItemsHandler = _parts.ItemsHandler;
                target.CheckedItem = _parts.CheckedItem;
                foreach (var button in _parts.Buttons)
                    target.Buttons[button.Key] = button.Value;
            }
        }
    }

    public interface IDialogInterfaceOnDismissListener : IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnCancelListener : IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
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

        public void UpdateDate(int year, int month, int dayOfMonth) => DatePicker.UpdateDate(year, month, dayOfMonth);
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
