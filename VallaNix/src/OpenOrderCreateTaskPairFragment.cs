/*
 * Records one pickup and delivery pair on an open order route and writes it back as an order row.
 * The static Show methods stack a task pair list and a two page pager, and this fragment is one
 * page next to a hazardous material page. The constructor fills static selections (places, cargo,
 * unit, loader ident, billing name, signature) that every instance shares. OnCreateView prefills
 * the fields from any unfinished loading, and OnStart fetches units and loaders off the UI thread
 * before filling the spinners. The OK button and the loading request button both run Validate and
 * then Save, which creates a new row, completes a pickup task or modifies a row, and then starts
 * backend sync.
 */
using Autofac;
using VallaNix;
using VallaNix.NLog;
using VallaNix.UI.Fragments;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AutoMapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static System.String;
using VallaNix.Utilities;
using Android.Views.InputMethods;

namespace VallaNix
{
    /// <summary>
    /// Implements IHazMatPageFragment so the pager can hand it a ViewPager reference. Through that
    /// reference it switches pages, sets its title, and reads or updates the hazardous material
    /// page. When ViewPager is null, the title goes to the activity instead and the hazardous
    /// material calls are skipped through null-conditionals.
    /// </summary>
    public class OpenOrderCreateTaskPairFragment : ImageFragment, IHazMatPageFragment
    {
        #region constants

        /// <summary>
        /// Width limit passed to Utils.ScreenIsWiderThan in OnCreateView. Above it, the screen
        /// title also shows the customer name; otherwise it shows only the order id.
        /// </summary>
        private const float WideScreenTreshold = 450;

        /// <summary>
        /// OnActivityResult compares the request code with this value, so only results under this
        /// code can overwrite the amount field with a weight.
        /// </summary>
        private const int CalculateWeightRequestCode = 3;

        /// <summary>
        /// Bit mask read by IsMandatory; the rule it encodes is explained there.
        /// </summary>
        private const int MandatoryOpenOrderFieldsMask = 59;

        #endregion constants

        #region variables

        /// <summary>
        /// The pair being edited. It is set by the constructor through InitOnce or restored from
        /// the bundle in LoadInstanceState. Its order row id is the default target of Save, and its
        /// sub pairs decide the preselected loader.
        /// </summary>
        TaskPairGroup _taskPairGroup;
        /// <summary>
        /// Id of the route. Save uses it to fetch the route held in memory for row matching, and it
        /// is sent in OrderRowModifiedEventArgs after a successful save.
        /// </summary>
        long _routeID;
        /// <summary>
        /// Set in OnCreateView only when the unfinished loading's request has state FINISHED. While
        /// true, the loading request button and the weight calculator both stay hidden.
        /// </summary>
        private bool loadingRequestFinished;
        /// <summary>
        /// Guard for SubscribeEvents and UnsubscribeEvents, so that repeated lifecycle calls add
        /// each handler at most once.
        /// </summary>
        private bool eventsSubscribed;

        PlaceSearchEditView _departurePlaceSelector,
            _destinationPlaceSelector;

        TextView _editTextSelectedCargo;
        Button _selectProductBt;

        global::Android.Widget.TextView _loaderTitle;
        Spinner _editTextSelectedLoader;

        EditText _editTextAmount;
        Spinner _editTextSelectedUnit;
        AutoCompleteTextView _editTextLittera;
        AutoCompleteTextView _editTextKilometers;
        TextView _editTextAdditionalDetails;
        TextView _editTextOfficeDetails,
            _officeDetailsTitle;

        TextView _billingName;

        TextView _weighingNumberTitle;
        TextView _editTextWeighingNumber;

        Spinner _litteraSpinner;

        TextView _beginTimeTv;
        TextView _endTimeTv;

        Button _calculateWeightButton;

        Button _loadingRequestButton;
        Button _okButton;
        Button _hazMatButton;

        /// <summary>
        /// Date part of the loading begin. OnCreateView copies it from _beginTime, the date picker
        /// changes it, and Validate and Save merge it with the clock time of _beginTime.
        /// </summary>
        DateTime _beginDate;
        /// <summary>
        /// Optional end day. Save combines it with the end clock time or the begin clock time. When
        /// it is null, the end stays on the day already held in _endTime.
        /// </summary>
        DateTime? _endDate;
        /// <summary>
        /// Static, so the ident survives between instances. InitOnce, the prefill in OnCreateView,
        /// the loader spinner and the non-loadable cargo branch all overwrite it, and Save sends it
        /// as LoaderIdent.
        /// </summary>
        static string selectedLoaderIdent;
        DateTime _beginTime;
        private DateTime? _endTime;
        /// <summary>
        /// Static signature record. It is set by SignatureActivity_OnOKButtonPressed and sent to
        /// Save as LoadAcknowledgement. While it is not null, the menu refuses to start another
        /// signature.
        /// </summary>
        static RealmCustomerAcknowledgement customerAcknowledgement;
        /// <summary>
        /// Fetched loaders with a blank entry at index 0. The loader spinner's adapter is built on
        /// this list, so a spinner position is an index into it.
        /// </summary>
        List<RealmLoader> _loaderList;
        /// <summary>
        /// Fetched units. Spinner positions map onto this list in the same way as for loaders, and
        /// FetchUnits skips the fetch while it holds at least one unit.
        /// </summary>
        IList<RealmUnit> _unitList;
        public event EventHandler<OrderRowCreatedEventArgs> OnOrderRowCreated;
        /// <summary>
        /// Raised after a successful save with a null first argument and the route id, just before
        /// the screen is closed with a back press.
        /// </summary>
        public event EventHandler<OrderRowModifiedEventArgs> OnOrderRowModified;

        /// <summary>
        /// Route copy this screen reads for titles, reference suggestions, cargo and unit lookups,
        /// and the pickup task search in Save. Row matching in Save uses the in-memory route
        /// fetched by _routeID instead.
        /// </summary>
        RealmRoute Route { get; set; }

        #endregion variables

        #region properties

        TextView _loadingTimesDateTitle { get; set; }

        TextView _loadingTimesDateTv { get; set; }

        Button _loadingTimesDateBt { get; set; }

        /* OLD */
        public TextView LoadingTimesTitle { get; set; }

        public TextView LoadingTimesSeparator { get; set; }

        TextView LoadingTimesTitle1 { get; set; }

        TextView BeginDate { get; set; }

        Button BeginDateBt { get; set; }

        TextView LoadingTimesSeparator1 { get; set; }

        TextView BeginTime { get; set; }

        Button BeginTimeBt { get; set; }

        TextView LoadingTimesTitle2 { get; set; }

        TextView EndDate { get; set; }

        Button EndDateBt { get; set; }

        TextView LoadingTimesSeparator2 { get; set; }

        TextView EndTime { get; set; }

        Button EndTimeBt { get; set; }
        /* OLD */

        static RealmPlace SelectedDeparturePlace { get; set; }
        /// <summary>
        /// Static selections shared by all instances. InitOnce assigns them for each new screen,
        /// the selector and picker handlers update them, and Validate and Save read them.
        /// </summary>
        static RealmPlace SelectedDestinationPlace { get; set; }
        static RealmCargo SelectedCargo { get; set; }
        static RealmUnit SelectedUnit { get; set; }
        /// <summary>
        /// Taken from the order row in InitOnce or from the chosen cargo in CargoSelected. Save
        /// overwrites it with the trimmed text of the billing name field, or with null when that
        /// field is blank.
        /// </summary>
        static string BillingName { get; set; }

        /// <summary>
        /// Pager hosting this page; null when the fragment is shown on its own.
        /// </summary>
        public IHazMatViewPagerFragment ViewPager { get; set; }

        #endregion properties

        #region show

        /// <summary>
        /// Reads the "Route" and "Task" long extras. A missing extra gives 0, and the lookup in the
        /// next overload then runs with that id.
        /// </summary>
        public static void Show(Intent intent)
        {
            var routeId = intent.GetLongExtra("Route", default);
            var taskId = intent.GetLongExtra("Task", default);

            Show(routeId, taskId);
        }

        /// <summary>
        /// Finds the task with taskID across all visits of the route. It uses that task as the
        /// pickup and its Pair as the delivery, with their visits and the task's order row. The
        /// task pair list fragment is shown first, then the pager above it.
        /// </summary>
        public static void Show(long routeID, long? taskID)
        {
            var route = R2MSApp.Db.GetRouteAsMemoryClone(routeID);
            
            var task = route.Visits.SelectMany(v => v.Tasks).FirstOrDefault(t => t.Id == taskID);
            var taskPair = new TaskPairGroup
            {
                PickupTask = task,
                DepartureVisit = task.Visit,
                DeliveryTask = task.Pair,
                DestinationVisit = task.Pair.Visit,
                OrderRow = task.OrderRow
            };

            // The list fragment goes onto the stack before the pager, so leaving the pager returns
            // the user to that list.
            var openRouteFragment = new OpenOrderTaskPairGroupsFragment(route);
            R2MSApp.MainActivity.ShowFragment(openRouteFragment, true, false);
            Show(route, taskPair);
        }

        /// <summary>
        /// Builds the pager for the given route and pair and opens it. Any exception while doing so
        /// is logged and nothing is shown.
        /// </summary>
        public static void Show(RealmRoute route, TaskPairGroup taskPair)
        {
            try
            {
                global::Android.Support.V4.App.Fragment fragment = new CreateTaskPairViewPagerFragment(route, taskPair);

                // The hazardous material page is seeded with an editable clone of the row's
                // material before the pager is shown. A pair, row or material that is null passes
                // null through the null-conditionals.
                HazardousMaterialFragment.Init(taskPair?.OrderRow?.HazardousMaterial?.CreateEditableClone());
                R2MSApp.MainActivity.ShowFragment(fragment, true, false);
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }

        }

        /// <summary>
        /// Pager type for this page. The empty constructor lets the framework recreate it, and the
        /// other constructor passes a factory that builds this fragment with the captured route and
        /// pair.
        /// </summary>
        private class CreateTaskPairViewPagerFragment : HazMatViewPagerFragment<OpenOrderCreateTaskPairFragment>
        {
            public CreateTaskPairViewPagerFragment()
            {
            }

            public CreateTaskPairViewPagerFragment(RealmRoute route, TaskPairGroup taskPair)
                : base(() => new OpenOrderCreateTaskPairFragment(route, taskPair))
            {
            }
        }

        #endregion show

        #region LifeCycle

        /// <summary>
        /// Used by the framework when it recreates the fragment. The fields are then filled by
        /// LoadInstanceState in OnCreate rather than by InitOnce.
        /// </summary>
        public OpenOrderCreateTaskPairFragment()
        {
        }

        public OpenOrderCreateTaskPairFragment(RealmRoute route, TaskPairGroup taskPairInfo)
        {
            InitOnce(route, taskPairInfo);
        }

