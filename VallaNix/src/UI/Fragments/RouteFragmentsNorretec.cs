/*
 * Holds the route-list fragments and the adapter and view holder that show a visit's tasks in
 * groups. The three route-list fragments differ only in title and RouteListType, and each turns
 * off its options menu. TaskGroupAdapterNorretec.Load groups a visit's tasks into a lookup. Each
 * group is bound to a TaskGroupViewHolderNorretec, which fills a nested cargo list and may offer
 * an add-order button. That button hands its drop task to NewOrderFragmentNorretec through static
 * properties. Validate walks the groups in order, fills a missing realized amount from the planned
 * amount, and scrolls to and focuses the first task that still has none.
 */
using Android.OS;
using VallaNix.RealmExtensions;
using VallaNix.Utilities;
using System.Linq;

namespace VallaNix.UI.Fragments
{
    class ActiveRoutesFragmentNorretec : RouteListFragment, IActiveRoutesFragment
    {
        /// <summary>
        /// Reassigned by every constructor call, so it refers to the most recently created
        /// instance.
        /// </summary>
        public static ActiveRoutesFragmentNorretec Current;

        public ActiveRoutesFragmentNorretec() : base(Resource.String.active_routes, R2MSApp.RouteListType.UnfinishedRoutes)
        {
            Current = this;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The menu is switched off after base.OnCreate, so it is not overridden by whatever
            // the base sets there.
            HasOptionsMenu = false;
        }
    }

    //***************************************************************
    // VANHAT reitit 
    //***************************************************************
    class OldRoutesFragmentNorretec : RouteListFragment, IOldRoutesFragment
    {
        public OldRoutesFragmentNorretec() : base(Resource.String.old_routes, R2MSApp.RouteListType.FinishedRoutes) { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.HasOptionsMenu = false;
        }
    }

    //***************************************************************
    // UUDET reitit 
    //***************************************************************
    class NewRoutesFragmentNorretec : RouteListFragment, INewRoutesFragment
    {
        public NewRoutesFragmentNorretec() : base(Resource.String.new_routes, R2MSApp.RouteListType.NewRoutes) { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.HasOptionsMenu = false;
        }

    }

    class TaskGroupViewHolderNorretec : TaskViewHolder
    {
        private Android.Support.V7.Widget.RecyclerView.Adapter adapter;
        /// <summary>
        /// Set by Bind; AddOrderBtn_Click reads it, so a click only works after the holder has been
        /// bound.
        /// </summary>
        private System.Linq.IGrouping<string, RealmTask> realmTaskGrouping;

        public MainActivity Activity { get; }
        public Android.Widget.TextView PlaceSpecifier { get; }
        public Android.Support.V7.Widget.RecyclerView CargoRecycler { get; }
        public Android.Widget.ImageButton AddOrderBtn { get; }
        public Android.Widget.ImageButton InfoBtn { get; }
        public Android.Widget.TextView TransportName { get; }
        public CargoAdapterNorretec CargoAdapter { get; }

        /// <summary>
        /// The units list is accepted but not stored here.
        /// </summary>
        public TaskGroupViewHolderNorretec(Android.Views.View view, System.Collections.Generic.IList<string> units, Android.App.Activity activity) : base(view)
        {
            Activity = activity as MainActivity;
            PlaceSpecifier = view.FindViewById<Android.Widget.TextView>(Resource.Id.txt_place_specifier);
            CargoRecycler = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.tasks_cargo_recycler_view);
            AddOrderBtn = view.FindViewById<Android.Widget.ImageButton>(Resource.Id.tasks_add_order_btn);
            InfoBtn = view.FindViewById<Android.Widget.ImageButton>(Resource.Id.tasks_details_btn);
            TransportName = view.FindViewById<Android.Widget.TextView>(Resource.Id.txt_transport_name);

