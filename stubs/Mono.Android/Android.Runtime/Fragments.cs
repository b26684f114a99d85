// Stand-in for the fragment machinery shared by Android.App.Fragment and the support library's
// Android.Support.V4.App.Fragment: fragment managers that run transactions (add, replace, remove,
// detach, attach, back stack) and move each fragment through its lifecycle in Android's order
// (OnCreate, OnCreateView, OnViewCreated, OnActivityCreated, OnViewStateRestored, OnStart,
// OnResume, and back down OnPause, OnStop, OnDestroyView, OnDestroy, OnDetach); a fragment whose view is destroyed
// keeps its views' state and gets it back when its view is made again.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Runtime
{
    /// <summary>What both kinds of fragment are; the app derives from their public subclasses.</summary>
    public abstract class FragmentCore : Java.Lang.Object
    {
        internal enum LifeState
        {
            Initializing,
            Created,
            ViewCreated,
            ActivityCreated,
            Started,
            Resumed,
        }

        [ThreadStatic]
        internal static FragmentCore Inflating;

        internal LifeState State;
        internal FragmentManagerCore Manager;
        FragmentManagerCore _childManager;
        internal Activity HostActivity;
        internal ViewGroup Container;
        internal bool Detached;
        internal bool InBackStack;
        internal bool FromLayout;

        /// <summary>The state of the views, kept by id while the view is destroyed (on the back stack, say) and given back when it is made again.</summary>
        internal Dictionary<int, IParcelable> SavedViewState;

        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public View View { get; private set; }
        public Context Context => HostActivity;
        public Android.Content.Res.Resources Resources => ((Context)HostActivity ?? AndroidDevice.Application).Resources;
        public LayoutInflater LayoutInflater => LayoutInflater.From(HostActivity);
        /// <summary>
        /// Unlike Android, where setting this property on an added, visible fragment invalidates
        /// the host's options menu, this stub only stores the value; the menu is rebuilt only when
        /// a transaction or pop runs.
        /// </summary>
        public bool HasOptionsMenu { get; set; }

        internal FragmentManagerCore ChildManagerCore => _childManager ?? (_childManager = new FragmentManagerCore(HostActivity, this));

        /// <summary>The child manager, when the fragment has used one.</summary>
        internal FragmentManagerCore ChildManagerIfAny => _childManager;

        public string GetString(int resId) => Resources.GetString(resId);

        public void StartActivity(Intent intent) => HostActivity.StartActivity(intent);

        public void StartActivityForResult(Intent intent, int requestCode) => ActivityStack.StartActivity(HostActivity, intent, requestCode, this);

        /// <summary>Permissions are granted: the result follows on the UI thread.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Unlike Android, which asks the user and may report a denial, this stub grants every
            // permission without asking and posts OnRequestPermissionsResult with one Granted
            // result per requested name.
            Looper.MainLooper.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Android.Content.PM.Permission.Granted).ToArray()));
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnViewStateRestored(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>Hooks for DialogFragment: its dialog is made, filled, shown and hidden with the lifecycle.</summary>
        internal virtual void AfterCreate()
        {
        }

        internal virtual void AfterActivityCreated()
        {
        }

        internal virtual void AfterStart()
        {
        }

        internal virtual void AfterStop()
        {
        }

        internal virtual void AfterDestroyView()
        {
        }

        internal virtual bool HostsViewInDialog => false;

        internal void SetView(View view) => View = view;

        /// <summary>A fragment named by a &lt;fragment&gt; element: added to the manager of the activity (or of the fragment being inflated) and given its view now.</summary>
        internal static void AddFromLayout(Context context, FragmentCore fragment, ViewGroup container)
        {
            var activity = context as Activity ?? Inflating?.HostActivity ?? ActivityStack.Top;
            FragmentManagerCore manager;
            if (Inflating != null && Inflating.IsSupport == fragment.IsSupport)
                manager = Inflating.ChildManagerCore;
            else
                manager = fragment.IsSupport ? activity.FragmentManagers.Last() : activity.FrameworkFragments;
            manager.AddFromLayout(fragment, container);
        }

        internal abstract bool IsSupport { get; }

        public override string ToString() => GetType().Name + (Tag == null ? "" : " tag=" + Tag);
    }

    /// <summary>One fragment manager: of an activity (Parent null) or a fragment's child manager.</summary>
    internal sealed class FragmentManagerCore
    {
        internal readonly Activity Host;
        internal readonly FragmentCore Parent;
        readonly List<FragmentCore> _added = new List<FragmentCore>();
        readonly List<FragmentCore> _active = new List<FragmentCore>();
        internal readonly List<TransactionCore> BackStack = new List<TransactionCore>();
        readonly List<TransactionCore> _pending = new List<TransactionCore>();
        bool _executing;

        internal FragmentManagerCore(Activity host, FragmentCore parent)
        {
            Host = host;
            Parent = parent;
        }

        internal IList<FragmentCore> Added => _added.ToList();

        FragmentCore.LifeState HostState
        {
            get
            {
                if (Parent != null)
                    return Parent.State == FragmentCore.LifeState.ViewCreated ? FragmentCore.LifeState.Created : Parent.State;
                switch (Host.State)
                {
                    case Activity.LifeState.Created: return Host.HasStarted ? FragmentCore.LifeState.ActivityCreated : FragmentCore.LifeState.Created;
                    case Activity.LifeState.Started: return FragmentCore.LifeState.Started;
                    case Activity.LifeState.Resumed: return FragmentCore.LifeState.Resumed;
                    default: return FragmentCore.LifeState.Initializing;
                }
            }
        }

        internal FragmentCore FindByTag(string tag) => tag == null ? null : _added.LastOrDefault(f => f.Tag == tag) ?? _active.LastOrDefault(f => f.Tag == tag);

        internal void Enqueue(TransactionCore transaction)
        {
            _pending.Add(transaction);
            Looper.MainLooper.Post(() => ExecutePendingTransactions());
        }

        /// <summary>A posted pop: it runs after the transactions committed before it and before those committed after it.</summary>
        internal void EnqueuePop(string name, bool inclusive, bool all)
        {
            Enqueue(new TransactionCore(this) { Pop = () => { if (all) PopBackStack(name, inclusive, false); else PopBackStack(false); } });
        }

        internal bool ExecutePendingTransactions()
        {
            if (_executing)
                return false;
            bool any = false;
            while (_pending.Count > 0)
            {
                var transaction = _pending[0];
                _pending.RemoveAt(0);
                if (transaction.Pop != null)
                    transaction.Pop();
                else
                    Execute(transaction);
                any = true;
            }
            return any;
        }

        internal void ExecuteNow(TransactionCore transaction)
        {
            ExecutePendingTransactions();
            Execute(transaction);
        }

        void Execute(TransactionCore transaction)
        {
            _executing = true;
            try
            {
                var touched = new List<FragmentCore>();
                foreach (var op in transaction.Ops)
                {
                    switch (op.Kind)
                    {
                        case TransactionCore.OpKind.Add:
                            Add(op.Fragment, op.ContainerId, op.Tag);
                            break;
                        case TransactionCore.OpKind.Replace:
                            op.Removed = _added.Where(f => f.Id == op.ContainerId && f != op.Fragment).ToList();
                            foreach (var old in op.Removed)
                                Remove(old, transaction.AddToBackStack);
                            Add(op.Fragment, op.ContainerId, op.Tag);
                            touched.AddRange(op.Removed);
                            break;
                        case TransactionCore.OpKind.Remove:
                            Remove(op.Fragment, transaction.AddToBackStack);
                            break;
                        case TransactionCore.OpKind.Detach:
                            op.Fragment.Detached = true;
                            _added.Remove(op.Fragment);
                            break;
                        case TransactionCore.OpKind.Attach:
                            op.Fragment.Detached = false;
                            if (!_added.Contains(op.Fragment))
                                _added.Add(op.Fragment);
                            break;
                    }
                    touched.Add(op.Fragment);
                }
                if (transaction.AddToBackStack)
                {
                    BackStack.Add(transaction);
                }
                MoveAll(touched);
            }
            finally
            {
                _executing = false;
            }
            InvalidateMenu();
        }

        void Add(FragmentCore fragment, int containerId, string tag)
        {
            if (fragment.Manager != null && fragment.Manager != this)
                throw new Java.Lang.IllegalStateException("Fragment already added: " + fragment);
            fragment.Manager = this;
            fragment.Id = containerId;
            if (tag != null)
                fragment.Tag = tag;
            fragment.InBackStack = false;
            if (!_added.Contains(fragment))
                _added.Add(fragment);
            if (!_active.Contains(fragment))
                _active.Add(fragment);
        }

        void Remove(FragmentCore fragment, bool toBackStack)
        {
            _added.Remove(fragment);
            fragment.InBackStack = toBackStack;
        }

        /// <summary>Moves the fragments to where they belong: removed ones first (down), then the others.</summary>
        void MoveAll(IEnumerable<FragmentCore> fragments)
        {
            var list = fragments.Distinct().ToList();
            foreach (var fragment in list.Where(f => !_added.Contains(f)))
                MoveToState(fragment, TargetState(fragment));
            foreach (var fragment in list.Where(f => _added.Contains(f)))
                MoveToState(fragment, TargetState(fragment));
        }

        FragmentCore.LifeState TargetState(FragmentCore fragment)
        {
            if (_added.Contains(fragment) && !fragment.Detached)
            {
                var target = HostState;
                if (fragment.FromLayout && target < FragmentCore.LifeState.ViewCreated)
                    target = FragmentCore.LifeState.ViewCreated;
                return target;
            }
            if (fragment.InBackStack || fragment.Detached)
                return (FragmentCore.LifeState)Math.Min((int)FragmentCore.LifeState.Created, (int)HostState);
            return FragmentCore.LifeState.Initializing;
        }

        /// <summary>Follows the host's state (the activity's or the parent fragment's).</summary>
        internal void DispatchHostState()
        {
            foreach (var fragment in _active.ToList())
                MoveToState(fragment, TargetState(fragment));
        }

        internal void SaveState()
        {
            foreach (var fragment in _added.ToList())
            {
                // Unlike Android, which keeps the bundle filled here and hands it back when the
                // fragment is recreated, this stub drops it once the call returns.
                fragment.OnSaveInstanceState(new Bundle());
                fragment.ChildManagerIfAny?.SaveState();
            }
        }

        void MoveToState(FragmentCore f, FragmentCore.LifeState target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case FragmentCore.LifeState.Initializing:
                        f.HostActivity = Host;
                        f.Manager = this;
                        // This call to OnCreate, and the calls to OnCreateView, OnViewCreated,
                        // OnActivityCreated and OnViewStateRestored below, always get a null
                        // savedInstanceState here. Android instead passes the saved bundle when it
                        // recreates a fragment.
                        f.OnCreate(null);
                        f.State = FragmentCore.LifeState.Created;
                        f.AfterCreate();
                        break;
                    case FragmentCore.LifeState.Created:
                        CreateView(f);
                        f.State = FragmentCore.LifeState.ViewCreated;
                        break;
                    case FragmentCore.LifeState.ViewCreated:
                        f.OnActivityCreated(null);
                        f.AfterActivityCreated();
                        if (f.SavedViewState != null)
                            f.View?.DispatchRestoreInstanceState(f.SavedViewState);
                        f.SavedViewState = null;
                        f.OnViewStateRestored(null);
                        f.State = FragmentCore.LifeState.ActivityCreated;
                        break;
                    case FragmentCore.LifeState.ActivityCreated:
                        f.OnStart();
                        f.AfterStart();
                        f.State = FragmentCore.LifeState.Started;
                        break;
                    case FragmentCore.LifeState.Started:
                        f.OnResume();
                        f.State = FragmentCore.LifeState.Resumed;
                        break;
                }
                f.ChildManagerIfAny?.DispatchHostState();
            }
            while (f.State > target)
            {
                f.ChildManagerIfAny?.DispatchHostStateDown(f.State - 1);
                switch (f.State)
                {
                    case FragmentCore.LifeState.Resumed:
                        f.OnPause();
                        f.State = FragmentCore.LifeState.Started;
                        break;
                    case FragmentCore.LifeState.Started:
                        f.OnStop();
                        f.AfterStop();
                        f.State = FragmentCore.LifeState.ActivityCreated;
                        break;
                    case FragmentCore.LifeState.ActivityCreated:
                        f.View?.DispatchSaveInstanceState(f.SavedViewState = new Dictionary<int, IParcelable>());
                        f.State = FragmentCore.LifeState.ViewCreated;
                        break;
                    case FragmentCore.LifeState.ViewCreated:
                        f.OnDestroyView();
                        f.AfterDestroyView();
                        if (f.View?.Parent is ViewGroup parent)
                            parent.RemoveView(f.View);
                        f.SetView(null);
                        f.State = FragmentCore.LifeState.Created;
                        break;
                    case FragmentCore.LifeState.Created:
                        f.OnDestroy();
                        f.OnDetach();
                        f.State = FragmentCore.LifeState.Initializing;
                        _active.Remove(f);
                        f.Manager = null;
                        f.HostActivity = null;
                        break;
                }
            }
        }

        void DispatchHostStateDown(FragmentCore.LifeState parentTarget)
        {
            foreach (var fragment in _active.ToList())
            {
                var target = TargetState(fragment);
                var limit = parentTarget == FragmentCore.LifeState.ViewCreated ? FragmentCore.LifeState.Created : parentTarget;
                MoveToState(fragment, target < limit ? target : limit);
            }
        }

        void CreateView(FragmentCore f)
        {
            ViewGroup container = null;
            if (!f.HostsViewInDialog && f.Id != 0)
            {
                container = f.Container ?? FindContainer(f.Id);
                if (container == null)
                    throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + f.Id.ToString("x") + " (" + ResourceTable.NameOf(f.Id) + ") for fragment " + f);
            }
            var outer = FragmentCore.Inflating;
            FragmentCore.Inflating = f;
            View view;
            try
            {
                view = f.OnCreateView(LayoutInflater.From(Host), container, null);
            }
            finally
            {
                FragmentCore.Inflating = outer;
            }
            f.SetView(view);
            if (view == null)
                return;
            if (container != null && view != container && view.Parent == null)
                container.AddView(view);
            f.OnViewCreated(view, null);
        }

        ViewGroup FindContainer(int id)
        {
            if (Parent != null)
                return Parent.View?.FindViewById(id) as ViewGroup;
            return Host.FindViewById(id) as ViewGroup;
        }

        internal void AddFromLayout(FragmentCore fragment, ViewGroup container)
        {
            // A layout inflated again (its fragment's screen shown again) gets the fragment it had.
            var existing = _added.FirstOrDefault(f => f.FromLayout && f.Id == container.Id && f.GetType() == fragment.GetType());
            if (existing != null)
            {
                MoveToState(existing, (FragmentCore.LifeState)Math.Min((int)existing.State, (int)FragmentCore.LifeState.Created));
                existing.Container = container;
                MoveToState(existing, TargetState(existing));
                return;
            }
            fragment.FromLayout = true;
            fragment.Container = container;
            Add(fragment, container.Id, null);
            MoveToState(fragment, TargetState(fragment));
        }

        internal bool PopBackStack(bool executePending = true)
        {
            var touched = new List<FragmentCore>();
            if (executePending)
                ExecutePendingTransactions();
            if (!PopOne(touched))
                return false;
            MoveAll(touched);
            InvalidateMenu();
            return true;
        }

        /// <summary>Undoes the last back stack entry; the fragments it touched move to their state later (once for a pop of several entries, as Android does).</summary>
        bool PopOne(List<FragmentCore> touched)
        {
            if (BackStack.Count == 0)
                return false;
            var transaction = BackStack[BackStack.Count - 1];
            BackStack.RemoveAt(BackStack.Count - 1);
            foreach (var op in Enumerable.Reverse(transaction.Ops))
            {
                switch (op.Kind)
                {
                    case TransactionCore.OpKind.Add:
                        Remove(op.Fragment, false);
                        break;
                    case TransactionCore.OpKind.Replace:
                        Remove(op.Fragment, false);
                        foreach (var old in op.Removed ?? new List<FragmentCore>())
                        {
                            Add(old, old.Id, null);
                            touched.Add(old);
                        }
                        break;
                    case TransactionCore.OpKind.Remove:
                        Add(op.Fragment, op.Fragment.Id, null);
                        break;
                }
                touched.Add(op.Fragment);
            }
            return true;
        }

        internal bool PopBackStack(string name, bool inclusive, bool executePending = true)
        {
            if (executePending)
                ExecutePendingTransactions();
            int index = name == null ? -1 : BackStack.FindLastIndex(t => t.Name == name);
            if (name != null && index < 0)
                return false;
            int keep = name == null ? (inclusive ? 0 : BackStack.Count - 1) : (inclusive ? index : index + 1);
            var touched = new List<FragmentCore>();
            bool any = false;
            while (BackStack.Count > keep && PopOne(touched))
                any = true;
            MoveAll(touched);
            if (any)
                InvalidateMenu();
            return any;
        }

        void InvalidateMenu()
        {
            if (Host.State != Activity.LifeState.Destroyed && Host.OptionsMenu != null)
                Host.InvalidateOptionsMenu();
        }

        internal void DispatchCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            foreach (var fragment in _added.Where(f => f.State >= FragmentCore.LifeState.Created).ToList())
            {
                if (fragment.HasOptionsMenu)
                    fragment.OnCreateOptionsMenu(menu, inflater);
                fragment.ChildManagerIfAny?.DispatchCreateOptionsMenu(menu, inflater);
            }
        }

        internal bool DispatchOptionsItemSelected(IMenuItem item)
        {
            foreach (var fragment in _added.ToList())
            {
                if (fragment.HasOptionsMenu && fragment.OnOptionsItemSelected(item))
                    return true;
                if (fragment.ChildManagerIfAny?.DispatchOptionsItemSelected(item) == true)
                    return true;
            }
            return false;
        }
    }

    /// <summary>The operations of one fragment transaction.</summary>
    internal sealed class TransactionCore
    {
        internal enum OpKind
        {
            Add,
            Replace,
            Remove,
            Detach,
            Attach,
        }

        internal sealed class Op
        {
            public OpKind Kind;
            public FragmentCore Fragment;
            public int ContainerId;
            public string Tag;
            public List<FragmentCore> Removed;
        }

        readonly FragmentManagerCore _manager;
        internal readonly List<Op> Ops = new List<Op>();
        internal bool AddToBackStack;
        internal string Name;
        internal Action Pop;
        bool _committed;

        internal TransactionCore(FragmentManagerCore manager)
        {
            _manager = manager;
        }

        internal void Add(OpKind kind, FragmentCore fragment, int containerId = 0, string tag = null)
        {
            if (fragment == null)
                throw new ArgumentNullException(nameof(fragment));
            Ops.Add(new Op { Kind = kind, Fragment = fragment, ContainerId = containerId, Tag = tag });
        }

        internal int Commit()
        {
            CheckNotCommitted();
            _manager.Enqueue(this);
            return AddToBackStack ? _manager.BackStack.Count : -1;
        }

        internal void CommitNow()
        {
            CheckNotCommitted();
            if (AddToBackStack)
                throw new Java.Lang.IllegalStateException("This transaction is already being added to the back stack");
            _manager.ExecuteNow(this);
        }

        void CheckNotCommitted()
        {
            if (_committed)
                throw new Java.Lang.IllegalStateException("commit already called");
            _committed = true;
        }
    }
}
