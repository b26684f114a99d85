/*
 * Lets the user move a route's remaining deliveries to a drop place chosen from the backend's
 * suggestions. A manager instance carries the route and task pairs from a static Drop call to the
 * list fragment's selection callback, which passes the chosen place to R2MSApp.Drop. Failures of
 * the place lookup or of the drop are logged and shown in an error dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;

namespace VallaNix
{
    public class RouteDropManager
    {
        private RealmRoute route;
        private IList<RealmTaskPair> taskPairs;

        /// <summary>
        /// Keeps only task pairs whose delivery task is an unloading task on a visit that is not
        /// yet completed; for example, an unloading task on a completed visit drops its pair, while
        /// one on an open visit keeps it.
        /// </summary>
        public static void Drop(RealmRoute route)
        {
            var remainingUnloads = (from v in route.Visits where !v.Completed.HasValue from t in v.Tasks where t.TaskType == TaskType.Unloading select t.Id)
                                   .ToList();

            var remainingTaskPais = route.TaskPairs.Where(tp => remainingUnloads.Contains(tp.DeliveryTaskId)).ToList();

            RouteDropManager m = new RouteDropManager { route = route, taskPairs = remainingTaskPais };
            m.DropAsync();
        }

        public static Task Drop(RealmRoute route, IList<RealmTaskPair> taskPairs)
        {
            RouteDropManager m = new RouteDropManager { route = route, taskPairs = taskPairs };
            return m.DropAsync();
        }

        private async Task DropAsync()
        {
            try
            {
                var places = await Backend.GetSuggestedDropPlacesAsync(route.Id.Value);

                ListViewSelectFragment listFragment = new ListViewSelectFragment("Valitse pudotusterminaali: ", ItemSelected, false);

                GetListSelection(listFragment, places);
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
                ErrorDialog.Show("Pudotuspaikkojen haku epäonnistui.", Resource.String.OK);
            }
        }

        private void GetListSelection(ListViewSelectFragment pListFragment, IList pItems)
        {
            // Get list selection with a dialog/fragment
            MainActivity activity = R2MSApp.CurrentActivity as MainActivity;
            pListFragment.Items = pItems;
            activity.ShowFragment(pListFragment, true, false, null);
        }

        private async void ItemSelected(object selectedItem)
        {
            try
            {
                await R2MSApp.Drop(route, selectedItem as RealmPlace, taskPairs);
                // After a successful drop, steps back twice through the activity's back handling.
                R2MSApp.MainActivity.OnBackPressed();
                R2MSApp.MainActivity.OnBackPressed();
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
                ErrorDialog.Show("Pudotus epäonnistui.", Resource.String.OK);
            }
        }

    }
}
