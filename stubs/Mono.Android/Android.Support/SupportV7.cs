// Stand-in for the Xamarin Android Support Library v7 (AppCompat, RecyclerView, CardView), Design
// (TextInputLayout, FloatingActionButton, TabLayout, AppBarLayout, NavigationView) and
// ConstraintLayout. RecyclerView creates and binds one holder per item (no recycling) after
// SetAdapter and each Notify*, so the items stand in the view tree.
using System;
using System.Collections.Generic;
using System.Linq;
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

        internal ActionBar(Android.App.Activity activity)
        {
            _activity = activity;
        }

        public string Title
        {
            get => _title ?? _activity.Title;
            set => _title = value;
        }

        public string Subtitle { get; set; }
        internal bool HomeAsUp { get; private set; }

        public void SetTitle(int resId) => Title = _activity.GetString(resId);
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
        /// <summary>
        /// An empty body: the home display setting is ignored here, whereas AppCompat shows or
        /// hides the home element of the bar.
        /// </summary>
        public void SetDisplayShowHomeEnabled(bool showHome) { }
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        ActionBar _actionBar;

        /// <summary>The app bar; made anew by SetSupportActionBar.</summary>
        public ActionBar SupportActionBar => _actionBar ?? (_actionBar = new ActionBar(this));

        /// <summary>
        /// The toolbar argument is ignored and only the cached bar is dropped, so the next
        /// SupportActionBar read makes a fresh ActionBar with no title, subtitle or up state kept;
        /// AppCompat instead makes this toolbar the activity's action bar.
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => _actionBar = null;

        internal override void OnTitleChangedInternal(string title)
        {
            if (_actionBar != null)
                _actionBar.Title = title;
        }
    }

    public class AppCompatDelegate : Java.Lang.Object
    {
        public const int ModeNightFollowSystem = -1;

        public static int DefaultNightMode { get; set; } = ModeNightFollowSystem;
    }

    /// <summary>The support library's alert dialog: the framework's, with a builder that makes this type.</summary>
    public class AlertDialog : Android.App.AlertDialog
    {
        AlertDialog(Context context) : base(context)
        {
        }

        public new class Builder : AlertBuilderCore<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context)
            {
            }

            internal override AlertDialog NewDialog() => new AlertDialog(Context);
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        const int ScrollStateIdle = 0;
        const int ScrollStateDragging = 1;

        public abstract class AdapterDataObserver : Java.Lang.Object
        {
            public virtual void OnChanged() { }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            readonly List<AdapterDataObserver> _observers = new List<AdapterDataObserver>();

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView) { }
            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView) { }

            public void RegisterAdapterDataObserver(AdapterDataObserver observer) => _observers.Add(observer);
            public void UnregisterAdapterDataObserver(AdapterDataObserver observer) => _observers.Remove(observer);

            void Changed()
            {
                foreach (var observer in _observers.ToArray())
                    observer.OnChanged();
            }

            public void NotifyDataSetChanged() => Changed();
            /// <summary>
            /// Item, insert and remove notices ignore the position and all reach observers as
            /// OnChanged, so every item is rebuilt; the library sends range callbacks for just the
            /// touched items.
            /// </summary>
            public void NotifyItemChanged(int position) => Changed();
            public void NotifyItemInserted(int position) => Changed();
            public void NotifyItemRemoved(int position) => Changed();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null");
                itemView.StandInHolder = this;
            }

            public View ItemView { get; }
            public int LayoutPosition { get; internal set; } = NoPosition;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Owner;
            public int ItemCount => Owner?.GetAdapter()?.ItemCount ?? 0;
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        sealed class Observer : AdapterDataObserver
        {
            readonly RecyclerView _owner;
            public Observer(RecyclerView owner) { _owner = owner; }
            public override void OnChanged() => _owner.SchedulePopulate();
        }

        Adapter _adapter;
        Observer _observer;
        LayoutManager _layout;
        bool _populatePending;
        readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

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

        public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);
        /// <summary>
        /// An empty body: nothing scrolls here, unlike the library, which brings the position into
        /// view.
        /// </summary>
        public void ScrollToPosition(int position) { }

        /// <summary>The list shows all its items, so it stays at its top.</summary>
        public int ComputeVerticalScrollOffset() => 0;

        /// <summary>A finger's drag at the top of the list: the listeners see it dragging, then idle.</summary>
        internal void DragAtTop()
        {
            foreach (var state in new[] { ScrollStateDragging, ScrollStateIdle })
            {
                foreach (var listener in _scrollListeners.ToArray())
                    listener.OnScrollStateChanged(this, state);
            }
        }

        internal override bool FreezesSelfOnly => true;

        public ViewHolder GetChildViewHolder(View child) => child?.StandInHolder as ViewHolder;

        /// <summary>Each item has its view, so the holder at a position is that of the child at the same index.</summary>
        public ViewHolder FindViewHolderForAdapterPosition(int position) => GetChildViewHolder(GetChildAt(position));

        internal void SchedulePopulate()
        {
            if (_populatePending)
                return;
            _populatePending = true;
            Looper.MainLooper.Post(Populate);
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
                var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(i));
                holder.LayoutPosition = i;
                _adapter.OnBindViewHolder(holder, i);
                (holder.ItemView.Parent as ViewGroup)?.RemoveView(holder.ItemView);
                AddView(holder.ItemView);
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

        /// <summary>
        /// The orientation argument is ignored here; in the library it sets whether items run
        /// vertically or horizontally.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            ReverseLayout = reverseLayout;
        }

        public bool ReverseLayout { get; set; }
        public bool StackFromEnd { get; set; }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            SpanCount = spanCount;
        }

        public int SpanCount { get; set; }
    }

    public class StaggeredGridLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        /// <summary>
        /// The orientation argument is ignored here; in the library it sets the direction the spans
        /// are laid out in.
        /// </summary>
        public StaggeredGridLayoutManager(int spanCount, int orientation)
        {
            SpanCount = spanCount;
        }

        public int SpanCount { get; set; }

        int[] Fill(int[] into, int value)
        {
            var result = into ?? new int[SpanCount];
            for (int i = 0; i < result.Length; i++)
                result[i] = value;
            return result;
        }

        /// <summary>
        /// Every span gets ItemCount - 1, so 5 items and 3 spans with a null array give {4, 4, 4};
        /// the library reports each span's own last visible position.
        /// </summary>
        public int[] FindLastVisibleItemPositions(int[] into) => Fill(into, ItemCount - 1);
        public int[] FindLastCompletelyVisibleItemPositions(int[] into) => Fill(into, ItemCount - 1);
    }

    public class CardView : FrameLayout
    {
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// An empty body: the colour is not applied here, unlike the library, which sets the card's
        /// background.
        /// </summary>
        public void SetCardBackgroundColor(int color) { }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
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

        readonly Context _context;
        readonly StandInMenu _menu;

        public PopupMenu(Context context, View anchor) : this(context, anchor, (int)GravityFlags.NoGravity) { }

        /// <summary>
        /// The anchor and gravity are ignored here; the library uses them to place the popup beside
        /// the anchor view.
        /// </summary>
        public PopupMenu(Context context, View anchor, int gravity)
        {
            _context = context;
            _menu = new StandInMenu(context);
        }

        public IMenu Menu => _menu;
        public MenuInflater MenuInflater => new MenuInflater(_context);

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, _menu);

        public void Show() => AndroidDevice.ShowMenu(_menu, this);

        public void Dismiss() => AndroidDevice.CloseMenu(_menu);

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
        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

}

