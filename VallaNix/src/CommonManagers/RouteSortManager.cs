using System;
using System.Collections.Generic;
using Android.Content;
using Android.Preferences;
using NLog;
using System.Linq;

namespace VallaNix.CommonManagers
{
    /// <summary>
    /// Singleton that holds the user's route sort order and keeps it in shared preferences.
    /// </summary>
    class RouteSortManager
    {
        public const string PreferenceName = "RouteSortSetting";
        private ERouteSortOrder _routeSortOrder;

        private static RouteSortManager Instance = null;

        public ERouteSortOrder RouteSortOrder { get => _routeSortOrder; set => _routeSortOrder = value; }

        private RouteSortManager()
        {
            ReadPrefs();
        }

        public static RouteSortManager GetManager()
        {
            Instance = Instance != null ? Instance : new RouteSortManager();
            return Instance;
        }

        public void UpdateSorting(ERouteSortOrder defaultRouteSortOrder)
        {
            _routeSortOrder = defaultRouteSortOrder;
            SavePrefs();
        }

        // this function sort the routes which are given as parameter
        // sorting order is defined by defined by _routeSortOrder value
        // _routeSortOrder value can be changed in te devices settings
        public IList<RealmRoute> Sort(IList<RealmRoute> routes)
        {
            // first sort route based on waste unloading time; distingusih new and old routes
            var sortedRoutesBasedOnWasteUnloadingTime = routes.GroupBy(r => DetermineSortDate(r));
       
            // first order routes...
            IOrderedEnumerable<IGrouping<string, RealmRoute>> orderedRoutes = null;
            switch (_routeSortOrder)
            {
                // new routes first (old routes are sorted so that latest planned are first in the route list) 
                case ERouteSortOrder.NewFirstThenByOrder:
                    // Ascending key order; the null-key group sorts before every dated group.
                    orderedRoutes = sortedRoutesBasedOnWasteUnloadingTime.OrderBy(g => g.Key);
                    break;

                // oldest routes first (new routes are also sorted so that latest routes are first in the route list) 
                case ERouteSortOrder.OldFirstThenByOrder:
                {
                    orderedRoutes = sortedRoutesBasedOnWasteUnloadingTime.OrderByDescending(g => g.Key);
                    break;
                }

                // Covers any unknown value read back from preferences.
                default:
                    orderedRoutes = sortedRoutesBasedOnWasteUnloadingTime.OrderBy(g => g.Key);
                    break;
            }
            // ...and then sort routes inside new routes ...
            List<RealmRoute> orderedRouteLists = new List<RealmRoute>();
            foreach (var group in orderedRoutes)
            {
                // Within one day, routes are ordered by their first order's id, largest first;
                // routes with no orders have a null key and come last.
                var reversedGroups = group.OrderByDescending(r => DetermineRouteOrderId(r));
                orderedRouteLists.AddRange(reversedGroups);
            }

            return orderedRouteLists;
        }

        private long? DetermineRouteOrderId(RealmRoute route)
        {
            // Null when the route has no orders.
            return route.Orders.FirstOrDefault()?.Id; 
        }

        // helper function for finding latest waste unloading date for a route
        private string DetermineSortDate(RealmRoute route)
        {
            // The completed date comes first, then the started date, then the planned date; the
            // earliest in each kind is used, so a route done on 20240105 gets the key "20240105".
            var unloadingVisits = route.Visits.Where(v => v.Tasks.Any(t => t.TaskType == TaskType.Unloading));
            var completedUnloadingVisits = unloadingVisits.Where(u => u.Completed != null);
            var startedUnloadingVisits = unloadingVisits.Where(u => u.Started != null);
            var plannedUnloadingVisits = unloadingVisits.Where(u => u.PlannedDepartureDT != null);

            if (completedUnloadingVisits.Count() > 0)
            {
                return completedUnloadingVisits.Min(u => u.Completed).Value.ToString("yyyyMMdd");
            }
            else if (startedUnloadingVisits.Count() > 0)
            {
                return startedUnloadingVisits.Min(u => u.Started).Value.ToString("yyyyMMdd");
            }
            else if (plannedUnloadingVisits.Count() > 0)
            {
                // This filters on PlannedDepartureDT but takes the minimum of PlannedDeparture.
                return plannedUnloadingVisits.Min(u => u.PlannedDeparture).Value.ToString("yyyyMMdd");
            }
            return null;
        }

        private void ReadPrefs()
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(MainActivity.Current);
            // The first run reads 0, which casts to the enum member with value 0.
            var _val = prefs.GetInt(PreferenceName, 0);
            _routeSortOrder = (ERouteSortOrder)_val;
        }

        private void SavePrefs()
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(MainActivity.Current);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutInt(PreferenceName, (int)_routeSortOrder);
            editor.Apply();
        }
    }
}