        /// <summary>
        /// Writes the route, the pair, the begin time, the loader ident and the end time into the
        /// bundle. Unlike OnSaveInstanceState it writes no begin or end date. Times are stored as
        /// ToBinary longs so that FromBinary in LoadInstanceState restores them together with their
        /// DateTimeKind.
        /// </summary>
        public void SaveInstanceState(Bundle outState)
        {
            Utils.SaveInstanceState(outState, Route);
            _taskPairGroup?.SaveInstanceState(outState);
            outState.PutLong(nameof(_beginTime), _beginTime.ToBinary());
            // A null ident or end time is left out of the bundle, and LoadInstanceState checks
            // ContainsKey before it reads either one.
            if (selectedLoaderIdent is object)
            {
                outState.PutString(nameof(selectedLoaderIdent), selectedLoaderIdent);
            }
            if (_endTime.HasValue)
            {
                outState.PutLong(nameof(_endTime), _endTime.Value.ToBinary());
            }
        }

        /// <summary>
        /// Puts the route, pair and static selections in place for a new screen. Passing a null
        /// route throws ArgumentNullException. The route must have an id, because Id.Value is read
        /// right after.
        /// </summary>
        private void InitOnce(RealmRoute route, TaskPairGroup taskPairInfo)
        {
            Route = route ?? throw new ArgumentNullException(@"Route may not be null.");
            // Selections are static and shared by every instance, so each of them is reset or
            // overwritten here. Otherwise values from the previous screen would leak into this
            // one.
            customerAcknowledgement = null;

            // The id is kept separately so that Save can fetch the live route in memory.
            _routeID = route.Id.Value;
            _taskPairGroup = taskPairInfo;
            // Now is the default begin. OnCreateView may replace it with the start of a loading
            // request or the arrival at the departure visit.
            _beginTime = System.DateTime.Now;

            // The loader is preselected only when every sub pair uses the same loader ident,
            // including the case where all are null. Otherwise the user has to pick one.
            var selectableLoaderIdents = _taskPairGroup.SubTaskPairInfos.Select(tp => tp.PickupTask.LoaderIdent).Distinct();
            // Example: sub pairs with loader idents "A" and "A" give one distinct value, so "A" is
            // preselected. With "A" and "B" there are two values, so the ident becomes null.
            if (selectableLoaderIdents.Count() == 1)
            {
                selectedLoaderIdent = selectableLoaderIdents.First();
            }
            else
            {
                selectedLoaderIdent = null;
            }

            // Cleared first, so the name of the previous screen's row cannot remain when this row
            // has none.
            BillingName = null;
            if (_taskPairGroup is object)
            {
                if (_taskPairGroup.DepartureVisit is object)
                {
                    SelectedDeparturePlace = Utils.PlaceFromVisit(_taskPairGroup.DepartureVisit);
                }

                if (_taskPairGroup.DestinationVisit is object)
                {
                    SelectedDestinationPlace = Utils.PlaceFromVisit(_taskPairGroup.DestinationVisit);
                }

                if (_taskPairGroup.OrderRow?.CargoId is object)
                {
                    // The cargo comes from the route copy when possible, but its Loadable flag is
                    // refreshed from the data source. That flag controls whether the loader and
                    // weighing fields are shown.
                    SelectedCargo = Route.Cargos.FirstOrDefault(c => c.Id == _taskPairGroup.OrderRow.CargoId) ?? DataSource.GetCargo(_taskPairGroup.OrderRow.CargoId);
                    // SelectedCargo can still be null here when neither the route copy nor the
                    // data source knows the id. In that case the data source lookup here is also
                    // null and no flag is copied.
                    var updateFromBackend = DataSource.GetCargo(_taskPairGroup.OrderRow.CargoId);
                    if (updateFromBackend is object)
                    {
                        SelectedCargo.Loadable = updateFromBackend.Loadable;
                    }
                }
                else
                {
                    SelectedCargo = null;
                }

                if (_taskPairGroup.OrderRow?.BillingName != null)
                {
                    BillingName = _taskPairGroup.OrderRow?.BillingName;
                }
                
                // The unit is looked up in the route's own units first, and only then in the data
                // source.
                if (_taskPairGroup.PickupTask?.AmountsPlanned?.UnitId is object)
                {
                    SelectedUnit = Route.Units.FirstOrDefault(c => c.Id == _taskPairGroup.PickupTask.AmountsPlanned.UnitId) ?? DataSource.GetUnit(_taskPairGroup.PickupTask.AmountsPlanned.UnitId);
                }
            }
        }

        /// <summary>
        /// Switches the pager to the hazardous material page.
        /// </summary>
        private void _hazMatButton_Click(object sender, System.EventArgs e)
        {
            ViewPager?.SwitchPage();
        }

        /// <summary>
        /// Fills the cargo and billing name fields from the static selections before the fetch, so
        /// they show at once without waiting for the backend.
        /// </summary>
        private void InitBeforeFetchingDataFromBackend()
        {
            _editTextSelectedCargo.Text = SelectedCargo?.Name;
            _billingName.Text = BillingName;
        }

        /// <summary>
        /// Called from the background fetch task, so the spinner and selector updates are sent to
        /// the UI thread.
        /// </summary>
        private void InitAfterFetchingDataFromBackend()
        {
            Activity.RunOnUiThread(UpdateUiAfterFetchingDataFromBackend);
        }


        /// <summary>
        /// Turns on the options menu so OnCreateOptionsMenu runs. A bundle is present only when the
        /// fragment is being recreated, and then its fields are restored from that bundle.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                HasOptionsMenu = true;
                base.OnCreate(savedInstanceState);
                if (savedInstanceState is object)
                {
                    LoadInstanceState(savedInstanceState);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Inflates the layout and sets up the action bar and title, then looks up every view and
        /// wires its handlers. When there is an unfinished loading it prefills the fields from it,
        /// otherwise it only sets up the image list. After that it shows the times, sets the button
        /// visibilities and handles non-loadable cargo. The order matters: loadingRequestFinished
        /// and _beginTime must be set before SetLoadingRequestButtonVisibility runs and before
        /// _beginDate is taken.
        /// </summary>
        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            global::Android.Views.View view = null;
            view = inflater.Inflate(Resource.Layout.open_order_create_order_row_fragment, container, false);

            // The host must be a MainActivity, because the drawer and action bar calls below
            // depend on it.
            var activity = Activity as MainActivity;
            activity.SetDrawerEnabled(false);

            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);

            // Both the order id and the customer name come from the first order of the route.
            // Either is empty when the route has no orders.
            var orderId = Route?.Orders?.FirstOrDefault()?.Id?.ToString();
            var customerName = Route?.Orders?.FirstOrDefault()?.Customer?.Name;
            var screenTitle = Utils.ScreenIsWiderThan(Context, WideScreenTreshold) ?
                "Tilaus: " + orderId + "        Asiakas: " + customerName :
                "Tilaus: " + orderId;

            // A page inside the pager hands its title to the pager, while a fragment shown on its
            // own sets the activity title.
            if (ViewPager is null)
            {
                activity.Title = screenTitle;
            }
            else
            {
                ViewPager.SetTitle(screenTitle);
            }

            var imagesRecyclerView = view.FindViewById<global::Android.Support.V7.Widget.RecyclerView>(Resource.Id.imagesRecyclerView);
            // Attached images are shown in a grid of two columns.
            imagesRecyclerView.SetLayoutManager(new global::Android.Support.V7.Widget.GridLayoutManager(Context, 2));

            _editTextAdditionalDetails = view.FindViewById<TextView>(Resource.Id.editTextAdditionalDetails);
            _departurePlaceSelector = view.FindViewById<PlaceSearchEditView>(Resource.Id.departurePlaceSelector);
            // The departure place address cannot be edited here, while the destination address can
            // (set below).
            _departurePlaceSelector.NormalPlaceAddressEditable = false;
            _departurePlaceSelector.Hint = "Valitse lähtöpaikka";
            _departurePlaceSelector.SelectedItemChanged += _departurePlaceSelector_SelectedItemChanged;
            // Editing the departure place clears the selection, which hides the loading request
            // button until a place with an id is chosen again.
            _departurePlaceSelector.OnEditClick += _departurePlaceSelector_OnEditClick;
            
            _editTextOfficeDetails = view.FindViewById<TextView>(Resource.Id.editTextOfficeDetails);

            _officeDetailsTitle = view.FindViewById<TextView>(Resource.Id.officeDetailsTitle);

            // The billing name field, its title and the office details are always shown on this
            // screen.
            _billingName = view.FindViewById<EditText>(Resource.Id.billingName);
            _billingName.Visibility = ViewStates.Visible;
            view.FindViewById<TextView>(Resource.Id.billingNameTitle).Visibility = _billingName.Visibility;
            _editTextOfficeDetails.Visibility = ViewStates.Visible;
            _officeDetailsTitle.Visibility = ViewStates.Visible;
            _destinationPlaceSelector = view.FindViewById<PlaceSearchEditView>(Resource.Id.destinationPlaceSelector);
            _destinationPlaceSelector.NormalPlaceAddressEditable = true;
            _destinationPlaceSelector.Hint = "Valitse määräpaikka";
            _destinationPlaceSelector.SelectedItemChanged += _destinationPlaceSelector_SelectedItemChanged;
            _editTextSelectedCargo = view.FindViewById<TextView>(Resource.Id.editTextSelectedCargo);
            _selectProductBt = view.FindViewById<Button>(Resource.Id.selectProductBt);
            _selectProductBt.Click += _selectProductBt_Click;
            // The product button reads as a choose action when no cargo is selected and as a
            // change action when one is already selected.
            if (SelectedCargo is null)
            {
                _selectProductBt.Text = "valitse";
            }
            else
            {
                _selectProductBt.Text = "vaihda";
            }

            _loaderTitle = view.FindViewById<TextView>(Resource.Id.loaderTitle);
            _editTextSelectedLoader = view.FindViewById<Spinner>(Resource.Id.editTextSelectedLoader);
            _editTextSelectedLoader.ItemSelected += _editTextSelectedLoader_ItemSelected;
            _editTextAmount = view.FindViewById<EditText>(Resource.Id.editTextAmount);
            _editTextSelectedUnit = view.FindViewById<Spinner>(Resource.Id.editTextSelectedUnit);
            _editTextSelectedUnit.ItemSelected += _editTextSelectedUnit_ItemSelected;
            _editTextKilometers = view.FindViewById<AutoCompleteTextView>(Resource.Id.editTextKilometers);
            _editTextLittera = view.FindViewById<AutoCompleteTextView>(Resource.Id.editTextLittera);
            _litteraSpinner = view.FindViewById<Spinner>(Resource.Id.litteraSpinner);
            _weighingNumberTitle = view.FindViewById<TextView>(Resource.Id.weighingNumberTitle);
            _editTextWeighingNumber = view.FindViewById<TextView>(Resource.Id.editTextWeighingNumber);
            _okButton = view.FindViewById<Button>(Resource.Id.okButton);
            _okButton.Click += Ok_Click;

