/*
 * A list row for one task that shows the task's place name and hosts a nested list of cargo rows.
 * The constructor finds the row's widgets, attaches a CargoAdapterNorretec to the nested list and
 * wires the button clicks. Bind must run before any click, because the click handlers read the
 * task and the handlers it stores. The info click reports the row position back through the
 * handler passed to Bind. The add-order click opens a new-order fragment for this task.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Realms;
using VallaNix.CommonManagers;
using Android.Support.V4.View;
using Android.Support.V4.App;
using VallaNix.Database;
using VallaNix;

namespace VallaNix.UI.Fragments
{
    /// <summary>
    /// Row holder that the task list reuses; each Bind call replaces the task and handlers the row
    /// works on.
    /// </summary>
    class TaskViewHolderNorretec : TaskViewHolder, ITaskViewHolder
    {
        public MainActivity Activity { get; }
        RecyclerView.Adapter adapter;
        public TextView PlaceSpecifier { get; }
        RealmTask realmTask;
        public RecyclerView CargoRecycler { get; }
        public ImageButton AddOrderBtn { get; }
        public ImageButton InfoBtn { get; }
        public ImageButton InfoBtn2 { get; }
        public CargoAdapterNorretec CargoAdapter { get; }

        public TaskViewHolderNorretec(View view, IList<string> units, Activity activity) : base(view)
        {
            // The activity is cast to MainActivity, which the add-order click uses to show the
            // next fragment; the layout manager below also gets this cast value.
            Activity = activity as MainActivity;
            PlaceSpecifier = view.FindViewById<TextView>(Resource.Id.task_ItemPlaceAddress);
            CargoRecycler = view.FindViewById<RecyclerView>(Resource.Id.task_orderRecyclerView);
            AddOrderBtn = view.FindViewById<ImageButton>(Resource.Id.task_btnPickupNew);
            InfoBtn = view.FindViewById<ImageButton>(Resource.Id.task_btnInfo);

            // Each row owns its own cargo adapter, created once per holder and kept across
            // rebinds.
            CargoAdapter = new CargoAdapterNorretec(activity);
            CargoRecycler.SetAdapter(CargoAdapter);
            CargoRecycler.SetLayoutManager(new LinearLayoutManager(Activity));

            AddOrderBtn.Click += AddOrderBtn_Click;
            InfoBtn.Click += InfoBtn_Click;

        }

        /// <summary>
        /// Debug helper: prints the task's route with its orders and any orphaned unsaved records
        /// through the database manager.
        /// </summary>
        private void InfoBtn_LongClick(object sender, View.LongClickEventArgs e)
        {
            IDatabaseManager dbManager = DatabaseManager.GetDatabaseManager();
            dbManager.DebugPrintRouteWithOrders(realmTask.Visit.Route.Id);
            dbManager.DebugOrphanUnsaveds();
        }

        /// <summary>
        /// Stores the task and handlers for later clicks, then sets the place text, the add-order
        /// button and the info button for this task.
        /// </summary>
        public void Bind(RecyclerView.Adapter adapter, RealmTask task, Action<int> calculateHandler, Action<int> infoHandler,
                                 Action<int> reclamationHandler, Action<int> additionalInfoHandler)
        {
            this.additionalInfoHandler = additionalInfoHandler;
            this.infoHandler = infoHandler;
            this.adapter = adapter;
            this.realmTask = task;

            if(realmTask?.OrderRow?.Order?.Open != true)
            {
                var containsUnloading = task.Visit.Tasks.Any(t => t.TaskType == TaskType.Unloading);
                if(containsUnloading == false)
                {
                    AddOrderBtn.Visibility = ViewStates.Gone;
                }
            }

            // A task without a delivery place, or with a null place name, shows the fixed text
            // "Noname".
            PlaceSpecifier.Text = realmTask.DeliveryPlace?.PlaceName ?? "Noname";
            // The add-order button is enabled and shown only while the task's parent is editable;
            // otherwise it is disabled and collapsed.
            var up = task.Parent.IsEditable;
            AddOrderBtn.Enabled = up;
            AddOrderBtn.Visibility = up ? ViewStates.Visible : ViewStates.Gone;

            HandleInfos();
        }

        /// <summary>
        /// Shows the info button only when the order or its order row has additional infos;
        /// a missing OrderRow or Order counts as having none.
        /// </summary>
        private void HandleInfos()
        {
            var hasOrderInfos = realmTask.OrderRow?.Order?.AdditionalInfos.Count > 0;
            var hasProductInfos = realmTask.OrderRow?.AdditionalInfos.Count > 0;

            if (hasOrderInfos || hasProductInfos)
            {
                InfoBtn.Visibility = ViewStates.Visible;
            } else
            {
                InfoBtn.Visibility = ViewStates.Gone;
            }
            
        }

        private void InfoBtn_Click(object sender, EventArgs e)
        {
            // Passes the row's current layout position to the handler given in Bind; if no handler
            // has been set, the click does nothing.
            infoHandler?.Invoke(LayoutPosition);
        }

        private void AddOrderBtn_Click(object sender, EventArgs e)
        {
            RealmTask orderingTask = realmTask.Pickup;
            // The origin task goes to the new fragment through a static property, so it is set
            // before the fragment is created and shown.
            NewOrderFragmentNorretec.OriginTask = realmTask;

            // Shows the new-order fragment with a true and a false flag and no tag.
            Activity.ShowFragment(new NewOrderFragmentNorretec(), true, false, null); 
        }
    }
}
