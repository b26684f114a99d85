// Stand-in for Xamarin.Android's framework fragments (Android.App.Fragment, FragmentManager,
// FragmentTransaction); the lifecycle and transactions are run by Android.Runtime.FragmentCore.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    public class Fragment : FragmentCore
    {
        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Activity Activity => HostActivity;
        public FragmentManager FragmentManager => Manager == null ? null : new FragmentManager(Manager);
        public FragmentManager ChildFragmentManager => new FragmentManager(ChildManagerCore);
        public Fragment ParentFragment => Manager?.Parent as Fragment;
        public Fragment TargetFragment => TargetCore as Fragment;

        public void SetTargetFragment(Fragment fragment, int requestCode)
        {
            TargetCore = fragment;
            TargetRequestCode = requestCode;
        }

        public virtual void OnAttach(Activity activity)
        {
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            if (context is Activity activity)
                OnAttach(activity);
        }

        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        internal override void DispatchActivityResult(int requestCode, int resultCode, Intent data) => OnActivityResult(requestCode, (Result)resultCode, data);

        internal override bool IsSupport => false;
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentManagerCore Core;

        internal FragmentManager(FragmentManagerCore core)
        {
            Core = core;
        }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(new TransactionCore(Core));
        public Fragment FindFragmentById(int id) => Core.FindById(id) as Fragment;
        public Fragment FindFragmentByTag(string tag) => Core.FindByTag(tag) as Fragment;
        public IList<Fragment> Fragments => Core.Added.OfType<Fragment>().ToList();
        public int BackStackEntryCount => Core.BackStack.Count;
        public bool ExecutePendingTransactions() => Core.ExecutePendingTransactions();
        public void PopBackStack() => Core.EnqueuePop(null, false, false);
        public bool PopBackStackImmediate() => Core.PopBackStack();
        public override bool Equals(object obj) => obj is FragmentManager other && other.Core == Core;
        public override int GetHashCode() => Core.GetHashCode();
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
        public FragmentTransaction Hide(Fragment fragment) { _core.Add(TransactionCore.OpKind.Hide, fragment); return this; }
        public FragmentTransaction Show(Fragment fragment) { _core.Add(TransactionCore.OpKind.Show, fragment); return this; }
        public FragmentTransaction Detach(Fragment fragment) { _core.Add(TransactionCore.OpKind.Detach, fragment); return this; }
        public FragmentTransaction Attach(Fragment fragment) { _core.Add(TransactionCore.OpKind.Attach, fragment); return this; }
        public FragmentTransaction AddToBackStack(string name) { _core.AddToBackStack = true; _core.Name = name; return this; }
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;
        public FragmentTransaction SetTransition(int transit) => this;
        public int Commit() => _core.Commit();
        public int CommitAllowingStateLoss() => _core.Commit();
        public void CommitNow() => _core.CommitNow();
        public void CommitNowAllowingStateLoss() => _core.CommitNow();
        public bool IsEmpty => _core.Ops.Count == 0;
    }
}
