// Stand-in for Xamarin.Android's Android.Views.View: a view object that keeps its state (id,
// visibility, enabled, tag, focus, bounds) and raises the events the app subscribes to when the
// host acts on it (PerformClick, PerformLongClick, RequestFocus...).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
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
        CenterVertical = 16,
        CenterHorizontal = 1,
        Center = 17,
        FillVertical = 112,
        FillHorizontal = 7,
        Fill = 119,
        Start = 8388611,
        End = 8388613,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        AdjustResize = 16,
        AdjustPan = 32,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
        Fullscreen = 1024,
        Secure = 8192,
    }

    public enum Keycode
    {
        Back = 4,
        Enter = 66,
        Del = 67,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public interface IViewParent : IJavaObject
    {
        IViewParent Parent { get; }
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            ActionMasked = action;
            RawX = x;
            RawY = y;
        }

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked { get; }
        public float RawX { get; }
        public float RawY { get; }
        public float GetX() => RawX;
        public float GetY() => RawY;
    }

    /// <summary>Raises the pre-draw and global-layout callbacks once after each layout of the window.</summary>
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        public class PreDrawEventArgs : EventArgs
        {
            public PreDrawEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public bool IsAlive => true;

        public event EventHandler<PreDrawEventArgs> PreDraw;
        public event EventHandler GlobalLayout;
        public event EventHandler<PreDrawEventArgs> Draw;

        internal void DispatchLayoutAndDraw()
        {
            GlobalLayout?.Invoke(this, EventArgs.Empty);
            PreDraw?.Invoke(this, new PreDrawEventArgs(true));
        }
    }

    public partial class View : Java.Lang.Object, IViewParent
    {
        public const int NoId = -1;
        internal const int DefaultLeafHeight = 120;

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener : IJavaObject
        {
            bool OnLongClick(View v);
        }

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnFocusChangeListener : IJavaObject
        {
            void OnFocusChange(View v, bool hasFocus);
        }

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

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                V = v;
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
                OldLeft = oldLeft;
                OldTop = oldTop;
                OldRight = oldRight;
                OldBottom = oldBottom;
            }

            public View V { get; }
            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }

        public static class MeasureSpec
        {
            public const int Unspecified = 0;
            public const int Exactly = 1073741824;
            public const int AtMost = -2147483648;
            public static int MakeMeasureSpec(int size, int mode) => size | mode;
        }

        ViewStates _visibility = ViewStates.Visible;
        bool _enabled = true;
        Dictionary<int, Java.Lang.Object> _keyedTags;
        ViewTreeObserver _observer;
        bool _focused;
        IOnClickListener _clickListener;
        internal bool WindowAttached;
        internal object StandInHolder;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : this(AndroidDevice.Application)
        {
        }

        public Context Context { get; private set; }
        public virtual int Id { get; set; } = NoId;
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        public Handler Handler => new Handler(Looper.MainLooper);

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
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Selected { get; set; }
        public bool Activated { get; set; }
        public float Alpha { get; set; } = 1;
        public float Elevation { get; set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public bool SaveEnabled { get; set; } = true;
        public bool SaveFromParentEnabled { get; set; } = true;
        public bool KeepScreenOn { get; set; }
        public bool HapticFeedbackEnabled { get; set; }
        public bool DrawingCacheEnabled { get; set; }
        public bool SoundEffectsEnabled { get; set; }
        public string ContentDescription { get; set; }
        public int ScrollX { get; set; }
        public int ScrollY { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int MinimumHeight { get; set; }
        public int MinimumWidth { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Android.Graphics.Drawables.Drawable Background { get; set; }

        /// <summary>The background colour last set, as ARGB (0 when none).</summary>
        internal int BackgroundColor { get; private set; }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;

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
        public virtual bool HasFocus => _focused;
        public bool IsInTouchMode => true;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<KeyEventArgs> KeyPress;
        public event EventHandler ViewAttachedToWindow;
        public event EventHandler ViewDetachedFromWindow;

        public void SetOnClickListener(IOnClickListener listener) => _clickListener = listener;

        public void SetOnLongClickListener(IOnLongClickListener listener)
        {
            LongClick += (s, e) => e.Handled = listener.OnLongClick(this);
        }

        public void SetOnFocusChangeListener(IOnFocusChangeListener listener)
        {
            FocusChange += (s, e) => listener.OnFocusChange(this, e.HasFocus);
        }

        /// <summary>What a tap does: raises Click (a disabled view ignores taps).</summary>
        public virtual bool PerformClick()
        {
            if (!Enabled)
                return false;
            // Subscribing to Click sets the view's click listener in Xamarin, so the event replaces
            // a listener set before (as a dialog's default button behaviour).
            if (Click != null)
                Click(this, EventArgs.Empty);
            else if (_clickListener != null)
                _clickListener.OnClick(this);
            else
                return false;
            return true;
        }

        public bool CallOnClick() => PerformClick();

        public virtual bool PerformLongClick()
        {
            if (!Enabled || LongClick == null)
                return false;
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        internal bool DispatchKey(Keycode code)
        {
            if (KeyPress == null)
                return false;
            var args = new KeyEventArgs(true, code, new KeyEvent(KeyEventActions.Down, code));
            KeyPress(this, args);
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
            OnFocusChanged(true);
            return true;
        }

        public void ClearFocus()
        {
            if (!_focused)
                return;
            _focused = false;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            OnFocusChanged(false);
        }

        internal virtual void OnFocusChanged(bool gainFocus)
        {
        }

        public virtual View FindFocus() => _focused ? this : null;

        public View FindViewById(int id) => FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => id == Id && id != NoId ? this : null;

        public View FindViewWithTag(Java.Lang.Object tag) => FindViewWithTagTraversal(tag);

        internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag) => tag != null && tag.Equals(Tag) ? this : null;

        public Java.Lang.Object GetTag(int key) => _keyedTags != null && _keyedTags.TryGetValue(key, out var value) ? value : null;

        public void SetTag(int key, Java.Lang.Object tag) => (_keyedTags ?? (_keyedTags = new Dictionary<int, Java.Lang.Object>()))[key] = tag;

        public bool Post(Action action)
        {
            Looper.MainLooper.Post(action, 0, this);
            return true;
        }

        public bool Post(Java.Lang.IRunnable action) => Post(action.Run);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.MainLooper.Post(action, delayMillis, this);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis) => PostDelayed(action.Run, delayMillis);

        public bool RemoveCallbacks(Action action)
        {
            Looper.MainLooper.RemoveMessages(t => ReferenceEquals(t, this));
            return true;
        }

        public void Invalidate()
        {
        }

        public void PostInvalidate()
        {
        }

        public void RequestLayout() => AndroidDevice.ScheduleLayout(this);

        public void ForceLayout() => RequestLayout();

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public void SetBackgroundColor(Color color) => BackgroundColor = color.ToArgb();

        public void SetBackgroundResource(int resid)
        {
            var color = ResourceTable.GetColor(resid);
            if (color.HasValue)
                BackgroundColor = color.Value;
        }

        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) => Background = d;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;

        public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;

        public void GetLocationOnScreen(int[] location)
        {
            int x = 0, y = 0;
            for (View view = this; view != null; view = view.Parent as View)
            {
                x += view.Left;
                y += view.Top;
            }
            location[0] = x;
            location[1] = y;
        }

        public void GetLocationInWindow(int[] location) => GetLocationOnScreen(location);

        public void ClearAnimation()
        {
        }

        public void BringToFront()
        {
        }

        public void PerformHapticFeedback(FeedbackConstants feedbackConstant)
        {
        }

        public void SetOnTouchListener(IOnTouchListener listener)
        {
            Touch += (s, e) => e.Handled = listener.OnTouch(this, e.Event);
        }

        Bitmap _drawingCache;

        /// <summary>A picture of the view: its size, white where nothing is drawn (see <see cref="Draw"/>).</summary>
        public Bitmap DrawingCache
        {
            get
            {
                if (_drawingCache == null)
                    BuildDrawingCache();
                return _drawingCache;
            }
        }

        public void BuildDrawingCache()
        {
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

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        internal void DispatchAttached(bool attached)
        {
            if (attached)
            {
                OnAttachedToWindow();
                ViewAttachedToWindow?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OnDetachedFromWindow();
                ViewDetachedFromWindow?.Invoke(this, EventArgs.Empty);
            }
            if (this is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    group.GetChildAt(i).DispatchAttached(attached);
        }

        /// <summary>
        /// Lays the view out at the given width: every view as wide as its parent, stacked from the
        /// top; raises LayoutChange where the bounds changed.
        /// </summary>
        internal virtual int DoLayout(int left, int top, int width)
        {
            int height = Visibility == ViewStates.Gone ? 0 : MeasureHeight(width);
            SetBounds(left, top, left + width, top + height);
            return height;
        }

        internal virtual int MeasureHeight(int width) => Math.Max(DefaultLeafHeight, MinimumLayoutHeight);

        internal virtual int MinimumLayoutHeight => MinimumHeight;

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
            if (right - left != oldRight - oldLeft || bottom - top != oldBottom - oldTop)
                OnSizeChanged(right - left, bottom - top, oldRight - oldLeft, oldBottom - oldTop);
            OnLayout(true, left, top, right, bottom);
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs(this, left, top, right, bottom, oldLeft, oldTop, oldRight, oldBottom));
        }

        /// <summary>Inflates a layout resource with <paramref name="root"/> as its parent, attached to it when given.</summary>
        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        public override string ToString() => GetType().Name + "{" + (ResourceTable.NameOf(Id) ?? Id.ToString()) + "}";
    }

    public enum FeedbackConstants
    {
        LongPress = 0,
        VirtualKey = 1,
        KeyboardTap = 3,
    }
}