            if (_taskPairGroup == null)
            {
                view.FindViewById<Button>(Resource.Id.okButton).Text = "Lisää tuote";
            }
            else
            {
                view.FindViewById<Button>(Resource.Id.okButton).Text = "Lisää tapahtuma";
            }

            // Autocomplete suggestions for the reference field are the distinct, non-empty
            // customer references of all tasks on the route. InitLittera may hide this field and
            // show a spinner in its place.
            var littera = Route.Visits.SelectMany(v => v.Tasks).Select(t => t.CustomerReference).Where(x => !IsNullOrEmpty(x)).Distinct().ToArray();

            _editTextLittera.Adapter = new ArrayAdapter<string>(Context, global::Android.Resource.Layout.SimpleListItem1, littera);

            _beginTimeTv = view.FindViewById<TextView>(Resource.Id.loadingFixedBeginTimes);
            _endTimeTv = view.FindViewById<TextView>(Resource.Id.loadingFixedEndTimes);

            // The begin and end time texts open time pickers when tapped.
            _beginTimeTv.Click += _beginTimeButton_Click;
            _endTimeTv.Click += _endTimeButton_Click;

            // The old title views are looked up only so that the non-loadable cargo branch below
            // can relabel the title.
            LoadingTimesSeparator = view.FindViewById<TextView>(Resource.Id.loadingOldSeparator2);
            LoadingTimesTitle = view.FindViewById<TextView>(Resource.Id.loadingOldTitle);

            _loadingRequestButton = view.FindViewById<Button>(Resource.Id.loadingRequestButton);
            _loadingRequestButton.Click += _loadingRequestButton_Click;

            _calculateWeightButton = view.FindViewById<Button>(Resource.Id.calculateWeightButton);
            _calculateWeightButton.Click += CalculateWeightButton_Click;

            // Both the unfinished-loading path and Validate use _taskPairGroup without a null
            // check, so this screen needs a task pair. The null checks for the button texts never
            // pick the "Lisää tuote" branch here.
            var unfinishedLoading = _taskPairGroup.GetUnfinishedLoading();

            RealmLoadingRequest loadingRequest = null;
            if (unfinishedLoading is object)
            {
                // An existing loading is being completed, so the button reads as modify. The
                // places are locked, and the product cannot be changed because the product button
                // is hidden.
                _okButton.SetText(Resource.String.order_row_modify);
                _departurePlaceSelector.Enabled = false;
                _destinationPlaceSelector.Enabled = false;
                _selectProductBt.Visibility = ViewStates.Gone;

                loadingRequest = unfinishedLoading.PickupTask.LoadingRequest;
                // A finished loading request locks the loader and unit and prefills the actual
                // loaded amount, weighing number and times from the request.
                if (loadingRequest?.State == "FINISHED")
                {
                    loadingRequestFinished = true;
                    _editTextSelectedLoader.Enabled = false;
                    _editTextSelectedUnit.Enabled = false;
                    // Only the first loaded amount of the request is used.
                    double? loadedAmount = loadingRequest.LoadedAmount1;
                    if (loadedAmount is double)
                    {
                        // When the loaded unit differs from the ordered unit, the amount is
                        // converted into the ordered unit. If conversion fails, the raw amount is
                        // kept and a toast is shown next to the amount field.
                        if (loadingRequest.LoadedUnit1Id != loadingRequest.Unit1Id)
                        {
                            var orderedUnitName = DataSource.GetUnit(loadingRequest.Unit1Id)?.Name;
                            var loadedUnitName = DataSource.GetUnit(loadingRequest.LoadedUnit1Id)?.Name;
                            if (Utils.TryConvertToUnit((decimal)loadedAmount, loadedUnitName, orderedUnitName, out decimal modifiedAmount))
                            {
                                loadedAmount = (double)modifiedAmount;
                            }
                            else
                            {
                                var errorText = Format("Määrää: {0} {1} ei voida muuntaa yksikköön: '{2}'.", loadedAmount, loadedUnitName, orderedUnitName);
                                var toast = Toast.MakeText(Context, errorText, ToastLength.Long);
                                // The toast is posted with a delay so the amount field has a
                                // screen position to anchor to once layout has run.
                                _editTextAmount.PostDelayed(() =>
                                {
                                    int[] location = new int[2];
                                    _editTextAmount.GetLocationOnScreen(location);
                                    toast.SetGravity(GravityFlags.Left | GravityFlags.Top, location[0], location[1]);
                                    toast.Show();
                                }, 100);
                            }
                        }
                    }

                    // When the request has no loaded amount, the field is left empty.
                    _editTextAmount.Text = loadedAmount?.ToString();
                    _editTextWeighingNumber.Text = loadingRequest.WeighingIdentifier;
                    selectedLoaderIdent = loadingRequest.LoaderIdent;
                    // The begin time is the request's start when it has one, then the arrival at
                    // the departure visit, then now.
                    _beginTime = loadingRequest.Started ?? unfinishedLoading.DepartureVisit.RealArrival ?? System.DateTime.Now;
                    _endTime = loadingRequest.Ended;

                    // Times from the request are capped at now, because the date pickers do not
                    // allow future dates.
                    if (_beginTime > System.DateTime.Now)
                    {
                        _beginTime = System.DateTime.Now;
                    }

                    if (_endTime is DateTime endTime && endTime > System.DateTime.Now)
                    {
                        _endTime = System.DateTime.Now;
                    }
                }
                else
                {
                    // Without a finished request, the fields come from the pickup task: its
                    // ordered planned amount, its weighing id and its loader.
                    _editTextAmount.Text = unfinishedLoading.PickupTask.AmountsOrdered?.PlannedAmount?.ToString();
                    _editTextWeighingNumber.Text = unfinishedLoading.PickupTask.WeighingIdentifier;
                    selectedLoaderIdent = unfinishedLoading.PickupTask.LoaderIdent;
                    _beginTime = unfinishedLoading.DepartureVisit.RealArrival ?? System.DateTime.Now;
                }
                _editTextLittera.Text = unfinishedLoading.PickupTask.CustomerReference;
                _editTextKilometers.Text = unfinishedLoading.DeliveryTask.Km?.ToString();
                // Infos with TargetOffice false or null fill the additional details field, and the
                // first info with TargetOffice true fills the office details field.
                _editTextAdditionalDetails.Text = unfinishedLoading.DeliveryTask.TaskAdditionalInfos.FirstOrDefault(ai => ai.TargetOffice != true)?.InfoText;
                _editTextOfficeDetails.Text = unfinishedLoading.DeliveryTask.TaskAdditionalInfos.FirstOrDefault(ai => ai.TargetOffice == true)?.InfoText;
                // Attachments of all the delivery task's infos are gathered into one list for the
                // image grid.
                var allAttachments = unfinishedLoading.DeliveryTask.TaskAdditionalInfos.SelectMany(ai => ai.Attachments).ToList();
                InitImageView(view: imagesRecyclerView, attachments: allAttachments, savedInstanceState: savedInstanceState);
            }
            else
            {
                InitImageView(view: imagesRecyclerView, attachments: null, savedInstanceState: savedInstanceState);
            }

            // The end time text stays empty while no end time is set.
            _beginTimeTv.Text = _beginTime.ToShortTimeString();
            _endTimeTv.Text = _endTime?.ToShortTimeString();

            _hazMatButton = view.FindViewById<Button>(Resource.Id.hazardousMaterialButton);
            _hazMatButton.Visibility = ViewStates.Visible;
            _hazMatButton.Click += _hazMatButton_Click;
            // Runs after loadingRequestFinished has been set above, because that flag hides the
            // loading request button and the weight calculator.
            SetLoadingRequestButtonVisibility();
            // The begin date is taken only now, so that it reflects any begin time prefilled from
            // a loading request.
            _beginDate = _beginTime.Date;


            SetupLoadingDateUi(view, unfinishedLoading, loadingRequest);
            SubscribeEvents();

            _editTextAmount.FocusChange += Amount_FocusChange;

            // Non-loadable cargo hides the loader and weighing fields and clears them, so no
            // loader or weighing number is saved.
            if (SelectedCargo?.Loadable == false)
            {
                _loaderTitle.Visibility = ViewStates.Gone;
                _weighingNumberTitle.Visibility = ViewStates.Gone;
                _editTextSelectedLoader.Visibility = ViewStates.Gone;
                _editTextWeighingNumber.Text = null;
                _editTextWeighingNumber.Visibility = ViewStates.Gone;
                selectedLoaderIdent = null;
                LoadingTimesTitle.Text = "Aika";
            }
          
            // Runs last, after the static places are in place, because the reference codes come
            // from those places.
            InitLittera();

            return view;
        }

        protected void SubscribeEvents()
        {
            // Focus and signature handlers are added only once. OnCreateView and OnResume both
            // call this, and a second subscription would run each handler twice.
            if (!eventsSubscribed)
            {
                SignatureActivity.OnOKButtonPressed += SignatureActivity_OnOKButtonPressed;
                _editTextKilometers.FocusChange += _editTextKilometers_FocusChange;
                _editTextLittera.FocusChange += _litteraTv_FocusChange;
                // ItemClick is not removed in UnsubscribeEvents, so each new view adds its own
                // handler to its own field.
                _editTextKilometers.ItemClick += _editTextKilometers_ItemClick;
            }

            eventsSubscribed = true;
        }

