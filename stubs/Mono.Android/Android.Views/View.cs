// Stand-in for Xamarin.Android's Android.Views.View: a view object that keeps its state (id,
// visibility, enabled, tag, focus, bounds) and raises the events the app subscribes to when the
// host acts on it (PerformClick, PerformLongClick, RequestFocus...); its state is saved and restored
// by id, as a fragment's view is over the back stack.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Layout stacks each view at its parent's full width, a leaf 120 high (or more, if it needs
    /// it, and 0 when gone) instead of Android's measure pass; any change of bounds drops the
    /// drawing cache and raises LayoutChange.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Left = 3,
        Top = 48,
        Right = 5,
        Bottom = 80,
        Fill = 119,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 16,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
    }

    public interface IViewParent : IJavaObject
    {
        IViewParent Parent { get; }
    }

    /// <summary>Raises the pre-draw callback once after each layout of the window.</summary>
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        public class PreDrawEventArgs : EventArgs
        {
        }

        public event EventHandler<PreDrawEventArgs> PreDraw;

        internal void DispatchDraw() => PreDraw?.Invoke(this, new PreDrawEventArgs());
    }

    public class View : Java.Lang.Object, IViewParent
    {
        public const int NoId = -1;
        internal const int DefaultLeafHeight = 120;

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
                OldLeft = oldLeft;
                OldTop = oldTop;
                OldRight = oldRight;
                OldBottom = oldBottom;
            }

            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }

        ViewStates _visibility = ViewStates.Visible;
        bool _enabled = true;
        ViewTreeObserver _observer;
        bool _focused;
        internal bool WindowAttached;
        internal object StandInHolder;

        public View(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// This constructor ignores the attribute set and style, whereas Android's View constructor
        /// reads attributes such as the id from them.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        /// <summary>
        /// Ignores the Java reference and takes the application context, where Xamarin.Android
        /// wraps the given Java object.
        /// </summary>
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : this(AndroidDevice.Application)
        {
        }

        public Context Context { get; private set; }
        public virtual int Id { get; set; } = NoId;
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }

        public virtual ViewStates Visibility
        {
            get => _visibility;
            set
            {
                if (_visibility == value)
                    return;
                _visibility = value;
                if (value != ViewStates.Visible && _focused)
                    ClearFocus();
                RequestLayout();
            }
        }

        public virtual bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public bool Clickable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool SaveEnabled { get; set; } = true;
        public bool SaveFromParentEnabled { get; set; } = true;
        public bool DrawingCacheEnabled { get; set; }
        public int ScrollY { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        public View RootView
        {
            get
            {
                View view = this;
                while (view.Parent is View parent)
                    view = parent;
                return view;
            }
        }

        public bool IsAttachedToWindow => RootView.WindowAttached;

        public bool IsShown
        {
            get
            {
                View view = this;
                while (true)
                {
                    if (view.Visibility != ViewStates.Visible)
                        return false;
                    if (!(view.Parent is View parent))
                        return view.WindowAttached;
                    view = parent;
                }
            }
        }

        public IBinder WindowToken => IsAttachedToWindow ? RootView.Token : null;

        Binder _token;
        Binder Token => _token ?? (_token = new Binder());

        public ViewTreeObserver ViewTreeObserver => RootView._observer ?? (RootView._observer = new ViewTreeObserver());

        public bool IsFocused => _focused;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        /// <summary>What a tap does: raises Click (a disabled view ignores taps).</summary>
        public virtual bool PerformClick()
        {
            // A disabled view returns false here; Android's performClick calls the click listener
            // whatever the enabled state.
            if (!Enabled || Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            if (!Enabled || LongClick == null)
                return false;
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        public bool RequestFocus()
        {
            // The device is always in touch mode: only views focusable in touch mode (edit texts)
            // take the focus.
            if (Visibility != ViewStates.Visible || !FocusableInTouchMode)
                return false;
            if (_focused)
                return true;
            (RootView.FindFocus())?.ClearFocus();
            _focused = true;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void ClearFocus()
        {
            if (!_focused)
                return;
            _focused = false;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        public View FindFocus() => Find(v => v._focused);

        public View FindViewById(int id) => Find(v => v.Id == id && id != NoId);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewWithTag(Java.Lang.Object tag) => Find(v => tag != null && tag.Equals(v.Tag));

        /// <summary>The first view of this subtree (this view first) that matches.</summary>
        internal virtual View Find(Predicate<View> match) => match(this) ? this : null;

        public bool Post(Action action)
        {
            // Posts to the main looper even when the view is detached; Android holds a detached
            // view's runnables until it is attached.
            Looper.MainLooper.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.MainLooper.Post(action, delayMillis);
            return true;
        }

        public void RequestLayout() => AndroidDevice.ScheduleLayout(this);

        /// <summary>
        /// Background, padding and animation calls do nothing in this stub, unlike Android, which
        /// changes how the view is drawn.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
        }

        public void SetBackgroundResource(int resid)
        {
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void GetLocationOnScreen(int[] location)
        {
            // Sums Left and Top up the parent chain only; Android also subtracts the parents'
            // scroll and adds the window's position.
            int x = 0, y = 0;
            for (View view = this; view != null; view = view.Parent as View)
            {
                x += view.Left;
                y += view.Top;
            }
            location[0] = x;
            location[1] = y;
        }

        public void ClearAnimation()
        {
        }

        Bitmap _drawingCache;

        /// <summary>A picture of the view: its size, transparent where nothing is drawn (see <see cref="Draw"/>).</summary>
        public Bitmap DrawingCache
        {
            get
            {
                // Builds the picture even when DrawingCacheEnabled is false, where Android then
                // returns null unless a cache was built.
                if (_drawingCache == null)
                    BuildDrawingCache();
                return _drawingCache;
            }
        }

        public void BuildDrawingCache()
        {
            // A zero-sized view gets a 1 by 1 bitmap here; Android builds no cache for it.
            _drawingCache = Bitmap.CreateBitmap(Math.Max(1, Width), Math.Max(1, Height), Bitmap.Config.Argb8888);
            Draw(new Canvas(_drawingCache));
        }

        public void DestroyDrawingCache()
        {
            _drawingCache?.Recycle();
            _drawingCache = null;
        }

        public virtual void Draw(Canvas canvas)
        {
        }

        protected virtual IParcelable OnSaveInstanceState() => null;

        protected virtual void OnRestoreInstanceState(IParcelable state)
        {
        }

        /// <summary>Android's saveHierarchyState: a view with an id and saving enabled puts its state under its id.</summary>
        internal virtual void DispatchSaveInstanceState(IDictionary<int, IParcelable> container)
        {
            if (Id != NoId && SaveEnabled && OnSaveInstanceState() is IParcelable state)
                container[Id] = state;
        }

        /// <summary>Android's restoreHierarchyState: a view gets back the state saved under its id.</summary>
        internal virtual void DispatchRestoreInstanceState(IDictionary<int, IParcelable> container)
        {
            if (Id != NoId && container.TryGetValue(Id, out var state))
                OnRestoreInstanceState(state);
        }

        /// <summary>
        /// Lays the view out at the given width: every view as wide as its parent, stacked from the
        /// top; raises LayoutChange where the bounds changed.
        /// </summary>
        internal virtual int DoLayout(int left, int top, int width)
        {
            int height = Visibility == ViewStates.Gone ? 0 : Math.Max(DefaultLeafHeight, MinimumLayoutHeight);
            SetBounds(left, top, left + width, top + height);
            return height;
        }

        internal virtual int MinimumLayoutHeight => 0;

        internal void SetBounds(int left, int top, int right, int bottom)
        {
            int oldLeft = Left, oldTop = Top, oldRight = Right, oldBottom = Bottom;
            if (oldLeft == left && oldTop == top && oldRight == right && oldBottom == bottom)
                return;
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            _drawingCache = null;
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs(left, top, right, bottom, oldLeft, oldTop, oldRight, oldBottom));
        }

        /// <summary>Inflates a layout resource with <paramref name="root"/> as its parent, attached to it when given.</summary>
        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        public override string ToString() => GetType().Name + "{" + (ResourceTable.NameOf(Id) ?? Id.ToString()) + "}";
    }
}

