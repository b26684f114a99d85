// Stand-in for the Xamarin Android Support Library v7 (AppCompat, RecyclerView, CardView), Design
// (TextInputLayout, FloatingActionButton, TabLayout, AppBarLayout, NavigationView) and
// ConstraintLayout. RecyclerView creates and binds one holder per item (no recycling) after
// SetAdapter and each Notify*, so the items stand in the view tree.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.App
{
    /// <summary>The app bar: title, subtitle and the home (up) button.</summary>
    public class ActionBar : Java.Lang.Object
    {
        readonly Android.App.Activity _activity;
        string _title;

        internal ActionBar(Android.App.Activity activity, Android.Support.V7.Widget.Toolbar toolbar)
        {
            _activity = activity;
            Toolbar = toolbar;
        }

        internal Android.Support.V7.Widget.Toolbar Toolbar { get; }
        public string Title
        {
            get => _title ?? _activity.Title;
            set
            {
                _title = value;
                if (Toolbar != null)
                    Toolbar.Title = value;
            }
        }

        public Java.Lang.ICharSequence TitleFormatted
        {
            get => Title == null ? null : new Java.Lang.String(Title);
            set => Title = value?.ToString();
        }

        public string Subtitle { get; set; }
        public bool IsShowing { get; private set; } = true;
        public float Elevation { get; set; }
        internal bool HomeAsUp { get; private set; }

        public void SetTitle(int resId) => Title = _activity.GetString(resId);
        public void SetSubtitle(int resId) => Subtitle = _activity.GetString(resId);
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
        public void SetDisplayShowHomeEnabled(bool showHome) { }
        public void SetDisplayShowTitleEnabled(bool showTitle) { }
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetHomeAsUpIndicator(int resId) { }
        public void SetDisplayShowCustomEnabled(bool showCustom) { }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { }
        public void Show() => IsShowing = true;
        public void Hide() => IsShowing = false;
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        ActionBar _actionBar;

        public AppCompatActivity()
        {
        }

        /// <summary>The app bar; made from the toolbar given to SetSupportActionBar.</summary>
        public ActionBar SupportActionBar => _actionBar ?? (_actionBar = new ActionBar(this, null));

        public AppCompatDelegate Delegate => new AppCompatDelegate();

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            _actionBar = toolbar == null ? null : new ActionBar(this, toolbar);
        }

        public virtual bool OnSupportNavigateUp() => false;

        internal override void OnTitleChangedInternal(string title)
        {
            if (_actionBar != null)
                _actionBar.Title = title;
        }
    }

    public class AppCompatDelegate : Java.Lang.Object
    {
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;
        public const int ModeNightFollowSystem = -1;
        public const int ModeNightAuto = 0;

        public static int DefaultNightMode { get; set; } = ModeNightFollowSystem;
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
        public AppCompatDialog(Context context, int theme) : base(context, theme) { }
    }

    /// <summary>The support library's alert dialog: the same parts as Android.App.AlertDialog.</summary>
    public class AlertDialog : AppCompatDialog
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

        public void SetView(View view) => _alert.CustomView = view;
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => _alert.Buttons[whichButton] = (text, handler);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _alert.Install();
        }

        public class Builder : Java.Lang.Object
        {
            readonly Android.App.AlertDialog.Builder _inner;
            string _title;
            string _message;
            View _view;
            int _viewLayout;
            string[] _items;
            EventHandler<DialogClickEventArgs> _itemsHandler;
            int _checked = -1;
            bool _cancelable = true;
            readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> _buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();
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

            public Builder SetTitle(string title) { _title = title; return this; }
            public Builder SetTitle(int titleId) => SetTitle(Context.GetString(titleId));
            public Builder SetTitle(Java.Lang.ICharSequence title) => SetTitle(title?.ToString());
            public Builder SetMessage(string message) { _message = message; return this; }
            public Builder SetMessage(int messageId) => SetMessage(Context.GetString(messageId));
            public Builder SetMessage(Java.Lang.ICharSequence message) => SetMessage(message?.ToString());
            public Builder SetIcon(int iconId) => this;
            public Builder SetView(View view) { _view = view; return this; }
            public Builder SetView(int layoutResId) { _viewLayout = layoutResId; return this; }
            public Builder SetCancelable(bool cancelable) { _cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _buttons.Add((-1, text, handler)); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Context.GetString(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _buttons.Add((-2, text, handler)); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Context.GetString(textId), handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _buttons.Add((-3, text, handler)); return this; }
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(Context.GetString(textId), handler);
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { _items = items; _itemsHandler = handler; return this; }
            public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler) => SetItems(Context.Resources.GetStringArray(itemsId), handler);
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) { _items = items; _checked = Math.Max(0, checkedItem); _itemsHandler = handler; return this; }
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { _dismiss += (s, e) => listener.OnDismiss((IDialogInterface)s); return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { _cancel += (s, e) => listener.OnCancel((IDialogInterface)s); return this; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(Context);
                var alert = dialog.Alert;
                alert.Title = _title;
                alert.Message = _message;
                alert.CustomView = _view;
                alert.CustomViewLayout = _viewLayout;
                alert.Items = _items;
                alert.ItemsHandler = _itemsHandler;
                alert.CheckedItem = _checked;
                foreach (var button in _buttons)
                    alert.Buttons[button.Which] = (button.Text, button.Handler);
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
        }
    }

}

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public const long NoId = -1;
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public abstract class AdapterDataObserver : Java.Lang.Object
        {
            public virtual void OnChanged() { }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            readonly List<AdapterDataObserver> _observers = new List<AdapterDataObserver>();

            protected Adapter()
            {
            }

            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer)
            {
            }

            public abstract int ItemCount { get; }
            public bool HasStableIds { get; private set; }
            public void SetHasStableIds(bool hasStableIds) => HasStableIds = hasStableIds;
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => RecyclerView.NoId;
            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView) { }
            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView) { }
            public virtual void OnViewRecycled(Java.Lang.Object holder) { }
            public virtual void OnViewAttachedToWindow(Java.Lang.Object holder) { }
            public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder) { }

            public ViewHolder CreateViewHolder(ViewGroup parent, int viewType)
            {
                var holder = OnCreateViewHolder(parent, viewType);
                holder.ItemViewType = viewType;
                return holder;
            }

            public void BindViewHolder(ViewHolder holder, int position)
            {
                holder.LayoutPosition = position;
                holder.ItemId = HasStableIds ? GetItemId(position) : NoId;
                OnBindViewHolder(holder, position, new List<Java.Lang.Object>());
            }

            public void RegisterAdapterDataObserver(AdapterDataObserver observer) => _observers.Add(observer);
            public void UnregisterAdapterDataObserver(AdapterDataObserver observer) => _observers.Remove(observer);

            void Changed()
            {
                foreach (var observer in _observers.ToArray())
                    observer.OnChanged();
            }

            public void NotifyDataSetChanged() => Changed();
            public void NotifyItemChanged(int position) => Changed();
            public void NotifyItemChanged(int position, Java.Lang.Object payload) => Changed();
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Changed();
            public void NotifyItemInserted(int position) => Changed();
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Changed();
            public void NotifyItemRemoved(int position) => Changed();
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Changed();
            public void NotifyItemMoved(int fromPosition, int toPosition) => Changed();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null");
                itemView.StandInHolder = this;
            }

            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer)
            {
            }

            public View ItemView { get; }
            public int LayoutPosition { get; internal set; } = NoPosition;
            public int AdapterPosition => LayoutPosition;
            public int Position => LayoutPosition;
            public int OldPosition => NoPosition;
            public long ItemId { get; internal set; } = NoId;
            public int ItemViewType { get; internal set; }
            public bool IsRecyclable { get; private set; } = true;
            public void SetIsRecyclable(bool recyclable) => IsRecyclable = recyclable;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Owner;
            public int ItemCount => Owner?.GetAdapter()?.ItemCount ?? 0;
            public int ChildCount => Owner?.ChildCount ?? 0;
            public View GetChildAt(int index) => Owner?.GetChildAt(index);
            public View FindViewByPosition(int position) => Owner?.FindViewHolderForLayoutPosition(position)?.ItemView;
            public virtual void ScrollToPosition(int position) { }
            public virtual bool CanScrollVertically() => true;
            public virtual bool CanScrollHorizontally() => false;
            public bool AutoMeasureEnabled { get; set; } = true;
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
        }

        public abstract class ItemAnimator : Java.Lang.Object
        {
        }

        sealed class Observer : AdapterDataObserver
        {
            readonly RecyclerView _owner;
            public Observer(RecyclerView owner) { _owner = owner; }
            public override void OnChanged() => _owner.SchedulePopulate();
        }

        readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        Adapter _adapter;
        Observer _observer;
        LayoutManager _layout;
        bool _populatePending;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public bool HasFixedSize { get; private set; }
        public bool NestedScrollingEnabled { get; set; } = true;
        public int ScrollState => ScrollStateIdle;

        public Adapter GetAdapter() => _adapter;

        public void SetAdapter(Adapter adapter)
        {
            if (_adapter != null)
            {
                _adapter.UnregisterAdapterDataObserver(_observer);
                _adapter.OnDetachedFromRecyclerView(this);
            }
            _adapter = adapter;
            if (adapter != null)
            {
                adapter.RegisterAdapterDataObserver(_observer = new Observer(this));
                adapter.OnAttachedToRecyclerView(this);
            }
            SchedulePopulate();
        }

        public void SwapAdapter(Adapter adapter, bool removeAndRecycleExistingViews) => SetAdapter(adapter);

        public LayoutManager GetLayoutManager() => _layout;

        public void SetLayoutManager(LayoutManager layout)
        {
            if (_layout != null)
                _layout.Owner = null;
            _layout = layout;
            if (layout != null)
                layout.Owner = this;
            SchedulePopulate();
        }

        public void SetHasFixedSize(bool hasFixedSize) => HasFixedSize = hasFixedSize;
        public void SetItemAnimator(ItemAnimator animator) { }
        public void AddItemDecoration(ItemDecoration decor) { }
        public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);
        public void RemoveOnScrollListener(OnScrollListener listener) => _scrollListeners.Remove(listener);
        public void ClearOnScrollListeners() => _scrollListeners.Clear();
        public void ScrollToPosition(int position) => _layout?.ScrollToPosition(position);
        public void SmoothScrollToPosition(int position) => ScrollToPosition(position);
        public void ScrollBy(int x, int y) { }
        public int ComputeVerticalScrollOffset() => 0;
        public int ComputeVerticalScrollRange() => Height;

        public ViewHolder GetChildViewHolder(View child) => child?.StandInHolder as ViewHolder;
        public int GetChildAdapterPosition(View child) => GetChildViewHolder(child)?.AdapterPosition ?? NoPosition;
        public int GetChildLayoutPosition(View child) => GetChildViewHolder(child)?.LayoutPosition ?? NoPosition;
        public ViewHolder FindViewHolderForAdapterPosition(int position) => FindViewHolderForLayoutPosition(position);

        public ViewHolder FindViewHolderForLayoutPosition(int position)
        {
            for (int i = 0; i < ChildCount; i++)
                if (GetChildViewHolder(GetChildAt(i)) is ViewHolder holder && holder.LayoutPosition == position)
                    return holder;
            return null;
        }

        internal void SchedulePopulate()
        {
            if (_populatePending)
                return;
            _populatePending = true;
            Looper.MainLooper.Post(Populate, 0, this);
        }

        /// <summary>Makes and binds a holder for each item, in order, as the item views.</summary>
        void Populate()
        {
            _populatePending = false;
            RemoveAllViews();
            if (_adapter == null)
                return;
            int count = _adapter.ItemCount;
            for (int i = 0; i < count; i++)
            {
                var holder = _adapter.CreateViewHolder(this, _adapter.GetItemViewType(i));
                _adapter.BindViewHolder(holder, i);
                (holder.ItemView.Parent as ViewGroup)?.RemoveView(holder.ItemView);
                AddView(holder.ItemView);
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public int Orientation { get; set; }
        public bool ReverseLayout { get; set; }
        public bool StackFromEnd { get; set; }
        public int FindFirstVisibleItemPosition() => ItemCount == 0 ? RecyclerView.NoPosition : 0;
        public int FindFirstCompletelyVisibleItemPosition() => FindFirstVisibleItemPosition();
        public int FindLastVisibleItemPosition() => ItemCount - 1;
        public int FindLastCompletelyVisibleItemPosition() => ItemCount - 1;
        public void ScrollToPositionWithOffset(int position, int offset) { }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            SpanCount = spanCount;
        }

        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
            SpanCount = spanCount;
        }

        public int SpanCount { get; set; }
    }

    public class StaggeredGridLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public StaggeredGridLayoutManager(int spanCount, int orientation)
        {
            SpanCount = spanCount;
            Orientation = orientation;
        }

        public int SpanCount { get; set; }
        public int Orientation { get; set; }

        int[] Fill(int[] into, int value)
        {
            var result = into ?? new int[SpanCount];
            for (int i = 0; i < result.Length; i++)
                result[i] = value;
            return result;
        }

        public int[] FindFirstVisibleItemPositions(int[] into) => Fill(into, ItemCount == 0 ? RecyclerView.NoPosition : 0);
        public int[] FindLastVisibleItemPositions(int[] into) => Fill(into, ItemCount - 1);
        public int[] FindLastCompletelyVisibleItemPositions(int[] into) => Fill(into, ItemCount - 1);
    }

    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public float Radius { get; set; }
        public float CardElevation { get; set; }
        public bool UseCompatPadding { get; set; }
        public void SetCardBackgroundColor(int color) { }
        public void SetCardBackgroundColor(Android.Graphics.Color color) { }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public void SetTitle(int resId) => Title = Context.GetString(resId);
        public void SetNavigationIcon(int resId) { }
    }

    /// <summary>A menu shown at an anchor view; while shown it is the screen's open menu.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        public class DismissEventArgs : EventArgs
        {
            public DismissEventArgs(PopupMenu menu) { Menu = menu; }
            public PopupMenu Menu { get; }
        }

        readonly Context _context;
        readonly StandInMenu _menu;

        public PopupMenu(Context context, View anchor) : this(context, anchor, (int)GravityFlags.NoGravity) { }

        public PopupMenu(Context context, View anchor, int gravity)
        {
            _context = context;
            Anchor = anchor;
            _menu = new StandInMenu(context);
        }

        public View Anchor { get; }
        public IMenu Menu => _menu;
        public MenuInflater MenuInflater => new MenuInflater(_context);

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<DismissEventArgs> DismissEvent;

        public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, _menu);

        public void Show() => AndroidDevice.ShowMenu(_menu, this);

        public void Dismiss()
        {
            if (AndroidDevice.CloseMenu(_menu))
                DismissEvent?.Invoke(this, new DismissEventArgs(this));
        }

        internal bool PerformItemClick(IMenuItem item)
        {
            Dismiss();
            var args = new MenuItemClickEventArgs(true, item);
            MenuItemClick?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context) { }
        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

}

