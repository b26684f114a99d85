// Stand-in for the Android device and OS process that runs the app: the entry point through which
// a host (stubs/AndroidHost, tests) starts the app and acts as its user.
//
//   AndroidDevice.Start(appAssembly, dataFolder[, packageName])  starts the UI thread (a looper with
//       a SynchronizationContext, so awaits in UI code come back on it), reads the app's resources
//       and makes the Application; shared_prefs and the personal folder (files, as
//       Environment.SpecialFolder.Personal via HOME and XDG_DOCUMENTS_DIR) are under dataFolder.
//   AndroidDevice.StartLauncher()   starts the [Activity(MainLauncher = true)] activity.
//   AndroidDevice.Run(action) / Run(func)   runs code on the UI thread and waits for it.
//   AndroidDevice.Idle()            waits until the UI thread's queue has nothing due and no HTTP
//       request of the app is in flight.
//   CurrentActivity, Activities, OpenDialog: what is on the screen.
//   TakeToasts(), TakeNotifications(), TakeErrors(): what was shown (or crashed) since last asked.
//   Tap(id), LongTap(id), Type(id, text), Item(id, n), Menu(id), Dialog(button), Back(): the user's
//       actions by id name (Resource.Id field name, "outer/inner" for a view inside another, "list[N]"
//       for the N-th shown item of a list; "home" is the app bar's up button); each returns
//       null when done, or a message saying why it could not be done.
//   NotificationAction(title): taps that action button of a shown notification, else the notification
//       with that title.
//   FeedLocation(lat, lon): a GPS position for the registered location listeners.
//   FeedPhoto(file): the picture the open camera (or gallery) activity returns to the app.
//   Screen(): the screen as text (activity, the keep-screen-on window flag, fragments, views with id
//       names, texts, states, list items, dialog and buttons, menus, toasts and notifications).
// Bluetooth devices come from VALLANIX_BLUETOOTH_DEVICES (see Android.Bluetooth in Devices.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
    public static class AndroidDevice
    {
        static Looper _main;
        static readonly List<string> _toasts = new List<string>();
        static readonly List<string> _notificationLog = new List<string>();
        static readonly Dictionary<int, Notification> _notifications = new Dictionary<int, Notification>();
        static readonly List<Exception> _errors = new List<Exception>();
        static readonly HashSet<View> _layoutRoots = new HashSet<View>();
        static readonly List<(StandInMenu Menu, Android.Support.V7.Widget.PopupMenu Owner)> _menus = new List<(StandInMenu, Android.Support.V7.Widget.PopupMenu)>();
        internal static readonly List<Dialog> OpenDialogs = new List<Dialog>();

        public static Assembly AppAssembly { get; private set; }
        public static string DataDir { get; private set; } = Path.Combine(Path.GetTempPath(), "android-data");
        public static string PackageName { get; private set; } = "app";
        public static Application Application { get; private set; }

        /// <summary>Starts the UI thread and the application of <paramref name="app"/>, with its data in <paramref name="dataDir"/>.</summary>
        public static void Start(Assembly app, string dataDir, string packageName = null)
        {
            if (_main != null)
                throw new InvalidOperationException("The device is already started.");
            AppAssembly = app;
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            Directory.CreateDirectory(Path.Combine(DataDir, "files"));
            PackageName = packageName ?? app.GetName().Name.ToLowerInvariant();
            // The personal folder (Environment.SpecialFolder.Personal) is the app's files folder.
            System.Environment.SetEnvironmentVariable("HOME", Path.Combine(DataDir, "files"));
            // .NET 8+ on Linux takes the personal folder from XDG_DOCUMENTS_DIR (else HOME/Documents).
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(DataDir, "files"));
            ResourceTable.Load(app);
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                _main = Looper.Prepare(true);
                SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(_main));
                Application = new Application();
                ready.Set();
                Looper.Loop();
            })
            { IsBackground = true, Name = "main" };
            thread.Start();
            ready.Wait();
        }

        /// <summary>Starts the launcher activity, as tapping the app's icon does.</summary>
        public static void StartLauncher()
        {
            var launcher = AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttributes(typeof(ActivityAttribute), false).OfType<ActivityAttribute>().Any(a => a.MainLauncher))
                ?? throw new InvalidOperationException("The app has no [Activity(MainLauncher = true)].");
            Run(() => Application.StartActivity(new Intent(Application, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask)));
            Idle();
        }

        /// <summary>Runs the action on the UI thread and waits; its exception is thrown here.</summary>
        public static void Run(Action action) => Run<object>(() =>
        {
            action();
            return null;
        });

        public static T Run<T>(Func<T> func)
        {
            if (_main == null)
                throw new InvalidOperationException("The device is not started.");
            if (_main.IsCurrentThread)
                return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _main.Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
                throw new TargetInvocationException(error.Message, error);
            return result;
        }

        static long _activeRequests;
        static readonly System.Diagnostics.Metrics.MeterListener _requestListener = ListenToRequests();

        /// <summary>Counts the app's HTTP requests in flight, from the runtime's own HTTP client metrics.</summary>
        static System.Diagnostics.Metrics.MeterListener ListenToRequests()
        {
            var listener = new System.Diagnostics.Metrics.MeterListener();
            listener.InstrumentPublished = (instrument, l) =>
            {
                if (instrument.Meter.Name == "System.Net.Http" && instrument.Name == "http.client.active_requests")
                    l.EnableMeasurementEvents(instrument);
            };
            listener.SetMeasurementEventCallback<long>((instrument, value, tags, state) => Interlocked.Add(ref _activeRequests, value));
            listener.Start();
            return listener;
        }

        /// <summary>
        /// Waits until the UI thread has had nothing to do, and the app no HTTP request in flight,
        /// for <paramref name="settleMillis"/>; false on timeout.
        /// </summary>
        public static bool Idle(int timeoutMillis = 10000, int settleMillis = 100)
        {
            var start = System.Environment.TickCount64;
            int quiet = 0;
            while (System.Environment.TickCount64 - start < timeoutMillis)
            {
                if (_main.IsBusy || Interlocked.Read(ref _activeRequests) > 0)
                    quiet = 0;
                else if ((quiet += 10) >= settleMillis)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        public static Activity CurrentActivity => Run(() => ActivityStack.Top);
        public static IList<Activity> Activities => Run(() => ActivityStack.Stack.ToList());
        public static Dialog OpenDialog => Run(() => OpenDialogs.LastOrDefault());

        public static IList<string> TakeToasts()
        {
            lock (_toasts)
            {
                var taken = _toasts.ToList();
                _toasts.Clear();
                return taken;
            }
        }

        public static IList<string> TakeNotifications()
        {
            lock (_notificationLog)
            {
                var taken = _notificationLog.ToList();
                _notificationLog.Clear();
                return taken;
            }
        }

        /// <summary>Exceptions that reached the UI thread's loop (an app crash on a device).</summary>
        public static IList<Exception> TakeErrors()
        {
            lock (_errors)
            {
                var taken = _errors.ToList();
                _errors.Clear();
                return taken;
            }
        }

        /// <summary>The Resource.Id name of an id (framework ids as "android:name"), or the number.</summary>
        public static string IdName(int id) => ResourceTable.NameOf(id) ?? id.ToString(CultureInfo.InvariantCulture);

        public static void FeedLocation(double latitude, double longitude) => Run(() => Android.Locations.LocationManager.Instance.Deliver(latitude, longitude));

        /// <summary>
        /// Ends the open camera or gallery activity with the picture in <paramref name="file"/>: the
        /// camera writes it where the app asked (MediaStore.ExtraOutput), the gallery returns its uri.
        /// </summary>
        public static string FeedPhoto(string file)
        {
            if (!File.Exists(file))
                return "no such file: " + file;
            var result = Run(() =>
            {
                var outside = ActivityStack.Outside;
                var intent = outside?.Intent;
                if (intent?.Action == Intent.ActionChooser)
                    intent = intent.GetParcelableExtra(Intent.ExtraIntent) as Intent ?? intent;
                if (intent == null)
                    return "no camera or gallery is open";
                if (intent.Action == Android.Provider.MediaStore.ActionImageCapture)
                {
                    if (intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) is Android.Net.Uri output)
                    {
                        var target = ContentResolver.PathOf(output);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(file, target, true);
                    }
                    ActivityStack.CloseOutside(Result.Ok, null);
                    return null;
                }
                if (intent.Action == Intent.ActionGetContent || intent.Action == Intent.ActionOpenDocument || intent.Action == Intent.ActionPick)
                {
                    ActivityStack.CloseOutside(Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(file)))));
                    return null;
                }
                return "the open activity (" + intent.Action + ") takes no photo";
            });
            Idle();
            return result;
        }

        /// <summary>The shown view with that id name: in the open dialog first, then in the activity; "outer/inner" is the inner view inside the outer one, "list[N]" the N-th shown item of a list.</summary>
        public static View FindView(string idName)
        {
            int bracket = idName.EndsWith("]") ? idName.LastIndexOf('[') : -1;
            if (bracket > 0 && int.TryParse(idName.Substring(bracket + 1, idName.Length - bracket - 2), out int n))
                return FindView(idName.Substring(0, bracket)) is ViewGroup list ? Run(() => VisibleChildren(list).ElementAtOrDefault(n)) : null;
            int slash = idName.LastIndexOf('/');
            if (slash > 0)
            {
                var outer = FindView(idName.Substring(0, slash));
                int innerId = ResourceTable.IdOf("id", idName.Substring(slash + 1));
                return outer == null || innerId == 0 ? null : Run(() => Shown(outer, innerId));
            }
            return Run(() =>
            {
                int id = ResourceTable.IdOf("id", idName);
                if (id == 0)
                    return null;
                foreach (var dialog in Enumerable.Reverse(OpenDialogs))
                {
                    var inDialog = Shown(dialog.Window.DecorView, id);
                    if (inDialog != null)
                        return inDialog;
                }
                return ActivityStack.Outside == null && ActivityStack.Top != null ? Shown(ActivityStack.Top.Window.DecorView, id) : null;
            });
        }

        /// <summary>The first view with the id that is shown (visible, and in no closed drawer or hidden page).</summary>
        static View Shown(View view, int id)
        {
            if (view.Visibility != ViewStates.Visible)
                return null;
            if (view.Id == id)
                return view;
            if (!(view is ViewGroup group))
                return null;
            foreach (var child in VisibleChildren(group))
            {
                var found = Shown(child, id);
                if (found != null)
                    return found;
            }
            return null;
        }

        static IEnumerable<View> VisibleChildren(ViewGroup group)
        {
            if (group is Android.Support.V4.View.ViewPager pager)
            {
                var page = pager.CurrentPageView;
                return page == null ? Enumerable.Empty<View>() : new[] { page };
            }
            var children = Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt).Where(c => c != null && c.Visibility == ViewStates.Visible);
            if (group is Android.Support.V4.Widget.DrawerLayout drawer)
                children = children.Where(c => !drawer.IsClosedDrawer(c));
            return children.ToList();
        }

        static string Act(string idName, Func<View, string> action)
        {
            var view = FindView(idName);
            if (view == null)
                return "no view " + idName + " on the screen";
            var result = Run(() => action(view));
            Idle();
            return result;
        }

        public static string Tap(string idName) => Act(idName, view =>
        {
            if (view is Android.Support.V4.Widget.SwipeRefreshLayout refresh)
                return refresh.PerformRefresh() ? null : idName + " is disabled";
            if (!view.Enabled)
                return idName + " is disabled";
            view.RequestFocus();
            view.PerformClick();
            return null;
        });

        public static string LongTap(string idName) => Act(idName, view =>
        {
            if (!view.Enabled)
                return idName + " is disabled";
            view.PerformLongClick();
            return null;
        });

        public static string Type(string idName, string text) => Act(idName, view =>
        {
            if (!(view is EditText edit))
                return idName + " is no text field";
            if (!edit.Enabled)
                return idName + " is disabled";
            edit.RequestFocus();
            edit.Text = text;
            return null;
        });

        /// <summary>Chooses item <paramref name="n"/> (from 0) of a list, spinner, drop-down, tab row or pager.</summary>
        public static string Item(string idName, int n) => Act(idName, view =>
        {
            switch (view)
            {
                case AutoCompleteTextView auto:
                    if (auto.Adapter == null || n < 0 || n >= auto.Adapter.Count)
                        return idName + " has no item " + n;
                    auto.PerformCompletion(n);
                    return null;
                case AbsSpinner spinner:
                    if (n < 0 || n >= spinner.Count)
                        return idName + " has no item " + n;
                    spinner.SetSelection(n);
                    return null;
                case AdapterView list:
                    if (n < 0 || n >= list.Count)
                        return idName + " has no item " + n;
                    list.PerformItemClick(list.GetChildAt(n), n, list.GetItemIdAtPosition(n));
                    return null;
                case Android.Support.Design.Widget.TabLayout tabs:
                    if (n < 0 || n >= tabs.TabCount)
                        return idName + " has no tab " + n;
                    tabs.SelectTab(n);
                    return null;
                case Android.Support.V4.View.ViewPager pager:
                    pager.SetCurrentItem(n, true);
                    return null;
                case ViewGroup group:
                    var item = group.GetChildAt(n);
                    if (item == null)
                        return idName + " has no item " + n;
                    item.PerformClick();
                    return null;
                default:
                    return idName + " is no list";
            }
        });

        internal static void ShowMenu(StandInMenu menu, Android.Support.V7.Widget.PopupMenu owner)
        {
            _menus.RemoveAll(m => m.Menu == menu);
            _menus.Add((menu, owner));
        }

        internal static bool CloseMenu(StandInMenu menu) => _menus.RemoveAll(m => m.Menu == menu) > 0;

        /// <summary>Chooses a menu item: of the open popup menu, the open drawer's menu, or the options menu ("home": the up button).</summary>
        public static string Menu(string idName)
        {
            var result = Run(() =>
            {
                int id = idName == "home" ? Android.Resource.Id.Home : int.TryParse(idName, out var number) ? number : ResourceTable.IdOf("id", idName);
                if (_menus.Count > 0)
                {
                    var (menu, owner) = _menus.Last();
                    var popupItem = menu.FindItem(id);
                    if (popupItem == null)
                        return "the open menu has no item " + idName;
                    if (!popupItem.IsEnabled)
                        return idName + " is disabled";
                    owner.PerformItemClick(popupItem);
                    return null;
                }
                var activity = ActivityStack.Top;
                if (activity == null || ActivityStack.Outside != null)
                    return "no activity of the app is shown";
                var navigation = FindAll<Android.Support.Design.Widget.NavigationView>(activity.Window.DecorView).FirstOrDefault(n => n.Menu.FindItem(id) != null);
                if (navigation != null && navigation.IsShownInOpenDrawer())
                {
                    var navItem = navigation.Menu.FindItem(id);
                    if (!navItem.IsVisible || !navItem.IsEnabled)
                        return idName + " is not shown";
                    navigation.PerformItemClick(navItem);
                    return null;
                }
                IMenuItem item = id == Android.Resource.Id.Home ? new StandInMenuItem(id, 0, "home") : activity.OptionsMenu?.FindItem(id);
                if (item == null)
                    return "the menu has no item " + idName;
                if (!item.IsVisible || !item.IsEnabled)
                    return idName + " is not shown";
                activity.DispatchOptionsItemSelected(item);
                return null;
            });
            Idle();
            return result;
        }

        static bool IsShownInOpenDrawer(this View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Visibility != ViewStates.Visible)
                    return false;
                if (v.Parent is Android.Support.V4.Widget.DrawerLayout drawer && drawer.IsClosedDrawer(v))
                    return false;
            }
            return true;
        }

        static IEnumerable<T> FindAll<T>(View view) where T : View
        {
            if (view is T match)
                yield return match;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var found in FindAll<T>(group.GetChildAt(i)))
                        yield return found;
        }

        /// <summary>
        /// Presses a button of the open dialog by its text or as positive/negative, or sets a
        /// date picker (yyyy-MM-dd) or time picker (HH:mm) and confirms it.
        /// </summary>
        public static string Dialog(string button)
        {
            var result = Run(() =>
            {
                var dialog = OpenDialogs.LastOrDefault();
                if (dialog == null)
                    return "no dialog is open";
                var alert = dialog.Alert;
                if (dialog is DatePickerDialog datePicker && DateTime.TryParseExact(button, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    datePicker.DatePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
                    alert.Press((int)DialogButtonType.Positive);
                    return null;
                }
                if (dialog is TimePickerDialog timePicker && TimeSpan.TryParseExact(button, "h\\:mm", CultureInfo.InvariantCulture, out var time))
                {
                    timePicker.UpdateTime(time.Hours, time.Minutes);
                    alert.Press((int)DialogButtonType.Positive);
                    return null;
                }
                if (alert != null)
                {
                    var which = alert.Buttons.Where(b => string.Equals(b.Value.Text, button, StringComparison.OrdinalIgnoreCase)).Select(b => (int?)b.Key).FirstOrDefault()
                        ?? (string.Equals(button, "positive", StringComparison.OrdinalIgnoreCase) ? (int)DialogButtonType.Positive : string.Equals(button, "negative", StringComparison.OrdinalIgnoreCase) ? (int)DialogButtonType.Negative : (int?)null);
                    if (which.HasValue && alert.ButtonViews.TryGetValue(which.Value, out var buttonView))
                    {
                        buttonView.PerformClick();
                        return null;
                    }
                }
                var match = FindAll<Button>(dialog.Window.DecorView).FirstOrDefault(b => b.IsShown && string.Equals(b.Text, button, StringComparison.OrdinalIgnoreCase));
                if (match == null)
                    return "the dialog has no button " + button;
                match.PerformClick();
                return null;
            });
            Idle();
            return result;
        }

        /// <summary>The back key: closes a popup menu or dialog, leaves an outside activity, or goes back in the app.</summary>
        public static string Back()
        {
            var result = Run(() =>
            {
                if (_menus.Count > 0)
                {
                    _menus.Last().Owner.Dismiss();
                    return null;
                }
                var dialog = OpenDialogs.LastOrDefault();
                if (dialog != null)
                {
                    dialog.OnBackPressed();
                    return null;
                }
                if (ActivityStack.Outside != null)
                {
                    ActivityStack.CloseOutside(Result.Canceled, null);
                    return null;
                }
                var activity = ActivityStack.Top;
                if (activity == null)
                    return "no activity is running";
                activity.OnBackPressed();
                return null;
            });
            Idle();
            return result;
        }

        /// <summary>Taps the action button with that title on a shown notification, else the notification with that title: sends its pending intent.</summary>
        public static string NotificationAction(string title)
        {
            PendingIntent intent;
            lock (_notificationLog)
                intent = _notifications.Values.SelectMany(n => n.Actions).LastOrDefault(a => a.Title == title)?.ActionIntent
                    ?? _notifications.Values.LastOrDefault(n => n.ContentTitle == title)?.ContentIntent;
            if (intent == null)
                return "no notification shows an action " + title;
            Run(() => intent.Send());
            Idle();
            return null;
        }

        /// <summary>
        /// Here the exception is only recorded and logged, and the UI thread's loop goes on to its
        /// next message. On Android, an uncaught exception on the main thread ends the app's
        /// process.
        /// </summary>
        internal static void ReportUncaught(Exception ex)
        {
            lock (_errors)
                _errors.Add(ex);
            Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: main " + ex);
        }

        internal static void RecordToast(string text)
        {
            lock (_toasts)
                _toasts.Add(text);
        }

        internal static void RecordNotification(int id, Notification notification)
        {
            lock (_notificationLog)
            {
                _notifications[id] = notification;
                _notificationLog.Add(notification.ToString());
            }
        }

        internal static void CancelNotification(int id)
        {
            lock (_notificationLog)
                _notifications.Remove(id);
        }

        internal static Java.Lang.Object GetSystemService(Context context, string name)
        {
            switch (name)
            {
                case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case Context.LayoutInflaterService: return LayoutInflater.From(context);
                case Context.NotificationService: return NotificationManager.Instance;
                case Context.LocationService: return Android.Locations.LocationManager.Instance;
                case Context.ConnectivityService: return new Android.Net.ConnectivityManager();
                default: return null;
            }
        }

        /// <summary>Lays out the window of the view on the UI thread (once for many changes), then raises its pre-draw callback.</summary>
        internal static void ScheduleLayout(View view)
        {
            var root = view.RootView;
            if (!root.WindowAttached || _main == null)
                return;
            lock (_layoutRoots)
            {
                if (!_layoutRoots.Add(root))
                    return;
            }
            _main.Post(() =>
            {
                lock (_layoutRoots)
                    _layoutRoots.Remove(root);
                if (!root.WindowAttached)
                    return;
                // Here every window is laid out at a fixed width of 1080, whatever the window or
                // device. A real device lays out each window at its own size.
                root.DoLayout(0, 0, 1080);
                root.ViewTreeObserver.DispatchDraw();
            });
        }

        /// <summary>The screen as text, for the host to print after each command.</summary>
        public static string Screen() => Run(() =>
        {
            var text = new StringBuilder();
            var activity = ActivityStack.Top;
            if (activity == null)
                text.AppendLine("(no activity: the app is closed)");
            else
            {
                var bar = (activity as Android.Support.V7.App.AppCompatActivity)?.SupportActionBar;
                text.Append("== ").Append(activity.GetType().Name);
                var title = bar?.Title ?? activity.Title;
                if (!string.IsNullOrEmpty(title))
                    text.Append(" \"").Append(title).Append('"');
                if (!string.IsNullOrEmpty(bar?.Subtitle))
                    text.Append(" / \"").Append(bar.Subtitle).Append('"');
                text.AppendLine();
                if ((activity.Window.Attributes.Flags & WindowManagerFlags.KeepScreenOn) != 0)
                    text.AppendLine("window: keep screen on");
                var fragments = activity.FragmentManagers.SelectMany(m => VisibleFragments(m)).ToList();
                if (fragments.Count > 0)
                    text.AppendLine("fragments: " + string.Join(", ", fragments));
                var menuItems = (activity.OptionsMenu?.Items ?? new List<StandInMenuItem>()).Where(i => i.IsVisible).Select(MenuItemText).ToList();
                if (bar != null && bar.HomeAsUp)
                    menuItems.Insert(0, "home");
                if (menuItems.Count > 0)
                    text.AppendLine("menu: " + string.Join(", ", menuItems));
                if (ActivityStack.Outside != null)
                    text.AppendLine("outside the app: " + ActivityStack.Outside.Intent + (ActivityStack.Outside.Intent.Action == Android.Provider.MediaStore.ActionImageCapture ? " (waiting for photo)" : ""));
                else
                    Describe(activity.Window.DecorView, text, 0);
            }
            foreach (var dialog in OpenDialogs)
            {
                var alert = dialog.Alert;
                text.Append("-- dialog");
                if (!string.IsNullOrEmpty(dialog.TitleText))
                    text.Append(" \"").Append(dialog.TitleText).Append('"');
                if (alert != null)
                    text.Append(string.Concat(alert.Buttons.Select(b => " [" + b.Value.Text + "]")));
                text.AppendLine();
                Describe(dialog.Window.DecorView, text, 1);
            }
            foreach (var (menu, _) in _menus)
                text.AppendLine("-- popup menu: " + string.Join(", ", menu.Items.Where(i => i.IsVisible).Select(MenuItemText)));
            foreach (var toast in TakeToasts())
                text.AppendLine("toast: " + toast);
            foreach (var notification in TakeNotifications())
                text.AppendLine("notification: " + notification);
            foreach (var error in TakeErrors())
                text.AppendLine("CRASH: " + error.GetType().Name + ": " + error.Message);
            return text.ToString();
        });

        static string MenuItemText(StandInMenuItem item) => IdName(item.ItemId) + "(" + item.TitleFormatted + ")" + (item.IsChecked ? "[x]" : "") + (item.IsEnabled ? "" : "[disabled]");

        static IEnumerable<string> VisibleFragments(FragmentManagerCore manager)
        {
            foreach (var fragment in manager.Added.Where(f => f.State >= FragmentCore.LifeState.ViewCreated && (f.View == null || f.View.IsAttachedToWindow)))
            {
                yield return fragment.GetType().Name + (fragment.Tag == null ? "" : "(" + fragment.Tag + ")");
                if (fragment.ChildManagerIfAny != null)
                    foreach (var child in VisibleFragments(fragment.ChildManagerIfAny))
                        yield return child;
            }
        }

        static void Describe(View view, StringBuilder text, int depth, string prefix = null)
        {
            var line = new StringBuilder();
            if (view.Id != View.NoId && view.Id != Android.Resource.Id.Content)
                line.Append('#').Append(IdName(view.Id));
            switch (view)
            {
                case CompoundButton compound:
                    line.Append(" \"").Append(compound.Text).Append('"').Append(compound.Checked ? " [x]" : " [ ]");
                    break;
                case AutoCompleteTextView auto:
                    line.Append(" \"").Append(auto.Text).Append('"');
                    if (auto.IsPopupShowing && auto.Adapter != null)
                        line.Append(" drop-down: ").Append(string.Join(" | ", Enumerable.Range(0, auto.Adapter.Count).Select(i => "[" + i + "] " + auto.Adapter.GetItem(i))));
                    break;
                case TextView textView:
                    if (textView.Text.Length > 0 || view.Id != View.NoId || prefix != null)
                        line.Append(" \"").Append(textView.Text.Replace("\n", "\\n")).Append('"');
                    break;
                case AbsSpinner spinner:
                    line.Append(" = ").Append(spinner.SelectedItemPosition < 0 ? "(none)" : "[" + spinner.SelectedItemPosition + "] \"" + spinner.SelectedItem + "\"");
                    break;
                case Android.Gestures.GestureOverlayView pad:
                    line.Append(" strokes=").Append(pad.Gesture?.StrokesCount ?? 0);
                    break;
                case ImageView image:
                    if (image.ImageBitmap != null)
                        line.Append(" image ").Append(image.ImageBitmap.Width).Append('x').Append(image.ImageBitmap.Height);
                    break;
                case Android.Support.V4.Widget.SwipeRefreshLayout refresh:
                    if (refresh.Refreshing)
                        line.Append(" (refreshing)");
                    break;
                case Android.Support.Design.Widget.TextInputLayout input:
                    if (!string.IsNullOrEmpty(input.Hint))
                        line.Append(" hint=\"").Append(input.Hint).Append('"');
                    break;
                case Android.Support.Design.Widget.NavigationView navigation:
                    line.Append(" menu: ").Append(string.Join(", ", ((StandInMenu)navigation.Menu).Items.Where(i => i.IsVisible).Select(MenuItemText)));
                    break;
            }
            if (!view.Enabled)
                line.Append(" [disabled]");
            if (view is Android.Support.V7.Widget.RecyclerView || view is AdapterView)
                line.Append(" (").Append(((ViewGroup)view).ChildCount).Append(" items)");
            bool print = line.Length > 0 || prefix != null;
            if (print)
            {
                text.Append(new string(' ', depth * 2));
                if (prefix != null)
                    text.Append(prefix).Append(' ');
                text.Append(view.GetType().Name).Append(line).AppendLine();
            }
            if (!(view is ViewGroup group))
                return;
            bool items = view is Android.Support.V7.Widget.RecyclerView || view is AdapterView || view is Android.Support.Design.Widget.TabLayout;
            int index = 0;
            foreach (var child in VisibleChildren(group))
            {
                Describe(child, text, print ? depth + 1 : depth, items ? "[" + index + "]" : null);
                index++;
            }
        }

        /// <summary>Posts continuations (await, Post) to the UI thread's queue.</summary>
        sealed class UiSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public UiSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                    d(state);
                else
                    Run(() => d(state));
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