namespace Android.Support.Design.Widget
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Hint { get; set; }
    }

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// An empty body: the bar neither expands nor collapses here, unlike the library.
        /// </summary>
        public void SetExpanded(bool expanded) { }
    }

    /// <summary>Tabs for the pages of a view pager; choosing a tab shows its page.</summary>
    public class TabLayout : LinearLayout
    {
        Android.Support.V4.View.ViewPager _pager;

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int TabCount => ChildCount;
        public int SelectedTabPosition { get; private set; } = -1;

        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            _pager = viewPager;
            viewPager.PageSelected += (s, e) => SelectTab(e.Position);
            Looper.MainLooper.Post(BuildTabs);
        }

        void BuildTabs()
        {
            RemoveAllViews();
            int count = _pager?.Adapter?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                int position = i;
                var view = new TextView(Context) { Text = _pager.Adapter.GetPageTitle(i) };
                view.Click += (s, e) => SelectTab(position);
                AddView(view);
            }
            SelectedTabPosition = count == 0 ? -1 : _pager.CurrentItem;
        }

        internal void SelectTab(int position)
        {
            if (position == SelectedTabPosition || position < 0 || position >= TabCount)
                return;
            SelectedTabPosition = position;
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

        readonly StandInMenu _menu;

        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _menu = new StandInMenu(context);
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public IMenu Menu => _menu;

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, _menu);

        public void SetCheckedItem(int id)
        {
            foreach (var item in _menu.Items)
                item.SetChecked(item.ItemId == id);
        }

        internal bool PerformItemClick(IMenuItem item)
        {
            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            return args.Handled;
        }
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
        protected ConstraintHelper(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>
    /// Shows and hides the views whose ids its constraint_referenced_ids attribute names, with its
    /// own visibility.
    /// </summary>
    public class Group : ConstraintHelper
    {
        readonly string[] _referenced;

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
    }
}
