/*
 * Application-wide static hub for a driver app. It holds the signed-in user, the persisted
 * settings, the last known location and an in-memory cache of route clones that is refilled from
 * the database. Route and visit state changes (start, finish, arrive, depart), working times,
 * drops and new orders all follow the same pattern: write to the local database, flag the record
 * as needing sync, refresh the cache or fire an event, then send to the backend directly only when
 * it is not busy. New routes, orders, order rows, visits and tasks get negative temporary ids
 * counted down from a counter kept in the settings. Init must run first, because it creates
 * Instance, Db, the object mapper and Settings, which nearly every other member reads.
 * OnMainActivityCreated then supplies the activity and routes manager that the UI and backend
 * paths use.
 */
using Android.Content;
using Android.Locations;
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using VallaNix.CommonManagers;
using VallaNix.UI.Fragments;
using Android.App;
using VallaNix.NLog;
using Android.Support.V7.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Support.Design.Widget;
using Android.Graphics;
using Java.Lang;
using VallaNix.Configuration;
using Exception = System.Exception;

namespace VallaNix
{
    /// <summary>
    /// Static members reach the per-instance state (route cache, working times, location) through
    /// Instance. Any call that touches Instance before Init has run therefore throws
    /// NullReferenceException.
    /// </summary>
    public class R2MSApp
    {
        /// <summary>
        /// Set through SetLocation. GetLocationAsDictionary, MarkDone and CreateVisitAndTaskPairs
        /// read it for coordinates. When it is null, those coordinates become null.
        /// </summary>
        public Location CurrentLocation { get; set; }
        public bool LocationProviderEnabled { get; set; }

        /// <summary>
        /// Builds a new dictionary with the keys "latitude" and "longitude". These are the same
        /// keys that StartRouteAsync, FinishRouteAsync, ArriveNowAsync and DepartNowAsync index
        /// into the location dictionary they get. For example, a fix at 61.5, 23.8 gives latitude
        /// 61.5 and longitude 23.8.
        /// </summary>
        public static Dictionary<string, double> GetLocationAsDictionary()
        {
            Dictionary<string, double> values = new Dictionary<string, double>();

            if (Instance.CurrentLocation != null)
            {
                values.Add("latitude", Instance.CurrentLocation.Latitude);
                values.Add("longitude", Instance.CurrentLocation.Longitude);
            }
            else
                values = null;

            return values;
        }

        /// <summary>
        /// Replaces the stored location outright. There is no filtering by accuracy or age.
        /// </summary>
        public static void SetLocation(Location location)
        {
            Instance.CurrentLocation = location;
        }

        /// <summary>
        /// Assigned once by Init, which skips all its work when this is already set.
        /// </summary>
        public static R2MSApp Instance { get; set; }

        /// <summary>
        /// Holds the login activity first and the main activity after OnMainActivityCreated.
        /// SetProgressBarVisibility and ShowNoRoutesLabel use it to reach the UI thread.
        /// </summary>
        public static V7AppActivityBase CurrentActivity { get; private set; }

        public static MainActivity MainActivity { get; private set; }

        public static RoutesManager RoutesManager { get; private set; }

        /// <summary>
        /// Created in Init before anything else. Every persistence call in this class goes through
        /// it.
        /// </summary>
        public static IDatabaseManager Db { get; private set; }

        public static IMapper AutoObjectMapper { get; private set; }


        /// <summary>
        /// The persisted settings object. Its temporary-id counter is changed by LatestTemporaryId,
        /// NextTemporaryId and the id arithmetic in CreateOpenOrderAsync and
        /// CreateVisitAndTaskPairs. DebugAutoIncrementId changes its debug counter. Each change is
        /// written back with Db.StoreSettings.
        /// </summary>
        public static RealmSettings Settings { get; private set; }


        /// <summary>
        /// Counts the cached routes returned by DriverRoutes. Unlike GetRouteCount, this is
        /// filtered by driver.
        /// </summary>
        public static int RouteCount => DriverRoutes.Count();
        /// <summary>
        /// The subset of DriverRoutes whose IsStarted flag is false.
        /// </summary>
        public static int NewRouteCount => DriverRoutes.Where(r => !r.IsStarted).Count();
        /// <summary>
        /// A route with no driver identification counts as belonging to every user. The string
        /// equality here is ordinal and case-sensitive, while GetRoutesInMemory compares ignoring
        /// case.
        /// </summary>
        private static IEnumerable<RealmRoute> DriverRoutes => Instance.RouteCloneList.Where(r => string.IsNullOrEmpty(r.DriverIdentification) || r.DriverIdentification == User.UserIdentification);
        /// <summary>
        /// Checks only the in-memory cache, not the database. CreateNewOrder and AddOrderToRoute
        /// use it to refuse adding orders to a route that has left the cache.
        /// </summary>
        public static bool RouteStillExists(long? routeId) => Instance.RouteCloneList.Any(r => r.Id == routeId);

        /// <summary>
        /// The route cache. SetRouteListUpdatedFromDatabase replaces it wholesale.
        /// DeleteFromRoutesCache, InsertRoutesCacheFromDatase and SetRouteUpdatedFromDatabase edit
        /// it in place. Nothing here locks it.
        /// </summary>
        private List<RealmRoute> RouteCloneList { get; set; } = new List<RealmRoute>();

        /// <summary>
        /// The most recently reserved temporary id. The getter gives null when Settings is not
        /// loaded, and the setter then does nothing. Every set persists the whole settings object.
        /// </summary>
        public static long? LatestTemporaryId
        {
            get => Settings?.LatestTemporaryId3;
            set
            {
                if (Settings != null)
                {
                    Settings.LatestTemporaryId3 = value;
                    Db.StoreSettings(Settings);
                }
            }
        }

