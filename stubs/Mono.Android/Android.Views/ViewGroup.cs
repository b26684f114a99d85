// Stand-in for Xamarin.Android's Android.Views.ViewGroup: a view holding child views, which the
// inflater and the app add; lookups by id and tag search the whole subtree.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public interface IViewManager : IJavaObject
    {
        void AddView(View view, ViewGroup.LayoutParams @params);
        void RemoveView(View view);
    }

    public abstract class ViewGroup : View, IViewManager
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(Context c, IAttributeSet attrs) : this(MatchParent, WrapContent)
            {
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }

        readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount => _children.Count;

        public bool DescendantFocusability { get; set; }

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public int IndexOfChild(View child) => _children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1, null);

        public virtual void AddView(View child, int index) => AddView(child, index, null);

        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (@params != null)
                child.LayoutParameters = @params;
            if (index < 0 || index > _children.Count)
                _children.Add(child);
            else
                _children.Insert(index, child);
            child.Parent = this;
            if (IsAttachedToWindow)
                child.DispatchAttached(true);
            RequestLayout();
        }

        public virtual void RemoveView(View view)
        {
            int index = _children.IndexOf(view);
            if (index >= 0)
                RemoveViewAt(index);
        }

        public virtual void RemoveViewAt(int index)
        {
            var child = _children[index];
            bool attached = child.IsAttachedToWindow;
            if (child.FindFocus() is View focused)
                focused.ClearFocus();
            _children.RemoveAt(index);
            child.Parent = null;
            if (attached)
                child.DispatchAttached(false);
            RequestLayout();
        }

        public virtual void RemoveAllViews()
        {
            while (_children.Count > 0)
                RemoveViewAt(_children.Count - 1);
        }

        public void RemoveAllViewsInLayout() => RemoveAllViews();

        internal override View FindViewTraversal(int id)
        {
            if (id == Id && id != NoId)
                return this;
            foreach (var child in _children.ToArray())
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            var self = base.FindViewWithTagTraversal(tag);
            if (self != null)
                return self;
            foreach (var child in _children.ToArray())
            {
                var found = child.FindViewWithTagTraversal(tag);
                if (found != null)
                    return found;
            }
            return null;
        }

        public override View FindFocus()
        {
            if (IsFocused)
                return this;
            foreach (var child in _children.ToArray())
            {
                var found = child.FindFocus();
                if (found != null)
                    return found;
            }
            return null;
        }

        public override bool HasFocus => FindFocus() != null;

        internal override int DoLayout(int left, int top, int width)
        {
            int height = 0;
            if (Visibility != ViewStates.Gone)
            {
                foreach (var child in _children.ToArray())
                    height += child.DoLayout(0, height, width);
                height = Math.Max(height, MinimumLayoutHeight);
            }
            SetBounds(left, top, left + width, top + height);
            return height;
        }
    }
}
