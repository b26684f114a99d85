// Stand-in for Xamarin.Android's framework fragments (Android.App.Fragment, FragmentManager,
// FragmentTransaction); the lifecycle and transactions are run by Android.Runtime.FragmentCore.
using Android.Runtime;

namespace Android.App
{
    public class Fragment : FragmentCore
    {
        public Activity Activity => HostActivity;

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
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly TransactionCore _core;

        internal FragmentTransaction(TransactionCore core)
        {
            _core = core;
        }

        /// <summary>
        /// Only Replace exists; Android's transaction also adds and removes.
        /// </summary>
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { _core.Add(TransactionCore.OpKind.Replace, fragment, containerViewId); return this; }
        public int Commit() => _core.Commit();
    }
}