namespace Android.Support.V7.Widget.Helper
{
    /// <summary>Placeholder: the app imports this namespace and uses no type of it.</summary>
    public class ItemTouchHelper : Java.Lang.Object
    {
    }
}

namespace Android.Support.Design.Widget
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
        public string Hint { get; set; }
        public string Error { get; set; }
        public bool ErrorEnabled { get; set; }
        public bool HintEnabled { get; set; } = true;
        public EditText EditText => Enumerable.Range(0, ChildCount).Select(GetChildAt).OfType<EditText>().FirstOrDefault();
    }

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void Show() => Visibility = ViewStates.Visible;
        public void Hide() => Visibility = ViewStates.Gone;
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
        public bool Expanded { get; private set; } = true;
        public void SetExpanded(bool expanded) => Expanded = expanded;
        public void SetExpanded(bool expanded, bool animate) => Expanded = expanded;
    }

    /// <summary>Tabs for the pages of a view pager; choosing a tab shows its page.</summary>
    public class TabLayout : LinearLayout
    {
        public sealed class Tab : Java.Lang.Object
        {
            internal Tab(TabLayout parent, int position, string text)
            {
                Parent = parent;
                Position = position;
                Text = text;
            }

            public TabLayout Parent { get; }
            public int Position { get; }
            public string Text { get; private set; }
            public bool IsSelected => Parent.SelectedTabPosition == Position;
            public Tab SetText(string text) { Text = text; return this; }
            public void Select() => Parent.SelectTab(Position);
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }

        readonly List<Tab> _tabs = new List<Tab>();
        Android.Support.V4.View.ViewPager _pager;

        public TabLayout(Context context) : base(context) { }
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public int TabCount => _tabs.Count;
        public int SelectedTabPosition { get; private set; } = -1;
        public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;

        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            _pager = viewPager;
            viewPager.PageSelected += (s, e) => SelectTab(e.Position);
            Looper.MainLooper.Post(BuildTabs, 0, this);
        }

        void BuildTabs()
        {
            _tabs.Clear();
            RemoveAllViews();
            int count = _pager?.Adapter?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                var tab = new Tab(this, i, _pager.Adapter.GetPageTitle(i));
                _tabs.Add(tab);
                var view = new TextView(Context) { Text = tab.Text };
                int position = i;
                view.Click += (s, e) => SelectTab(position);
                AddView(view);
            }
            SelectedTabPosition = count == 0 ? -1 : _pager.CurrentItem;
        }

        internal void SelectTab(int position)
        {
            if (position == SelectedTabPosition || position < 0 || position >= _tabs.Count)
                return;
            SelectedTabPosition = position;
            TabSelected?.Invoke(this, new TabSelectedEventArgs(_tabs[position]));
            if (_pager != null && _pager.CurrentItem != position)
                _pager.CurrentItem = position;
        }
    }

    /// <summary>The navigation drawer's menu: choosing an item raises NavigationItemSelected.</summary>
    public class NavigationView : FrameLayout
    {
        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }

        public interface IOnNavigationItemSelectedListener : IJavaObject
        {
            bool OnNavigationItemSelected(IMenuItem menuItem);
        }

        readonly StandInMenu _menu;
        readonly List<View> _headers = new List<View>();

        public NavigationView(Context context) : this(context, null) { }

        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _menu = new StandInMenu(context);
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public IMenu Menu => _menu;
        public IMenuItem CheckedItem => _menu.Items.FirstOrDefault(i => i.IsChecked);
        public int HeaderCount => _headers.Count;

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, _menu);

        public View InflateHeaderView(int res)
        {
            var header = LayoutInflater.From(Context).Inflate(res, this, false);
            _headers.Add(header);
            AddView(header, 0);
            return header;
        }

        public View GetHeaderView(int index) => _headers[index];

        public void SetCheckedItem(int id)
        {
            foreach (var item in _menu.Items)
                item.SetChecked(item.ItemId == id);
        }

        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener)
        {
            NavigationItemSelected += (s, e) => e.Handled = listener.OnNavigationItemSelected(e.MenuItem);
        }

        internal bool PerformItemClick(IMenuItem item)
        {
            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            return args.Handled;
        }
    }
}

