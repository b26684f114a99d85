// Stand-in for Xamarin.Android's Android.Views.ViewGroup: a view holding child views, which the
// inflater and the app add; lookups by id and tag search the whole subtree.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Children are laid out in order, each below the last at the group's full width, and a group
    /// saves or restores its own state before its children's.
    /// </summary>
    public interface IViewManager : IJavaObject
    {
    }

    public abstract class ViewGroup : View, IViewManager
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            /// <summary>
            /// Width and height are dropped in this stub; Android keeps them in the Width and
            /// Height fields.
            /// </summary>
            public LayoutParams(int width, int height)
            {
            }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int TopMargin { get; set; }
            public int BottomMargin { get; set; }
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

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1, null);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (@params != null)
                child.LayoutParameters = @params;
            // An index past the end appends here; Android throws IndexOutOfBoundsException for it.
            if (index < 0 || index > _children.Count)
                _children.Add(child);
            else
                _children.Insert(index, child);
            child.Parent = this;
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
            if (child.FindFocus() is View focused)
                focused.ClearFocus();
            _children.RemoveAt(index);
            child.Parent = null;
            RequestLayout();
        }

        public virtual void RemoveAllViews()
        {
            while (_children.Count > 0)
                RemoveViewAt(_children.Count - 1);
        }

        internal override View Find(Predicate<View> match)
        {
            if (match(this))
                return this;
            foreach (var child in _children.ToArray())
            {
                var found = child.Find(match);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>A list keeps its own state only, not its items' (Android's dispatchFreezeSelfOnly).</summary>
        internal virtual bool FreezesSelfOnly => false;

        IEnumerable<View> SavedChildren => FreezesSelfOnly ? new View[0] : _children.FindAll(c => c.SaveFromParentEnabled);

        internal override void DispatchSaveInstanceState(IDictionary<int, IParcelable> container)
        {
            base.DispatchSaveInstanceState(container);
            foreach (var child in SavedChildren)
                child.DispatchSaveInstanceState(container);
        }

        internal override void DispatchRestoreInstanceState(IDictionary<int, IParcelable> container)
        {
            base.DispatchRestoreInstanceState(container);
            foreach (var child in SavedChildren)
                child.DispatchRestoreInstanceState(container);
        }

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
