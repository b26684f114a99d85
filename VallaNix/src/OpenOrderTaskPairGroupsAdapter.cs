/*
 * Shows a route's task pair groups as rows in a RecyclerView, one row per group, and handles that
 * row's unload, add-pair and expand actions. Load builds the groups from the route through
 * TaskPairGroup.RealmTaskPairsToTaskPairList and sets Route, which binding and the action
 * callbacks read. Each view holder gets an expand-toggle callback when it is created, and the
 * adapter, route, group, multi-select flag and action callbacks each time it is bound. Expanded
 * flags can be read out and written back as a bool array in row order. The RecyclerView reference
 * from OnAttachedToRecyclerView is what SetCopying and the single-argument Error use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using VallaNix;
using VallaNix.Utilities;
using static VallaNix.Utilities.Extensions;

namespace VallaNix
{
    class OpenOrderTaskPairGroupsAdapter : RecyclerView.Adapter
    {
        private bool multiSelectMode = false;

        /// <summary>
        /// Starts as an empty array so ItemCount is 0 before Load; list indexes are the adapter
        /// positions the callbacks receive.
        /// </summary>
        public IList<TaskPairGroup> taskPairGroups = new TaskPairGroup[0];

        public RealmRoute Route { get; private set; }

        public override int ItemCount => taskPairGroups.Count;

        public bool MultiselectMode
        {
            get
            {
                return multiSelectMode;
            }
            set
            {
                // Every row is rebound so each holder receives the new flag through Bind.
                multiSelectMode = value;
                NotifyDataSetChanged();
            }
        }

        public bool[] GetExpandedStates()
        {
            // One flag per group in row order, meant to be handed back to LoadExpandedStates.
            return taskPairGroups.Select(tp => tp.IsExpanded).ToArray();
        }

        public void LoadExpandedStates(bool[] states)
        {
            // States are applied only when the array length equals the current group count; for
            // example 3 saved flags against 4 rebuilt groups are ignored and nothing is notified.
            if (states != null && states.Length == taskPairGroups?.Count)
            {
                for (int i = 0; i < states.Length; i++)
                {
                    taskPairGroups[i].IsExpanded = states[i];
                }
                NotifyDataSetChanged();
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            OpenOrderTaskPairGroupViewHolder vH = (OpenOrderTaskPairGroupViewHolder)holder;
            // The callbacks are passed on each bind; the holder calls them with a row position,
            // which indexes taskPairGroups.
            vH.Bind(this, Route, taskPairGroups[position], multiSelectMode, OnCalculate, OnShowPlaceEventPairDetails, OnAddTaskPair, OnUnload);
        }

        internal IEnumerable<TaskPairGroup> GetSelectedItems()
        {
            // Deferred query, so Checked is read when the result is enumerated, not when this is
            // called.
            return taskPairGroups.Where(g => g.Checked);
        }

        private AlertDialog.Builder CreateDialog(string title, string message)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(R2MSApp.CurrentActivity);
            alert.SetTitle(title);
            alert.SetMessage(message);

            return alert;
        }

        private void OnUnload(int position)
        {
            TaskPairGroup group = taskPairGroups[position];
            // Picks the first member whose departure visit has been arrived at but whose
            // destination visit has not; with no such member, visit is null and Show receives
            // null.
            TaskPairGroup unloadPair = group.SubTaskPairInfos.FirstOrDefault(tp => tp.DepartureVisit?.ArrivedDT != null && tp.DestinationVisit.ArrivedDT == null);
            RealmVisit visit = unloadPair?.DestinationVisit;

            OpenOrderUnloadFragment.Show(Route, visit);
        }

        private void OnAddTaskPair(int position)
        {
            TaskPairGroup group = taskPairGroups[position];

            // Deferred so creation runs either at once or only after the user confirms starting
            // the route.
            Action StartTaskPairCreation = () => OpenOrderCreateTaskPairFragment.Show(Route, group);

            // Route not started yet: the user is asked first; on confirm the route state is
            // changed and then creation opens.
            if (Route.StartedDT == null)
            {
                AlertDialog.Builder alert = CreateDialog(R2MSApp.CurrentActivity.GetString(Resource.String.StartRouteTitle), R2MSApp.CurrentActivity.GetString(Resource.String.StartRouteWithTaskPairAction));

                alert.SetPositiveButton(Resource.String.StartRouteAction, (senderAlert, args) =>
                {
                    try
                    {
                        R2MSApp.ChangeRouteState(Route.Id);
                        StartTaskPairCreation();
                    }
                    catch (Exception ex)
                    {
                        Utils.Log(NLog.Level.ERROR, "Change Route state " + ex.Message + ex.StackTrace);
                    }
                });
                alert.SetNegativeButton(Android.Resource.String.Cancel, (senderAlert, args) =>
                {
                });

                alert.Show();
                // Returning here keeps creation from opening before the dialog is answered.
                return;
            }

            StartTaskPairCreation();
        }

        internal void SetCopying(bool enabled)
        {
            // Only child views currently attached to the recycler are changed; rows bound later
            // get nothing from this call.
            RecyclerView recycler = this.recyclerView;

            int itemCount = recycler.ChildCount;
            for (int i = 0; i < itemCount; i++)
            {
                View child = recycler.GetChildAt(i);
                OpenOrderTaskPairGroupViewHolder childHolder = (OpenOrderTaskPairGroupViewHolder)recycler.GetChildViewHolder(child);
                childHolder.CopyButton.Enabled = enabled;
            }
        }

        #region "PlaceEventsInTaskPair methods"
        private void OnShowPlaceEventPairDetails(int position)
        {
        }

        private void OnCalculate(int position)
        {
        }
        #endregion

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.open_order_task_pair_group_list_item_view, parent, false);
            return new OpenOrderTaskPairGroupViewHolder(itemView, OnToggleExpandedState);
        }

        private void OnToggleExpandedState(int position)
        {
            // Flips the flag and rebinds just that row.
            TaskPairGroup group = taskPairGroups[position];
            group.IsExpanded = !group.IsExpanded;
            NotifyItemChanged(position);
        }

        public void Load(RealmRoute route)
        {
            // Route is set before notifying because binding reads it; the groups are rebuilt from
            // scratch, so expanded and checked flags start false.
            Route = route;
            taskPairGroups = TaskPairGroup.RealmTaskPairsToTaskPairList(route, route.TaskPairs);
            NotifyDataSetChanged();
        }

        private RecyclerView recyclerView = null;

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            // Stored for SetCopying and Error, which have no other way to reach the recycler.
            this.recyclerView = recyclerView;
        }

        private void Error(int errorMsgId)
        {
            ErrorDialog.Show(this.recyclerView.Context, errorMsgId);
        }

        /// <summary>
        /// Shows the error and focuses the view when validate is true and returns false; returns
        /// true otherwise.
        /// </summary>
        private bool Error(bool validate, View view, int errorMsgId)
        {
            if (validate)
            {
                ErrorDialog.Show(view.Context, errorMsgId);
                view?.RequestFocusAndShowSoftInput();
                return false;
            }

            return true;
        }
    }
}