            // Each holder owns one CargoAdapterNorretec, and Bind reloads it, so recycled holders
            // reuse the same nested list.
            CargoAdapter = new CargoAdapterNorretec(activity);
            CargoRecycler.SetAdapter(CargoAdapter);
            CargoRecycler.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Activity));

            AddOrderBtn.Click += AddOrderBtn_Click;
            InfoBtn.Click += InfoBtn_Click;
        }

        private void InfoBtn_LongClick(object sender, Android.Views.View.LongClickEventArgs e)
        {
            var dm = StubDataManager.GetRouteStubDataManager(DatabaseManager.GetDatabaseManager());
            dm.SelectStubDataAction(MainActivity.Current);
        }

        /// <summary>
        /// Passes the holder's LayoutPosition, which is the group's index in the adapter's lookup.
        /// </summary>
        private void InfoBtn_Click(object sender, System.EventArgs e) => infoHandler?.Invoke(this.LayoutPosition);

        private void AddOrderBtn_Click(object sender, System.EventArgs e)
        {
            // Only the first task of the group is used, and its Drop task becomes the origin for
            // the new order.
            var dropTask = realmTaskGrouping.FirstOrDefault().Drop;

            var order = dropTask.Visit.Route.Orders
                .FirstOrDefault(o => o.OrderRows.FirstOrDefault(or => or.Id == dropTask.OrderRowId) != null);

            // Both statics must be set before ShowFragment, because NewOrderFragmentNorretec reads
            // OriginTask when it creates its view.
            NewOrderFragmentNorretec.OriginTask = dropTask;
            NewOrderFragmentNorretec.OriginOrder = order;

            Activity.ShowFragment(new NewOrderFragmentNorretec(), true);
        }

        public void Bind(Android.Support.V7.Widget.RecyclerView.Adapter adapter, System.Linq.IGrouping<string, RealmTask> taskGrouping,
            System.Action<int> calculateHandler, System.Action<int> infoHandler, System.Action<int> reclamationHandler,
            System.Action<int> additionalInfoHandler)
        {
            this.additionalInfoHandler = additionalInfoHandler;
            this.infoHandler = infoHandler;
            this.adapter = adapter;
            this.realmTaskGrouping = taskGrouping;
            System.Func<bool?, bool> isTrue = b => b.HasValue && b.Value;

            // False when the group is empty or IsUnloading gives anything other than true.
            bool visitIsUnload = realmTaskGrouping.FirstOrDefault()?.Visit.IsUnloading() is bool isUnloading && isUnloading;

            //Työmaareitti
            TransportName.Visibility = Android.Views.ViewStates.Gone;
            // The group key is either the cargo name or the delivery place detail, depending on
            // how the adapter grouped the visit.
            PlaceSpecifier.Text = realmTaskGrouping.Key;

            var dbManager = DatabaseManager.GetDatabaseManager();
            // Count starts at 0, and rows are ordered by HandlingOrder, so the nested list follows
            // handling order even when the group was not built in that order.
            var cargos = realmTaskGrouping.Select(t =>
            {
                return new CargoAdapterNorretec.Cargo
                {
                    Task = t,
                    Count = 0,
                    Name = t.TryGetCargoName(false),
                    CustProduct = t.TryGetOrderrowCustName(),
                    Kdi = t.TryGetOrderrowKdi()
                };
            }).OrderBy(t => t.Task.HandlingOrder).ToList();

            //Jos ryhmässä on lisätietoja sisältäviä tehtäviä, näytetään infokuvake
            bool anyTaskHasDetails = realmTaskGrouping.Any(t => t.HasDetails);
            // Invisible rather than Gone, so the button's space stays reserved and rows line up
            // whether or not the icon shows.
            InfoBtn.Visibility = anyTaskHasDetails ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;

            CargoAdapter.Load(cargos);

            //Onko käynti muokattavissa
            var taska = taskGrouping.FirstOrDefault();
            // Editability comes from the first task's Parent; an empty group counts as not
            // editable.
            bool editable = taska?.Parent.IsEditable ?? false;

            //Jos työmaakäynti niin piilotetaan add nappula
            AddOrderBtn.Enabled = editable;
            // The add button shows only on editable unloading visits, where groups are delivery
            // places, so a new order goes to the chosen place.
            AddOrderBtn.Visibility = (editable && isTrue(visitIsUnload)) ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        }
    }

    /// <summary>
    /// Lists a visit's tasks in groups. The static Current is the last created instance, and
    /// NewOrderFragmentNorretec reads its groups through it.
    /// </summary>
    public class TaskGroupAdapterNorretec : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        public Android.App.Activity Activity { get; set; }

        public event System.EventHandler<TaskEventArgs> ConvertUnit;
        public event System.EventHandler<TaskEventArgs> ShowReclamation;
        public event System.EventHandler<TaskEventArgs> ShowAdditionalInfo;

        public static TaskGroupAdapterNorretec Current { get; set; }

        private System.Collections.Generic.IList<RealmTask> tasks = new RealmTask[0];
        private System.Collections.Generic.IList<string> units = new string[0];
        private System.Linq.ILookup<string, RealmTask> taskGroups;
        private Android.Support.V7.Widget.RecyclerView recyclerView;

        public TaskGroupAdapterNorretec()
        {
            Current = this;
        }

        public System.Linq.ILookup<string, RealmTask> TaskGroups => taskGroups;

        /// <summary>
        /// taskGroups is assigned only in Load, so Load must run before the RecyclerView asks for a
        /// count.
        /// </summary>
        public override int ItemCount => taskGroups.Count;

        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            // ElementAt enumerates the lookup from the start on each bind; the order of groups is
            // the order in which each key first appears in the source.
            var group = taskGroups.ElementAt(position);
            ((TaskGroupViewHolderNorretec)holder).Bind(this, group, OnCalculate, OnShowDetails, OnReclamatio, OnAdditionalInfoButtonClick);
        }

        private void OnReclamatio(int position)
        {
            var task = tasks[position];
            ShowReclamation?.Invoke(this, new TaskEventArgs(task));
        }

        private void OnAdditionalInfoButtonClick(int position)
        {
            var task = tasks[position];
            ShowAdditionalInfo?.Invoke(this, new TaskEventArgs(task));
        }

        private void OnShowDetails(int position)
        {
            var group = taskGroups.ElementAt(position);
            // Prefers a task with details, so the dialog shows the information that made the info
            // icon visible; an empty group would throw in First.
            var task = group.FirstOrDefault(t => t.HasDetails) ?? group.First();
            // recyclerView is set only once the adapter is attached, so the details dialog needs
            // an attached adapter.
            DetailsDialog.Show(recyclerView.Context, task);
        }

        private void OnCalculate(int position)
        {
            var task = tasks[position];
            ConvertUnit?.Invoke(this, new TaskEventArgs(task));
        }

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            var itemView = Android.Views.LayoutInflater.From(parent.Context).Inflate(Configuration.ContainerConfig.GigEventViewId, parent, false);
            return new TaskGroupViewHolderNorretec(itemView, units, Activity);
        }

        public void Load(RealmVisit visit)
        {
            // The flat task list, indexed by position in OnCalculate, OnReclamatio and
            // OnAdditionalInfoButtonClick.
            tasks = visit.Tasks;

            bool visitIsUnload = visit.IsUnloading();

            if (!visitIsUnload)
            {
                // Non-unloading visits are grouped by cargo name, so each group holds all tasks
                // for one cargo.
                taskGroups = visit.Tasks.ToLookup(t => t.TryGetCargoName(true));
            }
            else
            {
                // Sorting before ToLookup makes groups appear by the earliest HandlingOrder of
                // their place.
                var sortedList = visit.Tasks.OrderBy(t => t.HandlingOrder);
                taskGroups = sortedList.ToLookup(t => t.DeliveryPlace.Detail);
            }

            NotifyDataSetChanged();
        }

        public override void OnAttachedToRecyclerView(Android.Support.V7.Widget.RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            this.recyclerView = recyclerView;
        }

        public async System.Threading.Tasks.Task<bool> Validate()
        {
            // Groups and tasks are checked in order, and the first failure stops the walk, so at
            // most one error is shown per call.
            for (int i = 0; i < taskGroups.Count; i++)
            {
                var taskGroup = taskGroups.ElementAt(i);
                foreach (var task in taskGroup)
                {
                    bool taskSucceeds = await ValidateActual(task);


                    if (!taskSucceeds)
                    {
                        FocusView(i, task);
                        return false;
                    }
                }
            }

            return true;
        }

        public void FocusView(int position, RealmTask task)
        {
            // Scrolls first, because the target holder may not exist until the list has laid out
            // that position.
            recyclerView.ScrollToPosition(position);

            //On annettava valmistautumisaikaa
            recyclerView.PostDelayed(() =>
            {
                // Runs 200 ms later to give the scroll and binding time to finish; a failure is
                // only logged, so Validate's result does not depend on the focus succeeding.
                try
                {
                    //Tarkka sijainti haluttu tarkasteluun
                    var view = recyclerView.FindViewHolderForAdapterPosition(position)?.ItemView;

                    if (view != null)
                    {
                        var viewholder = recyclerView.GetChildViewHolder(view);
                        var tasksViewHolder = (TaskGroupViewHolderNorretec)viewholder;
                        var cargoRecycler = tasksViewHolder.CargoRecycler;
                        // Looks for the cargo row tagged with the task's Id; a task without an Id
                        // searches for a null tag.
                        var targetView = cargoRecycler.FindViewWithTag(task.Id.HasValue ? (Java.Lang.Object)task.Id.Value : null);
                        targetView?.RequestFocus();
                    }
                }
                catch (System.Exception exp)
                {
                    var text = exp.ToString();
                    Utils.Log(VallaNix.NLog.Level.ERROR, text);
                }
            }, 200);
        }


        /// <summary>
        /// Has a side effect on the task: a missing RealAmount on AmountsOrdered is overwritten
        /// with the planned amount. For example, planned 5 and real null becomes real 5 and passes,
        /// while both null shows err_no_realized_amount and fails.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ValidateActual(RealmTask task)
        {
            //Jos toteutunut määrä puuttuu, käytetään suunniteltua määrää
            var amounts = task.AmountsPlanned;
            var ordAmount = task.AmountsOrdered;

            double? planned = amounts.PlannedAmount;
            double? ordered = ordAmount.RealAmount;
            if (ordered == null && planned != null)
            {
                ordAmount.RealAmount = planned;
            }

            if (ordAmount.RealAmount is null)
            {
                Error(Resource.String.err_no_realized_amount);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses recyclerView.Context, so it requires the adapter to be attached.
        /// </summary>
        private void Error(int errorMsgId) => ErrorDialog.Show(recyclerView.Context, errorMsgId, Resource.String.error);

        /// <summary>
        /// Returns false after showing the error when validate is true, and true otherwise, so
        /// callers can treat the result as a pass flag.
        /// </summary>
        private bool Error(bool validate, Android.Views.View view, int errorMsgId)
        {
            if (validate)
            {
                ErrorDialog.Show(view.Context, errorMsgId, Resource.String.error);
                view?.RequestFocusAndShowSoftInput();

                return false;
            }

            return true;
        }
    }
}
