// Stand-in for the Xamarin Android Support Library v4 (Android.Support.V4.*): support fragments,
// FragmentActivity with its back stack, dialog fragments, the view pager and its fragment adapters,
// swipe-to-refresh, the drawer layout, ContextCompat and FileProvider.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.App
{
    public class Fragment : FragmentCore
    {
        public FragmentActivity Activity => HostActivity as FragmentActivity;
        public FragmentManager FragmentManager => Manager == null ? null : new FragmentManager(Manager);
        public FragmentManager ChildFragmentManager => new FragmentManager(ChildManagerCore);
        public Fragment TargetFragment { get; private set; }

        /// <summary>
        /// The request code is dropped, unlike the support library, which keeps it for
        /// TargetRequestCode.
        /// </summary>
        public void SetTargetFragment(Fragment fragment, int requestCode) => TargetFragment = fragment;

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        internal override bool IsSupport => true;
    }

    public class FragmentActivity : Android.App.Activity
    {
        internal readonly FragmentManagerCore SupportFragments;

        public FragmentActivity()
        {
            SupportFragments = new FragmentManagerCore(this, null);
        }

        public FragmentManager SupportFragmentManager => new FragmentManager(SupportFragments);

        internal override IEnumerable<FragmentManagerCore> FragmentManagers
        {
            get
            {
                yield return FrameworkFragments;
                yield return SupportFragments;
            }
        }

        /// <summary>Back pops the support back stack; with none, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (!SupportFragments.PopBackStack())
                base.OnBackPressed();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        internal readonly FragmentManagerCore Core;

        internal FragmentManager(FragmentManagerCore core)
        {
            Core = core;
        }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(new TransactionCore(Core));
        public Fragment FindFragmentByTag(string tag) => Core.FindByTag(tag) as Fragment;
        public IList<Fragment> Fragments => Core.Added.OfType<Fragment>().ToList();
        public void PopBackStack() => Core.EnqueuePop(null, false, false);
        public void PopBackStack(string name, int flags) => Core.EnqueuePop(name, (flags & PopBackStackInclusive) != 0, true);
        public bool PopBackStackImmediate() => Core.PopBackStack();
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly TransactionCore _core;

        internal FragmentTransaction(TransactionCore core)
        {
            _core = core;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { _core.Add(TransactionCore.OpKind.Add, fragment, containerViewId, tag); return this; }
        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) { _core.Add(TransactionCore.OpKind.Replace, fragment, containerViewId, tag); return this; }
        public FragmentTransaction Remove(Fragment fragment) { _core.Add(TransactionCore.OpKind.Remove, fragment); return this; }
        public FragmentTransaction Detach(Fragment fragment) { _core.Add(TransactionCore.OpKind.Detach, fragment); return this; }
        public FragmentTransaction Attach(Fragment fragment) { _core.Add(TransactionCore.OpKind.Attach, fragment); return this; }
        public FragmentTransaction AddToBackStack(string name) { _core.AddToBackStack = true; _core.Name = name; return this; }
        /// <summary>
        /// All four animations are ignored and no transition plays, unlike the support library,
        /// which runs them when the transaction is applied or popped.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;
        public int Commit() => _core.Commit();
        /// <summary>
        /// Commit and CommitAllowingStateLoss do the same here; the support library's Commit throws
        /// IllegalStateException once the activity's state has been saved, a check this stub never
        /// makes.
        /// </summary>
        public int CommitAllowingStateLoss() => _core.Commit();
        public void CommitNowAllowingStateLoss() => _core.CommitNow();
    }

    /// <summary>A fragment shown in a dialog: its view becomes the dialog's content, shown while it is started.</summary>
    public class DialogFragment : Fragment
    {
        bool _dismissed;
        bool _viewDestroyed;

        public Dialog Dialog { get; private set; }

        public int Show(FragmentTransaction transaction, string tag)
        {
            _dismissed = false;
            return transaction.Add(this, tag).Commit();
        }

        void DismissInternal()
        {
            if (_dismissed)
                return;
            _dismissed = true;
            Dialog?.Dismiss();
            if (Manager != null)
                new FragmentTransaction(new TransactionCore(Manager)).Remove(this).CommitAllowingStateLoss();
        }

        internal override bool HostsViewInDialog => true;

        internal override void AfterCreate()
        {
            _viewDestroyed = false;
            Dialog = new Dialog(Activity);
            Dialog.DismissEvent += (s, e) =>
            {
                if (!_viewDestroyed)
                    DismissInternal();
            };
        }

        internal override void AfterActivityCreated()
        {
            if (Dialog != null && View != null)
                Dialog.SetContentView(View);
        }

        internal override void AfterStart() => Dialog?.Show();

        internal override void AfterStop() => Dialog?.Hide();

        internal override void AfterDestroyView()
        {
            if (Dialog == null)
                return;
            _viewDestroyed = true;
            Dialog.Dismiss();
            Dialog = null;
        }
    }

    /// <summary>Pages made of fragments, added to the pager's container by the given fragment manager.</summary>
    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager _manager;
        FragmentTransaction _current;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            _manager = fm;
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            _current = _current ?? _manager.BeginTransaction();
            var name = "android:switcher:" + container.Id + ":" + position;
            var fragment = _manager.FindFragmentByTag(name);
            if (fragment != null)
                _current.Attach(fragment);
            else
            {
                fragment = GetItem(position);
                _current.Add(container.Id, fragment, name);
            }
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            _current = _current ?? _manager.BeginTransaction();
            _current.Detach((Fragment)@object);
        }

        public override void FinishUpdate(ViewGroup container)
        {
            var transaction = _current;
            _current = null;
            transaction?.CommitNowAllowingStateLoss();
        }

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }

    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager _manager;
        readonly Dictionary<int, Fragment> _fragments = new Dictionary<int, Fragment>();
        FragmentTransaction _current;

        protected FragmentStatePagerAdapter(FragmentManager fm)
        {
            _manager = fm;
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (_fragments.TryGetValue(position, out var existing))
                return existing;
            _current = _current ?? _manager.BeginTransaction();
            var fragment = GetItem(position);
            _fragments[position] = fragment;
            _current.Add(container.Id, fragment);
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            _current = _current ?? _manager.BeginTransaction();
            _fragments.Remove(position);
            // The removed fragment's state is not saved, so a page made again starts from a new
            // GetItem fragment without its old state, unlike the support library's adapter, which
            // saves each removed fragment's state and restores it.
            _current.Remove((Fragment)@object);
        }

        public override void FinishUpdate(ViewGroup container)
        {
            var transaction = _current;
            _current = null;
            transaction?.CommitNowAllowingStateLoss();
        }

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }

}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.GetColor(id);
        public static Android.Content.Res.ColorStateList GetColorStateList(Context context, int id) => context.GetColorStateList(id);
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }

    /// <summary>Hands out content:// uris for the app's files; the content resolver opens them again.</summary>
    public class FileProvider : ContentProvider
    {
        internal const string RootSegment = "/root";

        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // Every file is accepted and named under /root by its absolute path, with no check
            // against the provider's configured paths, unlike the support library, which throws
            // IllegalArgumentException for a file outside them.
            return Android.Net.Uri.Parse("content://" + authority + RootSegment + Android.Net.Uri.EncodePath(file.AbsolutePath));
        }
    }

    public abstract class ContentProvider : Java.Lang.Object
    {
    }
}