        /// <summary>
        /// Stores the result of the signature screen as a static acknowledgement. It holds the sign
        /// time, the signer's name and an attachment with the given MIME type, the base64 content
        /// and a new Guid. Errors are logged.
        /// </summary>
        private void SignatureActivity_OnOKButtonPressed(string nameClarification, string contentType, string autographDataAsBase64String)
        {
            try
            {
                customerAcknowledgement = new RealmCustomerAcknowledgement
                {
                    SignTime = Utils.GetDateNow(),
                    SignerName = nameClarification,
                    Signature = new RealmAttachment
                    {
                        MimeType = contentType,
                        Content = autographDataAsBase64String,
                        Guid = System.Guid.NewGuid().ToString()
                    }
                };
                // After a signature the hazardous material page can no longer be edited.
                ViewPager?.HazMatPage.SetEditable(false);
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }

        /// <summary>
        /// Removes the handlers added by SubscribeEvents. It is called from OnDetach, and OnResume
        /// adds them again.
        /// </summary>
        protected void UnsubscribeEvents()
        {
            if (eventsSubscribed)
            {
                SignatureActivity.OnOKButtonPressed -= SignatureActivity_OnOKButtonPressed;
                _editTextKilometers.FocusChange -= _editTextKilometers_FocusChange;
                _editTextLittera.FocusChange -= _litteraTv_FocusChange;
            }

            eventsSubscribed = false;
        }

        /// <summary>
        /// Decides whether the reference code is picked from a list or typed freely, based on the
        /// code numbers of the chosen places.
        /// </summary>
        private void InitLittera()
        {
            // Example: departure codes {"A1","B2"} and destination codes {"B2"} give the spinner
            // entries "", "A1" and "B2". With no codes at all, the free text field is shown
            // instead.
            var allDepartureLitteras = SelectedDeparturePlace?.CodeNumbers ?? new string[0];
            var allDestinationLitteras = SelectedDestinationPlace?.CodeNumbers ?? new string[0];
            var allLitteras = allDepartureLitteras.Concat(allDestinationLitteras).Distinct();

            // When the places have codes, a spinner replaces the free text field. Save reads
            // whichever one is visible.
            if (allLitteras.Any())
            {
                var list = allLitteras.ToList();
                // The first spinner entry is empty so that no reference code needs to be chosen.
                list.Insert(0, string.Empty);
                var adapter = new ArrayAdapter<string>(Context, global::Android.Resource.Layout.SimpleSpinnerItem , list);
                    adapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
                _litteraSpinner.Adapter = adapter;
                _litteraSpinner.Visibility = ViewStates.Visible;
                _editTextLittera.Visibility = ViewStates.Gone;
            }
            else
            {
                _litteraSpinner.Visibility = ViewStates.Gone;
                _editTextLittera.Visibility = ViewStates.Visible;
            }
        }

        #endregion LifeCycle

        #region date time sections

        private void SetupLoadingDateUi(global::Android.Views.View view, TaskPairGroup unfinishedLoading, RealmLoadingRequest loadingRequest)
        {
        }

        /// <summary>
        /// Opens a date picker set to today. Its result is handled by PickerCallback.
        /// </summary>
        private void _loadingTimesDateTv_Click(object sender, EventArgs e)
        {
            DateTime today = DateTime.Now;
            // The picker month is zero based, hence the minus one. MaxDate blocks future days.
            DatePickerDialog dialog = new DatePickerDialog(Activity, PickerCallback, today.Year, today.Month - 1, today.Day);
            dialog.DatePicker.MaxDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            dialog.Show();
        }

        /// <summary>
        /// Moves the begin to the chosen day while keeping its clock time, shows the date, then
        /// asks whether the loading ends on another day. Answering yes opens the end date picker,
        /// and answering no leaves the end date as it is.
        /// </summary>
        private void PickerCallback(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            _beginDate = e.Date;
            _loadingTimesDateTv.Text = e.Date.ToString("dd.MM.yy");
            // Example: begin 5th at 14:30:10 and picked date 3rd gives a begin of 3rd at 14:30:10.
            _beginTime = new DateTime(e.Date.Year, e.Date.Month, e.Date.Day, _beginTime.Hour, _beginTime.Minute,
                _beginTime.Second);

            var yesNoDialog = new YesNoDialog(null, "Syötetäänkö eriävä lopetuspäivämäärä?",
                (s, eArgs) => { EndingTimesInput(e.Date); },
                (s, eArgs) => { },
                Activity);
            yesNoDialog.Show();
        }

        /// <summary>
        /// Opens the end date picker on today, limited so that it can only offer days between the
        /// begin date and today.
        /// </summary>
        private void EndingTimesInput(DateTime beginDate)
        {
            DateTime today = DateTime.Now;
            DatePickerDialog dialog = new DatePickerDialog(Activity, EndTimePickerCallback, today.Year,
                today.Month - 1, today.Day);
            
            dialog.DatePicker.MaxDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // The end date can be no earlier than the begin date.
            dialog.DatePicker.MinDate = new DateTimeOffset(beginDate).ToUnixTimeMilliseconds();
            dialog.Show();
        }

        /// <summary>
        /// Stores the end date and shows the period as begin date and end date, both as
        /// day.month.year with a two-digit year.
        /// </summary>
        private void EndTimePickerCallback(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            _endDate = e.Date;
            _loadingTimesDateTv.Text = _beginTime.Date.ToString("dd.MM.yy") + "-" + e.Date.ToString("dd.MM.yy");
        }

        /// <summary>
        /// The result code is not checked; only the request code and the presence of the "Weight"
        /// extra decide whether the result is used.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only results of the weight calculator that carry a "Weight" extra replace the
            // amount.
            if (requestCode == CalculateWeightRequestCode && data != null && data.HasExtra("Weight"))
            {
                double weight = data.GetDoubleExtra("Weight", 0.0);
                _editTextAmount.Text = weight.ToString();
            }
        }

        /// <summary>
        /// Opens the weight calculator with the name of the selected unit. Any error is logged and
        /// shown in an error dialog.
        /// </summary>
        private void CalculateWeightButton_Click(object sender, EventArgs e)
        {
            try
            {
                global::Android.Views.View view = LayoutInflater.Inflate(Resource.Layout.CalculateWeightLayout, null);
                CalculateWeightDialog.Show(this, SelectedUnit?.Name);
            }
            catch (System.Exception ex)
            {
                Utils.AutoLog(ex);
                ErrorDialog.Show(ex.Message, Resource.String.open_order_error_title);
            }
        }

        /// <summary>
        /// Clearing the departure place also reevaluates both button visibilities.
        /// </summary>
        private void _departurePlaceSelector_OnEditClick(object sender)
        {
            SelectedDeparturePlace = null;
            SetLoadingRequestButtonVisibility();
        }

        /// <summary>
        /// Decides whether the loading request button is shown, then recomputes the weight
        /// calculator, whose visibility depends on this button.
        /// </summary>
        private void SetLoadingRequestButtonVisibility()
        {
            // Loading can be requested only from a known place (one with an id) that allows it,
            // and not after the request has finished.
            if (!loadingRequestFinished && SelectedDeparturePlace?.Id != null && (SelectedDeparturePlace?.AllowLoadingRequest ?? false))
            {
                _loadingRequestButton.Visibility = ViewStates.Visible;
            }
            else
            {
                _loadingRequestButton.Visibility = ViewStates.Gone;
            }
            SetCalculateWeightVisibility();
        }

