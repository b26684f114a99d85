// Stand-in for Xamarin.Android's Android.App.Activity and Application, with the activity stack
// that runs their lifecycles in Android's order: StartActivity creates the target activity by type
// (OnCreate, OnResume, then the caller is stopped), Finish resumes the one below and hands the
// result to the fragment that asked; intents to other apps (camera, gallery, maps, dialer...)
// become an outside activity that the host ends (photo FILE, back).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
        public string Label { get; set; }
    }

    /// <summary>The application object; <see cref="Context"/> is the process-wide context.</summary>
    public class Application : ContextWrapper
    {
        public static Context Context => AndroidDevice.Application;
    }

    public class Activity : ContextThemeWrapper
    {
        internal enum LifeState
        {
            Initialized,
            Created,
            Started,
            Resumed,
            Destroyed,
        }

        internal LifeState State = LifeState.Initialized;
        internal bool HasStarted;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal FragmentCore RequestingFragment;
        internal StandInMenu OptionsMenu;
        internal readonly FragmentManagerCore FrameworkFragments;
        string _title;

        public Activity()
        {
            Window = new Window(this);
            FrameworkFragments = new FragmentManagerCore(this, null);
        }

        public Window Window { get; }
        public Intent Intent { get; set; }
        public Application Application => AndroidDevice.Application;
        public bool IsFinishing { get; internal set; }
        public ScreenOrientation RequestedOrientation { get; set; }
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public FragmentManager FragmentManager => new FragmentManager(FrameworkFragments);

        public string Title
        {
            get => _title ?? AttributeLabel;
            set
            {
                _title = value;
                OnTitleChangedInternal(value);
            }
        }

        internal virtual void OnTitleChangedInternal(string title)
        {
        }

        internal string AttributeLabel => GetType().GetCustomAttributes(typeof(ActivityAttribute), true).OfType<ActivityAttribute>().FirstOrDefault()?.Label;

        public void SetTitle(int titleId) => Title = GetString(titleId);

        public virtual void SetContentView(int layoutResID)
        {
            Window.Decor.Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.Decor.Content, true);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        /// <summary>Runs the action now on the UI thread, or queues it there from another thread.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        public virtual void Finish() => ActivityStack.Finish(this);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => ActivityStack.StartActivity(this, intent, requestCode, null);

        public void InvalidateOptionsMenu() => Looper.MainLooper.Post(() => ActivityStack.RebuildMenu(this));

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>The fragment managers of this activity (the support one too, in FragmentActivity).</summary>
        internal virtual IEnumerable<FragmentManagerCore> FragmentManagers
        {
            get { yield return FrameworkFragments; }
        }

        internal void PerformCreate()
        {
            // savedInstanceState is always null in this stub, which never recreates an activity,
            // unlike Android, which passes the saved Bundle when it recreates an activity after a
            // configuration change or process death.
            OnCreate(null);
            State = LifeState.Created;
            DispatchFragments();
        }

        /// <summary>
        /// No OnStart callback runs here because this stub's Activity has none, unlike Android,
        /// which calls onStart on every start.
        /// </summary>
        internal void PerformStart()
        {
            foreach (var manager in FragmentManagers)
                manager.ExecutePendingTransactions();
            State = LifeState.Started;
            HasStarted = true;
            Window.Decor.SetWindowAttached(true);
            DispatchFragments();
        }

        internal void PerformResume()
        {
            OnResume();
            State = LifeState.Resumed;
            DispatchFragments();
            if (OptionsMenu == null)
                ActivityStack.RebuildMenu(this);
        }

        internal void PerformPause()
        {
            // No OnPause callback runs in this stub, unlike Android, which calls onPause on every
            // pause.
            State = LifeState.Started;
            DispatchFragments();
        }

        internal void PerformStop()
        {
            // No OnStop callback runs in this stub, unlike Android, which calls onStop on every
            // stop.
            if (!IsFinishing)
            {
                foreach (var manager in FragmentManagers)
                    manager.SaveState();
            }
            State = LifeState.Created;
            DispatchFragments();
            Window.Decor.SetWindowAttached(false);
        }

        internal void PerformDestroy()
        {
            State = LifeState.Destroyed;
            DispatchFragments();
            OnDestroy();
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void DispatchFragments()
        {
            foreach (var manager in FragmentManagers)
                manager.DispatchHostState();
        }

        /// <summary>What choosing an options-menu item does: the activity first, then its fragments.</summary>
        internal bool DispatchOptionsItemSelected(IMenuItem item)
        {
            if (OnOptionsItemSelected(item))
                return true;
            return FragmentManagers.Any(m => m.DispatchOptionsItemSelected(item));
        }
    }

    /// <summary>The stack of running activities, and the outside activity that an intent opened, if any.</summary>
    internal static class ActivityStack
    {
        internal static readonly List<Activity> Stack = new List<Activity>();

        /// <summary>An activity of another app (camera, gallery, maps...), waiting for the host.</summary>
        internal sealed class OutsideActivity
        {
            public Intent Intent;
            public Activity Caller;
            public int RequestCode;
            public FragmentCore Fragment;
        }

        internal static OutsideActivity Outside;

        internal static Activity Top => Stack.LastOrDefault(a => !a.IsFinishing);

        internal static void StartActivity(Context from, Intent intent, int requestCode, FragmentCore fragment)
        {
            var caller = from as Activity ?? fragment?.HostActivity;
            var type = intent.Component?.Type ?? ResolveByAction(intent);
            Looper.MainLooper.Post(() =>
            {
                if (type == null)
                    OpenOutside(caller, intent, requestCode, fragment);
                else
                    Launch(type, intent, caller, requestCode, fragment);
            });
        }

        static Type ResolveByAction(Intent intent)
        {
            if (intent.Action == null || AndroidDevice.AppAssembly == null)
                return null;
            // Only the app's own activities with an IntentFilter listing the action are matched,
            // and category and data are ignored; Android's resolution also checks category and
            // data and considers other apps.
            return AndroidDevice.AppAssembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes(typeof(IntentFilterAttribute), false).OfType<IntentFilterAttribute>().Any(f => f.Actions?.Contains(intent.Action) == true));
        }

        static void OpenOutside(Activity caller, Intent intent, int requestCode, FragmentCore fragment)
        {
            var top = Top;
            if (top != null && top.State == Activity.LifeState.Resumed)
                top.PerformPause();
            Outside = new OutsideActivity { Intent = intent, Caller = caller, RequestCode = requestCode, Fragment = fragment };
            if (top != null)
                top.PerformStop();
        }

        /// <summary>Ends the outside activity with a result, and returns to the app.</summary>
        internal static void CloseOutside(Result result, Intent data)
        {
            var outside = Outside;
            if (outside == null)
                return;
            Outside = null;
            var top = Top;
            if (top == null)
                return;
            top.PerformStart();
            // Results reach only a support-library fragment in this stub; Android also calls the
            // activity's OnActivityResult and delivers results to framework fragments.
            if (outside.RequestCode >= 0 && outside.Caller == top)
                DeliverResult(outside.Fragment, outside.RequestCode, result, data);
            top.PerformResume();
        }

        /// <summary>Hands a result to the fragment that asked for it; the app's activities take none.</summary>
        static void DeliverResult(FragmentCore fragment, int requestCode, Result result, Intent data) => (fragment as Android.Support.V4.App.Fragment)?.OnActivityResult(requestCode, (int)result, data);

        static void Launch(Type type, Intent intent, Activity caller, int requestCode, FragmentCore fragment)
        {
            var top = Top;
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                var existing = Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
                if (existing != null)
                {
                    foreach (var above in Stack.Skip(Stack.IndexOf(existing) + 1).Where(a => !a.IsFinishing).Reverse().ToList())
                        FinishNow(above, resumeNext: false);
                    if ((intent.Flags & ActivityFlags.SingleTop) != 0)
                    {
                        existing.Intent = intent;
                        existing.PerformNewIntent(intent);
                        if (existing.State != Activity.LifeState.Resumed)
                        {
                            if (existing.State == Activity.LifeState.Created)
                                existing.PerformStart();
                            existing.PerformResume();
                        }
                        return;
                    }
                    FinishNow(existing, resumeNext: false);
                    top = Top;
                }
            }
            else if ((intent.Flags & ActivityFlags.SingleTop) != 0 && top != null && top.GetType() == type)
            {
                top.Intent = intent;
                top.PerformPause();
                top.PerformNewIntent(intent);
                top.PerformResume();
                return;
            }
            if (top != null && top.State == Activity.LifeState.Resumed)
                top.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            activity.RequestingFragment = fragment;
            Stack.Add(activity);
            activity.PerformCreate();
            if (!activity.IsFinishing)
            {
                activity.PerformStart();
                activity.PerformResume();
            }
            if (top != null && top.State >= Activity.LifeState.Started && Stack.Contains(top))
                top.PerformStop();
        }

        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing)
                return;
            activity.IsFinishing = true;
            Looper.MainLooper.Post(() => FinishNow(activity, resumeNext: true));
        }

        static void FinishNow(Activity activity, bool resumeNext)
        {
            if (!Stack.Contains(activity))
                return;
            activity.IsFinishing = true;
            bool wasTop = Stack.Where(a => a.State != Activity.LifeState.Destroyed).LastOrDefault() == activity;
            if (activity.State == Activity.LifeState.Resumed)
                activity.PerformPause();
            Stack.Remove(activity);
            var next = Top;
            if (resumeNext && wasTop && next != null && Outside == null)
            {
                if (next.State == Activity.LifeState.Created)
                    next.PerformStart();
                // The finished activity's result is always Canceled with no data here because this
                // stub has no SetResult; on Android the caller gets whatever setResult stored, and
                // Canceled only by default.
                if (activity.RequestCode >= 0 && activity.Caller == next)
                    DeliverResult(activity.RequestingFragment, activity.RequestCode, Result.Canceled, null);
                if (next.State != Activity.LifeState.Resumed)
                    next.PerformResume();
            }
            if (activity.State == Activity.LifeState.Started)
                activity.PerformStop();
            activity.PerformDestroy();
            foreach (var dialog in AndroidDevice.OpenDialogs.Where(d => d.Context == activity).ToList())
                dialog.Dismiss();
        }

        /// <summary>Builds the activity's options menu: the activity's items, then its fragments'.</summary>
        internal static void RebuildMenu(Activity activity)
        {
            if (activity.State == Activity.LifeState.Destroyed)
                return;
            var menu = new StandInMenu(activity);
            bool show = activity.OnCreateOptionsMenu(menu);
            foreach (var manager in activity.FragmentManagers)
                manager.DispatchCreateOptionsMenu(menu, activity.MenuInflater);
            activity.OptionsMenu = show ? menu : new StandInMenu(activity);
        }
    }
}