namespace Android.Support.V4.View
{
    public static class ViewCompat
    {
        /// <summary>
        /// Empty body: nested scrolling is left as it was, unlike the support library, which turns
        /// it on or off.
        /// </summary>
        public static void SetNestedScrollingEnabled(Android.Views.View view, bool enabled) { }
    }

    public static class GravityCompat
    {
        public const int Start = 8388611;
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new Java.Lang.IllegalStateException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
    }

    /// <summary>Shows one page of its adapter at a time; the pages next to it are made too, as Android does.</summary>
    public class ViewPager : ViewGroup
    {
        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        /// <summary>
        /// The window is fixed at one page on each side, Android's default, which the real
        /// ViewPager lets the app change.
        /// </summary>
        const int OffscreenPageLimit = 1;
        readonly Dictionary<int, Java.Lang.Object> _pages = new Dictionary<int, Java.Lang.Object>();
        PagerAdapter _adapter;
        int _current;
        bool _populatePending;
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                {
                    foreach (var page in _pages)
                        _adapter.DestroyItem(this, page.Key, page.Value);
                    _adapter.FinishUpdate(this);
                    _pages.Clear();
                    RemoveAllViews();
                }
                _adapter = value;
                _current = 0;
                if (value != null)
                    SchedulePopulate();
            }
        }

        public int CurrentItem
        {
            get => _current;
            set => SetCurrentItem(value, true);
        }

        /// <summary>
        /// smoothScroll is ignored and no scrolling animation plays, whereas Android animates the
        /// move when it is true.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter == null || _adapter.Count == 0)
                return;
            item = Math.Max(0, Math.Min(item, _adapter.Count - 1));
            bool changed = item != _current;
            _current = item;
            if (changed)
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            SchedulePopulate();
        }

        /// <summary>The view of the page shown now, or null.</summary>
        internal Android.Views.View CurrentPageView
        {
            get
            {
                if (_adapter == null || !_pages.TryGetValue(_current, out var page))
                    return null;
                for (int i = 0; i < ChildCount; i++)
                    if (_adapter.IsViewFromObject(GetChildAt(i), page))
                        return GetChildAt(i);
                return null;
            }
        }

        void SchedulePopulate()
        {
            if (_populatePending)
                return;
            _populatePending = true;
            Looper.MainLooper.Post(Populate);
        }

        void Populate()
        {
            _populatePending = false;
            if (_adapter == null)
                return;
            int count = _adapter.Count;
            // Only pages at or past Count are destroyed here; pages that fall out of the window
            // around the current one stay, while Android's ViewPager destroys those beyond the
            // offscreen limit.
            foreach (var stale in _pages.Where(p => p.Key >= count).ToList())
            {
                _adapter.DestroyItem(this, stale.Key, stale.Value);
                _pages.Remove(stale.Key);
            }
            for (int i = Math.Max(0, _current - OffscreenPageLimit); i <= Math.Min(count - 1, _current + OffscreenPageLimit); i++)
            {
                if (!_pages.ContainsKey(i))
                    _pages[i] = _adapter.InstantiateItem(this, i);
            }
            _adapter.FinishUpdate(this);
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler Refresh;

        public bool Refreshing { get; set; }

        /// <summary>
        /// Empty body: the colours are dropped, unlike the support library, which uses them for the
        /// progress spinner.
        /// </summary>
        public void SetColorSchemeColors(params int[] colors) { }

        /// <summary>What a pull-down does: drags the list inside first, then, if enabled, starts refreshing and raises Refresh.</summary>
        internal bool PerformRefresh()
        {
            (GetChildAt(0) as Android.Support.V7.Widget.RecyclerView)?.DragAtTop();
            if (!Enabled)
                return false;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    /// <summary>A layout with drawers that open over the content.</summary>
    public class DrawerLayout : ViewGroup
    {
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;

        bool _open;
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The lock mode keeps the user's swipe from moving the drawer; the app opens it in code, as here.</summary>
        public void SetDrawerLockMode(int lockMode) { }

        /// <summary>
        /// The gravity is ignored: one flag stands for every drawer, unlike the support library,
        /// which tracks the drawer at each edge on its own.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => _open;

        public void OpenDrawer(int gravity) => _open = true;
        public void CloseDrawers() => _open = false;

        /// <summary>The drawer (the last child) is shown only while open.</summary>
        internal bool IsClosedDrawer(Android.Views.View child) => !_open && ChildCount > 1 && child == GetChildAt(ChildCount - 1);
    }

}