namespace Android.Support.Design.Internal
{
    /// <summary>Placeholder: the app imports this namespace and uses no type of it.</summary>
    public class NavigationMenuView : Java.Lang.Object
    {
    }
}

namespace Android.Support.Constraints
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context) { }
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ConstraintLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ConstraintLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public abstract class ConstraintHelper : View
    {
        protected ConstraintHelper(Context context) : base(context) { }
        protected ConstraintHelper(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>
    /// Shows and hides the views whose ids its constraint_referenced_ids attribute names, with its
    /// own visibility.
    /// </summary>
    public class Group : ConstraintHelper
    {
        readonly string[] _referenced;

        public Group(Context context) : base(context)
        {
            _referenced = new string[0];
        }

        public Group(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _referenced = (attrs?.GetAttributeValue(null, "constraint_referenced_ids") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
        }

        public override ViewStates Visibility
        {
            get => base.Visibility;
            set
            {
                base.Visibility = value;
                if (Parent is ViewGroup parent)
                    foreach (var name in _referenced)
                        if (parent.FindViewById(ResourceTable.ResolveIdReference("@id/" + name)) is View view)
                            view.Visibility = value;
            }
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                if (Parent is ViewGroup parent)
                    foreach (var name in _referenced)
                        if (parent.FindViewById(ResourceTable.ResolveIdReference("@id/" + name)) is View view)
                            view.Enabled = value;
            }
        }
    }
}