        /// <summary>
        /// The spinner position indexes _unitList, because the unit adapter is built on that list
        /// in the same order.
        /// </summary>
        private void _editTextSelectedUnit_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            SelectedUnit = _unitList[e.Position];
            SetCalculateWeightVisibility();
        }

        /// <summary>
        /// Example: with the loading request button hidden, no finished request, and a unit whose
        /// name is a key in WeightUnitConversionFactors, the calculator is shown. A unit name
        /// missing from that table hides it.
        /// </summary>
        private void SetCalculateWeightVisibility()
        {
            // The weight calculator is shown only for weight units with a conversion factor, and
            // only when no loading request is possible or finished.
            if (_loadingRequestButton.Visibility != ViewStates.Visible && SelectedUnit?.Name != null
                && !loadingRequestFinished && Constants.WeightUnitConversionFactors.ContainsKey(SelectedUnit.Name))
            {
                _calculateWeightButton.Visibility = ViewStates.Visible;
            }
            else
            {
                _calculateWeightButton.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Position 0 is the blank loader added by FetchLoaders, and choosing it stores that
        /// loader's ident.
        /// </summary>
        private void _editTextSelectedLoader_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            selectedLoaderIdent = _loaderList[e.Position].Ident;
        }

        /// <summary>
        /// Locks the screen orientation while the picker is open. Cancelling releases it through
        /// Tpd_CancelEvent, and picking a time releases it in EndTimeCallback. The picker starts at
        /// the current end time, or at now when no end time is set.
        /// </summary>
        private void _endTimeButton_Click(object sender, EventArgs e)
        {
            Utils.LockOrientation();
            TimePickerDialog dialog = new TimePickerDialog(Context, EndTimeCallback, (_endTime ?? DateTime.Now).Hour, (_endTime ?? DateTime.Now).Minute, true);
            dialog.CancelEvent += Tpd_CancelEvent;
            dialog.Show();
        }

        private void Tpd_CancelEvent(object sender, EventArgs e)
        {
            Utils.ReleaseOrientation();
        }

        /// <summary>
        /// Example: begin on the 5th at 08:15 with no end date; picking 16:00 gives an end on the
        /// 5th at 16:00. Picking 08:15 instead makes the end equal to the begin.
        /// </summary>
        private void EndTimeCallback(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // The end time is placed on the chosen end date when there is one, otherwise on the
            // begin day, or on today when begin is unset.
            var beginDate = _endDate.HasValue ? _endDate.Value.Date : _beginTime == default ? DateTime.Now.Date : _beginTime.Date;

            // Picking the same clock time as the begin keeps the end equal to the begin, so a
            // later change of the begin time still moves the end with it (see BeginTimeCallback).
            if (e.HourOfDay == _beginTime.Hour && e.Minute == _beginTime.Minute)
            {
                _endTime = _beginTime;
            }
            else
            {
                // The seconds of the end are always zero here.
                _endTime = beginDate + new TimeSpan(e.HourOfDay, e.Minute, 0);
            }

            _endTimeTv.Text = _endTime.Value.ToShortTimeString();
            Utils.ReleaseOrientation();
        }

        /// <summary>
        /// Locks the orientation while the picker is open; BeginTimeCallback releases it.
        /// </summary>
        private void _beginTimeButton_Click(object sender, EventArgs e)
        {
            Utils.LockOrientation();
            TimePickerDialog dialog = new TimePickerDialog(Context, BeginTimeCallback, _beginTime.Hour, _beginTime.Minute, true);
            dialog.Show();
        }

        /// <summary>
        /// Example: begin and end both 08:00, and 09:00 is picked, so both become 09:00. If the end
        /// was 16:00, only the begin becomes 09:00 and the end stays.
        /// </summary>
        private void BeginTimeCallback(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // When the date view or its text is null, the picked time lands on today; otherwise it
            // lands on the day of the current begin time.
            var beginDate = _loadingTimesDateTv?.Text == null ? DateTime.Now.Date : new System.DateTime(_beginTime.Year, _beginTime.Month, _beginTime.Day) ;
            var dateTime = beginDate + new TimeSpan(e.HourOfDay, e.Minute, 0);
            // The end follows the begin while it is unset or still equal to the begin. A
            // separately picked end is kept.
            if (_endTime == null || _endTime == _beginTime)
            {
                _endTime = dateTime;
                _endTimeTv.Text = dateTime.ToShortTimeString();
            }

            _beginTime = dateTime;
            _beginTimeTv.Text = dateTime.ToShortTimeString();
            Utils.ReleaseOrientation();
        }

        /// <summary>
        /// A new destination changes which kilometre completions apply.
        /// </summary>
        private void _destinationPlaceSelector_SelectedItemChanged(object sender, System.EventArgs e)
        {
            SelectedDestinationPlace = _destinationPlaceSelector.GetPlace();
            RefreshKilometerCompletions();
        }
        
        /// <summary>
        /// Stores the new departure place and checks it against the chosen cargo. It then refreshes
        /// the kilometre completions and the button visibilities.
        /// </summary>
        private void _departurePlaceSelector_SelectedItemChanged(object sender, System.EventArgs e)
        {
            SelectedDeparturePlace = _departurePlaceSelector.GetPlace();

            // Cargo that the new departure place does not allow is cleared with an error. An empty
            // allowed list means every cargo is allowed.
            if (SelectedCargo != null && SelectedDeparturePlace?.Id is object)
            {
                // The place is read again from the data source so that its allowed cargo list is
                // the stored one.
                var place = DataSource.GetPlace(SelectedDeparturePlace.Id);
                var allowedCargoIds = place.GetPlainAllowedCargoIds();
                
                if (allowedCargoIds != null && allowedCargoIds.Count > 0)
                {
                    var isAllowed = allowedCargoIds.Any(a => a == SelectedCargo.Id);
                    if (!isAllowed)
                    {
                        ErrorDialog.Show(Activity, Resource.String.shared_error_not_allowed_cargo, Resource.String.shared_error);
                        SelectedCargo = null;
                        _editTextSelectedCargo.Text = "";
                    }

                }
            }

            RefreshKilometerCompletions();
            SetLoadingRequestButtonVisibility();
        }

        /// <summary>
        /// Rebuilds the kilometre suggestions from the route of the departure visit and the two
        /// chosen places. It is skipped while the fragment has no Context, and errors are logged.
        /// </summary>
        private void RefreshKilometerCompletions()
        {
            try
            {
                if (Context != null)
                {
                    _editTextKilometers.Adapter = new KilometerCompletionAdapter(Context, _taskPairGroup.DepartureVisit.Route, SelectedDeparturePlace, SelectedDestinationPlace);
                }
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }

        /// <summary>
        /// Registers this fragment with the app, fills the fields that need no fetch, and starts
        /// the unit and loader fetch. OnStop undoes the registration.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            SetProgressBarVisibility(false);
            R2MSApp.Instance.RegisterFragment(this);

            InitBeforeFetchingDataFromBackend();

            // Units and loaders are fetched off the UI thread. The spinners are filled back on the
            // UI thread only after both have been fetched.
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    
                    // The fetches run one after the other. Each one catches its own errors, so
                    // loaders are still fetched after a failed unit fetch, and the spinners are
                    // always filled afterwards.
                    await FetchUnits();
                    await FetchLoaders();
                    
                    InitAfterFetchingDataFromBackend();
                }
                catch (Exception ex)
                {
                    Log(Level.ERROR, ex.Message + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Handlers are removed on detach so that the static signature event stops reaching a page
        /// that has gone.
        /// </summary>
        public override void OnDetach()
        {
            base.OnDetach();
            UnsubscribeEvents();
        }

        public override void OnStop()
        {
            base.OnStop();
            R2MSApp.Instance.UnregisterFragment(this);
        }

        /// <summary>
        /// Adds the handlers again when the page comes back, for example after the signature
        /// screen.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            SubscribeEvents();
        }

        private void CheckData()
        {
            if (IsNotEmpty(_unitList))
            {
                ErrorDialog.ShowOk(Context, Resource.String.shared_error_data_register_insufficient, Resource.String.shared_error, () =>
                {
                    FragmentManager?.PopBackStack();
                });
            }
        }

        /// <summary>
        /// Shows the suggestions as soon as the field gains focus, without waiting for the user to
        /// type.
        /// </summary>
        private void _litteraTv_FocusChange(object sender, global::Android.Views.View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                _editTextLittera.ShowDropDown();
            }
        }

        private void _editTextKilometers_FocusChange(object sender, global::Android.Views.View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                _editTextKilometers.ShowDropDown();
            }
        }

        private void _editTextKilometers_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Choosing an odometer completion asks that odometer to reset.
            var odometer = ((KilometerCompletionAdapter)_editTextKilometers.Adapter).GetItem(e.Position).Cast<Odometer>();
            odometer?.RequestReset(Context);
        }

        #endregion OTHERS

        /// <summary>
        /// Saves the same values as SaveInstanceState and also the begin date, unless it is
        /// default, and the end date when one is set.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            Utils.SaveInstanceState(outState, Route);
            _taskPairGroup?.SaveInstanceState(outState);
            outState.PutLong(nameof(_beginTime), _beginTime.ToBinary());
            if (selectedLoaderIdent is object)
            {
                outState.PutString(nameof(selectedLoaderIdent), selectedLoaderIdent);
            }
            if (_endTime.HasValue)
            {
                outState.PutLong(nameof(_endTime), _endTime.Value.ToBinary());
            }
            if (_beginDate != default)
            {
                outState.PutLong(nameof(_beginDate), _beginDate.ToBinary());
            }
            if (_endDate.HasValue)
            {
                outState.PutLong(nameof(_endDate), _endDate.Value.ToBinary());
            }
        }

        /// <summary>
        /// Restores the fields written by OnSaveInstanceState. The pair can be rebuilt only when
        /// the route was restored. When the begin time key is missing, GetLong gives 0 and
        /// FromBinary turns that into DateTime.MinValue.
        /// </summary>
        private void LoadInstanceState(Bundle savedInstanceState)
        {
            Route = Utils.LoadRouteInstanceState(savedInstanceState);
            if (Route is object)
            {
                _taskPairGroup = TaskPairGroup.LoadInstanceState(savedInstanceState, Route);
                _routeID = Route.Id.Value;
            }
            if (savedInstanceState.ContainsKey(nameof(selectedLoaderIdent)))
            {
                selectedLoaderIdent = savedInstanceState.GetString(nameof(selectedLoaderIdent));
            }
            _beginTime = DateTime.FromBinary(savedInstanceState.GetLong(nameof(_beginTime)));
            if (savedInstanceState.ContainsKey(nameof(_endTime)))
            {
                _endTime = DateTime.FromBinary(savedInstanceState.GetLong(nameof(_endTime)));
            }
            if (savedInstanceState.ContainsKey(nameof(_beginDate)))
            {
                _beginDate = DateTime.FromBinary(savedInstanceState.GetLong(nameof(_beginDate)));
            }
            if (savedInstanceState.ContainsKey(nameof(_endDate)))
            {
                _endDate = DateTime.FromBinary(savedInstanceState.GetLong(nameof(_endDate)));
            }
        }

        /// <summary>
        /// The title of the menu action matches the OK button text set in OnCreateView.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            inflater.Inflate(Resource.Menu.order_row_menu, menu);
            var item = menu.FindItem(Resource.Id.action_modify_order_row);
            if (_taskPairGroup is null)
            {
                item.SetTitle("Lisää tuote");
            }
            else
            {
                item.SetTitle("Lisää tapahtuma");
            }
        }

        /// <summary>
        /// The modify action runs the same flow as the OK button. The signature action opens
        /// SignatureActivity, whose result arrives through SignatureActivity_OnOKButtonPressed.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_modify_order_row)
            {
                if (_okButton.Enabled) { Ok_Click(this, new EventArgs()); }

                return true;
            }
            else if (item.ItemId == Resource.Id.action_selled_order_row)
            {
                // Only one customer signature can be taken per screen.
                if (customerAcknowledgement is null)
                {
                    Activity.StartActivity(typeof(SignatureActivity));
                }
                else
                {
                    Toast.MakeText(MainActivity.Current, Resource.String.order_row_signature_not_selectable_toast, ToastLength.Long).Show();
                }
                return true;
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
        }

        #region fetches

        /// <summary>
        /// Runs inside the Task.Run of OnStart, where there is no UI context. Its error dialogs are
        /// therefore sent through RunOnUiThread.
        /// </summary>
        private async System.Threading.Tasks.Task FetchUnits()
        {
            try
            {
                // Units are fetched only once per instance. An empty or null result is kept, and
                // it shows an error.
                if (_unitList?.Count > 0) { return; }

                var alreadyReceivedUnitList = await DataSource.GetUnitsAsync().ConfigureAwait(true);

                var result = alreadyReceivedUnitList;
                _unitList = result;
                if (result is null || !result.Any())
                {
                    Activity.RunOnUiThread(
                        () => ErrorDialog.Show(Context, Resource.String.open_order_unit_fetch_error, Resource.String.shared_error));
                }
            }
            catch (Exception ex)
            {
                Activity.RunOnUiThread(() =>
                {
                    ErrorDialog.ShowDataRegisterFetchError(ex, Resource.String.shared_unit_fetch_error);
                });
            }
        }

        /// <summary>
        /// Fetches the loaders on every start, unlike the units. On failure _loaderList keeps its
        /// earlier value and an error dialog is shown.
        /// </summary>
        private async System.Threading.Tasks.Task FetchLoaders()
        {
            try
            {
                _loaderList = await DataSource.GetLoadersAsync().ConfigureAwait(true);
                // Adds a blank loader in first place so that "no loader" can be chosen, unless one
                // with a null ident already exists.
                if(!_loaderList.Any(l => l.Ident ==null))
                {
                    _loaderList.Insert(0, new RealmLoader());
                }
            }
            catch (Exception ex)
            {
                Activity.RunOnUiThread(() =>
                {
                    ErrorDialog.ShowDataRegisterFetchError(ex, Resource.String.shared_loader_fetch_error, false);
                });
            }
        }
        #endregion fetches

        #region BACKEND

        #region ui

        private void SetProgressBarVisibility(bool showProgressBar)
        {
        }

        /// <summary>
        /// On the UI thread, it shows a dialog only when a title is given. Example: title "Virhe"
        /// and message "aikakatkaisu" give "Virhe aikakatkaisu"; with a blank message only the
        /// title is shown.
        /// </summary>
        private void HandleBackendExceptions(bool isHttpRequestException, string messageTitle = null, string message = null)
        {
            Activity.RunOnUiThread(() =>
            {
                SetProgressBarVisibility(false);
                if (!IsNullOrWhiteSpace(messageTitle))
                {
                    string alertMessage = IsNullOrWhiteSpace(message) ? messageTitle ?? "" : $"{messageTitle} {message}";
                    ErrorDialogClass.ShowErrorDialog(Activity, alertMessage);
                }
            });
        }

        #endregion ui

        #endregion BACKEND


        /// <summary>
        /// Disables the product button, fetches cargos and places in the background, narrows the
        /// cargos to those the departure place allows, and opens a searchable list. CargoSelected
        /// receives the choice the user makes in that list.
        /// </summary>
        private void _selectProductBt_Click(object sender, System.EventArgs e)
        {
   
            _selectProductBt.Enabled = false;
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    var allCargos = await DataSource.GetCargosAsync(true, true).ConfigureAwait(true);

                    var places = await DataSource.GetPlacesAsync(false).ConfigureAwait(true);

                    RealmPlace departurePlace = null;
                    if (SelectedDeparturePlace is object)
                    {
                        // The departure place is looked up by id in the fresh place list, so its
                        // allowed cargo ids are current. A place without a match gives null and no
                        // filter.
                        departurePlace = places.FirstOrDefault(pl => pl.Id == SelectedDeparturePlace.Id);
                    }

                    var alloweds = departurePlace?.GetPlainAllowedCargoIds();

                    List<RealmCargo> allowedCargos;
                    // Cargo is limited to the place's allowed list only for a place chosen from
                    // the list. A custom edited place offers every cargo.
                    if (alloweds != null && alloweds.Count != 0 && !_departurePlaceSelector.EditViewVisible)
                    {
                        // Example: allowed ids {3, 7} and cargos with ids 3, 5, 7 and one without
                        // an id give cargos 3 and 7.
                        allowedCargos = allCargos.Where(c => c.Id.HasValue)
                                            .Where(c => alloweds.Contains(c.Id.Value)).ToList();
                    }
                    else
                    {
                        allowedCargos = allCargos;
                    }

                    if (allowedCargos is null || !allowedCargos.Any())
                    {
                        Activity.RunOnUiThread(
                            () => ErrorDialog.Show(Activity, Resource.String.time_reservation_product_fetch_error,
                                Resource.String.shared_error));
                    }
                    else
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            // The list calls CargoSelected with the chosen item.
                            var listFragment = new ListViewSelectFragment("Haku: ", new ListViewSelectFragment.ReturnHandlerWithItem(CargoSelected), false);
                            Activity.Title = "Valitse tuote";
                            GetListSelection(this, listFragment, allowedCargos);
                        });
                    }
                }
                catch (Exception ex)
                {
                    ErrorDialog.ShowDataRegisterFetchError(ex, Resource.String.shared_cargo_fetch_error);

                }
                // The product button is enabled again after the fetch whether it succeeded or
                // failed.
                Activity.RunOnUiThread(() => { _selectProductBt.Enabled = true; });


            }).ConfigureAwait(true);
        }
        /// <summary>
        /// Applies the chosen cargo. Its default unit is taken, its billing name replaces the
        /// current one, and an editable clone of its hazardous material goes to the hazardous
        /// material page. The back press then closes the list and returns to this page.
        /// </summary>
        private void CargoSelected(object selectedItem)
        {
            SelectedCargo = selectedItem as RealmCargo;
            // The default unit is chosen only when units have loaded. Otherwise it becomes null.
            if (SelectedCargo.DefaultUnitId.HasValue)
            {
                SelectedUnit = _unitList?.FirstOrDefault(u => u.Id == SelectedCargo.DefaultUnitId);
            }
            BillingName = SelectedCargo.BillingName;
            ViewPager?.HazMatPage?.SetHazardousMaterial(SelectedCargo.HazardousMaterial?.CreateEditableClone());
            R2MSApp.CurrentActivity.OnBackPressed();
        }

        /// <summary>
        /// Hands the items to the list fragment and shows it on the host activity.
        /// </summary>
        private void GetListSelection(global::Android.Support.V4.App.Fragment pReturnFragment, ListViewSelectFragment pListFragment, IList pItems)
        {
            pListFragment.Items = pItems;
            ((MainActivity)Activity).ShowFragment(pListFragment, true, false);
        }

        /// <summary>
        /// Looks on the route for an order row that already covers the chosen places, cargo and
        /// unit. It returns true with that row's id when one fits.
        /// </summary>
        private bool IsMatchInExistingOrderRows(RealmRoute route, out long? orderRowId)
        {
            // Rows with the same cargo are candidates unless their sync was cancelled. Tasks count
            // when their ordered unit matches or no ordered amount is recorded.
            IEnumerable<RealmOrderRow> orderRowsWithMatchingCargos = route.Orders.SelectMany(o => o.OrderRows)
                .Where(orow => orow.CargoId == SelectedCargo?.Id && !orow.SyncCancelledBecauseOfError);

            // A task counts when its ordered unit equals the selected unit or it has no ordered
            // amount, and its row is one of the rows with the same cargo.
            List<RealmTask> tasksWithMatchingUnits = route.Visits.SelectMany(v => v.Tasks)
                .Where(t => 
                    t.AmountsOrdered?.UnitId == SelectedUnit?.Id
                    || t.AmountsOrdered == null
                )
                .Where(t => orderRowsWithMatchingCargos.Any(or => or.Id == t.OrderRowId))
                .ToList();

            // A pair matches only when its pickup lies at a visit at the chosen departure place
            // and its delivery at a visit at the chosen destination place, both among the matching
            // tasks.
            var matchingDepartureVisits = route.Visits.Where(v =>
                    Utils.Compare(v, _departurePlaceSelector.GetPlace())
                    && v.Tasks.Any(t => t.Subtype == "PICKUP"
                    && tasksWithMatchingUnits.Any(t2 => t2.Id == t.Id))
                ).ToList();

            var matchingDestinationVisits = route.Visits.Where(v =>
                    Utils.Compare(v, _destinationPlaceSelector.GetPlace())
                    && v.Tasks.Any(t => t.Subtype == "DELIV"
                    && tasksWithMatchingUnits.Any(t2 => t2.Id == t.Id))
                ).ToList();

            // The pickup and delivery ids are checked against all tasks of the matching visits,
            // not only against the matching tasks.
            var matchingPairs = route.TaskPairs.Where(tp => matchingDepartureVisits.SelectMany(dv => dv.Tasks).Any(pt => pt.Id == tp.PickupTaskId) &&
                                                            matchingDestinationVisits.SelectMany(dv => dv.Tasks)
                                                                .Any(dt => dt.Id == tp.DeliveryTaskId)).ToList();
            
            if (matchingPairs?.Count() > 0)
            {
                // The row id comes from the pickup task of the first matching pair. Example: when
                // the first pair's pickup task 42 belongs to row 7, orderRowId is 7.
                orderRowId = tasksWithMatchingUnits.Where(t => t.Id == matchingPairs.FirstOrDefault()?.PickupTaskId)
                    .FirstOrDefault()?.OrderRowId;
                var orid = orderRowId;
                var orderRow = route.Orders.SelectMany(o => o.OrderRows).FirstOrDefault(or => or.Id == orid);
                // A match is accepted only when the billing names agree; two empty or null names
                // count as equal. Otherwise the found row id is still returned, but with false.
                return (string.IsNullOrEmpty(orderRow?.BillingName) && string.IsNullOrEmpty(BillingName) ? true : orderRow?.BillingName == BillingName);
            }
            else
            {
                orderRowId = null;
                return false;
            }
        }

        /// <summary>
        /// Finds an order row none of whose tasks has been reached yet, so that Save can reuse it
        /// instead of creating a row.
        /// </summary>
        private bool HasOrphanOrderRows(RealmRoute route, out long? orderRowId)
        {
            // An orphan row is the first group of tasks, grouped by order row, where no task's
            // parent visit has an arrival time. The group key can be null for tasks without a row.
            var matchingOrphanGroup = route.Visits.SelectMany(v => v.Tasks)
                    .GroupBy(t => t.OrderRowId)
                    .FirstOrDefault(g => g.All(t => IsNullOrEmpty(t.Parent.ArrivedDT)));
            // Example: tasks of row 5 on visits without an arrival time and tasks of row 6 where
            // one visit has one give row 5. GroupBy keeps the order in which each key first
            // appears, so the earliest such row wins.
            if (matchingOrphanGroup != null)
            {
                orderRowId = matchingOrphanGroup.Key;
                return true;
            }
            else
            {
                orderRowId = null;
                return false;
            }
        }

        /// <summary>
        /// Runs Validate and then Save with the orientation locked. Exceptions are logged, and the
        /// orientation is released in every case because the release comes after the try block.
        /// </summary>
        private void Ok_Click(object sender, EventArgs e)
        {
            Utils.LockOrientation();
            try
            {
                SetEnabled(false);
                if (Validate(out var kilometers, out var amount))
                {
                    if (Save(kilometers, amount))
                    {
                        // On success the listener is told and the screen closes. On failure the
                        // controls are enabled again.
                        OnOrderRowModified?.Invoke(this, new OrderRowModifiedEventArgs(null, _routeID));

                        R2MSApp.MainActivity.OnBackPressed();
                    }
                    else
                    {
                        ErrorDialog.Show(Resource.String.open_order_error, Resource.String.open_order_error_title);
                        SetEnabled(true);
                    }
                }
                else
                {
                    SetEnabled(true);
                }
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }

            Utils.ReleaseOrientation();
        }

        /// <summary>
        /// Same flow as Ok_Click, but with the loading request flag. Validate then also requires a
        /// departure place with an id, and Save leaves the end time and the real amounts empty.
        /// </summary>
        private void _loadingRequestButton_Click(object sender, EventArgs e)
        {
            Utils.LockOrientation();

            try
            {
                SetEnabled(false);

                if (Validate(out var kilometers, out var amount, true))
                {
                    if (Save(kilometers, amount, true))
                    {
                        OnOrderRowModified?.Invoke(this, new OrderRowModifiedEventArgs(null, _routeID));

                        R2MSApp.MainActivity.OnBackPressed();
                    }
                    else
                    {
                        ErrorDialog.Show(Resource.String.open_order_error, Resource.String.open_order_error_title);
                        SetEnabled(true);
                    }
                }
                else
                {
                    SetEnabled(true);
                }
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }

            Utils.ReleaseOrientation();
        }

        /// <summary>
        /// Turns the controls on or off around a save. Errors are logged.
        /// </summary>
        private void SetEnabled(bool enabled)
        {
            try
            {
                // The OK button is hidden instead of disabled, and the menu action checks Enabled,
                // which this method never changes.
                _okButton.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone;
                _loadingRequestButton.Enabled = enabled;
                _selectProductBt.Enabled = enabled;
                _editTextSelectedLoader.Enabled = enabled;
                _editTextSelectedUnit.Enabled = enabled;
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }

        /// <summary>
        /// Chooses the target of the save: a new order row, the opened row, or a row found on the
        /// route. It then completes the open pickup task of that row or modifies the row. The
        /// result is true only when the chosen create, mark-done or modify call returned true.
        /// Backend errors and other exceptions are reported and give false.
        /// </summary>
        private bool Save(double? kilometers, double? amount, bool loadingRequest = false)
        {
            bool loadingRequestCreated = false;
            try
            {
                // The whole view is disabled while the save runs.
                View.Enabled = false;

                ((InputMethodManager)Activity.GetSystemService(global::Android.Content.Context.InputMethodService)).HideSoftInputFromWindow(_editTextAmount.WindowToken, HideSoftInputFlags.None);

                bool anInjuriousModificationMade = false;
                bool newOrderRowShouldBeCreated = false;
                RealmTask pickupTask = null;
                // The row the screen was opened for is the default target until a change of the
                // key fields leads to a search.
                long? matchingOrderRowId = _taskPairGroup?.OrderRow?.Id;
                // Example: "  ABC  " becomes "ABC", and a blank or whitespace-only field becomes
                // null.
                BillingName = IsNullOrWhiteSpace(_billingName.Text) ? null : _billingName.Text.Trim();

                TaskPairGroup currentTaskPair = _taskPairGroup;
                RealmPlace departurePlace = _departurePlaceSelector.GetPlace();
                RealmPlace destinationPlace = _destinationPlaceSelector.GetPlace();
                // Material from the hazardous material page is flagged for backend sync before it
                // is attached to the parameters.
                var hazardousMaterial = ViewPager?.HazMatPage?.GetHazardousMaterialClone();
                if (hazardousMaterial is object)
                {
                    hazardousMaterial.SyncWithBackend = true;
                }

                // Any change of places, cargo, billing name or unit, or a row whose sync was
                // cancelled by an error, means the existing order row may no longer fit. The route
                // is then searched for a row to reuse, and a new row is created only when none is
                // found.
                if (currentTaskPair?.OrderRow?.SyncCancelledBecauseOfError == true
                    || !Utils.Compare(currentTaskPair?.DepartureVisit, departurePlace)
                    || !Utils.Compare(currentTaskPair?.DestinationVisit, destinationPlace)
                    || SelectedCargo?.Id != currentTaskPair?.OrderRow.CargoId
                    || BillingName != currentTaskPair?.OrderRow.BillingName
                    || SelectedUnit?.Id != currentTaskPair?.PickupTask.AmountsPlanned?.UnitId)
                {
                    // Matching uses the route held in memory, looked up by id, not the Route copy
                    // of this screen.
                    var route = R2MSApp.Instance.GetRouteInMemoryByRouteId(_routeID);
                    // When a matching row is found its id replaces the current row id in
                    // matchingOrderRowId, so the save goes to that row instead of the one the
                    // screen was opened for.
                    anInjuriousModificationMade = IsMatchInExistingOrderRows(route, out matchingOrderRowId);

                    if (!anInjuriousModificationMade)
                    {
                        anInjuriousModificationMade = HasOrphanOrderRows(route, out matchingOrderRowId);
                    }

                    // A new order row is created only when neither a matching row nor an orphan
                    // row was found.
                    newOrderRowShouldBeCreated = !anInjuriousModificationMade;
                }

                if (!newOrderRowShouldBeCreated)
                {
                    // When there is no new row, the pickup task to complete is the first
                    // unreplaced loading task of the matched row whose visit has no departure
                    // time. When there is none, the row is modified instead of marked done.
                    pickupTask = Route.Visits.SelectMany(v => v.Tasks).FirstOrDefault(t =>
                        t.ReplacedWith == null && t.TaskType == TaskType.Loading &&
                        t.OrderRowId == matchingOrderRowId && IsNullOrEmpty(t.Parent?.DepartedDT));
                }

                // Hazardous material needs an open pickup task to attach to. Without one, a new
                // order row is created even when a matching row exists.
                if (hazardousMaterial is object && pickupTask is null)
                {
                    newOrderRowShouldBeCreated = true;
                }

                // The chosen date is combined with the picked clock time here. _beginDate is set
                // from _beginTime in OnCreateView, so it is never default by this point unless the
                // instance state lost it.
                _beginTime = new System.DateTime(_beginDate.Year, _beginDate.Month, _beginDate.Day, _beginTime.Hour, _beginTime.Minute,
                    _beginTime.Second);

                // When no end time was picked: a begin time in the future gives a zero-length
                // period, an explicit end date reuses the begin clock time on that date, a past
                // day ends at the begin time, and today ends now.
                if (_endTime is null)
                {
                    // Example: now is 15:00, and the begin is today at 08:00 with no end date, so
                    // the end becomes 15:00. A begin of yesterday at 08:00 gives an end equal to
                    // the begin.
                    if (_beginTime > System.DateTime.Now)
                    {
                        _endTime = _beginTime;
                    }
                    else if (_endDate.HasValue)
                    {
                        _endTime = new System.DateTime(_endDate.Value.Year, _endDate.Value.Month, _endDate.Value.Day, _beginTime.Hour, _beginTime.Minute,
                            _beginTime.Second);
                    }
                    else
                    {
                        _endTime = _beginTime.Date != System.DateTime.Now.Date ? _beginTime : System.DateTime.Now;
                    }
                }
                else if (_endDate.HasValue)
                {
                    // A picked end time is moved onto the chosen end date. Example: end time 5th
                    // at 16:00 and end date 7th give an end on the 7th at 16:00.
                    _endTime = new System.DateTime(_endDate.Value.Year, _endDate.Value.Month, _endDate.Value.Day, _endTime.Value.Hour, _endTime.Value.Minute,
                        _endTime.Value.Second);
                }

                // The selected unit is mapped into a new RealmUnit object before it is passed on;
                // unit?.Id covers the case where no unit results.
                var unit = R2MSApp.AutoObjectMapper.Map<RealmUnit>(SelectedUnit);

                // The same unit and amount fill both the ordered and the planned fields. The
                // additional infos come from the delivery task paired with the pickup, and the
                // reference code comes from whichever control is visible. The weighing id is sent
                // only while its field is shown.
                var parameters = new R2MSApp.CreateVisitPairAndTaskPairParams
                {
                    RouteID = _routeID,
                    DeparturePlace = departurePlace,
                    DestinationPlace = destinationPlace,
                    Cargo = SelectedCargo,
                    UnitIdPlanned = unit?.Id,
                    UnitPlanned = unit,
                    UnitIdOrdered = unit?.Id,
                    UnitOrdered = unit,
                    LoaderIdent = selectedLoaderIdent,
                    LoadBegin = _beginTime,
                    LoadEnd = loadingRequest ? null : _endTime,
                    Kilometers = kilometers,
                    RealAmountOrdered =  amount,
                    RealAmountPlanned = amount,
                    OrderRowToBeModifiedID = matchingOrderRowId,
                    AdditionalInfos = CreateAdditionalInfos(pickupTask?.Pair),
                    Littera = _litteraSpinner.Visibility == ViewStates.Visible ? _litteraSpinner.SelectedItem?.ToString() : _editTextLittera.Text,
                    WeighingIdentifier = _editTextWeighingNumber.Visibility == ViewStates.Visible ? _editTextWeighingNumber.Text : null,
                    CreateLoadingRequest = loadingRequest,
                    BillingName = BillingName,
                    HazardousMaterial = hazardousMaterial,
                    LoadAcknowledgement = customerAcknowledgement
                };
                // A loading request stores the amount only as planned, not as real. The real
                // amount is left null for the loading to fill in, and the end time is also left
                // null in the parameters above.
                if (loadingRequest)
                {
                    parameters.RealAmountOrdered = null;
                    parameters.RealAmountPlanned = null;
                    parameters.PlannedAmountOrdered = amount;
                    parameters.PlannedAmountPlanned = amount;
                }

                // Non-loadable cargo also records the same period as unloading times. This line
                // throws when no cargo is selected and the cargo field is optional; the exception
                // is logged and shown as an edit error.
                if (SelectedCargo.Loadable == false)
                {
                    parameters.UnloadBegin = _beginTime;
                    parameters.UnloadEnd = _endTime;
                }

                if (newOrderRowShouldBeCreated)
                {
                    // The result of the create call is returned as is, and the finally block
                    // starts sync when it is true.
                    loadingRequestCreated = R2MSApp.CreateOrderRow(parameters);
                    return loadingRequestCreated;
                }

                if (pickupTask is object)
                {
                    // Completes the pickup task. When its loading request had already finished,
                    // the loading request notification is cancelled.
                    loadingRequestCreated = R2MSApp.MarkDone(pickupTask.Id, parameters);
                    if (pickupTask.LoadingRequest?.State == "FINISHED")
                    {
                        LoadingRequestUpdateManager.CancelNotification();
                    }
                    return loadingRequestCreated;
                }
                else
                {
                    // With no open pickup task, the row named by OrderRowToBeModifiedID is changed
                    // instead.
                    loadingRequestCreated = R2MSApp.ModifyOrderRow(parameters);
                    return loadingRequestCreated;
                }
            }
            catch (BackendDictionaryException ex)
            {
                // Backend errors are handled with the departed-from-visit action before false is
                // returned.
                BackendExceptionHandler.HandleBackendException(ex, Backend.BackendAction.RouteVisits_WhenDepartedFromVisit);
                return false;
            }
            catch (Exception ex)
            {
                Log(Level.ERROR, $"An exception occurred when creating new task pair: {ex}");
                ErrorDialog.Show(Context, Resource.String.open_order_error_edit_route, Resource.String.open_order_error_title);
                return false;
            }
            finally
            {
                // Sync is started only when the create, mark-done or modify call returned true. It
                // runs in finally so it also runs after the early returns. The task is not
                // awaited.
                if (loadingRequestCreated)
                {
                    TaskScheduler.RunTaskImmediatelyAsync(TaskScheduler.TaskID.SynchronizationWithBackendTask)
                        .ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Builds the info list for the save. The task's editable non-office info is reused, or a
        /// new one is created with a Guid; it gets the details text and every image shown, and it
        /// is kept only when it has text or attachments. An office info is reused or created when
        /// the office text is not blank, and a reused office info takes the field text even when
        /// that text is empty.
        /// </summary>
        private IList<RealmAdditionalInfo> CreateAdditionalInfos(RealmTask task)
        {
            var infos = new List<RealmAdditionalInfo>();

            var nonOfficeInfo = task?.GetEditableNonOfficeInfo();
            if (nonOfficeInfo is null)
            {
                nonOfficeInfo = new RealmAdditionalInfo
                {
                    Guid = System.Guid.NewGuid().ToString(),
                    TargetOffice = false
                };
            }
            nonOfficeInfo.InfoText = _editTextAdditionalDetails.Text;

            // imagesAdapter comes from the ImageFragment base. Each image is added to the
            // Attachments of the info, including an info reused from the task.
            foreach (AttachmentImage att in imagesAdapter.Items)
            {
                nonOfficeInfo.Attachments.Add(att.ToAttachment());
            }

            if (!IsNullOrEmpty(nonOfficeInfo.InfoText) || nonOfficeInfo.Attachments.Any())
            {
                infos.Add(nonOfficeInfo);
            }

            var officeInfo = task?.TaskAdditionalInfos?.FirstOrDefault(ai => ai.TargetOffice == true);
            if (officeInfo is null && !string.IsNullOrWhiteSpace(_editTextOfficeDetails.Text))
            {
                officeInfo = new RealmAdditionalInfo
                {
                    Guid = System.Guid.NewGuid().ToString(),
                    TargetOffice = true
                };

            }

            if (officeInfo is object)
            {
                officeInfo.InfoText = _editTextOfficeDetails.Text;
                infos.Add(officeInfo);
            }

            return infos;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure shows an error dialog and returns
        /// false. Both outputs stay null unless the kilometre and amount parses set them. Merging
        /// the begin date also updates _beginTime, which Save then reads.
        /// </summary>
        private bool Validate(out double? kilometers, out double? amount, bool loadingRequest = false)
        {
            amount = null;
            kilometers = null;

            RealmPlace departurePlace = _departurePlaceSelector.GetPlace();
            // A loading request needs a departure place that has an id.
            if (loadingRequest && departurePlace?.Id == null)
            {
                ShowError(_departurePlaceSelector, Resource.String.open_order_no_departure_place_for_loading_request);
                return false;
            }

            if (IsMandatory(OpenOrderFields.DepartureLocation) && departurePlace?.Name == null)
            {
                ShowError(_departurePlaceSelector, Resource.String.open_order_departure_validation);
                return false;
            }

            if (IsMandatory(OpenOrderFields.DestinationLocation) && _destinationPlaceSelector.GetPlace()?.Name == null)
            {
                ShowError(_destinationPlaceSelector, Resource.String.open_order_destination_validation);
                return false;
            }


            if (IsMandatory(OpenOrderFields.Cargo) && SelectedCargo is null)
            {
                ShowError(_editTextSelectedCargo, Resource.String.open_order_product_quantity);
                return false;
            }

            // A unit with an id is always required, whatever the mask says.
            if ((IsMandatory(OpenOrderFields.Unit) && SelectedUnit is null) || SelectedUnit?.Id == null)
            {
                ShowError(_editTextSelectedUnit, Resource.String.open_order_unit_validation);
                return false;
            }

            // The begin date and time are merged before the end is compared, so that periods
            // running over two days compare correctly.
            if (_beginDate != default)
            {
                _beginTime = DateTimeUtil.DateTimeFrom(this._beginTime, this._beginDate);
            }

            
                // Example: begin 3rd at 22:00 and end 4th at 06:00 pass, while an end on the 3rd
                // at 06:00 fails.
                if (_endTime is object && _endTime < _beginTime)
                {
                    ShowError(_endTimeTv, Resource.String.open_order_end_time_error);
                    return false;
                }

            if (!ParseAndValidateKilometers(out kilometers))
            {
                return false;
            }

            if (!ParseAndValidateAmount(out amount))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns whether the amount field is acceptable. It sets the amount only for a parsed
        /// value of at least 0.00001, and shows the error for the first problem found.
        /// </summary>
        private bool ParseAndValidateAmount(out double? amount)
        {
            bool amountValid = false;
            amount = null;
            int? infoTextRid = null;

            if (IsNullOrWhiteSpace(_editTextAmount.Text))
            {
                // An empty amount is allowed when the amount is optional or the unit is named "H".
                if (!IsMandatory(OpenOrderFields.Amount) || SelectedUnit?.Name == "H")
                {
                    amountValid = true;
                }
                else
                {
                    amountValid = false;
                    infoTextRid = Resource.String.open_order_amount_empty_error;
                }
            }
            else
            {
                if (Utils.TryParseDecimal(_editTextAmount.Text, out var amountAsDecimal))
                {
                    // Any amount from 0 up to but not including 0.00001 is rejected as too
                    // precise, which also rejects zero. Example: 0.000001 fails, and 0.00001
                    // passes.
                    if (amountAsDecimal >= 0 && amountAsDecimal < ((decimal)1.0) / 100000) // 5 digit precision
                    {
                        infoTextRid = Resource.String.open_order_amount_too_precise_error;
                    }
                    else if (amountAsDecimal < 0)
                    {
                        infoTextRid = Resource.String.open_order_amount_negative_error;
                    }
                    else
                    {
                        amount = (double)amountAsDecimal;
                        amountValid = true;
                    }
                }
                else
                {
                    infoTextRid = Resource.String.open_order_amount_nan_error;
                }
            }

            if (infoTextRid is object)
            {
                ShowError(_editTextAmount, (int)infoTextRid);
            }

            return amountValid;
        }

        /// <summary>
        /// An empty field is valid and gives null. On a failed check, the parsed value stays in the
        /// output, but false tells the caller not to use it.
        /// </summary>
        private bool ParseAndValidateKilometers(out double? kilometers)
        {
            if (IsNullOrWhiteSpace(_editTextKilometers.Text))
            {
                kilometers = null;
                return true;
            }

            if (Utils.TryParseDecimal(_editTextKilometers.Text, out var kilometersAsDecimal))
            {
                kilometers = (double)kilometersAsDecimal;
                // Kilometres must be between 0 and 1,000,000 with at most one decimal. Example:
                // 12.5 passes, and 12.55 fails.
                if (kilometers > 1000000)
                {
                    ShowError(_editTextKilometers, Resource.String.open_order_kilometers_too_big_error);
                    return false;
                }
                else if (kilometers < 0)
                {
                    ShowError(_editTextKilometers, Resource.String.open_order_kilometers_negative_error);
                    return false;
                }
                else if (Utils.NumberOfDecimals(kilometersAsDecimal) > 1)
                {
                    ShowError(_editTextKilometers, Resource.String.open_order_kilometers_too_many_decimals_error);
                    return false;
                }
                return true;
            }
            else
            {
                ShowError(_editTextKilometers, Resource.String.open_order_kilometers_nan_error);
                kilometers = null;
                return false;
            }
        }

        private void Amount_FocusChange(object sender, global::Android.Views.View.FocusChangeEventArgs e)
        {
            // The amount is handed to the hazardous material page only while that page can be
            // edited, and only when it parses.
            if (!e.HasFocus && ViewPager?.HazMatPage?.Editable == true)
            {
                if (Utils.TryParseDecimal(_editTextAmount.Text, out decimal amount))
                {
                    ViewPager?.HazMatPage?.MaybeSetAmount(amount, SelectedUnit?.Name);
                }
            }
        }

        /// <summary>
        /// Formats the message from a resource string and shows it as an error dialog titled with
        /// the open order error title.
        /// </summary>
        void ShowError(global::Android.Views.View sourceView, int errorFmtId, params object[] args)
        {
            var error = Format(sourceView.Context.GetString(errorFmtId), args);
            var dialog = ErrorDialog.Show(sourceView.Context, error, Resource.String.open_order_error_title);
            // Closing the error dialog moves focus back to the faulty field and opens the
            // keyboard.
            dialog.DismissEvent += (source, eventArgs) =>
            {
                sourceView.RequestFocusAndShowSoftInput();
            };
        }

        /// <summary>
        /// This page restores its state in OnCreate through the private LoadInstanceState, so the
        /// interface method has nothing to do.
        /// </summary>
        void IHazMatPageFragment.LoadInstanceState(Bundle savedInstanceState)
        {
        }

        private bool IsMandatory(OpenOrderFields field)
        {
            // A field is mandatory only when every bit of its flag is set in the mask; with mask
            // 59 (binary 111011) a flag of 4 is optional and a flag of 8 is mandatory. Changing
            // the mask changes which checks in Validate and ParseAndValidateAmount apply.
            return (MandatoryOpenOrderFieldsMask & (int)field) == (int)field;
        }

        /// <summary>
        /// Runs on the UI thread after the fetches. Places with an id are selected in their
        /// selector. Places without an id are shown as custom items with the edit view open. It
        /// then refreshes the kilometre completions, the cargo name and both spinners.
        /// </summary>
        void UpdateUiAfterFetchingDataFromBackend()
        {
            if (SelectedDeparturePlace?.Id is object)
            {
                _departurePlaceSelector.SelectedItem = SelectedDeparturePlace;
            }
            else if (SelectedDeparturePlace is object)
            {
                _departurePlaceSelector.SetCustomItem(SelectedDeparturePlace);
                _departurePlaceSelector.EditViewVisible = true;
            }

            if (SelectedDestinationPlace?.Id is object)
            {
                _destinationPlaceSelector.SelectedItem = SelectedDestinationPlace;
            }
            else if (SelectedDestinationPlace is object)
            {
                _destinationPlaceSelector.SetCustomItem(SelectedDestinationPlace);
                _destinationPlaceSelector.EditViewVisible = true;
            }

            RefreshKilometerCompletions();

            _editTextSelectedCargo.Text = SelectedCargo?.Name;
            
            // The unit adapter is built directly on _unitList, so spinner positions match list
            // indexes, as _editTextSelectedUnit_ItemSelected expects.
            var unitsAdapter = new ArrayAdapter<RealmUnit>(Activity, global::Android.Resource.Layout.SimpleSpinnerItem, _unitList);
            unitsAdapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _editTextSelectedUnit.Adapter = unitsAdapter;

            if (SelectedUnit is object)
            {
                var matchingUnit = _unitList.FirstOrDefault(u => u.Id == SelectedUnit.Id);
                if (matchingUnit is object)
                {
                    // The unit and loader spinners are set from the saved selection only when it
                    // exists in the fetched list.
                    int position = _unitList.IndexOf(matchingUnit);
                    _editTextSelectedUnit.SetSelection(position);
                }
            }

            // The loader adapter is likewise built on _loaderList, with the blank entry at
            // position 0.
            var loadersAdapter = new ArrayAdapter<RealmLoader>(Activity, global::Android.Resource.Layout.SimpleSpinnerItem, _loaderList);
            loadersAdapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _editTextSelectedLoader.Adapter = loadersAdapter;

            if (selectedLoaderIdent is object)
            {
                // FindIndex gives -1 for an ident not in the list, so the spinner then keeps its
                // first entry.
                int position = _loaderList.FindIndex(l => l.Ident == selectedLoaderIdent);
                if (position >= 0)
                {
                    _editTextSelectedLoader.SetSelection(position);
                }
            }
        }

        void UpdateTimeOnUi(DateTime dt)
        {
            Activity.RunOnUiThread(() =>
            {
                _beginTime = dt;
                _endTime = dt;
                EndTime.Text = Utils.DateTime2TimeString(dt);
            });
        }

        void UpdateDateOnUi(DateTime dt)
        {
            Activity.RunOnUiThread(() =>
            {
                _beginDate = dt;
                _endDate = dt;
                EndDate.Text = Utils.DateTime2DateString(dt);
            });
        }

        void UpdateEndTimeOnUi(DateTime dt)
        {
            Activity.RunOnUiThread(() => { _endTime = dt; });
        }

        void UpdateEndDateOnUi(DateTime dt)
        {
            Activity.RunOnUiThread(() => { _endDate = dt; });
        }

        /// <summary>
        /// True only for a list that is not null and has at least one item.
        /// </summary>
        internal static bool IsNotEmpty<T>(IList<T> lst)
        {
            return lst != null && lst.Count > 0;
        }

        internal static bool IsNotNull<T>(IList<T> lst)
        {
            return lst != null;
        }

        /// <summary>
        /// Joins a date and a time of day into one value. A missing part is taken from now, and the
        /// seconds are dropped. Example: DateBegin 3rd with TimeBegin 14:30:45 gives a Begin of 3rd
        /// at 14:30:00.
        /// </summary>
        private class DateTimePeriodUtil
        {
            public DateTime? DateBegin { get; set; }

            public DateTime? DateEnd { get; set; }

            public DateTime? TimeBegin { get; set; }

            public DateTime? TimeEnd { get; set; }

            public DateTime? Begin
            {
                get
                {
                    var date = DateBegin ?? DateTime.Now;
                    var time = TimeBegin ?? DateTime.Now;
                    return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, 0);
                }
            }

            public DateTime End
            {
                get
                {
                    var date = DateEnd ?? DateTime.Now;
                    var time = TimeEnd ?? DateTime.Now;
                    return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, 0);
                }
            }

            /// <summary>
            /// Compares only the time parts. When either one is null the lifted comparison is
            /// false, so the period counts as valid.
            /// </summary>
            public (bool, string) Validate()
            {
                if (TimeEnd < TimeBegin)
                {
                    return (false, "Tarkista aikaväli.");
                }

                return (true, null);
            }
        }
    }
}