        /// <summary>
        /// Reserves the next temporary id under nextLock, persists it and returns it. For example,
        /// if the latest id is -5000, this returns -5001 and stores -5001. Without settings it
        /// returns null, and callers that cast the result to long then throw
        /// InvalidOperationException.
        /// </summary>
        public static long? NextTemporaryId
        {
            get
            {
                lock (nextLock)
                {
                    if (Settings != null)
                    {
                        var next = Settings.LatestTemporaryId3 - 1;
                        Settings.LatestTemporaryId3 = next;
                        Db.StoreSettings(Settings);
                        return next;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Every read advances and persists a positive counter with a floor of 10000. A null or
        /// smaller stored value is first raised to 10000 and then incremented, so the first read
        /// gives 10001 and the next gives 10002.
        /// </summary>
        public static long? DebugAutoIncrementId
        {
            get
            {
                if (Settings != null)
                {
                    long? increasedAutoIncrement = Settings.DebugAutoIncrementId;
                    if ((increasedAutoIncrement == null) || (increasedAutoIncrement < 10000))
                    {
                        increasedAutoIncrement = 10000;
                    }
                    increasedAutoIncrement = increasedAutoIncrement + 1;
                    Settings.DebugAutoIncrementId = increasedAutoIncrement;
                    Db.StoreSettings(Settings);
                    return increasedAutoIncrement;
                }
                return null;
            }
        }

        /// <summary>
        /// Kept in shared preferences under the key exactly as spelled, with a default of true.
        /// Changing the key string would make stored values unreadable, so reads would fall back to
        /// true.
        /// </summary>
        public static bool KeepScreenOn
        {
            get => ReadFromSharedPreferences("KeepScrrenOn", true);
            set
            {
                WriteToSharedPreferences("KeepScrrenOn", value);
                // The setter also applies the value at once to the main activity, when one exists.
                MainActivity?.SetKeepScreenOn(value);
            }
        }

        /// <summary>
        /// Replaces User with one built from the credentials and then notifies three managers in
        /// order. User is assigned first, so anything they read through R2MSApp.User already sees
        /// the new login.
        /// </summary>
        internal static void LoggedIn(Credentials credentials)
        {
            User = new User
            {
                Mode = credentials.Mode,
                UserIdentification = credentials.UserName,
                VehicleIdentification = credentials.VehicleIdent,
            };

            DataSource.Instance.UserChanged();
            DrivingRotationsManager.Instance.LoggedIn();
            // The odometer manager receives the vehicle identification taken from the credentials.
            OdometerManager.Instance.LoggedIn(User.VehicleIdentification);
        }

        internal static void LoggedOut()
        {
            // Resets User to an empty instance. The route cache, working times and managers are
            // left untouched here.
            User = new User();
        }

        /// <summary>
        /// Runs only once per process, because of the Instance check. Db must exist before settings
        /// can be read. The mapper and container are set up before settings. Event subscription
        /// comes last, after Settings is assigned.
        /// </summary>
        public static void Init()
        {
            if (Instance == null)
            {
                Instance = new R2MSApp();

                Db = DatabaseManager.GetDatabaseManager();

                Instance.InitObjectMapper();

                Container.Init();

                // Settings are loaded and written back in both branches. Afterwards
                // LatestTemporaryId3 is never null, so the id arithmetic elsewhere can cast it to
                // long.
                var settings = Db.GetSettings();
                if (settings == null)
                {
                    // A fresh install seeds the counter at -5000. The first NextTemporaryId
                    // therefore returns -5001, and all temporary ids lie below -5000.
                    settings = new RealmSettings
                    {
                        LatestTemporaryId3 = -5000
                    };
                    Db.StoreSettings(settings);
                }
                else
                {
                    // Older stored settings without the counter get the same seed and are then
                    // persisted.
                    if (settings.LatestTemporaryId3 == null)
                    {
                        settings.LatestTemporaryId3 = -5000;
                    }
                    Db.StoreSettings(settings);
                }

                Settings = settings;

                // Subscribes the event handlers. Because this sits inside the Instance guard, the
                // handlers are attached once and never twice.
                Instance.SubscribeEvents();

                // The app's light or dark theme follows the system setting.
                AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightFollowSystem;
            }
        }

        /// <summary>
        /// Only the current activity is recorded. MainActivity and RoutesManager stay unset until
        /// the main activity is created.
        /// </summary>
        public static void OnLoginActivityCreated(LoginActivity loginActivity)
        {
            CurrentActivity = loginActivity;
        }

        /// <summary>
        /// Records the activity and routes manager, then starts the scheduler with both. This pairs
        /// with OnMainActivityDestroyed, which stops the scheduler but does not clear MainActivity
        /// or CurrentActivity.
        /// </summary>
        public static void OnMainActivityCreated(MainActivity mainActivity, RoutesManager routesManager)
        {
            RoutesManager = routesManager;
            CurrentActivity = mainActivity;
            MainActivity = mainActivity;

            TaskScheduler.Start(mainActivity, routesManager);

            Log(Level.TRACE, "R2MSApp.OnMainActivityCreated() complete.");
        }

        public static void OnMainActivityDestroyed()
        {
            // Stops the background scheduler. Later calls to TaskScheduler.RunTaskImmediatelyAsync
            // from FinishRouteAsync or CancelRoute happen outside this lifecycle.
            TaskScheduler.Stop();

            Log(Level.TRACE, "R2MSApp.OnMainActivityDestroyed() complete.");
        }

        public void RegisterFragment(Android.Support.V4.App.Fragment fragment)
        {
            if (fragment.GetType() == typeof(OpenOrderCreateTaskPairFragment))
            {
                var openOrderCreateFrag = (OpenOrderCreateTaskPairFragment)fragment;
            }
        }

        public void UnregisterFragment(Android.Support.V4.App.Fragment fragment)
        {
            if (fragment.GetType() == typeof(OpenOrderCreateTaskPairFragment))
            {
                var openOrderCreateFrag = (OpenOrderCreateTaskPairFragment)fragment;
            }
        }

        /// <summary>
        /// Attaches three handlers to the static dispatcher events. Of these, only the route-state
        /// handler acts on what it receives.
        /// </summary>
        private void SubscribeEvents()
        {
            EventDispatcher.OnRouteUpdated += EventDispatcher_OnRouteUpdated;
            EventDispatcher.OnRouteStateChanged += EventDispatcher_OnRouteStateChanged;
            EventDispatcher.OnVisitStateChanged += EventDispatcher_OnVisitStateChanged;
        }

        private void EventDispatcher_OnVisitStateChanged(object sender, VisitStateChangedEventInfo e)
        {
        }

        /// <summary>
        /// Reacts to route starts and finishes. A start moves the UI to the active-routes view with
        /// that route selected. A finish triggers an app update check.
        /// </summary>
        private void EventDispatcher_OnRouteStateChanged(object sender, RouteStateChangedEventInfo e)
        {
            if (e.NewState == RouteStateChangedEventInfo.RouteState.RouteStarted)
            {
                MoveToActiveRoutes(e.RouteId);
            }
            if (e.NewState == RouteStateChangedEventInfo.RouteState.RouteFinished)
            {
                // A failing update check is logged and swallowed, so it never breaks the
                // route-finish flow that fired the event.
                try
                {
                    AppUpdateManager appupdate = AppUpdateManager.GetAppUpdateManager();
                    appupdate.CheckForUpdate(MainActivity.Current);
                }
                catch (Exception e1)
                {
                    Utils.Log(e1);
                }
            }
        }

        /// <summary>
        /// Shows the active-routes navigation item at once. Then, off the UI thread, it waits a
        /// second and posts the selection of that item and of the route back to the UI thread.
        /// </summary>
        public static void MoveToActiveRoutes(long? routeId)
        {
           

            // The cast throws InvalidCastException unless the current activity is the main
            // activity, so this must only run while the main activity is current.
            MainActivity activity = (MainActivity)MainActivity.Current;
            
            //move 'Active route' Navigation item to default selection
            activity.ShowNaviItem(Resource.Id.navigation_activeRoutes);

            // The one-second wait runs on a thread-pool thread. The navigation change and route
            // selection only happen after it, inside RunOnUiThread.
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                MainActivity.Current.RunOnUiThread(() =>
                {
                    ((MainActivity)MainActivity.Current).SetNavigationItem(Resource.Id.navigation_activeRoutes);

                    // When the fragment under the "routesFragment" tag is not a RouteListFragment,
                    // the route is not highlighted. The navigation item is still selected.
                    if (Utils.GetFragmentByTag("routesFragment", MainActivity) is RouteListFragment routesListFragment)
                    {
                        routesListFragment.SetRouteSelected(routeId);
                    }
                });
            });
        }

        private void EventDispatcher_OnRouteUpdated(object sender, RouteUpdatedEventInfo e)
        {
        }

        /// <summary>
        /// The mapper comes back through an out parameter and is stored in the static
        /// AutoObjectMapper, where other code reads it.
        /// </summary>
        public void InitObjectMapper()
        {
            ObjectMapper.InitAutoMapper(out var autoMapper);
            R2MSApp.AutoObjectMapper = autoMapper;
        }

        public R2MSApp()
        {
        }


        /// <summary>
        /// Makes local copy of all the routes from the database.
        /// </summary>

        public static void UpdateRoutesCacheFromDatase()
        {

            // The device token comes from shared preferences and may be null. Together with the
            // user identification it filters which routes AllRoutesAsMemoryClones returns. The
            // whole cache is then replaced and a list-updated event fires.
            var driverTokenFromAPI = DeviceTokenFromDriverAPI();
            var cloneRouteList = Db.AllRoutesAsMemoryClones(false, User.UserIdentification, true, driverTokenFromAPI);
            SetRouteListUpdatedFromDatabase(cloneRouteList);
        }
        /// <summary>
        /// Removes cached routes by id without touching the database and without firing an event.
        /// Null ids are skipped, and only the first cached entry with each id is removed.
        /// </summary>
        public static void DeleteFromRoutesCache(IEnumerable<long?> routeIds)
        {
            foreach (var ri in routeIds)
            {
                if (ri == null)
                    continue;
                RealmRoute routeToRemove = Instance.RouteCloneList.FirstOrDefault(r => r.Id == ri);
                if (routeToRemove != null)
                    Instance.RouteCloneList.Remove(routeToRemove);
            }
        }
        /// <summary>
        /// An id that is already cached (a route whose new id an event has put in already) is
        /// replaced, not added twice.
        /// </summary>
        public static void InsertRoutesCacheFromDatase(IEnumerable<long?> routeIds)
        {
            foreach (var ri in routeIds)
            {
                if (ri == null)
                    continue;
                // The clone is read before the stale entry is removed. When the database no longer
                // has the route, the old cache entry is still cleared. Unlike
                // SetRouteUpdatedFromDatabase, this fires no event.
                var insertedRoute = R2MSApp.Db.GetRouteAsMemoryClone((long)ri);
                Instance.RouteCloneList.RemoveAll(r => r.Id == ri);
                // A route removed again before this runs (a temporary route replaced by its
                // permanent copy) is no longer stored and is not cached.
                if (insertedRoute != null)
                    Instance.RouteCloneList.Add(insertedRoute);
            }
        }


        /// <summary>
        /// Reloads each non-null id through UpdateRouteCacheFromDatabase. A list of three ids
        /// therefore fires three list-updated events.
        /// </summary>
        public static void UpdateRoutesCacheFromDatase(IEnumerable<long?> routeIds)
        {
            foreach (var ri in routeIds)
            {
                if (ri == null)
                    continue;
                UpdateRouteCacheFromDatabase((long)ri);
            }
        }


        /// <summary>
        /// Makes a local copy of the route identified by routeId from the database. Used when a route is updated, e.g. when a route drop has been completed.
        /// </summary>
        /// <param name="newRouteId"></param>
        public static void UpdateRouteCacheFromDatabase(long newRouteId, long? oldRouteId = null)
        {
            // oldRouteId lets a caller drop an entry under a previous id in the same step. For
            // example, with new id 812 and old id -5001, entries with either id are removed and
            // the fresh clone is added once.
            var cloneRoute = R2MSApp.Db.GetRouteAsMemoryClone(newRouteId);
            SetRouteUpdatedFromDatabase(cloneRoute, oldRouteId);
        }



        /// <summary>
        /// SetRouteListUpdatedFromDatabase is used to replace the RouteCloneList with routes read from the database.
        /// </summary>
        /// <param name="cloneRouteList"></param>
        private static void SetRouteListUpdatedFromDatabase(List<RealmRoute> cloneRouteList)
        {
            // The list passed in becomes the cache itself, so the caller must not keep editing it.
            // Listeners are told through the event. Any exception, including one thrown by a
            // listener, is logged and not rethrown.
            try
            {
                Instance.RouteCloneList = cloneRouteList;
                EventDispatcher.FireEvent(Instance, new RouteListUpdatedFromDatabaseEventInfo());
            }
            catch (Exception ex)
            {
                Log(Level.ERROR, "An exception occurred in R2MS.SetRouteListUpdatedFromDatabase() method. Message: " + ex.Message);
            }
        }


        /// <summary>
        /// SetRouteUpdatedFromDatabase is used to update one route to the RouteCloneList after a route has been updated in the database.
        /// </summary>
        /// <param name="freshRouteCloneFromDatabase"></param>
        public static void SetRouteUpdatedFromDatabase(RealmRoute freshRouteCloneFromDatabase, long? oldRouteId = null)
        {
            // Removes every cached entry whose id equals the fresh clone's id or oldRouteId, then
            // appends the clone. An updated route therefore moves to the end of the cache. When
            // oldRouteId is null, the first condition matches only cached routes whose Id is null.
            try
            {
                Instance.RouteCloneList.RemoveAll(r => r.Id == oldRouteId || r.Id == freshRouteCloneFromDatabase.Id);

                Instance.RouteCloneList.Add(freshRouteCloneFromDatabase);
                // Any exception, including one thrown by a listener, is logged and not rethrown.
                EventDispatcher.FireEvent(Instance, new RouteListUpdatedFromDatabaseEventInfo());
            }
            catch (Exception ex)
            {
                Log(Level.ERROR, "An exception occurred in R2MS.SetRouteUpdatedFromDatabase() method. Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Only writes a trace log with the count. The cache is not touched.
        /// </summary>
        public static void NotifyNewRoutesFromBackend(int routeAmount)
        {
            Log(Level.TRACE, string.Format("New routes fetched from the backend. Amount of new routes is {0}", routeAmount));
        }
        public static void NotifyUpdatedRoutesFromBackend(int routeAmount)
        {
            Log(Level.TRACE, string.Format("Updated routes fetched from the backend. Amount of updated routes is {0}", routeAmount));
        }

        /// <summary>
        /// Selects which cached routes GetRoutesInMemory returns, based on their start, finish and
        /// cancel state.
        /// </summary>
        public enum RouteListType
        {
            AllRoutes,
            FinishedRoutes,
            UnfinishedRoutes,
            NewRoutes
        }

        /// <summary>
        /// Returns a new list built from the cache on each call. With driver filtering, routes with
        /// no driver and routes whose driver matches the user ignoring case are kept. Routes
        /// waiting for a cancel to be sent are always hidden.
        /// </summary>
        public static IList<RealmRoute> GetRoutesInMemory(RouteListType routeListType, bool filterByDriverIdent)
        {
            IEnumerable<RealmRoute> routesInMemory = null;

            if (filterByDriverIdent)
            {
                routesInMemory = Instance.RouteCloneList.Where(r =>
                {
                    var equals = string.IsNullOrEmpty(r.DriverIdentification) || r.DriverIdentification.Equals(User.UserIdentification, StringComparison.OrdinalIgnoreCase);
                    return equals;
                });

            }
            else
                routesInMemory = Instance.RouteCloneList;

            // The "!= true" test treats a null flag as not pending, so only routes explicitly
            // flagged true disappear. This is how CancelRoute hides a route before the backend
            // confirms.
            routesInMemory = routesInMemory.Where(r => r.NeedToSendRouteCancel != true);

            switch (routeListType)
            {
                case RouteListType.AllRoutes:
                    return routesInMemory.ToList();

                case RouteListType.FinishedRoutes:
                    // A finished route has both start and finish times. The cancel flag is not
                    // checked here, so cancelled routes that were finished still appear.
                    return routesInMemory.Where(r => r.StartedDT != null && r.FinishedDT != null).ToList();

                case RouteListType.UnfinishedRoutes:
                    // Started but not finished, and not cancelled. A null Cancel counts as not
                    // cancelled.
                    return routesInMemory.Where(r => r.Cancel!=true && r.StartedDT != null && r.FinishedDT == null).ToList();

                case RouteListType.NewRoutes:
                    // Neither started nor finished, and not cancelled. StartOpenOrderAsync draws
                    // its candidates from this list.
                    return routesInMemory.Where(r => r.Cancel != true && r.StartedDT == null && r.FinishedDT == null).ToList();

                default:
                    // An enum value outside the four members returns null rather than an empty
                    // list.
                    return null;
            }
        }

        /// <summary>
        /// Counts every cached route of the given kind, without the driver filter that RouteCount
        /// applies.
        /// </summary>
        public static int GetRouteCount(RouteListType routeListType)
        {
            var routes = GetRoutesInMemory(routeListType, false);
            return routes.Count();
        }

        /// <summary>
        /// Negative ids are temporary. When IDUpdateMngr knows the backend id, the lookup uses it.
        /// For example, -5001 mapped to 812 finds route 812, while an unmapped -5001 is looked up
        /// as is.
        /// </summary>
        public RealmRoute GetRouteInMemoryByRouteId(long routeID)
        {
            if (routeID < 0)
            {
                long? routeIdNew = IDUpdateMngr.GetIDUpdateMngr().GetNewID(routeID);
                routeID = routeIdNew ?? routeID;
            }
            return RouteCloneList.FirstOrDefault(r => r.Id == routeID);
        }

        /// <summary>
        /// Searches the visits of every cached route. Unlike the route lookup, no temporary-id
        /// mapping is done here.
        /// </summary>
        public RealmVisit GetVisitFromMemoryByVisitId(long visitId)
        {
            return RouteCloneList.SelectMany(r => r.Visits).FirstOrDefault(v => v.Id == visitId);
        }


        /// <summary>
        /// A snapshot of the user's open working times. It starts empty and is replaced, not
        /// edited, by UpdateActiveWorkingTimes.
        /// </summary>
        private IList<RealmWorkingTime> activeWorkingTimes = new RealmWorkingTime[0];

        /// <summary>
        /// Replaces the snapshot with the database's current open working times for the user.
        /// IsWorkingForRoute and the start and end methods rely on it being fresh.
        /// </summary>
        public void UpdateActiveWorkingTimes()
        {
            activeWorkingTimes = Db.GetActiveWorkingTimesAsMemoryClones(User.UserIdentification);
        }

        /// <summary>
        /// Maps a temporary route id the same way as GetRouteInMemoryByRouteId, then checks only
        /// the snapshot. The answer is current only as of the last UpdateActiveWorkingTimes.
        /// </summary>
        public bool IsWorkingForRoute(long routeId)
        {
            if (routeId < 0)
            {
                long? routeIdNew = IDUpdateMngr.GetIDUpdateMngr().GetNewID(routeId);
                routeId = routeIdNew ?? routeId;
            }
            return activeWorkingTimes.Any(wt => wt.RouteId == routeId);
        }

        /// <summary>
        /// The end time is stored, the snapshot is refreshed, and then the record is flagged for
        /// sync by its Guid. Nothing is sent here. EndWorkAsync adds the send.
        /// </summary>
        public void EndWork(RealmWorkingTime workingTime)
        {
            workingTime.EndDt = Utils.GetDateNow();
            Db.StoreObject(workingTime);
            UpdateActiveWorkingTimes();
            Db.SetNeedToSynchronizeWorkingTime(workingTime.Guid, true);
        }

        /// <summary>
        /// Local work always happens first. The backend send happens only when the backend is idle.
        /// If it is busy, the record stays flagged from EndWork. Any exception, local or remote, is
        /// logged and swallowed.
        /// </summary>
        public async Task EndWorkAsync(RealmWorkingTime workingTime)
        {
            try
            {
                EndWork(workingTime);
                MainActivity?.UpdateSyncStatus();
                if (!Backend.IsBusy)
                {
                    await Backend.SendWorkingTimeAsync(workingTime);
                    MainActivity?.UpdateSyncStatus();
                }
            }
            catch (Exception e)
            {
                Utils.Log(e);
            }
        }

        /// <summary>
        /// Every working time in the snapshot is ended before the new one is stored. The foreach
        /// keeps going over the list it started with, even though each EndWork assigns a new list
        /// to the field. Nothing is sent to the backend here.
        /// </summary>
        public void StartWorkForRoute(long routeId)
        {
            // end all active work
            foreach (var wt in activeWorkingTimes)
            {
                EndWork(wt);
            }
            // create new record for this route
            var newWorkingTime = new RealmWorkingTime()
            {
                RouteId = routeId,
                UserIdent = User.UserIdentification,
                StartDt = Utils.GetDateNow(),
            };
            Db.StoreObject(newWorkingTime);
            UpdateActiveWorkingTimes();
            Db.SetNeedToSynchronizeWorkingTime(newWorkingTime.Guid, true);
            MainActivity?.UpdateSyncStatus();
        }

        /// <summary>
        /// Works like StartWorkForRoute, but each end is sent through EndWorkAsync, awaited one at
        /// a time, and the new record is also sent when the backend is idle. An exception anywhere
        /// stops the remaining steps and is only logged.
        /// </summary>
        public async Task StartWorkForRouteAsync(long routeId)
        {
            try
            {

                // end all active work
                foreach (var wt in activeWorkingTimes)
                {
                    await EndWorkAsync(wt);
                }

                // create new record for this route
                var workingTime = new RealmWorkingTime()
                {
                    RouteId = routeId,
                    UserIdent = User.UserIdentification,
                    StartDt = Utils.GetDateNow(),
                };
                Db.StoreObject(workingTime);
                UpdateActiveWorkingTimes();
                Db.SetNeedToSynchronizeWorkingTime(workingTime.Guid, true);
                MainActivity?.UpdateSyncStatus();
                if (!Backend.IsBusy)
                {
                    await Backend.SendWorkingTimeAsync(workingTime);
                    MainActivity?.UpdateSyncStatus();
                }
            }
            catch (Exception e)
            {
                Utils.Log(e);
            }

        }

        /// <summary>
        /// Ends only the working times that belong to this route id, with no temporary-id mapping.
        /// The Where runs over the snapshot taken when the loop began. EndWorkAsync swallows its
        /// own failures, so the final refresh always runs.
        /// </summary>
        public async Task EndWorkForRouteAsync(long routeId)
        {
            foreach (var workingTime in activeWorkingTimes.Where(wt => wt.RouteId == routeId))
            {
                await EndWorkAsync(workingTime);
            }
            UpdateActiveWorkingTimes();
        }

        /// <summary>
        /// Advances a route one step according to its stored state, read fresh from the database
        /// rather than from the cache. Unstarted routes start, started ones finish, and finished
        /// ones are left alone. Both branches start background work and return at once, so callers
        /// cannot await the result.
        /// </summary>
        public static void ChangeRouteState(long? routeId)
        {
            if (routeId == null)
            {
                throw new ArgumentNullException("Change route state: routeId may not be null.");
            }

            var route = Db.GetRouteAsMemoryClone((long)routeId);

            //Start route if not started
            if (route.StartedDT == null)
            {
                // "== true" treats a null Open as not open. A route with any open order goes
                // through the open-order start, which may start sibling routes too.
                var hasOpenOrder = route.Orders.Any(o => o.Open == true);
                // The returned task is not awaited. StartOpenOrderAsync catches and logs its own
                // exceptions.
                if (hasOpenOrder)
                    StartOpenOrderAsync(route);
                else
                {
                    // The start runs on the thread pool. RouteStarted fires after StartRouteAsync
                    // returns, including when StartRouteAsync handled a backend failure
                    // internally.
                    Task.Run(async () =>
                    {
                        try
                        {
                            await Instance.StartRouteAsync(route);
                            EventDispatcher.FireEvent(Instance, new RouteStateChangedEventInfo
                            {
                                RouteId = routeId,
                                NewState = RouteStateChangedEventInfo.RouteState.RouteStarted
                            });
                        }
                        catch (Exception ex)
                        {
                            Utils.Log(Level.ERROR, ex.Message + ex.StackTrace);
                        }
                    });
                }
            }
            //Finish route if route is started but not finished
            else if (route.FinishedDT == null)
            {
                // The continuation checks IsFaulted before reading Result, because Result on a
                // faulted task would throw again. The route ends only when confirmation returns
                // true.
                ConfirmRouteEndingAsync(route).ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        Utils.Log(task.Exception);
                        return;
                    }
                    if (task.Result)
                        Task.Run(() => EndRouteAsync(route));
                });
            }
        }

        /// <summary>
        /// Steps run in order: the hazardous-material signature, closing the working time, storing
        /// the finish, firing RouteFinished (which the handler turns into an update check), and
        /// then asking on the UI thread about driving rotations. Any exception shows an error
        /// dialog and is logged.
        /// </summary>
        public static async Task EndRouteAsync(RealmRoute route)
        {
            try
            {
                // A cancelled signature (or one that could not be stored) leaves the route unfinished.
                if (!await MaybeAskDriverSignature(route))
                {
                    return;
                }
                // Ends the running working time for this route before the route itself is
                // finished. The cast throws when route.Id is null, and the catch below handles
                // that.
                if (Instance.IsWorkingForRoute((long)route.Id))
                {
                    await Instance.EndWorkForRouteAsync((long)route.Id);
                }
                await Instance.FinishRouteAsync(route);
                EventDispatcher.FireEvent(Instance, new RouteStateChangedEventInfo { RouteId = route.Id, NewState = RouteStateChangedEventInfo.RouteState.RouteFinished });
                // MaybeJoinDrivingRotations is async void, so this method does not wait for the
                // dialog. The route is already finished when the question appears.
                MainActivity.RunOnUiThread(() => MaybeJoinDrivingRotations());
            }
            catch (Exception e)
            {
                ErrorDialog.ShowInUiThread(e.Message, Resource.String.errordialog_title);
                Utils.AutoLog(e);
            }
        }

        /// <summary>
        /// Starts from true and lets each check veto. The checks are: a visible review fragment, an
        /// open order with undropped rows (shown as a message), and an open order with undriven
        /// visits (a yes/no question). Only if all pass does MaybeAskCustomer decide. For example,
        /// an open order with no undropped rows and one unstarted visit, answered yes, with a
        /// customer set, gives true.
        /// </summary>
        private static async Task<bool> ConfirmRouteEndingAsync(RealmRoute route)
        {
            var endRoute = true;

            // don't end route if route review fragment is visible

            if (NewRoutesFragmentVisible())
            {
                // The review-fragment veto does not return early, so the open-order checks below
                // can still show their dialogs.
                endRoute = false;
            }

            // don't end route if open order and there are undropped rows
            if (route.Orders.Any(o => o.Open == true) && Utils.RouteHasUndroppedRows(route))
            {
                MessageDialog.Show(MainActivity, "Tilausta ei voi lopettaa, koska sillä on purkamattomia rivejä.");
                endRoute = false;
            }
            // confirm route ending if open order and there are not started visits
            else if (route.Orders.Any(o => o.Open == true))
            {
                // A visit counts as undriven when it has no start time and at least one task not
                // yet replaced. Tasks superseded by ReplaceTask are ignored.
                if (route.Visits.Any(v => v.Started == null && v.Tasks.Any(t => t.ReplacedWith == null)))
                {
                    var answer = await MessageDialog.ShowYesNoAsync(
                        MainActivity,
                        null,
                        "Tilauksella on ajamattomia rivejä, haluatko silti lopettaa tilauksen?",
                        Resource.String.yes,
                        Resource.String.no
                    );
                    endRoute = answer;
                }
            }
            if (endRoute)
            {
                // Runs only when every earlier check passed. It may open customer selection and
                // veto the ending.
                endRoute = MaybeAskCustomer(route);
            }

            return endRoute;
        }

        /// <summary>
        /// Asks through a dialog on the main activity and joins driving rotations only on
        /// confirmation. Being async void, its exceptions are not seen by EndRouteAsync.
        /// </summary>
        private static async void MaybeJoinDrivingRotations()
        {
            if (await DialogHost.ConfirmFinishingAsync(MainActivity))
                DrivingRotationsManager.Instance.Join();
        }

        private static bool NewRoutesFragmentVisible()
        {
            // Tests the type of the fragment under the "routesFragment" tag against
            // INewRoutesFragment. Whether that fragment is on screen is not checked.
            return !(Utils.GetFragmentByTag("routesFragment", MainActivity) is INewRoutesFragment) ? false : true;
        }

        /// <summary>
        /// When the customer can be edited and is missing, it opens customer selection with
        /// endRoute set and returns false, so the current ending stops here.
        /// </summary>
        private static bool MaybeAskCustomer(RealmRoute route)
        {
            if (Utils.CustomerIsEditable(route) && Utils.IsCustomerMissing(route))
            {
                var fragment = new SelectCustomerFragment(route, endRoute: true);
                MainActivity.ShowFragment(fragment);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Collects the order rows of every order that carry hazardous material. With none, or with
        /// all of them already acknowledged, no dialog appears. For example, two hazardous rows,
        /// one without acknowledgement, bring up the signature dialog.
        /// </summary>
        private static async Task<bool> MaybeAskDriverSignature(RealmRoute route)
        {
            var rowsWithHazMat = route.Orders.SelectMany(o => o.OrderRows).Where(or => or.HazardousMaterial != null);
            if (!rowsWithHazMat.Any() || rowsWithHazMat.All(or => or.Acknowledgements.Any()))
            {
                return true;
            }

            var result = await SignatureDialog.Show();
            // The acknowledgement is stored on all order rows of the route. Only then is the route
            // reloaded into the cache and true returned. A cancelled dialog or a failed store
            // returns false.
            if (result.Ok && Db.AddAcknowledgementToAllOrderRows(route, result.GetCustomerAcknowledgement()))
            {
                var combinedRoute = Db.GetRouteAsMemoryClone((long)route.Id);
                SetRouteUpdatedFromDatabase(combinedRoute);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves a visit to the next VisitState member by adding one to the enum. Reaching Arrived
        /// also records the start in the same call. Reaching NotDeparted also records departure.
        /// The event reports the final state. Any other target returns the current state unchanged
        /// and fires no event.
        /// </summary>
        public static async Task<VisitState> ChangeVisitStateAsync(long? visitId, long? routeId, RealmVisit visit)
        {
            // Relies on the declared order of VisitState members. Reordering the enum changes
            // which step a tap performs.
            var newState = visit.VisitState + 1;
            try
            {
                switch (newState)
                {
                    case VisitState.Arrived:
                        // Stores arrival and may send it. Then goto moves on to Started, so one
                        // call sets both arrival and start times.
                        await Instance.ArriveNowAsync(visit);
                        newState = VisitState.Started;
                        goto case VisitState.Started;
                    case VisitState.Started:
                        // The start time is set on the object passed in. That object also carries
                        // the arrival fields set by ArriveNowAsync, and both are merged into the
                        // stored visit.
                        visit.StartedDT = Utils.GetDateNow();
                        Db.StoreVisitAndMergeWithExisting(visit);
                        break;
                    case VisitState.NotDeparted:
                        // Completion is stored first. Then goto moves on to Departed, which stores
                        // and sends the departure.
                        visit.CompletedDT = Utils.GetDateNow();
                        Db.StoreVisitAndMergeWithExisting(visit);
                        newState = VisitState.Departed;
                        goto case VisitState.Departed;
                    case VisitState.Departed:
                        await Instance.DepartNowAsync(visit);
                        break;
                    default:
                        return visit.VisitState;
                }
                EventDispatcher.FireEvent(Instance, new VisitStateChangedEventInfo
                {
                    RouteId = routeId,
                    VisitId = visit.Id,
                    NewState = newState
                });
            }
            catch (Exception e)
            {
                // On an exception the computed newState is still returned and no event fires.
                // ArriveNowAsync and DepartNowAsync rethrow only when their own local write never
                // happened.
                Utils.Log(e);
            }
            return newState;

        }
        private static async Task StartOpenOrderAsync(RealmRoute route)
        {
            try
            {
                // Only the first order of the route is used to find sibling routes.
                var openOrder = route.Orders.FirstOrDefault();
                long? orderId = openOrder?.Id;

                // Jos aletaan suorittaa avointa tilausriviä, etsitään mahdolliset muut reitit, joilla sama avoin tilaus oletetaan olevan (työntekijä voi ajaa tiettyä tilausta yhtäaikaa usealla reitillä)
                IList<RealmRoute> routes;
                if (orderId != null)
                    routes = Instance.GetOpenOrderRoutesByOrderId((long)orderId, RouteListType.NewRoutes);
                else
                    routes = new RealmRoute[] { route };

                // The candidates come from the cache's new-route list, not from the route passed
                // in. If exactly one cached route matches, that one is started without asking. If
                // none matches, nothing starts.
                if (routes.Count() > 1)
                {
                    var answer = await MessageDialog.ShowYesNoAsync(
                            MainActivity,
                            null,
                            string.Format("Tilauksen {0} rivejä on usealla reitillä. Haluatko aloittaa ne kaikki?", orderId),
                            Resource.String.yes,
                            Resource.String.no
                        );
                    // A no answer narrows the start to the route the driver tapped.
                    if (!answer)
                        routes = new RealmRoute[] { route };
                }

                // Routes start one after another, each followed by its own RouteStarted event,
                // which the handler uses to navigate to it.
                foreach (var r in routes)
                {
                    await Instance.StartRouteAsync(r);

                    EventDispatcher.FireEvent(Instance, new RouteStateChangedEventInfo
                    {
                        RouteId = r.Id,
                        NewState = RouteStateChangedEventInfo.RouteState.RouteStarted
                    });
                }
            }
            catch (Exception ex)
            {
                Utils.Log(Level.ERROR, ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks at every cached new route regardless of driver, keeping those with an open order
        /// of this id.
        /// </summary>
        private IList<RealmRoute> GetOpenOrderRoutesByOrderId(long orderId, RouteListType routeListType)
        {
            var routesInMemory = GetRoutesInMemory(routeListType, false);

            return routesInMemory
                .Where(x =>
                    {
                        return x.Orders.Any(o =>
                        {
                            return o.Open == true && o.Id == orderId;
                        });
                    })
                .ToArray();
        }

        /// <summary>
        /// Stores the start with time, location, device token and vehicle and flags it for sending,
        /// all before any network call. With sendImmediately false (used by the route-creating
        /// methods) the flag stays set. The route is then sent later rather than here.
        /// </summary>
        private async Task StartRouteAsync(RealmRoute route, bool sendImmediately = true)
        {
            Log(Level.TRACE, "Starting route. Route name: " + route.RouteName);

            try
            {
                var dateNow = Utils.GetDateNow();
                var location = MainActivity.GetLocation();
                double? latitude = null, longitude = null;
                if (location != null)
                {
                    // When the dictionary exists, its indexer needs both keys, or it throws
                    // KeyNotFoundException, which is caught below.
                    latitude = location["latitude"];
                    longitude = location["longitude"];
                }

                var deviceToken = DeviceTokenFromDriverAPI();
                Db.SetRouteStarted((long)route.Id, dateNow, latitude, longitude, deviceToken, User?.VehicleIdentification);
                Db.SetNeedToSendRouteStarted((long)route.Id, true);
                MainActivity?.UpdateSyncStatus();

                if (!Backend.IsBusy && sendImmediately)
                {
                    // A fresh clone is read so that the status sent includes the start just
                    // stored.
                    var startedRoute = Db.GetRouteAsMemoryClone((long)route.Id);
                    await Backend.SendRouteStatusAsync(startedRoute,true);
                    // The flag is cleared only when the send returned without throwing.
                    Db.SetNeedToSendRouteStarted((long)route.Id, false);
                    MainActivity?.UpdateSyncStatus();
                }
            }
            catch (BackendDictionaryException ex)
            {
                var problem = ex.Problem;
                // A backend problem with a title is shown with its title and detail and no retry
                // action. Without a title, a generic message is offered with the start-route
                // action.
                if (problem.Keys.Contains("title"))
                {
                    var detail = "";
                    var title = "";
                    problem.TryGetValue("title", out title);
                    problem.TryGetValue("detail", out detail);

                    BackendExceptionHandler.HandleBackendException(false, title, detail, Backend.BackendAction.None);
                    Log(Level.TRACE, "An exception occurred when starting route. " + title + " " + detail);
                }
                else
                {
                    Log(Level.TRACE, "An exception occurred when starting route. " + ex.Message);
                    BackendExceptionHandler.HandleBackendException(false, null, null, Backend.BackendAction.StartRoute);
                }

            }
            catch (HttpRequestException httpRequestException)
            {
                Log(Level.TRACE, "An exception occurred when starting route. " + httpRequestException.Message);
                BackendExceptionHandler.HandleBackendException(true, null, null, Backend.BackendAction.StartRoute);

            }
            catch (Exception ex)
            {
                Log(Level.ERROR, "An exception occurred when starting route. " + ex.Message + " " + ex.StackTrace);
                BackendExceptionHandler.HandleBackendException(false, null, null, Backend.BackendAction.StartRoute);
            }
        }

        /// <summary>
        /// Stores the finish with time and location and flags it. Then, instead of sending
        /// directly, it runs the synchronization task at once. Errors from that run end up in the
        /// same handlers.
        /// </summary>
        private async Task FinishRouteAsync(RealmRoute route)
        {
            Log(Level.TRACE, "Finishing route. Route name: " + route.RouteName);

            try
            {
                var dateNow = Utils.GetDateNow();
                var location = MainActivity.GetLocation();
                double? latitude = null, longitude = null;
                if (location != null)
                {
                    latitude = location["latitude"];
                    longitude = location["longitude"];
                }
                Db.SetRouteFinished((long)route.Id, dateNow, latitude, longitude);
                Db.SetNeedToSendRouteEnd((long)route.Id, true);
                MainActivity?.UpdateSyncStatus();

                await TaskScheduler.RunTaskImmediatelyAsync(TaskScheduler.TaskID.SynchronizationWithBackendTask);
            }
            catch (BackendDictionaryException ex)
            {
                var problem = ex.Problem;
                if (problem.Keys.Contains("title"))
                {
                    var detail = "";
                    var title = "";
                    problem.TryGetValue("title", out title);
                    problem.TryGetValue("detail", out detail);
                    // Unlike the other titled cases, no action argument is passed here.
                    BackendExceptionHandler.HandleBackendException(false, title, detail);
                    Log(Level.TRACE, "An exception occurred when finishing route. " + title + " " + detail);
                }
                else
                {
                    Log(Level.TRACE, "An exception occurred when finishing route. " + ex.Message);
                    BackendExceptionHandler.HandleBackendException(false, null, null, Backend.BackendAction.FinishRoute);
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                Log(Level.TRACE, "An exception occurred when finishing route. " + httpRequestException.Message);
                BackendExceptionHandler.HandleBackendException(true, null, null, Backend.BackendAction.FinishRoute);
            }
            catch (Exception ex)
            {
                Log(Level.ERROR, "An exception occurred when finishing route. " + ex.Message + " " + ex.StackTrace);
                BackendExceptionHandler.HandleBackendException(false, null, null, Backend.BackendAction.FinishRoute);
            }
        }

        /// <summary>
        /// Sets the arrival time and coordinates on the visit object passed in, so
        /// ChangeVisitStateAsync's later merge includes them. Then it stores arrival, flags the
        /// visit and, when the backend is idle, posts the visits of the whole route.
        /// </summary>
        private async Task ArriveNowAsync(RealmVisit visit)
        {
            Log(Level.TRACE, "Arrival to the visit. Visit name: " + visit.PlaceName);
            bool visitDataChanged = false;
            try
            {
                string dateNow = Utils.GetDateNow();
                visit.ArrivedDT = dateNow;
                var location = MainActivity.GetLocation();
                if (location != null)
                {
                    visit.ArrivedWgs84Latitude = location["latitude"];
                    visit.ArrivedWgs84Longitude = location["longitude"];
                }
                // visit.Id.Value throws InvalidOperationException when the id is null. This
                // happens before visitDataChanged is set, so the generic catch rethrows it.
                Db.SetVisitArrived(visit.Id.Value, visit.ArrivedDT, visit.ArrivedWgs84Latitude, visit.ArrivedWgs84Longitude);
                // From here on the arrival is stored locally. Later failures are handled and
                // swallowed instead of rethrown.
                visitDataChanged = true;
                Db.SetVisitNOTSynchronizedWithBackend(visit.Id);
                MainActivity?.UpdateSyncStatus();

                if (!Backend.IsBusy)
                {
                    var combinedRoute = Db.GetRouteAsMemoryClone((long)visit.Route.Id);
                    await Backend.PostRouteVisitsForExistingVisitsAsync((long)visit.Route.Id, combinedRoute, false);
                    // All visits and tasks of the route are marked synchronized, because the post
                    // sent the whole route.
                    Db.SetAllVisitsAndTasksSynchronizedWithBackend(visit.Route.Id);
                    MainActivity?.UpdateSyncStatus();
                }
            }
            catch (BackendDictionaryException ex)
            {
                var problem = ex.Problem;
                if (problem.Keys.Contains("title"))
                {
                    var detail = "";
                    var title = "";
                    problem.TryGetValue("title", out title);
                    problem.TryGetValue("detail", out detail);

                    BackendExceptionHandler.HandleBackendException(false, title, detail, Backend.BackendAction.None);
                    Log(Level.TRACE, "An exception occurred when arrived to the visit. " + title + " " + detail);
                }
                else
                {
                    Log(Level.TRACE, "An exception occurred when arrived to the visit. " + ex.Message);
                    BackendExceptionHandler.HandleBackendException(false, null, null, Backend.BackendAction.RouteVisits_WhenArrivedToVisit);
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                Log(Level.TRACE, "An exception occurred when arrived to the visit. " + httpRequestException.Message);
                BackendExceptionHandler.HandleBackendException(true, null, null, Backend.BackendAction.RouteVisits_WhenArrivedToVisit);
            }
            catch (Exception ex)
            {
                Log(Level.ERROR, "An exception occurred when arrived to the visit. " + ex.Message + " " + ex.StackTrace);
                BackendExceptionHandler.HandleBackendException(false, null, null, Backend.BackendAction.RouteVisits_WhenArrivedToVisit);
                // Only the generic catch rethrows, and only when nothing was stored. Backend and
                // network failures never rethrow.
                if (!visitDataChanged)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Mirrors ArriveNowAsync for departure, with the same order of local write, flag and
        /// optional post, and the same rethrow rule. Changes to one usually belong in the other.
        /// </summary>
        private async Task DepartNowAsync(RealmVisit visit)
        {
            Log(Level.TRACE, "Departure from the visit. Visit name: " + visit.PlaceName);
            bool visitDataChanged = false;
            try
            {
                string dateNow = Utils.GetDateNow();
                visit.DepartedDT = dateNow;
                var location = MainActivity.GetLocation();
                if (location != null)
                {
                    visit.DepartedWgs84Latitude = location["latitude"];
                    visit.DepartedWgs84Longitude = location["longitude"];
                }
                Db.SetVisitDeparted(visit.Id.Value, visit.DepartedDT, visit.DepartedWgs84Latitude, visit.DepartedWgs84Longitude);
                visitDataChanged = true;
                Db.SetVisitNOTSynchronizedWithBackend(visit.Id);
                MainActivity?.UpdateSyncStatus();

                if (!Backend.IsBusy)
                {
                    var combinedRoute = Db.GetRouteAsMemoryClone((long)visit.Route.Id);
                    await Backend.PostRouteVisitsForExistingVisitsAsync((long)visit.Route.Id, combinedRoute, false);
                    Db.SetAllVisitsAndTasksSynchronizedWithBackend(visit.Route.Id);
                    MainActivity?.UpdateSyncStatus();
                }
            }
            catch (BackendDictionaryException ex)
            {
                var problem = ex.Problem;
                if (problem.Keys.Contains("title"))
                {
                    var detail = "";
                    var title = "";
                    problem.TryGetValue("title", out title);
                    problem.TryGetValue("detail", out detail);

                    BackendExceptionHandler.HandleBackendException(false, title, detail, Backend.BackendAction.None);
                    Log(Level.TRACE, "An exception occurred when departed from the visit. " + title + " " + detail);
                }
                else
                {
                    Log(Level.TRACE, "An exception occurred when departed from the visit. " + ex.Message);
                    BackendExceptionHandler.HandleBackendException(false, null, null, Backend.BackendAction.RouteVisits_WhenDepartedFromVisit);
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                Log(Level.TRACE, "An exception occurred when departed from the visit. " + httpRequestException.Message);
                BackendExceptionHandler.HandleBackendException(true, null, null, Backend.BackendAction.RouteVisits_WhenDepartedFromVisit);
            }
            catch (Exception ex)
            {
                Log(Level.ERROR, "An exception occurred when departed from the visit. " + ex.Message + " " + ex.StackTrace);
                BackendExceptionHandler.HandleBackendException(false, null, null, Backend.BackendAction.RouteVisits_WhenDepartedFromVisit);
                // The rethrow reaches ChangeVisitStateAsync only when the departure never reached
                // the database.
                if (!visitDataChanged)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Stores the customer change, refreshes the cache and, when idle, posts the provisional
        /// customer and clears that flag for the order. There is no catch, so exceptions reach the
        /// caller.
        /// </summary>
        public static async Task UpdateCustomer(long routeId, RealmOrder order, RealmCustomer newCustomer, RealmProvisionalCustomer newProvisionalCustomer)
        {
            Db.UpdateCustomer(routeId, order, newCustomer, newProvisionalCustomer);

            var updatedRoute = Db.GetRouteAsMemoryClone(routeId);
            SetRouteUpdatedFromDatabase(updatedRoute);
            MainActivity?.UpdateSyncStatus();

            if (!Backend.IsBusy)
            {
                await Backend.PostRouteVisitForProvisionalCustomerAsync(updatedRoute);
                Db.SetNeedToSendProvisionalCustomer((long)order.Id, false);
                MainActivity?.UpdateSyncStatus();
            }
        }

        /// <summary>
        /// Input for CreateNewOrder. CheckNulls requires every member except IncludeDetails,
        /// DropPlace, PickPlace and OriginTask.
        /// </summary>
        public class CreateNewOrderToVisitParams
        {
            public bool IncludeDetails { get; set; }
            public long? RouteID { get; set; }
            public long? DropVisitID { get; set; }
            public long? PickVisitID { get; set; }
            public RealmVisit DropVisit { get; set; }
            public RealmVisit PickVisit { get; set; }
            public RealmCustomer Customer { get; set; }
            public RealmCargo Cargo { get; set; }
            public double? Amount { get; set; }
            public RealmUnit Unit { get; set; }
            public RealmDeliveryPlace DropPlace { get; set; }
            public RealmDeliveryPlace PickPlace { get; set; }
            public RealmTask OriginTask { get; set; }

            /// <summary>
            /// Throws at the first missing member, in the order listed.
            /// </summary>
            internal void CheckNulls()
            {
                if (RouteID == null)
                    throw new ArgumentNullException("RouteID required.");
                if (DropVisitID == null)
                    throw new ArgumentNullException("DropVisitID required.");
                if (PickVisitID == null)
                    throw new ArgumentNullException("PickVisitID required.");
                if (DropVisit == null)
                    throw new ArgumentNullException("DropVisit required.");
                if (PickVisit == null)
                    throw new ArgumentNullException("PickVisit required.");
                if (Customer == null)
                    throw new ArgumentNullException("Customer required.");
                if (Cargo == null)
                    throw new ArgumentNullException("Cargo required.");
                if (Amount == null)
                    throw new ArgumentNullException("Amount required.");
                if (Unit == null)
                    throw new ArgumentNullException("Unit required.");
            }
        }

        /// <summary>
        /// Input for AddOrderToRoute. Either Customer or ProvisionalCustomer is enough, and
        /// OrderRowDetails is optional.
        /// </summary>
        public class CreateNewOrderToRouteParams
        {
            public long? RouteID { get; set; }
            public RealmCustomer Customer { get; set; }
            public RealmProvisionalCustomer ProvisionalCustomer { get; set; }
            public RealmCargo Cargo { get; set; }
            public double? Amount { get; set; }
            public RealmUnit Unit { get; set; }
            public RealmPlace DeparturePlace { get; set; }
            public RealmPlace DestinationPlace { get; set; }
            public string OrderRowDetails { get; set; }

            internal void CheckNulls()
            {
                if (RouteID == null)
                    throw new ArgumentNullException("RouteID required.");
                // Only both missing is rejected. When both are given, the order gets both.
                if (Customer == null && ProvisionalCustomer == null)
                    throw new ArgumentNullException("Customer required.");
                if (Cargo == null)
                    throw new ArgumentNullException("Cargo required.");
                if (Amount == null)
                    throw new ArgumentNullException("Amount required.");
                if (Unit == null)
                    throw new ArgumentNullException("Unit required.");
                if (DeparturePlace == null)
                    throw new ArgumentNullException("DeparturePlace required.");
                if (DestinationPlace == null)
                    throw new ArgumentNullException("DestinationPlace required.");
            }
        }

        /// <summary>
        /// Shared input for CreateOpenOrderAsync, CopyOpenOrderAsync, MarkDone, CreateOrderRow,
        /// ModifyOrderRow and CreateVisitAndTaskPairs. It has no validation of its own, so each
        /// caller checks what it needs. The name fields, when set, override the names of the
        /// places.
        /// </summary>
        public class CreateVisitPairAndTaskPairParams
        {
            public long? RouteID { get; set; }
            public long? OrderRowToBeModifiedID { get; set; }
            public RealmPlace DeparturePlace { get; set; }
            public string DeparturePlaceName { get; set; }
            public RealmPlace DestinationPlace { get; set; }
            public string DestinationPlaceName { get; set; }
            public RealmCargo Cargo { get; set; }
            public string BillingName { get; set; }
            public long? UnitIdPlanned { get; set; }
            public long? UnitIdOrdered { get; set; }
            public RealmUnit UnitPlanned { get; set; }
            public RealmUnit UnitOrdered { get; set; }
            public string LoaderIdent { get; set; }
            /// <summary>
            /// The amount setters are internal, so only code in this assembly can fill them.
            /// </summary>
            public double? PlannedAmountPlanned { get; internal set; }
            public double? RealAmountPlanned { get; internal set; }
            public double? PlannedAmountOrdered { get; internal set; }
            public double? RealAmountOrdered { get; internal set; }
            public DateTime? LoadBegin { get; set; }
            public DateTime? LoadEnd { get; set; }
            public DateTime? UnloadBegin { get; set; }
            public DateTime? UnloadEnd { get; set; }
            public string Littera { get; set; }
            public double? Kilometers { get; set; }
            public IList<RealmAdditionalInfo> AdditionalInfos { get; set; }
            public string WeighingIdentifier { get; set; }
            public bool CreateLoadingRequest { get; set; }
            public RealmHazardousMaterial HazardousMaterial { get; set; }
            public RealmCustomerAcknowledgement LoadAcknowledgement { get; set; }
            public RealmCustomerAcknowledgement UnloadAcknowledgement { get; set; }
        }

        /// <summary>
        /// The two new visits and the task pair linking their tasks, as returned by
        /// CreateVisitAndTaskPairs.
        /// </summary>
        public class CreateVisitPairAndTaskPairResult
        {
            public RealmVisit DepartureVisit { get; set; }
            public RealmVisit DestinationVisit { get; set; }
            public RealmTaskPair TaskPair { get; set; }
        }

        /// <summary>
        /// A process-wide counter that is neither persisted nor locked. It restarts at 0 each
        /// launch, so names can repeat after a restart on the same day.
        /// </summary>
        private static int routeNumber = 0;
        /// <summary>
        /// Joins the vehicle identification, today's local date as dd.MM.yy and the counter. For
        /// example, vehicle ABC-1 gives "ABC-1-" plus the date plus "-0", then "-1" on the next
        /// call.
        /// </summary>
        public static string GenerateRouteName()
        {
            return $"{LoginManager.GetVehicleIdent()}-{DateTime.Now:dd.MM.yy}-{routeNumber++}";
        }

        /// <summary>
        /// Builds a new route with one open, user-created order, one order row, two visits and a
        /// task pair, all with temporary ids. It writes the route and then starts it locally
        /// without an immediate send. The in-memory route is returned whether or not the write
        /// succeeded.
        /// </summary>
        public static async Task<RealmRoute> CreateOpenOrderAsync(
            RealmCustomer customer,
            RealmProvisionalCustomer provisionalCustomer,
            RealmParty consignor,
            RealmParty consignee,
            CreateVisitPairAndTaskPairParams createParams,
            string customerReference,
            string routeName = null)
        {
            // Ids are derived by arithmetic, not by NextTemporaryId. With latest -5000: route
            // -5001, order -5002, row -5003, and latest is set to -5004. CreateVisitAndTaskPairs
            // then uses -5004 and -5005 for the visits, -5006 and -5007 for the tasks, and leaves
            // latest at -5007.
            long temporaryId = (long)R2MSApp.LatestTemporaryId;
            var routeId = temporaryId - 1;
            var orderId = routeId - 1;
            var orderRowId = orderId - 1;
            LatestTemporaryId = orderRowId - 1;

            if (customer != null)
            {
                // monthsToLookBack mustn't be 0 in order to get Residence by customer.Id as the main criteria.
                // This queried Residence shouldn't be present at first only time customer.Id is unique.
                int monthsToLookBack = 1;
                RealmResidence residence = Db.GetResidenceByCustomer(customer, monthsToLookBack, true);
                customer = Db.ReloadIfUnManaged(customer, customer.Id, residence);
            }
            if (createParams.Cargo != null)
            {
                // Cargo and planned unit are passed through Db.ReloadIfUnManaged with their ids
                // before being attached to the new route.
                createParams.Cargo = Db.ReloadIfUnManaged(createParams.Cargo, createParams.Cargo.Id);
            }
            if (createParams.UnitPlanned != null)
            {
                createParams.UnitPlanned = Db.ReloadIfUnManaged(createParams.UnitPlanned, createParams.UnitPlanned.Id);
            }


            // The route is passed as null, so createParams.CreateLoadingRequest must be false
            // here, because CreateLoadingRequest reads route.Orders.
            var createResult = CreateVisitAndTaskPairs(true, null, orderRowId, createParams);

            var newRoute = new RealmRoute {Id = routeId};

            newRoute.RouteName = routeName ?? GenerateRouteName();

            var orders = newRoute.Orders;

            var orderRow = new RealmOrderRow
            {
                Id = orderRowId,
                CargoId = createParams.Cargo?.Id,
                BillingName = createParams.BillingName,
                HazardousMaterial = createParams.HazardousMaterial
            };

            // A provisional customer wins. The regular customer is then dropped from the order
            // and, further down, from the route's Customers.
            var order = new RealmOrder
            {
                Id = orderId,
                Open = true,
                UserCreated = true,
                // Use no customer if provisional customer is given
                Customer = provisionalCustomer != null ? null : customer,
                ProvisionalCustomer = provisionalCustomer,
                CustomerId = provisionalCustomer != null ? null : customer?.Id,
                CustomerReference = customerReference,
                Consignor = consignor,
                Consignee = consignee
            };

            order.OrderRows.Add(orderRow);
            orders.Add(order);
            newRoute.Visits.Add(createResult.DepartureVisit);
            newRoute.Visits.Add(createResult.DestinationVisit);
            newRoute.TaskPairs.Add(createResult.TaskPair);

            // The unit is added only when it has an id. The cargo is added whenever it is present.
            if (createParams.UnitPlanned?.Id != null)
            {
                newRoute.Units.Add(createParams.UnitPlanned);
            }

            if (createParams.Cargo != null)
            {
                newRoute.Cargos.Add(createParams.Cargo);
            }

            if (provisionalCustomer == null && customer != null)
            {
                newRoute.Customers.Add(customer);
            }

            // The start only happens after a successful write. With sendImmediately false, the
            // start stays flagged for the synchronization task, and RouteStarted then navigates to
            // the new route.
            var result = Db.WriteRouteToDatabase(newRoute, out bool errorOccurred, out bool remembered);
            MainActivity?.UpdateSyncStatus();
            if (result)
            {
                await Instance.StartRouteAsync(newRoute, false);
                EventDispatcher.FireEvent(Instance, new RouteStateChangedEventInfo
                {
                    RouteId = newRoute.Id,
                    NewState = RouteStateChangedEventInfo.RouteState.RouteStarted
                });
            }

            return newRoute;
        }

        /// <summary>
        /// Copies the chosen rows of an open-order route into a new open-order route. It writes the
        /// route, starts it and, when the backend is idle, sends it. It then opens the new route
        /// from the database in the open-order view.
        /// </summary>
        public static async Task CopyOpenOrderAsync(RealmRoute oldRoute, IEnumerable<TaskPairGroup> rowsToCopy)
        {
            // Ids come from NextTemporaryId. With latest -5000: route -5001, order -5002, first
            // row -5003. The first row's visits get -5004 and -5005 and its tasks -5006 and -5007.
            // The next row is -5008, and the last draw of the loop advances the counter once more.
            var routeId = (long)R2MSApp.NextTemporaryId;
            var orderId = (long)R2MSApp.NextTemporaryId;
            var orderRowId = (long)R2MSApp.NextTemporaryId;
            var firstOrder = oldRoute.Orders.FirstOrDefault();
            RealmCustomer customer = null;
            if (firstOrder?.Customer != null)
            {
                // The reloaded customer is used only for the route's Customers list. The order
                // below keeps the first order's own customer object.
                customer = Db.ReloadIfUnManaged(firstOrder?.Customer, firstOrder?.Customer.Id);
            }

            var newRoute = new RealmRoute
            {
                Id = routeId,
                RouteName = GenerateRouteName()
            };

            newRoute.Orders.Add(new RealmOrder
            {
                Id = orderId,
                Open = true,
                UserCreated = true,
                ProvisionalCustomer = firstOrder?.ProvisionalCustomer,
                Customer = firstOrder?.Customer,
                CustomerId = firstOrder?.CustomerId,
                CustomerReference = firstOrder?.CustomerReference ?? ""
            });
            // Places are rebuilt from the fields of the old visits, and amounts are taken from the
            // pickup task. Real amounts, loader, littera and acknowledgements are not carried
            // over, so a copy starts with planned values only.
            foreach (var r in rowsToCopy)
            {
                CreateVisitPairAndTaskPairParams createParams = new CreateVisitPairAndTaskPairParams
                {
                    DeparturePlace = new RealmPlace
                    {
                        Id = r.DepartureVisit.PlaceId,
                        Name = r.DepartureVisit.PlaceName,
                        Address = r.DepartureVisit.Address,
                        PostalCode = r.DepartureVisit.PostalCode,
                        Town = r.DepartureVisit.Town,
                        Latitude = r.DepartureVisit.Latitude,
                        Longitude = r.DepartureVisit.Longitude,
                        AllowLoadingRequest=r.DepartureVisit.AllowLoadingRequest,
                        RequireLoader=r.DepartureVisit.RequireLoader
                    },
                    DestinationPlace = new RealmPlace
                    {
                        Id = r.DestinationVisit.PlaceId,
                        Name = r.DestinationVisit.PlaceName,
                        Address = r.DestinationVisit.Address,
                        PostalCode = r.DestinationVisit.PostalCode,
                        Town = r.DestinationVisit.Town,
                        Latitude = r.DestinationVisit.Latitude,
                        Longitude = r.DestinationVisit.Longitude,
                        AllowLoadingRequest = r.DestinationVisit.AllowLoadingRequest,
                        RequireLoader = r.DestinationVisit.RequireLoader
                    },
                    Cargo = r.OrderRow.Cargo,
                    UnitPlanned = r.PickupTask.AmountsPlanned?.Unit,
                    UnitOrdered = r.PickupTask.AmountsOrdered?.Unit,
                    PlannedAmountOrdered = r.PickupTask.AmountsOrdered?.PlannedAmount,
                    PlannedAmountPlanned = r.PickupTask.AmountsPlanned?.PlannedAmount,
                };
                if (createParams.Cargo != null)
                {
                    createParams.Cargo = Db.ReloadIfUnManaged(createParams.Cargo, createParams.Cargo.Id);
                }
                if (createParams.UnitPlanned != null)
                {
                    createParams.UnitPlanned = Db.ReloadIfUnManaged(createParams.UnitPlanned, createParams.UnitPlanned.Id);
                }
                // Always a new order row. Visit and task ids are offsets of orderRowId, and latest
                // moves to the delivery task id, so the NextTemporaryId below continues past them.
                var createResult = CreateVisitAndTaskPairs(true, null, orderRowId, createParams);

                // A copied row without cargo gets no cargo id.
                newRoute.Orders.First().OrderRows.Add(new RealmOrderRow
                {
                    Id = orderRowId,
                    CargoId = createParams.Cargo?.Id,
                    BillingName = createParams.BillingName,
                });

                newRoute.Visits.Add(createResult.DepartureVisit);
                newRoute.Visits.Add(createResult.DestinationVisit);
                newRoute.TaskPairs.Add(createResult.TaskPair);
                // Several rows may share a cargo or unit, so each is added to the route only once
                // per id.
                if (createParams.Cargo?.Id != null && !newRoute.Cargos.Any(c => c.Id == createParams.Cargo.Id))
                {
                    newRoute.Cargos.Add(createParams.Cargo);
                }

                if (createParams.UnitPlanned?.Id != null && !newRoute.Units.Any(u => u.Id == createParams.UnitPlanned?.Id))
                {
                    newRoute.Units.Add(createParams.UnitPlanned);
                }

                orderRowId = (long)R2MSApp.NextTemporaryId;
            }

            if (customer != null)
            {
                newRoute.Customers.Add(customer);
            }

            var result = Db.WriteRouteToDatabase(newRoute, out bool errorOccurred, out bool remembered);
            MainActivity?.UpdateSyncStatus();
            if (result)
            {
                await Instance.StartRouteAsync(newRoute, false);
                if (!Backend.IsBusy)
                {
                    try
                    {
                        // newRoute is replaced by what SendNewRouteAsync returns. The event and
                        // the reload below then use that object's Id. Send failures are ignored,
                        // leaving the route for later synchronization.
                        newRoute = await Backend.SendNewRouteAsync(newRoute);
                        MainActivity?.UpdateSyncStatus();
                    }
                    catch (Exception) { }
                }
                EventDispatcher.FireEvent(Instance, new RouteStateChangedEventInfo
                {
                    RouteId = newRoute.Id,
                    NewState = RouteStateChangedEventInfo.RouteState.RouteStarted
                });
            }

            // Open that new route with new OpenOrderFrag
            var newRouteFromDB = Db.GetRouteAsMemoryClone((long)newRoute.Id);
            var openOrderCreateFrag = new OpenOrderTaskPairGroupsFragment(newRouteFromDB);
            MainActivity.ShowFragment(openOrderCreateFrag);
        }

        /// <summary>
        /// Records a task as done from the edit form. It maps temporary route and task ids to
        /// backend ids, then either replaces the task pair through ReplaceTask or edits it in
        /// place. In-place edits set amounts, units, times, places and hazardous material. It
        /// returns whether the visits and order row were stored.
        /// </summary>
        public static bool MarkDone(long? taskId, CreateVisitPairAndTaskPairParams tParams)
        {
            if (taskId == null)
            {
                throw new NullReferenceException("taskId is missing");
            }

            if (tParams.RouteID == null)
            {
                throw new NullReferenceException("RouteID is missing");
            }

            var idManager = IDUpdateMngr.GetIDUpdateMngr();
            long? routeId = tParams.RouteID;
            if (routeId < 0)
            {
                routeId = idManager.GetNewID(routeId) ?? routeId;
            }
            var route = Db.GetRouteAsMemoryClone((long)routeId);
            if (taskId < 0)
            {
                taskId = idManager.GetNewID(taskId) ?? taskId;
            }
            // If no task has this id, task is null and the next line throws
            // NullReferenceException.
            var task = route.Visits.SelectMany(v => v.Tasks).FirstOrDefault(t => t.Id == taskId);
            var visit = task.Parent;

            // Edits that change cargo, unit or places on an order row that other tasks also use
            // become a new pair rather than an in-place change.
            if (ShouldReplaceTask(task, tParams))
            {
                return ReplaceTask(route, task.Pickup, task.Drop, tParams);
            }

            // The task's own visit is always stored. The pair's visit is added when it changed
            // (unloading) or always (loading).
            var visitsWithDataChange = new List<RealmVisit>
            {
                visit
            };
            // Arrival, start, departure and end dates are unified since "Done here" has been tapped.
            bool hazardousMaterialSigned = false;
            var orderRow = route.Orders.SelectMany(o => o.OrderRows).FirstOrDefault(or => or.Id == task.OrderRowId);
            // Signing is checked only when the form carries hazardous material. A signed row keeps
            // its hazardous material further down.
            if (tParams.HazardousMaterial != null)
            {
                hazardousMaterialSigned = Utils.IsHazardousMaterialSigned(route, orderRow);
            }
            // Coordinates come from CurrentLocation. Without a fix they are null and replace any
            // stored arrival and departure coordinates.
            var latitude = Instance.CurrentLocation?.Latitude;
            var longitude = Instance.CurrentLocation?.Longitude;
            visit.NotSynchronizedWithBackend = true;
            visit.ArrivedWgs84Latitude = latitude;
            visit.ArrivedWgs84Longitude = longitude;
            visit.DepartedWgs84Latitude = latitude;
            visit.DepartedWgs84Longitude = longitude;

            // Missing amount objects are created with the ordered unit's id. AmountsPlanned also
            // starts with UnitOrdered's id, and the planned-unit check below may then replace it.
            if (task.AmountsOrdered == null)
            {
                task.AmountsOrdered = new RealmAmounts { UnitId = tParams.UnitOrdered?.Id };
            }
            // Both real amounts take RealAmountOrdered. Planned amounts change only when the form
            // supplies them, so a null keeps the old value.
            task.AmountsOrdered.RealAmount = tParams.RealAmountOrdered;
            if (tParams.PlannedAmountOrdered != null)
            {
                task.AmountsOrdered.PlannedAmount = tParams.PlannedAmountOrdered;
            }
            if (task.AmountsPlanned == null)
            {
                task.AmountsPlanned = new RealmAmounts { UnitId = tParams.UnitOrdered?.Id };
            }
            task.AmountsPlanned.RealAmount = tParams.RealAmountOrdered;
            if (tParams.PlannedAmountPlanned != null)
            {
                task.AmountsPlanned.PlannedAmount = tParams.PlannedAmountPlanned;
            }

            // A unit is replaced only when the form gives a non-null id that differs from the
            // current one.
            if (task.AmountsOrdered?.UnitId != tParams.UnitIdOrdered && tParams.UnitIdOrdered != null)
            {
                task.AmountsOrdered.UnitId = tParams.UnitIdOrdered;
            }

            // A unit change on the paired task also flags the pair's visit, so it gets stored and
            // sent.
            if (task.Pair.AmountsOrdered != null
                && task.Pair.AmountsOrdered?.UnitId != tParams.UnitIdOrdered
                && tParams.UnitIdOrdered != null
            )
            {
                task.Pair.AmountsOrdered.UnitId = tParams.UnitIdOrdered;
                task.Pair.Visit.NotSynchronizedWithBackend = true;
            }

            if (task.AmountsPlanned.UnitId != tParams.UnitIdPlanned && tParams.UnitIdPlanned != null)
            {
                task.AmountsPlanned.UnitId = tParams.UnitIdPlanned;
            }

            if (task.Pair?.AmountsPlanned != null
                && task.Pair?.AmountsPlanned.UnitId != tParams.UnitIdPlanned
                && tParams.UnitIdPlanned != null
            )
            {
                task.Pair.AmountsPlanned.UnitId = tParams.UnitIdPlanned;
                task.Pair.Visit.NotSynchronizedWithBackend = true;
            }

            // For unloading, visit is the destination visit. Arrival equals start from
            // UnloadBegin, and completion equals departure from UnloadEnd. The littera goes to the
            // paired pickup task.
            if (task.TaskType == TaskType.Unloading)
            {
                task.Km = tParams.Kilometers;
                task.SetTaskAdditionalInfos(tParams.AdditionalInfos);
                visit.ArrivedDT = Utils.DateTimeToString(tParams.UnloadBegin);
                visit.StartedDT = visit.ArrivedDT;
                visit.CompletedDT = Utils.DateTimeToString(tParams.UnloadEnd);
                visit.DepartedDT = visit.CompletedDT;
                if (task.Pair.CustomerReference != tParams.Littera)
                {
                    task.Pair.CustomerReference = tParams.Littera;
                    task.Pair.Visit.NotSynchronizedWithBackend = true;
                }
                if (tParams.UnloadAcknowledgement != null)
                {
                    visit.CustomerAcknowledgements.Add(tParams.UnloadAcknowledgement);
                }

                if (!Utils.Compare(visit, tParams.DestinationPlace))
                {
                    SetPlaceToVisit(visit, tParams.DestinationPlace, tParams.DestinationPlaceName);
                    SetDeliveryPlaceToOrderRow(orderRow, tParams.DestinationPlace, tParams.DestinationPlaceName);
                }
                if (!Utils.Compare(task.Pair.Visit, tParams.DeparturePlace))
                {
                    SetPlaceToVisit(task.Pair.Visit, tParams.DeparturePlace, tParams.DeparturePlaceName);
                    task.Pair.Visit.NotSynchronizedWithBackend = true;
                    SetPickupPlaceToOrderRow(orderRow, tParams.DeparturePlace, tParams.DeparturePlaceName);
                }

                // The pickup visit is stored only when one of the steps above flagged it.
                if (task.Pair.Visit.NotSynchronizedWithBackend)
                {
                    visitsWithDataChange.Add(task.Pair.Visit);
                }
            }
            else
            {
                // For any other task type the pickup side is filled from the load fields. Unload
                // times reach the pair's visit only when given, so null keeps the old ones.
                task.LoaderIdent = tParams.LoaderIdent;
                task.CustomerReference = tParams.Littera;
                task.WeighingIdentifier = tParams.WeighingIdentifier;
                visit.ArrivedDT = Utils.DateTimeToString(tParams.LoadBegin);
                visit.StartedDT = visit.ArrivedDT;
                visit.CompletedDT = Utils.DateTimeToString(tParams.LoadEnd);
                visit.DepartedDT = visit.CompletedDT;
                if (tParams.UnloadBegin != null)
                {
                    task.Pair.Visit.ArrivedDT = Utils.DateTimeToString(tParams.UnloadBegin);
                    task.Pair.Visit.StartedDT = task.Pair.Visit.ArrivedDT;
                }
                if (tParams.UnloadEnd != null)
                {
                    task.Pair.Visit.CompletedDT = Utils.DateTimeToString(tParams.UnloadEnd);
                    task.Pair.Visit.DepartedDT = task.Pair.Visit.CompletedDT;
                }
                task.Pair.SetTaskAdditionalInfos(tParams.AdditionalInfos);
                task.Pair.Km = tParams.Kilometers;
                if (tParams.CreateLoadingRequest)
                {
                    // A loading request needs a cargo id and a departure place id, or
                    // CreateLoadingRequest throws.
                    task.LoadingRequest = CreateLoadingRequest(route, (long)task.Id, tParams);
                }

                if (!Utils.Compare(task.Pair.Visit, tParams.DeparturePlace))
                {
                    SetPlaceToVisit(visit, tParams.DeparturePlace, tParams.DeparturePlaceName);
                    SetPickupPlaceToOrderRow(orderRow, tParams.DeparturePlace, tParams.DeparturePlaceName);
                }
                if (!Utils.Compare(visit, tParams.DestinationPlace))
                {
                    SetPlaceToVisit(task.Pair.Visit, tParams.DestinationPlace, tParams.DestinationPlaceName);
                    SetDeliveryPlaceToOrderRow(orderRow, tParams.DestinationPlace, tParams.DestinationPlaceName);
                }
                // On this path the pair's visit is always flagged and stored.
                task.Pair.Visit.NotSynchronizedWithBackend = true;
                visitsWithDataChange.Add(task.Pair.Visit);
                if (tParams.LoadAcknowledgement != null)
                {
                    visit.CustomerAcknowledgements.Add(tParams.LoadAcknowledgement);
                }
            }

            if (orderRow != null)
            {
                if (!hazardousMaterialSigned)
                {
                    orderRow.HazardousMaterial = tParams.HazardousMaterial;
                }
                // Cargo id and object are set together, so they do not disagree. A form without
                // cargo clears both.
                if (orderRow.CargoId != tParams.Cargo?.Id)
                {
                    orderRow.CargoId = tParams.Cargo?.Id;
                    orderRow.Cargo = tParams.Cargo;
                }
            }

            // Only on a successful store are old id mappings cleared and the route reloaded into
            // the cache. On failure the cache is left as it was.
            if (Db.StoreVisitsAndOrderRow(visitsWithDataChange, orderRow))
            {
                idManager.ClearOldMappings();

                route = Db.GetRouteAsMemoryClone((long)visit.Route.Id);
                SetRouteUpdatedFromDatabase(route);
                MainActivity?.UpdateSyncStatus();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the edit changes something identifying and the order row also has
        /// tasks outside this pair. For example, a row with pairs (t1, t2) and (t3, t4) edited at
        /// t1 with new cargo gives true. With only (t1, t2), the row is edited in place.
        /// </summary>
        private static bool ShouldReplaceTask(RealmTask task, CreateVisitPairAndTaskPairParams createParams)
        {
            RealmTask pickupTask = task.Pickup;
            RealmVisit pickupVisit = pickupTask.Visit;
            RealmTask deliveryTask = task.Drop;
            RealmVisit deliveryVisit = deliveryTask.Visit;
            RealmOrderRow orderRow = pickupTask.OrderRow;

            // && binds tighter than ||, so the unit clause counts only when the pickup task has an
            // ordered unit and its id differs.
            bool someOfPropertiesAreDifferent =
                orderRow.Cargo?.Id != createParams.Cargo?.Id ||
                pickupTask.AmountsOrdered?.Unit != null && pickupTask.AmountsOrdered?.Unit.Id != createParams.UnitIdOrdered ||
                !Utils.Compare(pickupVisit, createParams.DeparturePlace) ||
                !Utils.Compare(deliveryVisit, createParams.DestinationPlace);

            // Looks for other tasks on the pickup visit's route with the same order row id,
            // excluding this pickup and its delivery.
            bool taskIsPartOfMultipleRoutes = pickupVisit.Route
                .Visits
                .SelectMany(v => v.Tasks)
                .Any(t => t.OrderRowId == orderRow.Id &&
                    t.Id != pickupTask.Id && t.Id != deliveryTask.Id);

            return someOfPropertiesAreDifferent && taskIsPartOfMultipleRoutes;
        }

        /// <summary>
        /// Supersedes a pickup and delivery pair with a new order row and a new visit and task pair
        /// on the same route. It marks the old tasks as replaced, zeroes or nulls their real
        /// amounts, and stores both the new objects and the old visits.
        /// </summary>
        private static bool ReplaceTask(RealmRoute route, RealmTask pickupTask, RealmTask deliveryTask, CreateVisitPairAndTaskPairParams createParams)
        {
            // With latest -5000: new row -5001, visits -5002 and -5003, tasks -5004 and -5005, and
            // latest ends at -5005.
            long newOrderRowId = (long)NextTemporaryId;
            var idManager = IDUpdateMngr.GetIDUpdateMngr();
            var orderRow = new RealmOrderRow
            {
                Id = newOrderRowId,
                OrderId = route.Orders.First().Id,
                CargoId = createParams.Cargo.Id,
                BillingName = createParams.BillingName,
                HazardousMaterial = createParams.HazardousMaterial
            };
            var createResult = CreateVisitAndTaskPairs(true, route, newOrderRowId, createParams);

            pickupTask.ReplacedWith = createResult.DepartureVisit.Tasks.First().Id;
            if (pickupTask.AmountsOrdered != null)
            {
                // Pickup real amounts become 0 and delivery real amounts become null, so the
                // replaced pair no longer carries a quantity.
                pickupTask.AmountsOrdered.RealAmount = 0;
            }
            if (pickupTask.AmountsPlanned != null)
            {
                pickupTask.AmountsPlanned.RealAmount = 0;
            }

            deliveryTask.ReplacedWith = createResult.DestinationVisit.Tasks.First().Id;
            if (deliveryTask.AmountsOrdered != null)
            {
                deliveryTask.AmountsOrdered.RealAmount = null;
            }
            if (deliveryTask.AmountsPlanned != null)
            {
                deliveryTask.AmountsPlanned.RealAmount = null;
            }

            // Only the new departure visit inherits the old pickup visit's start and completion
            // times, and only those the form left empty. The destination keeps the times derived
            // from the form.
            if (createResult.DepartureVisit.StartedDT == null && pickupTask.Visit.StartedDT != null)
            {
                createResult.DepartureVisit.StartedDT = pickupTask.Visit.StartedDT;
                createResult.DepartureVisit.ArrivedDT = createResult.DepartureVisit.StartedDT;
            }
            if (createResult.DepartureVisit.CompletedDT == null && pickupTask.Visit.CompletedDT != null)
            {
                createResult.DepartureVisit.CompletedDT = pickupTask.Visit.CompletedDT;
                createResult.DepartureVisit.DepartedDT = createResult.DepartureVisit.CompletedDT;
            }

            pickupTask.NotSynchronizedWithBackend = true;
            deliveryTask.NotSynchronizedWithBackend = true;


            route.Orders.First().OrderRows.Add(orderRow);

            RealmVisit[] visitsWithDataChange = new RealmVisit[] {
                pickupTask.Visit,
                deliveryTask.Visit
            };
            // StoreNewTasks hands back the stored route through out. The && short-circuits, so the
            // old visits are not stored when the new tasks failed.
            if (Db.StoreNewTasks(
                (long)route.Id,
                out route,
                createResult.DepartureVisit,
                createResult.DestinationVisit,
                null,
                null,
                createResult.TaskPair,
                orderRow,
                createParams.Cargo,
                DataSource.GetUnit(createParams.UnitIdOrdered)
            ) && Db.StoreVisitsAndOrderRow(visitsWithDataChange, null))
            {
                idManager.ClearOldMappings();

                route = Db.GetRouteAsMemoryClone((long)route.Id);
                SetRouteUpdatedFromDatabase(route);
                MainActivity?.UpdateSyncStatus();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks for confirmation. On yes, it flags the cancel, refreshes the cache
        /// (GetRoutesInMemory hides the route from then on) and runs synchronization at once. It
        /// returns whether the driver confirmed, not whether the backend accepted.
        /// </summary>
        public static async Task<bool> CancelRoute(RealmRoute route)
        {
            var answer = await MessageDialog.ShowYesNoAsync(
                    MainActivity,
                    null,
                    "Haluatko varmasti poistaa tilauksen?",
                    Resource.String.messageDialogDeleteOrder_title,
                    Resource.String.no
                );


            if (answer)
            {
                Db.SetNeedToSendRouteCancel((long)route.Id, true);
                var updatedRoute = Db.GetRouteAsMemoryClone((long)route.Id);
                SetRouteUpdatedFromDatabase(updatedRoute);
                await TaskScheduler.RunTaskImmediatelyAsync(TaskScheduler.TaskID.SynchronizationWithBackendTask);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a departure visit with a pickup task, a destination visit with a delivery task,
        /// and the pair linking them, all with fresh temporary ids. Nothing is stored here. Callers
        /// add or store the result.
        /// </summary>
        private static CreateVisitPairAndTaskPairResult CreateVisitAndTaskPairs(bool orderRowIsNew, RealmRoute route, long orderRowId, CreateVisitPairAndTaskPairParams createParams)
        {
            long departureVisitId = long.MinValue;
            long destinationVisitId = long.MinValue;
            long pickupTaskId = long.MinValue;
            long deliveryTaskId = long.MinValue;

            // Use negative IDs when modifying existing order row
            if (orderRowIsNew)
            {
                // For a new row, the four ids sit just below the row's own id. For example, row
                // -5003 gives visits -5004 and -5005 and tasks -5006 and -5007.
                departureVisitId = orderRowId - 1;
                destinationVisitId = orderRowId - 2;
                pickupTaskId = orderRowId - 3;
                deliveryTaskId = orderRowId - 4;
            }
            else
            {
                // For an existing row the ids come from the counter instead. For example, latest
                // -6000 gives visits -6001 and -6002 and tasks -6003 and -6004, and the new tasks
                // point at the row's backend id when one is known.
                var temporaryId = LatestTemporaryId;
                departureVisitId = (long)temporaryId - 1;
                destinationVisitId = (long)temporaryId - 2;
                pickupTaskId = (long)temporaryId - 3;
                deliveryTaskId = (long)temporaryId - 4;
                if (orderRowId < 0)
                {
                    // If orderRowId is negative find a backend ID for it, to correctly match existing rows to
                    // already created orders
                    long? orderRowIdNew = IDUpdateMngr.GetIDUpdateMngr().GetNewID(orderRowId);
                    orderRowId = orderRowIdNew ?? orderRowId;
                    // Only a row given by a temporary id is checked against the route. A positive
                    // id is used without that check.
                    if (!route.Orders.SelectMany(o => o.OrderRows).Any(or => or.Id == orderRowId))
                    {
                        throw new ArgumentException(string.Format("OrderRow: {0} not found from route", orderRowId));
                    }
                }
            }
            
            // Count next temporary id right away
            LatestTemporaryId = deliveryTaskId;

            // Both visits record the current location as arrival and departure coordinates, or
            // null without a fix.
            var latitude = Instance.CurrentLocation?.Latitude;
            var longitude = Instance.CurrentLocation?.Longitude;

            // Loader, littera and weighing identifier go only on the pickup task. Kilometres and
            // additional infos go only on the delivery task.
            var pickupTask = new RealmTask
            {
                Id = pickupTaskId,
                Subtype = "PICKUP",
                OrderRowId = orderRowId,
                LoaderIdent = createParams.LoaderIdent,
                CustomerReference = createParams.Littera,
                WeighingIdentifier = createParams.WeighingIdentifier,
            };
            if (createParams.CreateLoadingRequest)
            {
                pickupTask.LoadingRequest = CreateLoadingRequest(
                    route, pickupTaskId, createParams
                );
            }
            
            // Amount objects are created only when the unit has an id. The pickup and delivery
            // tasks get identical values.
            if (createParams.UnitPlanned?.Id != null)
            {
                pickupTask.AmountsPlanned = new RealmAmounts
                {
                    PlannedAmount = createParams.PlannedAmountPlanned,
                    RealAmount = createParams.RealAmountPlanned,
                    UnitId = createParams.UnitPlanned.Id
                };
            }

            if (createParams.UnitOrdered?.Id != null)
            {
                pickupTask.AmountsOrdered = new RealmAmounts
                {
                    PlannedAmount = createParams.PlannedAmountOrdered,
                    RealAmount = createParams.RealAmountOrdered,
                    UnitId = createParams.UnitOrdered.Id
                };
            }

            // Arrival equals start from LoadBegin, and completion equals departure from LoadEnd.
            // The place name field overrides the place's own name. Missing places give false for
            // the loading-request and loader flags.
            var departure = new RealmVisit
            {
                Id = departureVisitId,
                PlaceId = createParams.DeparturePlace?.Id,
                PlaceName = createParams.DeparturePlaceName ?? createParams.DeparturePlace?.Name,
                Address = createParams.DeparturePlace?.Address,
                PostalCode = createParams.DeparturePlace?.PostalCode,
                Town = createParams.DeparturePlace?.Town,
                Latitude = createParams.DeparturePlace?.Latitude,
                Longitude = createParams.DeparturePlace?.Longitude,
                ArrivedDT = Utils.DateTimeToString(createParams.LoadBegin),
                StartedDT = Utils.DateTimeToString(createParams.LoadBegin),
                ArrivedWgs84Latitude = latitude,
                ArrivedWgs84Longitude = longitude,
                CompletedDT = Utils.DateTimeToString(createParams.LoadEnd),
                DepartedDT = Utils.DateTimeToString(createParams.LoadEnd),
                DepartedWgs84Latitude = latitude,
                DepartedWgs84Longitude = longitude,
                AllowLoadingRequest = createParams.DeparturePlace?.AllowLoadingRequest ?? false,
                RequireLoader = createParams.DeparturePlace?.RequireLoader ?? false
            };

            departure.Tasks.Add(pickupTask);

            if (createParams.LoadAcknowledgement != null)
            {
                departure.CustomerAcknowledgements.Add(createParams.LoadAcknowledgement);
            }

            var deliveryTask = new RealmTask
            {
                Id = deliveryTaskId,
                Subtype = "DELIV",
                OrderRowId = orderRowId,
                Km = createParams.Kilometers,
            };
            if (createParams.UnitPlanned?.Id != null)
            {
                deliveryTask.AmountsPlanned = new RealmAmounts
                {
                    PlannedAmount = createParams.PlannedAmountPlanned,
                    RealAmount = createParams.RealAmountPlanned,
                    UnitId = createParams.UnitPlanned.Id
                };
            }
            if (createParams.UnitOrdered?.Id != null)
            {
                deliveryTask.AmountsOrdered = new RealmAmounts
                {
                    PlannedAmount = createParams.PlannedAmountOrdered,
                    RealAmount = createParams.RealAmountOrdered,
                    UnitId = createParams.UnitOrdered.Id
                };
            }
            deliveryTask.SetTaskAdditionalInfos(createParams.AdditionalInfos);

            // The same layout as the departure visit, driven by the unload times and the
            // destination place.
            var destination = new RealmVisit
            {
                Id = destinationVisitId,
                PlaceId = createParams.DestinationPlace?.Id,
                PlaceName = createParams.DestinationPlaceName ?? createParams.DestinationPlace?.Name,
                Address = createParams.DestinationPlace?.Address,
                PostalCode = createParams.DestinationPlace?.PostalCode,
                Town = createParams.DestinationPlace?.Town,
                Latitude = createParams.DestinationPlace?.Latitude,
                Longitude = createParams.DestinationPlace?.Longitude,
                ArrivedDT = Utils.DateTimeToString(createParams.UnloadBegin),
                StartedDT = Utils.DateTimeToString(createParams.UnloadBegin),
                CompletedDT = Utils.DateTimeToString(createParams.UnloadEnd),
                DepartedDT = Utils.DateTimeToString(createParams.UnloadEnd),
                ArrivedWgs84Latitude = latitude,
                ArrivedWgs84Longitude = longitude,
                DepartedWgs84Latitude = latitude,
                DepartedWgs84Longitude = longitude,
                AllowLoadingRequest = createParams.DestinationPlace?.AllowLoadingRequest ?? false,
                RequireLoader = createParams.DestinationPlace?.RequireLoader ?? false
            };

            destination.Tasks.Add(deliveryTask);

            if (createParams.UnloadAcknowledgement != null)
            {
                destination.CustomerAcknowledgements.Add(createParams.UnloadAcknowledgement);
            }

            // The pair holds only the two task ids. It links the tasks by id, not by object
            // reference.
            var taskPair = new RealmTaskPair
            {
                PickupTaskId = pickupTaskId,
                DeliveryTaskId = deliveryTaskId
            };
            return new CreateVisitPairAndTaskPairResult
            {
                DepartureVisit = departure,
                DestinationVisit = destination,
                TaskPair = taskPair
            };
        }

        /// <summary>
        /// Copies every place field, so a null place clears them all. A non-null placeName
        /// overrides the place's name. It does not flag the visit for sync, so callers do that.
        /// </summary>
        private static void SetPlaceToVisit(RealmVisit visit, RealmPlace place, string placeName)
        {
            visit.PlaceId = place?.Id;
            visit.PlaceName = placeName ?? place?.Name;
            visit.Address = place?.Address;
            visit.PostalCode = place?.PostalCode;
            visit.Town = place?.Town;
            visit.Latitude = place?.Latitude;
            visit.Longitude = place?.Longitude;
        }

        /// <summary>
        /// Creates the delivery-place holder when missing, copies the place fields and flags the
        /// holder for sync. orderRow must be non-null.
        /// </summary>
        private static void SetDeliveryPlaceToOrderRow(RealmOrderRow orderRow, RealmPlace place, string placeName)
        {
            if (orderRow.DeliveryPlace == null)
            {
                orderRow.DeliveryPlace = new RealmDeliveryPlace();
            }
            orderRow.DeliveryPlace.PlaceId = place?.Id;
            orderRow.DeliveryPlace.PlaceName = placeName ?? place?.Name;
            orderRow.DeliveryPlace.Address = place?.Address;
            orderRow.DeliveryPlace.PostalCode = place?.PostalCode;
            orderRow.DeliveryPlace.Town = place?.Town;
            orderRow.DeliveryPlace.NotSynchronizedWithBackend = true;
        }

        /// <summary>
        /// The pickup-side counterpart of SetDeliveryPlaceToOrderRow, with the same rules.
        /// </summary>
        private static void SetPickupPlaceToOrderRow(RealmOrderRow orderRow, RealmPlace place, string placeName)
        {
            if (orderRow.PickupPlace == null)
            {
                orderRow.PickupPlace = new RealmPickupPlace();
            }
            orderRow.PickupPlace.PlaceId = place?.Id;
            orderRow.PickupPlace.PlaceName = placeName ?? place?.Name;
            orderRow.PickupPlace.Address = place?.Address;
            orderRow.PickupPlace.PostalCode = place?.PostalCode;
            orderRow.PickupPlace.Town = place?.Town;
            orderRow.PickupPlace.NotSynchronizedWithBackend = true;
        }

        /// <summary>
        /// Builds a request from the form. The first unit and amount are the planned ones, the
        /// second are the ordered ones, and the loaded units repeat the requested units. The
        /// customer name prefers the provisional customer. It needs a cargo id, a departure place
        /// id and a route with at least one order.
        /// </summary>
        private static RealmLoadingRequest CreateLoadingRequest(RealmRoute route, long pickupTaskIdTemp, CreateVisitPairAndTaskPairParams createParams)
        {
            if (createParams.Cargo?.Id == null)
            {
                throw new NullReferenceException("CreateVisitPairAndTaskPairParams.Cargo.Id is null");
            }
            var order = route.Orders.FirstOrDefault();
            var request = new RealmLoadingRequest
            {
                VehicleIdent = LoginManager.GetVehicleIdent(),
                PlaceId = (long)createParams.DeparturePlace.Id,
                CargoId = (long)createParams.Cargo.Id,
                Unit1Id = createParams.UnitPlanned?.Id,
                Amount1 = createParams.PlannedAmountPlanned,
                Unit2Id = createParams.UnitOrdered?.Id,
                Amount2 = createParams.PlannedAmountOrdered,
                DeliveryAddress = createParams.DestinationPlace?.Address,
                LoadedUnit1Id = createParams.UnitPlanned?.Id,
                LoadedUnit2Id = createParams.UnitOrdered?.Id,
                CustomerName = order.ProvisionalCustomer?.Name ?? order.Customer?.Name,
                WorkSite = order.CustomerReference,
            };
            return request;
        }

        /// <summary>
        /// Marks the request cancelled and unsynced. If the database update fails, it stops without
        /// an event. Otherwise, when idle, it syncs the route's loading requests. Send failures are
        /// logged, and the event fires either way.
        /// </summary>
        public static async Task CancelLoadingRequest(RealmRoute route, RealmLoadingRequest loadingRequest)
        {
            loadingRequest.State = LoadingRequestState.CANCELED.ToString();
            loadingRequest.SynchronizedWithBackend = false;
            if (!Db.UpdateLoadingRequest(loadingRequest))
            {
                return;
            }
            MainActivity?.UpdateSyncStatus();
            try
            {
                if (!Backend.IsBusy)
                {
                    // The route is reloaded only when sending, so the request sent reflects the
                    // stored cancel.
                    route = Db.GetRouteAsMemoryClone((long)route.Id);
                    await SynchronizationWithBackendTask.SyncLoadingRequestsAsync(route);
                    MainActivity?.UpdateSyncStatus();
                }
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }
            EventDispatcher.FireEvent(Instance, new RouteUpdatedEventInfo { RouteId = route.Id });
        }

        /// <summary>
        /// Stores the drop first, then sends it when idle. Send failures are logged, and the
        /// route-updated event fires in every case.
        /// </summary>
        public static async Task Drop(RealmRoute route, RealmPlace dropPlace, IList<RealmTaskPair> taskPairs)
        {
            var drop = Db.AddDrop((long)route.Id, (long)dropPlace.Id, taskPairs);

            MainActivity?.UpdateSyncStatus();
            if (!Backend.IsBusy)
            {
                try
                {
                    await SendDrop(route.Id, drop);
                    MainActivity?.UpdateSyncStatus();
                }
                catch (Exception e)
                {
                    Utils.AutoLog(e);
                }
            }
            EventDispatcher.FireEvent(Instance, new RouteUpdatedEventInfo { RouteId = route.Id });
        }

        /// <summary>
        /// Posts the drop and turns the response into a route. The local drop is removed and the
        /// returned route merged only after the post succeeded. If the post throws, the drop stays
        /// stored.
        /// </summary>
        public static async Task SendDrop(long? routeId, RealmDrop drop)
        {
            var endpointRoute = await Backend.PostRouteDropAsync(routeId, drop.DropPlaceID, drop.TaskPairs);
            RealmRoute newRoute = ObjectMapper.EndpointRouteResponseDtoToRoute(endpointRoute);
            Db.RemoveDrop((long)routeId, drop);
            Db.StoreRouteAndMergeWithExisting(newRoute, out _, out _);
        }

        /// <summary>
        /// Adds a new order with one row and a pickup and delivery task pair between two existing
        /// visits of a route. It returns true only when the database reports success. error is set
        /// only when the route has left the cache. Any exception is logged at fatal level and gives
        /// false.
        /// </summary>
        public static bool CreateNewOrder(CreateNewOrderToVisitParams createParams, ref string error)
        {
            try
            {
                createParams.CheckNulls();

                var storeCargoTask = Db.StoreObject(createParams.Cargo);

                RealmRoute route = Db.GetRouteAsMemoryClone((long)createParams.RouteID);
                // Negative ids are gathered before any new object is added, so the list holds only
                // temporary ids that already existed in the route.
                List<long> negativeIds = UtilsReflection.GetNegativeIds(route);

                // The visits are looked up by id in the freshly loaded route, not taken from the
                // params' visit objects. An unknown id leaves null, and the Tasks access below
                // throws into the catch.
                RealmVisit dropVisit = route.Visits.FirstOrDefault(v => v.Id == createParams.DropVisitID);
                RealmVisit pickVisit = route.Visits.FirstOrDefault(v => v.Id == createParams.PickVisitID);

                // Four NextTemporaryId draws, in the order order, row, pickup, delivery. For
                // example, latest -5000 gives -5001 to -5004. These ids stay consumed even when
                // the store is refused later.
                var newOrder = new RealmOrder
                {
                    Id = NextTemporaryId,
                    Customer = createParams.Customer,
                    CustomerId = createParams.Customer.Id,
                };
                var OrderRow = new RealmOrderRow
                {
                    Id = NextTemporaryId,
                    CargoId = createParams.Cargo.Id,
                    Order = newOrder
                };
                newOrder.OrderRows.Add(OrderRow);

                // Four separate amount objects with the same unit and amount. Each serves as
                // planned and real, so the new order counts as fully delivered at creation.
                var destinationAmounts = new RealmAmounts
                {
                    UnitId = createParams.Unit.Id,
                    PlannedAmount = createParams.Amount,
                    RealAmount = createParams.Amount
                };

                var originAmounts = new RealmAmounts
                {
                    UnitId = createParams.Unit.Id,
                    PlannedAmount = createParams.Amount,
                    RealAmount = createParams.Amount
                };

                var destinationTaskPlanned = new RealmAmounts
                {
                    UnitId = createParams.Unit.Id,
                    PlannedAmount = createParams.Amount,
                    RealAmount = createParams.Amount
                };

                var originTaskPlanned = new RealmAmounts
                {
                    UnitId = createParams.Unit.Id,
                    PlannedAmount = createParams.Amount,
                    RealAmount = createParams.Amount
                };

                RealmTask pickupTask = new RealmTask
                {
                    Id = NextTemporaryId,
                    Subtype = "PICKUP",
                    OrderRow = OrderRow,
                    OrderRowId = OrderRow.Id,
                    DeliveryPlace = createParams.PickPlace,
                    AmountsOrdered = destinationAmounts,
                    AmountsPlanned = destinationTaskPlanned,
                };

                // The drop place passes through GetAutoFilled. Its Detail is cleared unless
                // IncludeDetails is set, while the pick place is used as given.
                var dropPlace = UtilsReflection.GetAutoFilled(createParams.DropPlace);
                if (!createParams.IncludeDetails)
                {
                    dropPlace.Detail = null;
                }
                RealmTask deliveryTask = new RealmTask
                {
                    Id = NextTemporaryId,
                    Subtype = "DELIV",
                    OrderRow = OrderRow,
                    OrderRowId = OrderRow.Id,
                    DeliveryPlace = dropPlace,
                    AmountsOrdered = originAmounts,
                    AmountsPlanned = originTaskPlanned,
                };

                RealmTaskPair taskPair = new RealmTaskPair
                {
                    PickupTaskId = pickupTask.Id,
                    DeliveryTaskId = deliveryTask.Id,
                    SynchronizedWithBackend = false,
                };

                route.Orders.Add(newOrder);
                route.TaskPairs.Add(taskPair);

                dropVisit.Tasks.Add(deliveryTask);
                pickVisit.Tasks.Add(pickupTask);


                // The cache is checked only after the objects are built, so a removed or cancelled
                // route still consumes ids before being refused.
                if (!RouteStillExists(createParams.RouteID))
                {
                    error = "Reitti jolle yritetään lisätä tilausta poistettu tai peruutettu";
                    return false;
                }
                // Only the out success decides the result. The method's own return value is not
                // used.
                Db.StoreNewOrdersInRoute(route, out bool success, out bool newCustomerToDb, negativeIds);
                MainActivity?.UpdateSyncStatus();

                if (!success)
                {
                    return false;
                }

                return success;
            }
            catch (Exception e)
            {
                Log(Level.FATAL, "Storing new order to the database failed. " + e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Like CreateNewOrder, but it also creates its own departure and destination visits from
        /// the given places, sets planned amounts only, and can attach free-text details to the
        /// row. After a successful store it starts a background send. It returns without waiting
        /// for that send.
        /// </summary>
        public static bool AddOrderToRoute(CreateNewOrderToRouteParams createParams, ref string error)
        {
            try
            {
                createParams.CheckNulls();

                var storeCargoTask = Db.StoreObject(createParams.Cargo);

                RealmRoute route = Db.GetRouteAsMemoryClone((long)createParams.RouteID);
                List<long> negativeIds = UtilsReflection.GetNegativeIds(route);

                // Six NextTemporaryId draws, in the order order, row, departure visit, pickup
                // task, destination visit, delivery task. For example, latest -5000 gives -5001 to
                // -5006.
                var newOrder = new RealmOrder
                {
                    Id = NextTemporaryId,
                    Customer = createParams.Customer,
                    CustomerId = createParams.Customer?.Id,
                    ProvisionalCustomer = createParams.ProvisionalCustomer
                };
                var OrderRow = new RealmOrderRow
                {
                    Id = NextTemporaryId,
                    CargoId = createParams.Cargo.Id,
                    Order = newOrder
                };
                if (!string.IsNullOrEmpty(createParams.OrderRowDetails))
                {
                    // The details become an additional info with a new random Guid.
                    OrderRow.AdditionalInfos.Add(new RealmAdditionalInfo 
                    { 
                        InfoText = createParams.OrderRowDetails,
                        Guid = System.Guid.NewGuid().ToString(),
                    });
                }
                newOrder.OrderRows.Add(OrderRow);

                


                var destinationAmounts = new RealmAmounts
                {
                    UnitId = createParams.Unit.Id,
                    PlannedAmount = createParams.Amount,
                };

                var originAmounts = new RealmAmounts
                {
                    UnitId = createParams.Unit.Id,
                    PlannedAmount = createParams.Amount,
                };

                var destinationTaskPlanned = new RealmAmounts
                {
                    UnitId = createParams.Unit.Id,
                    PlannedAmount = createParams.Amount,
                };

                var originTaskPlanned = new RealmAmounts
                {
                    UnitId = createParams.Unit.Id,
                    PlannedAmount = createParams.Amount,
                };


                RealmVisit departure = new RealmVisit
                {
                    Id = NextTemporaryId,
                    PlaceId = createParams.DeparturePlace.Id,
                    PlaceName = createParams.DeparturePlace.Name,
                    Address = createParams.DeparturePlace.Address,
                    Town = createParams.DeparturePlace.Town,
                    PostalCode = createParams.DeparturePlace.PostalCode
                };

                RealmTask pickupTask = new RealmTask
                {
                    Id = NextTemporaryId,
                    Subtype = "PICKUP",
                    OrderRow = OrderRow,
                    OrderRowId = OrderRow.Id,
                    AmountsOrdered = destinationAmounts,
                    AmountsPlanned = destinationTaskPlanned,
                };

                RealmVisit destination = new RealmVisit
                {
                    Id = NextTemporaryId,
                    PlaceId = createParams.DestinationPlace.Id,
                    PlaceName = createParams.DestinationPlace.Name,
                    Address = createParams.DestinationPlace.Address,
                    Town = createParams.DestinationPlace.Town,
                    PostalCode = createParams.DestinationPlace.PostalCode
                };

                RealmTask deliveryTask = new RealmTask
                {
                    Id = NextTemporaryId,
                    Subtype = "DELIV",
                    OrderRow = OrderRow,
                    OrderRowId = OrderRow.Id,
                    AmountsOrdered = originAmounts,
                    AmountsPlanned = originTaskPlanned,
                };

                RealmTaskPair taskPair = new RealmTaskPair
                {
                    PickupTaskId = pickupTask.Id,
                    DeliveryTaskId = deliveryTask.Id,
                    SynchronizedWithBackend = false,
                };

                route.Orders.Add(newOrder);
                route.TaskPairs.Add(taskPair);

                destination.Tasks.Add(deliveryTask);
                departure.Tasks.Add(pickupTask);

                route.Visits.Add(departure);
                route.Visits.Add(destination);


                if (!RouteStillExists(createParams.RouteID))
                {
                    error = "Reitti jolle yritetään lisätä tilausta poistettu tai peruutettu";
                    return false;
                }
                var storeNewOrdersToRouteTask = Db.StoreNewOrdersInRoute(route, out bool success, out bool newCustomerToDb, negativeIds);
                MainActivity?.UpdateSyncStatus();

                // Both the returned value and the out success must be true.
                if (!storeNewOrdersToRouteTask || !success)
                {
                    return false;
                }

                // The route is read back from the database, and that stored version is what the
                // background send receives.
                route = Db.GetRouteAsMemoryClone((long)route.Id);

                EventDispatcher.FireEvent(Instance, new RouteUpdatedEventInfo { RouteId = route.Id });

                if (!Backend.IsBusy)
                {
                    try
                    {
                        // The send is not awaited. The continuation refreshes the sync status,
                        // fires a second route-updated event only on success, and logs the
                        // exception otherwise. The catch sees only errors thrown while starting
                        // the send.
                        _ = SynchronizationWithBackendTask.SendNewTasksTaskPairsOrderRowsAndVisitsAsync(route)
                        .ContinueWith(t =>
                        {
                            MainActivity?.UpdateSyncStatus();
                            if (t.IsCompletedSuccessfully)
                            {
                                EventDispatcher.FireEvent(Instance, new RouteUpdatedEventInfo { RouteId = route.Id });
                            } else
                            {
                                if (t.Exception != null)
                                    Utils.AutoLog(t.Exception);
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        Utils.AutoLog(e);
                    }
                }
                
                return success;


            }
            catch (Exception e)
            {
                Log(Level.FATAL, "Storing new order to the database failed. " + e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Create a new order row with 2 visits and 2 tasks and save to database. Terminology:
        /// 
        /// 1. The first visit is where something's taken (pickup place),
        ///    the second visit is where something's delivered (destination place).
        /// 2. Order is typically a relationship between a customer and what's being sent/transported.
        /// 3. OrderRow contains information of what's being sent etc.
        /// 4. Task is carried out in a visit. It does something for an orderRow.
        ///    A task can be split to its pickup and delivery ends, which results in a task pair.
        ///    
        /// In short, the database structure looks something like this:
        /// 
        ///  V -> T -> TP <- T <- V
        ///  |                    ^
        ///  +--------------------+
        /// 
        /// - V = Visit, where something's picked ("pickup visit") and where something's delivered ("delivery visit")
        /// - T = Task, in either of the visits: something's picked up and something's delivered/dropped
        /// - TP = TaskPair, includes exactly two Tasks: one which picks something up and another which delivers that
        /// - OrderRow: containing task pairs, includes information of what's being moved around
        ///    
        /// </summary>
        public static bool CreateOrderRow(CreateVisitPairAndTaskPairParams createParams)
        {
            Log(Level.TRACE, "Creating the order row, two visits and two tasks.");

            // Each required member is checked in turn. The first one missing throws
            // ArgumentNullException and nothing is stored.
            if (createParams.RouteID == null)
            {
                throw new ArgumentNullException("RouteID required.");
            }
            if (createParams.DeparturePlace == null)
            {
                throw new ArgumentNullException("Departure place required.");
            }
            if (createParams.DestinationPlace == null)
            {
                throw new ArgumentNullException("Destination place required.");
            }
            if (createParams.Cargo == null)
            {
                throw new ArgumentNullException("Cargo required.");
            }
            if (createParams.UnitPlanned == null)
            {
                throw new ArgumentNullException("Unit required.");
            }

            var idManager = IDUpdateMngr.GetIDUpdateMngr();
            long? routeId = createParams.RouteID;
            // A temporary route id is swapped for its backend id when one is known, before the
            // route is loaded.
            if (routeId < 0)
            {
                routeId = idManager.GetNewID(routeId) ?? routeId;
            }
            var route = Db.GetRouteAsMemoryClone((long)routeId);

            // The row takes latest-1 without moving the counter. CreateVisitAndTaskPairs then uses
            // the four ids below it and moves latest to the last. For example, latest -5000 gives
            // row -5001, visits -5002 and -5003, tasks -5004 and -5005, and latest -5005.
            var orderRowId = (long)LatestTemporaryId - 1;
            RealmOrderRow orderRow = new RealmOrderRow
            {
                Id = orderRowId,
                OrderId = route.Orders.FirstOrDefault()?.Id,
                CargoId = createParams.Cargo.Id,
                BillingName = createParams.BillingName,
                HazardousMaterial = createParams.HazardousMaterial
            };
            var createResult = CreateVisitAndTaskPairs(true, route, orderRowId, createParams);

            // The stored route comes back through out and goes straight into the cache, without
            // another read.
            bool storeNewVisitsTasksTaskPairResult = Db.StoreNewTasks(
                (long)route.Id, out route, createResult.DepartureVisit, createResult.DestinationVisit, null, null,
                createResult.TaskPair, orderRow, createParams.Cargo, createParams.UnitOrdered
            );
            MainActivity?.UpdateSyncStatus();

            if (storeNewVisitsTasksTaskPairResult)
            {
                SetRouteUpdatedFromDatabase(route);
                Log(Level.DEBUG, "New order row and two tasks were successfully created and stored to the database.");
            }
            else
            {
                Log(Level.FATAL, "An exception occurred when storing a task pair and tasks to the database.");
            }

            return storeNewVisitsTasksTaskPairResult;


        }

        /// <summary>
        /// Adds a new visit and task pair to an existing order row instead of creating a row. The
        /// row id is mapped to its backend id and must exist in the route, or
        /// CreateVisitAndTaskPairs throws ArgumentException to the caller.
        /// </summary>
        public static bool ModifyOrderRow(CreateVisitPairAndTaskPairParams modifyParams)
        {
            Log(Level.TRACE, "Modifying the order row and creating two visits and two tasks.");

            if (modifyParams.RouteID == null)
            {
                throw new ArgumentNullException("RouteID required.");
            }
            if (modifyParams.OrderRowToBeModifiedID == null)
            {
                throw new ArgumentNullException("OrderRowID required.");
            }
            if (modifyParams.DeparturePlace == null)
            {
                throw new ArgumentNullException("Departure place required.");
            }
            if (modifyParams.DestinationPlace == null)
            {
                throw new ArgumentNullException("Destination place required.");
            }
            if (modifyParams.Cargo == null)
            {
                throw new ArgumentNullException("Cargo required.");
            }
            if (modifyParams.UnitPlanned == null)
            {
                throw new ArgumentNullException("Unit required.");
            }

            var idManager = IDUpdateMngr.GetIDUpdateMngr();
            long? routeId = modifyParams.RouteID;
            if (routeId < 0)
            {
                routeId = idManager.GetNewID(routeId) ?? routeId;
            }
            var route = Db.GetRouteAsMemoryClone((long)routeId);

            var createResult = CreateVisitAndTaskPairs(false, route, (long)modifyParams.OrderRowToBeModifiedID, modifyParams);

            // The order row argument is null, so no row is stored. The new tasks refer to the
            // existing row by id.
            bool storeNewVisitsTasksTaskPairResult = Db.StoreNewTasks(
                (long)route.Id, out route, createResult.DepartureVisit, createResult.DestinationVisit, null, null,
                createResult.TaskPair, null, modifyParams.Cargo, modifyParams.UnitOrdered
            );
            MainActivity?.UpdateSyncStatus();

            if (storeNewVisitsTasksTaskPairResult)
            {
                SetRouteUpdatedFromDatabase(route);
                Log(Level.DEBUG, "Order row modified. Two tasks were successfully created and stored to the database.");
            }
            else
            {
                Log(Level.FATAL, "Modifying the order row: an exception occurred when storing a task pair and tasks to the database.");
            }

            return storeNewVisitsTasksTaskPairResult;


        }

        /// <summary>
        /// An empty list does nothing. Otherwise the recipients are stored and, when idle, posted,
        /// and then their not-synced flag is cleared. Failures are logged and swallowed, and a
        /// failed post leaves the flag set.
        /// </summary>
        public static async Task AddReceiptRecipients(long routeId, long orderId, IList<RealmReceiptRecipient> recipients)
        {
            try
            {
                if (recipients.Any())
                {
                    Db.AddReceiptRecipients(routeId, orderId, recipients);
                    MainActivity?.UpdateSyncStatus();
                    if (!Backend.IsBusy)
                    {
                        await Backend.PostReceiptRecipients(routeId, orderId, recipients);
                        Db.SetReceiptRecipientsNotSyncedWithBackend(routeId, orderId, false);
                        MainActivity?.UpdateSyncStatus();
                    }
                }
            }
            catch (Exception e)
            {
                Utils.Log(e);
            }
        }

        /// <summary>
        /// Reads the "deviceToken" entry from shared preferences. It gives null when none was ever
        /// stored.
        /// </summary>
        public static string DeviceTokenFromDriverAPI()
        {
            var token = ReadFromSharedPreferences("deviceToken");

            return token;
        }

        /// <summary>
        /// Every preference helper here uses the same private preferences file, "R2MS", so keys
        /// share one namespace.
        /// </summary>
        public static string ReadFromSharedPreferences(string key)
        {
            ISharedPreferences sharedPreferences = Android.App.Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
            return sharedPreferences.GetString(key, null);
        }

        /// <summary>
        /// The default comes back when the key is missing.
        /// </summary>
        public static bool ReadFromSharedPreferences(string key, bool defaultValue)
        {
            ISharedPreferences sharedPreferences = Android.App.Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
            return sharedPreferences.GetBoolean(key, defaultValue);
        }

        public static void WriteToSharedPreferences(string key, string value)
        {
            var sharedPreferences = Android.App.Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
            var editor = sharedPreferences.Edit();
            editor.PutString(key, value);
            // Commit writes synchronously and returns whether it succeeded. That result is
            // ignored, as in the other writers.
            editor.Commit();
        }
        public static void WriteToSharedPreferences(string key, int value)
        {
            var sharedPreferences = Android.App.Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
            var editor = sharedPreferences.Edit();
            editor.PutInt(key, value);
            editor.Commit();
        }

        public static void WriteToSharedPreferences(string key, bool value)
        {
            var sharedPreferences = Android.App.Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
            var editor = sharedPreferences.Edit();
            editor.PutBoolean(key, value);
            editor.Commit();
        }

        /// <summary>
        /// Forwards to Utils.Log with the same level, message and arguments.
        /// </summary>
        public static void Log(Level level, string message, params object[] args)
        {
            Utils.Log(level, message, args);
        }

        /// <summary>
        /// Marshals onto the UI thread of CurrentActivity and updates the route list's progress
        /// bar. It does nothing if the tagged fragment is not a RouteListFragment. CurrentActivity
        /// must be set, or this throws NullReferenceException.
        /// </summary>
        public static void SetProgressBarVisibility(bool visible)
        {
            CurrentActivity.RunOnUiThread(delegate
            {
                RouteListFragment routesListFragment = CurrentActivity.SupportFragmentManager.FindFragmentByTag("routesFragment") as RouteListFragment;
                routesListFragment?.SetProgressBarVisibility(visible);
            });
        }

        /// <summary>
        /// Uses the same UI-thread marshalling and fragment lookup as SetProgressBarVisibility, to
        /// show or hide the no-routes label.
        /// </summary>
        public static void ShowNoRoutesLabel(bool show)
        {
            CurrentActivity.RunOnUiThread(delegate
            {
                RouteListFragment routesListFragment = CurrentActivity.SupportFragmentManager.FindFragmentByTag("routesFragment") as RouteListFragment;
                routesListFragment?.ShowNoRoutesLabel(show);
            });
        }

        /// <summary>
        /// Guards only NextTemporaryId. The other paths that change the counter do not take it.
        /// </summary>
        private static object nextLock = new object();

        /// <summary>
        /// Runs Container.End, the counterpart of Container.Init in Init, when the garbage
        /// collector finalizes the instance. This runs on the finalizer thread.
        /// </summary>
        ~R2MSApp()
        {
            Container.End();
        }

        /// <summary>
        /// Starts as a new empty User rather than null. Code reading User.UserIdentification before
        /// login therefore does not dereference null.
        /// </summary>
        public static User User { get; private set; } = new User();
    }/* class R2MSApp*/

} /* namespace VallaNix*/
