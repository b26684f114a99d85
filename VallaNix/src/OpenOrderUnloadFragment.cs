/*
 * Records the unloading of an open order's visit. The driver sets begin and end times, kilometers,
 * amount, unit, departure and destination places, cargo, littera, free-text and office notes and
 * photos, and then saves. Show opens either this fragment alone or a pager that pairs it with a
 * hazardous-material page, depending on whether the first task's order row carries hazardous
 * material. The constructor seeds the time fields from the visit and writes the chosen places,
 * cargo and unit into static properties. View setup, the selection handlers, Validate and Save all
 * read and update those properties. Saving runs Validate, then Save passes a parameter object to
 * R2MSApp.MarkDone; on success the route is reloaded from the database, a backend synchronization
 * is started and the screen closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;

namespace VallaNix
{
    internal class OpenOrderUnloadFragment : ImageFragment, IHazMatPageFragment
    {
        /// <summary>
        /// Width passed to Utils.ScreenIsWiderThan in OnViewCreated; on a wider screen the title
        /// shows both the order id and the customer name, otherwise only the order id.
        /// </summary>
        private const float WideScreenTreshold = 450;
        /// <summary>
        /// Bit mask read by IsVisible: a field is hidden (Gone) when every bit of its
        /// OpenOrderFields value is also set in this mask.
        /// </summary>
        private const int HiddenFieldsMask = 59;
        
        /// <summary>
        /// Date and clock time are kept apart: the date fields carry the day and the time fields
        /// the clock. _saveButton_Click and Validate recombine them, and a null _endDate falls back
        /// to _beginDate.
        /// </summary>
        private DateTime _beginDate;
        /// <summary>
        /// Null until an end is known, either from the visit's recorded departure or from the end
        /// time picker.
        /// </summary>
        private DateTime? _endDate;
        private DateTime _beginTime;
        private DateTime? _endTime;

        /// <summary>
        /// View references found in OnViewCreated; they are valid only while the fragment's view
        /// exists.
        /// </summary>
        private TextView _beginTimeTv;
        private TextView _endTimeTv;
        private Button _beginTimeButton;
        private Button _endTimeButton;
        private Button _saveButton;
        private AutoCompleteTextView _litteraTv;
        private TextView _detailsTv;
        private AutoCompleteTextView _editTextKilometers;
        private TextView _amountTitle;
        private TextView _amount;
        private TextView _unit;
        private Button _hazMatButton;
        private Spinner _litteraSpinner;
        private TextView _editTextOfficeDetails;
        private TextView _officeDetailsTitle;

        private TextView _departurePlaceTitle;
        private PlaceSearchEditView _departurePlaceSelector;
        private TextView _destinationPlaceTitle;
        private PlaceSearchEditView _destinationPlaceSelector;
        private TextView _editTextSelectedCargo;
        private TextView _cargoTitle;
        private Button _selectProductBt;

        private TextView _productTitle;

        private Spinner _editTextUnit;

        /// <summary>
        /// Set by the constructor, or restored from the bundle in LoadInstanceState when the
        /// fragment is recreated.
        /// </summary>
        private RealmRoute route;
        private RealmVisit visit;
        /// <summary>
        /// Filled by FetchUnits with the same list that backs the unit spinner, so
        /// _editTextUnit_ItemSelected can index it by spinner position.
        /// </summary>
        private IList<RealmUnit> _unitList;
        
        /// <summary>
        /// These time-row view properties are assigned in SetupLoadingDateUi; BeginTime and EndTime
        /// point at the same views as _beginTimeTv and _endTimeTv.
        /// </summary>
        public TextView UnloadingTimesTitle { get; set; }

        public TextView BeginTime { get; set; }

        public TextView UnloadingTimesSeparator { get; set; }

        public TextView EndTime { get; set; }

        public TextView UnloadingTimesTitle1 { get; set; }

        public TextView UnloadBeginDate { get; set; }

        public TextView UnloadingTimesSeparator1 { get; set; }

        public TextView UnloadBeginTime { get; set; }

        public TextView UnloadingTimesTitle2 { get; set; }

        public TextView UnloadEndDate { get; set; }

        public TextView UnloadingTimesSeparator2 { get; set; }

        public TextView UnloadEndTime { get; set; }

        /// <summary>
        /// Static, so they are shared by all instances of this fragment and live past any one of
        /// them. The constructor overwrites them from the visit and the selection handlers update
        /// them. They are not written to the instance-state bundle, so a recreated fragment sees
        /// whatever values the process still holds.
        /// </summary>
        private static RealmPlace SelectedDeparturePlace { get; set; }
        private static RealmPlace SelectedDestinationPlace { get; set; }
        private static RealmUnit SelectedUnit { get; set; }
        private static RealmCargo SelectedCargo { get; set; }

        /// <summary>
        /// Pager used when the order row has hazardous material; it passes the base class a factory
        /// that builds this fragment for the given route and visit.
        /// </summary>
        private class UnloadViewPagerFragment : HazMatViewPagerFragment<OpenOrderUnloadFragment>
        {
            /// <summary>
            /// Parameterless constructor needed when the Android framework recreates the fragment.
            /// </summary>
            public UnloadViewPagerFragment()
            {
            }

            public UnloadViewPagerFragment(RealmRoute route, RealmVisit visit)
                : base(() => new OpenOrderUnloadFragment(route, visit))
            {
            }
        }

        /// <summary>
        /// Set when the fragment is hosted by UnloadViewPagerFragment. While it is null, the hazmat
        /// button is hidden and the hazardous-material steps in Save, CargoSelected and
        /// Amount_FocusChange do nothing.
        /// </summary>
        public IHazMatViewPagerFragment ViewPager { get; set; }

        /// <summary>
        /// Customer signature for this unloading. Show clears it,
        /// SignatureActivity_OnOKButtonPressed sets it, and Save sends it as UnloadAcknowledgement.
        /// While it is set, the sign menu item shows a toast instead of opening the signature
        /// screen.
        /// </summary>
        private static RealmCustomerAcknowledgement customerAcknowledgement = null;

        /// <summary>
        /// Entry point for opening the screen: resets the stored signature, picks the plain or the
        /// pager fragment, and has MainActivity display it.
        /// </summary>
        internal static void Show(RealmRoute route, RealmVisit visit)
        {
            customerAcknowledgement = null;

            Android.Support.V4.App.Fragment fragment;
            // First() requires the visit to have at least one task, otherwise it throws
            // InvalidOperationException.
            var hazardousMaterial = visit.Tasks.First().OrderRow?.HazardousMaterial;
            if (hazardousMaterial != null)
            {
                fragment = new UnloadViewPagerFragment(route, visit);
                // HazardousMaterialFragment.Init is passed the negation of the signed check for
                // the first task's order row.
                var unloadable = Utils.IsHazardousMaterialSigned(route, visit.Tasks.First().OrderRow);

                HazardousMaterialFragment.Init(hazardousMaterial, !unloadable);
            }
            else
            {
                fragment = new OpenOrderUnloadFragment(route, visit);
            }
            R2MSApp.MainActivity.ShowFragment(fragment, true, false);
        }

        public OpenOrderUnloadFragment()
        {
            
        }

        /// <summary>
        /// With no recorded arrival, begin date and time default to now. The end stays null unless
        /// the visit already has a recorded departure. Example: RealArrival at 08:15 gives
        /// _beginTime at that instant and _beginDate at midnight of that day.
        /// </summary>
        public OpenOrderUnloadFragment(RealmRoute route, RealmVisit visit)
        {
            this.route = route;
            this.visit = visit;
            _beginTime = visit.RealArrival ?? DateTime.Now;
            _beginDate = visit.RealArrival?.Date ?? DateTime.Now.Date;
            _endTime = visit.RealDeparture;
            _endDate = visit.RealDeparture?.Date;

            // Overwrites the static selections, so opening the screen discards any places, cargo
            // or unit left over from an earlier instance.
            SelectedDestinationPlace = Utils.PlaceFromVisit(visit);
            // The departure place comes from the pickup visit of the first task; when that task or
            // its pickup is missing, null is passed to Utils.PlaceFromVisit.
            SelectedDeparturePlace = Utils.PlaceFromVisit(visit.Tasks.FirstOrDefault()?.Pickup?.Visit);
            SelectedCargo = visit.Tasks.FirstOrDefault()?.OrderRow?.Cargo;
            SelectedUnit = visit.Tasks.FirstOrDefault()?.Pickup?.AmountsOrdered?.Unit;
        }

        /// <summary>
        /// Restores route, visit and times before the view is built, so OnViewCreated sees the
        /// restored values; with a null bundle the constructor's values stay.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            LoadInstanceState(savedInstanceState);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            SaveInstanceState(outState);
        }

        /// <summary>
        /// The route is loaded first because the visit loader needs it. The end keys exist only
        /// when SaveInstanceState had a value, so ContainsKey distinguishes a null end from a set
        /// one. Values round-trip through ToBinary and FromBinary.
        /// </summary>
        public void LoadInstanceState(Bundle savedInstanceState)
        {
            if (savedInstanceState != null)
            {
                route = Utils.LoadRouteInstanceState(savedInstanceState);
                visit = Utils.LoadVisitInstanceState(savedInstanceState, route);

                _beginTime = DateTime.FromBinary(savedInstanceState.GetLong(nameof(_beginTime)));
                _beginDate = DateTime.FromBinary(savedInstanceState.GetLong(nameof(_beginDate)));
                if (savedInstanceState.ContainsKey(nameof(_endTime)))
                {
                    _endTime = DateTime.FromBinary(savedInstanceState.GetLong(nameof(_endTime)));
                }

                if (savedInstanceState.ContainsKey(nameof(_endDate)))
                {
                    _endDate = DateTime.FromBinary(savedInstanceState.GetLong(nameof(_endDate)));
                }
            }
        }

        /// <summary>
        /// Writes the keys LoadInstanceState reads; the end time and date are left out when null.
        /// Static selections and text field contents are not stored here.
        /// </summary>
        public void SaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            Utils.SaveInstanceState(outState, route);
            Utils.SaveInstanceState(outState, visit, false);
            outState.PutLong(nameof(_beginTime), _beginTime.ToBinary());
            outState.PutLong(nameof(_beginDate), _beginDate.ToBinary());
            if (_endTime.HasValue)
            {
                outState.PutLong(nameof(_endTime), _endTime.Value.ToBinary());
            }
            if (_endDate.HasValue)
            {
                outState.PutLong(nameof(_endDate), _endDate.Value.ToBinary());
            }
        }

        /// <summary>
        /// Inflates the shared open-order layout; the fields are looked up and filled in
        /// OnViewCreated.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.OpenOrderFragment, container, false);
        }

        /// <summary>
        /// Builds the screen in this order: drawer and action bar, title, view lookups, values from
        /// the unloading task, field visibility, the image grid, event handlers, then the unit
        /// fetch and littera setup.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The host is expected to be MainActivity; with another host, the cast gives null and
            // the next line throws.
            var mainActivity = Activity as MainActivity;

            mainActivity.SetDrawerEnabled(false);
            mainActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            mainActivity.SupportActionBar.SetDisplayShowHomeEnabled(true);

            // The title uses the route's first order; without a route or order, the id and name
            // parts are empty.
            string orderId = route?.Orders.FirstOrDefault()?.Id?.ToString();
            string customerName = route?.Orders.FirstOrDefault()?.Customer?.Name;
            if (Utils.ScreenIsWiderThan(Context, WideScreenTreshold)) {
                mainActivity.Title = $"Tilaus: {orderId}        Asiakas: {customerName}";
            }
            else {
                mainActivity.Title = $"Tilaus: {orderId}";
            }

            _beginTimeTv = view.FindViewById<TextView>(Resource.Id.unload_begintime_textview);
            _endTimeTv = view.FindViewById<TextView>(Resource.Id.unload_endtime_textview);
            _beginTimeButton = view.FindViewById<Button>(Resource.Id.unload_begintime_timepicker_button);
            _endTimeButton = view.FindViewById<Button>(Resource.Id.unload_endtime_timepicker_button);
            _saveButton = view.FindViewById<Button>(Resource.Id.save_button);
            _litteraTv = view.FindViewById<AutoCompleteTextView>(Resource.Id.editText_littera);
            _litteraSpinner = view.FindViewById<Spinner>(Resource.Id.editText_littera_spinner);
            _detailsTv = view.FindViewById<TextView>(Resource.Id.open_order_details_edittext);
            _editTextKilometers = view.FindViewById<AutoCompleteTextView>(Resource.Id.editText_km);
            _amountTitle = view.FindViewById<TextView>(Resource.Id.amount_title);
            _amount = view.FindViewById<TextView>(Resource.Id.amount);
            _unit = view.FindViewById<TextView>(Resource.Id.unit);
            _hazMatButton = view.FindViewById<Button>(Resource.Id.hazMatButton);
            _departurePlaceSelector = view.FindViewById<PlaceSearchEditView>(Resource.Id.editText_departurePlace);
            _departurePlaceTitle = view.FindViewById<TextView>(Resource.Id.edditText_departurePlaceTitle);
            _destinationPlaceSelector = view.FindViewById<PlaceSearchEditView>(Resource.Id.editText_destinationPlace);
            _destinationPlaceTitle = view.FindViewById<TextView>(Resource.Id.edditText_destinationPlaceTitle);
            _editTextSelectedCargo = view.FindViewById<TextView>(Resource.Id.editText_selectedCargo);
            _selectProductBt = view.FindViewById<Button>(Resource.Id.editText_select_product);
            _editTextUnit = view.FindViewById<Spinner>(Resource.Id.editText_unit);
            _editTextOfficeDetails = view.FindViewById<TextView>(Resource.Id.office_details_edittext);
            _officeDetailsTitle = view.FindViewById<TextView>(Resource.Id.office_details_title);

            // The office notes field and its title are shown on this screen whatever the mask
            // says.
            _editTextOfficeDetails.Visibility = ViewStates.Visible;
            _officeDetailsTitle.Visibility = ViewStates.Visible;

            // The first task of type Unloading supplies the kilometers, notes, attachments, amount
            // and unit shown below.
            var task = visit.Tasks.FirstOrDefault(t => t.TaskType == TaskType.Unloading);
            _editTextKilometers.Text = task?.Km?.ToString();

            // Each optional field follows IsVisible, and each title copies its selector's
            // visibility so that they appear or hide together.
            _departurePlaceSelector.Visibility = IsVisible(OpenOrderFields.DepartureLocation);
            _departurePlaceTitle.Visibility = _departurePlaceSelector.Visibility;
            _destinationPlaceSelector.Visibility = IsVisible(OpenOrderFields.DestinationLocation);
            _destinationPlaceTitle.Visibility = _destinationPlaceSelector.Visibility;
            _selectProductBt.Visibility = IsVisible(OpenOrderFields.Cargo);
            _editTextUnit.Visibility = IsVisible(OpenOrderFields.Unit);

            // The unit spinner and the plain unit label share one place. When the spinner shows,
            // the label becomes Invisible, keeping its space, and the reverse.
            if (_editTextUnit.Visibility == ViewStates.Visible)
            {
                _unit.Visibility = ViewStates.Invisible;
            }
            else
            {
                _unit.Visibility = ViewStates.Visible;
            }

            // Littera suggestions are the distinct non-empty customer references across every task
            // of every visit on the route. Example: references "A", "", "A", "B" give the
            // suggestions "A" and "B".
            var littera = visit.Route.Visits.SelectMany(v => v.Tasks).Select(t => t.CustomerReference).Where(x => !string.IsNullOrEmpty(x))
                .Distinct().ToArray();
            _litteraTv.Adapter = new ArrayAdapter<string>(Context,
                Android.Resource.Layout.SimpleListItem1, littera);

            // The non-office and office infos fill separate text fields, but their attachments are
            // merged into one list for the image grid.
            var taskInfo = task.GetEditableNonOfficeInfo();
            _detailsTv.Text = taskInfo?.InfoText;

            var attachments = new List<RealmAttachment>();
            if (taskInfo?.Attachments != null)
            {
                attachments.AddRange(taskInfo.Attachments);
            }

            var officeInfo = task.TaskAdditionalInfos.FirstOrDefault(ai => ai.TargetOffice == true);
            _editTextOfficeDetails.Text = officeInfo?.InfoText;
            if (officeInfo?.Attachments != null)
            {
                attachments.AddRange(officeInfo.Attachments);
            }

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.imagesRecyclerView);
            // InitImageView comes from ImageFragment and fills the grid with the merged
            // attachments; the grid uses two columns.
            InitImageView(recyclerView, attachments, savedInstanceState);
            recyclerView.SetLayoutManager(new GridLayoutManager(Context, 2));

            _editTextKilometers.Adapter = new KilometerCompletionAdapter(Context, route, visit.Tasks.First().Pickup.Parent, visit);
            _saveButton.Click += _saveButton_Click;
            // Times can be edited only while the visit has no recorded departure. After that, the
            // time views and buttons get no click handlers and stay read-only.
            if (!visit.RealDeparture.HasValue)
            {
                _beginTimeButton.Click += _beginTimeButton_Click;
                _endTimeButton.Click += _endTimeButton_Click;
                _beginTimeTv.Click += _beginTimeButton_Click;
                _endTimeTv.Click += _endTimeButton_Click;
            }

            // When there is no end time, its text is empty, and the button caption reflects
            // whether an end time exists. EndTimeCallback later sets the same caption as the
            // HasValue branch.
            _beginTimeTv.Text = _beginTime.ToShortTimeString();
            _endTimeTv.Text = _endTime?.ToShortTimeString();
            if (_endTime.HasValue)
            {
                _endTimeButton.Text = "vaihda";
            }
            else
            {
                _endTimeButton.Text = "syötä";
            }

            // Shows the unloading task's own real amount, falling back to the pickup's real
            // amount.
            _amount.Text = task.AmountsOrdered?.RealAmount?.ToString()
                           ?? task.Pickup?.AmountsOrdered?.RealAmount?.ToString();
            
            SetupLoadingDateUi(view);

            _unit.Text = task.AmountsOrdered?.Unit?.Name;
            // The selectors are filled before their change handlers are attached, so these
            // assignments cannot run the selection handlers.
            _destinationPlaceSelector.SelectedItem = SelectedDestinationPlace;
            _departurePlaceSelector.SelectedItem = SelectedDeparturePlace;
            _editTextSelectedCargo.Text = SelectedCargo?.Name;
            _destinationPlaceSelector.SelectedItemChanged += _destinationPlaceSelector_SelectedItemChanged;
            _departurePlaceSelector.SelectedItemChanged += _departurePlaceSelector_SelectedItemChanged;
            _selectProductBt.Click += _selectProductBt_Click;
            _editTextUnit.ItemSelected += _editTextUnit_ItemSelected;
            // The hazmat button is offered only inside the pager, where it switches to the
            // hazardous-material page.
            if (ViewPager == null)
            {
                _hazMatButton.Visibility = ViewStates.Gone;
            }
            else
            {
                _hazMatButton.Visibility = ViewStates.Visible;
                _hazMatButton.Click += _hazMatButton_Click;
            }

            // FetchUnits is started without waiting for it: this method returns while units load,
            // and the spinner adapter is set when the fetch ends. InitLittera runs right away.
            FetchUnits();
            InitLittera();
        }

        /// <summary>
        /// Chooses between a spinner of known code numbers and the free-text littera field. This
        /// runs only from OnViewCreated, so changing places later does not rebuild it.
        /// </summary>
        private void InitLittera()
        {
            IList<string> departureCodes = SelectedDeparturePlace?.CodeNumbers ?? new string[] {};
            IList<string> destinationCodes = SelectedDestinationPlace?.CodeNumbers ?? new string[] { };
            // The codes are the distinct union of the departure and destination places'
            // CodeNumbers. Example: {"10","20"} and {"20","30"} give "10", "20", "30".
            var codeNumbers = departureCodes.Concat(destinationCodes).Distinct();

            var task = visit.Tasks.FirstOrDefault();
            var pairCustomerReference = task?.Pair?.CustomerReference;

            if (codeNumbers.Any())
            {
                var list = codeNumbers.ToList();
                // A leading empty entry lets the spinner show no littera; with the example above,
                // the list becomes "", "10", "20", "30".
                list.Insert(0, string.Empty);
                var arrayAdapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerItem,
                    list);
                arrayAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                _litteraSpinner.Adapter = arrayAdapter;
                _litteraSpinner.Visibility = ViewStates.Visible;
                // Save checks the spinner's visibility to decide whether the littera comes from
                // the spinner or the text field. Invisible keeps the hidden view's layout space.
                _litteraTv.Visibility = ViewStates.Invisible;

                // Preselects the paired task's customer reference when it is among the codes;
                // otherwise the spinner stays on its first entry, the empty one.
                var pos = list.IndexOf(pairCustomerReference);
                if (pos != -1)
                {
                    _litteraSpinner.SetSelection(pos);
                }
            }
            else
            {
                _litteraSpinner.Visibility = ViewStates.Invisible;
                _litteraTv.Visibility = ViewStates.Visible;
                // Without codes, the free-text field is prefilled with the paired task's customer
                // reference.
                _litteraTv.Text = pairCustomerReference;
            }
        }

        /// <summary>
        /// Looks up the unloading time views and leaves only the compact begin–separator–end row on
        /// screen; the separate date and time rows are set Gone. EndTime's visibility is not
        /// changed here.
        /// </summary>
        private void SetupLoadingDateUi(View view)
        {
            UnloadingTimesTitle = view.FindViewById<TextView>(Resource.Id.unloading_times_title);
            BeginTime = view.FindViewById<TextView>(Resource.Id.unload_begintime_textview);
            UnloadingTimesSeparator = view.FindViewById<TextView>(Resource.Id.unloading_times_separator);
            EndTime = view.FindViewById<TextView>(Resource.Id.unload_endtime_textview);
            UnloadingTimesTitle1 = view.FindViewById<TextView>(Resource.Id.unloading_times_title_1);
            UnloadBeginDate = view.FindViewById<TextView>(Resource.Id.unload_begin_date);
            UnloadingTimesSeparator1 = view.FindViewById<TextView>(Resource.Id.unloading_times_separator_1);
            UnloadBeginTime = view.FindViewById<TextView>(Resource.Id.unload_begin_time);
            UnloadingTimesTitle2 = view.FindViewById<TextView>(Resource.Id.unloading_times_title_2);
            UnloadEndDate = view.FindViewById<TextView>(Resource.Id.unload_end_date);
            UnloadingTimesSeparator2 = view.FindViewById<TextView>(Resource.Id.unloading_times_separator_2);
            UnloadEndTime = view.FindViewById<TextView>(Resource.Id.unload_end_time);

            // Make UI elements visible right away. Further modifications of visibility,
            // when the data becomes available and UI can be updated accordingly
            UnloadingTimesTitle.Visibility = ViewStates.Visible;
            BeginTime.Visibility = ViewStates.Visible;
            UnloadingTimesSeparator.Visibility = ViewStates.Visible;
            UnloadingTimesTitle1.Visibility = ViewStates.Gone;
            UnloadBeginDate.Visibility = ViewStates.Gone;
            UnloadingTimesSeparator1.Visibility = ViewStates.Gone;
            UnloadBeginTime.Visibility = ViewStates.Gone;
            UnloadingTimesTitle2.Visibility = ViewStates.Gone;
            UnloadEndDate.Visibility = ViewStates.Gone;
            UnloadingTimesSeparator2.Visibility = ViewStates.Gone;
            UnloadEndTime.Visibility = ViewStates.Gone;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.OpenOrderMenu, menu);
        }

        /// <summary>
        /// The save item saves only while the save button is enabled. Both items return true to
        /// mark the event handled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.editOrderSaveMenuItem)
            {
                if (_saveButton.Enabled)
                {
                    _saveButton_Click(this, null);
                }
                return true;
            }
            if (item.ItemId == Resource.Id.editOrderSignMenuItem)
            {
                // Opens SignatureActivity only while no signature is held; the result comes back
                // through SignatureActivity.OnOKButtonPressed, which OnResume subscribes to.
                if(customerAcknowledgement == null)
                    Activity.StartActivity(typeof(SignatureActivity));
                else
                    Toast.MakeText(MainActivity.Current, Resource.String.alreadyHasSignature, ToastLength.Long).Show();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Subset test: when ANDing the mask with the field's value gives the whole value back, the
        /// field is Gone. A value that shares only some of its bits with the mask, or none, is
        /// Visible.
        /// </summary>
        private ViewStates IsVisible(OpenOrderFields field)
        {
            if ((HiddenFieldsMask & (int) field) != (int) field)
            {
                return ViewStates.Visible;
            }
            else
            {
                return ViewStates.Gone;
            }
        }

        /// <summary>
        /// Loads the units, keeps them in _unitList even when null or empty, and builds the spinner
        /// adapter from them. The entry whose Id matches SelectedUnit is then selected. Example:
        /// with a list kg, t, m3 and SelectedUnit matching t, position 1 is selected. An empty or
        /// null list shows a generic error on the UI thread and the method continues; an exception
        /// shows a data-register fetch error.
        /// </summary>
        private async Task FetchUnits()
        {
            try
            {
                var localUnitList = await DataSource.GetUnitsAsync();
                _unitList = localUnitList;
                if (localUnitList == null || !localUnitList.Any())
                {
                    Activity.RunOnUiThread(() =>
                    {
                        ErrorDialog.Show(Context, Resource.String.GenericErrorDialogMessage,
                            Resource.String.GenericErrorDialogTitle);
                    });
                }

                var adapter = new ArrayAdapter<RealmUnit>(Activity, Android.Resource.Layout.SimpleSpinnerItem, localUnitList);
                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                _editTextUnit.Adapter = adapter;
                if (SelectedUnit != null)
                {
                    RealmUnit unit =
                        localUnitList.FirstOrDefault(u => u.Id == SelectedUnit.Id);
                    if (unit != null)
                    {
                        var position = localUnitList.IndexOf(unit);
                        // A spinner selection change reaches _editTextUnit_ItemSelected, which
                        // sets SelectedUnit to the list entry at that position.
                        _editTextUnit.SetSelection(position);
                    }
                }
            }
            catch (Exception e)
            {
                Activity.RunOnUiThread((() =>
                {
                    ErrorDialog.ShowDataRegisterFetchError(e,
                        Resource.String.UnitDataRegisterFetchErrorMessageShort, true);
                }));
            }
        }

        private void _hazMatButton_Click(object sender, EventArgs e)
        {
            ViewPager?.SwitchPage();
        }

        /// <summary>
        /// Locks orientation and hides the save button while saving; the button comes back when
        /// validation or saving fails. Before validating, _beginTime is rebuilt from _beginDate's
        /// day and _beginTime's clock.
        /// </summary>
        private void _saveButton_Click(object sender, EventArgs e)
        {
            Utils.LockOrientation();
            try
            {
                _saveButton.Visibility = ViewStates.Gone;
                bool success = false;
                _beginTime = new DateTime(_beginDate.Year, _beginDate.Month, _beginDate.Day, _beginTime.Hour,
                    _beginTime.Minute, _beginTime.Second);

                // With an entered end time, the end is its clock on _endDate, or on _beginDate
                // when there is no end date. Without one: a begin in the future is also the end, a
                // begin earlier today ends now, and a begin on an earlier day ends at the begin
                // instant. Example: begin today 07:00, now 09:30 gives end 09:30; begin yesterday
                // 07:00 gives end yesterday 07:00.
                DateTime endTime;
                if (_endTime.HasValue)
                {
                    if (_endDate.HasValue)
                    {
                        endTime = new DateTime(_endDate.Value.Year, _endDate.Value.Month, _endDate.Value.Day,
                            _endTime.Value.Hour,
                            _endTime.Value.Minute, _endTime.Value.Second);
                    }
                    else
                    {
                        endTime = new DateTime(_beginDate.Year, _beginDate.Month, _beginDate.Day, _endTime.Value.Hour,
                            _endTime.Value.Minute, _endTime.Value.Second);
                    }
                }
                else if (_beginTime > DateTime.Now)
                {
                    endTime = _beginTime;
                }
                else if (_beginTime.Date == DateTime.Now.Date)
                {
                    endTime = DateTime.Now;
                }
                else
                {
                    endTime = _beginTime;
                }

                var task = visit.Tasks.FirstOrDefault(t => t.TaskType == TaskType.Unloading);
                var littera = _litteraTv.Text;

                double? kilometers;
                double? amount;

                // Validate shows its own error dialog when it fails; only a failed Save gets the
                // generic dialog below.
                if (Validate(out kilometers, out amount))
                {
                    if (Save(endTime, task, littera, kilometers, amount))
                    {
                        // Refetch the changed route
                        var updatedRoute = R2MSApp.Db.GetRouteAsMemoryClone((long) route.Id);
                        // The route is replaced with a fresh clone from the database, and the
                        // synchronization task is started without being awaited.
                        R2MSApp.SetRouteUpdatedFromDatabase(updatedRoute);
                        TaskScheduler.RunTaskImmediatelyAsync(TaskScheduler.TaskID.SynchronizationWithBackendTask).ConfigureAwait(false);
                        // Going back closes this screen once the unloading is marked done.
                        R2MSApp.MainActivity.OnBackPressed();
                        success = true;
                    }
                    else
                    {
                        ErrorDialog.Show(Context, "Tapahtuman tallennus epäonnistui");
                    }
                }

                if (!success)
                {
                    _saveButton.Visibility = ViewStates.Visible;
                }

                Utils.ReleaseOrientation();
            }
            catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        /// <summary>
        /// Builds the parameters for R2MSApp.MarkDone and returns its result; any exception is
        /// logged and reported as false.
        /// </summary>
        private bool Save(DateTime endTime, RealmTask task, string littera, double? kilometers, double? amount)
        {
            try
            {
                // The hazardous material is a clone taken from the pager's page. It is flagged for
                // backend sync only while the order row is not yet signed.
                var hazardousMaterial = ViewPager?.HazMatPage?.GetHazardousMaterialClone();
                if (hazardousMaterial != null &&
                    !Utils.IsHazardousMaterialSigned(route, task.OrderRow))
                {
                    hazardousMaterial.SyncWithBackend = true;
                }

                // Uses the selected unit's Id or the pickup's planned unit id, as Validate does;
                // the same id and unit are sent as both planned and ordered.
                var unitId = SelectedUnit?.Id ?? task.Pickup.AmountsPlanned?.UnitId;
                var unit = DataSource.GetUnit(unitId);

                // Entered amounts replace the pickup's ordered and planned real amounts; without
                // an entry, each keeps the pickup's own value. CreateAdditionalInfos edits the
                // task's info objects in place.
                var parameters = new R2MSApp.CreateVisitPairAndTaskPairParams()
                {
                    RouteID = task.Parent.Parent.Id,
                    UnloadBegin = _beginTime,
                    UnloadEnd = endTime,
                    AdditionalInfos = CreateAdditionalInfos(task),
                    Kilometers = kilometers,
                    RealAmountOrdered = amount ?? task.Pickup.AmountsOrdered?.RealAmount,
                    RealAmountPlanned = amount ?? task.Pickup.AmountsPlanned?.RealAmount,
                    UnitIdPlanned = unitId,
                    UnitPlanned = unit,
                    UnitIdOrdered = unitId,
                    UnitOrdered = unit,
                    HazardousMaterial = hazardousMaterial,
                    UnloadAcknowledgement = customerAcknowledgement,
                    DeparturePlace = SelectedDeparturePlace,
                    DestinationPlace = SelectedDestinationPlace,
                    Cargo = SelectedCargo
                };
                // Mirrors InitLittera's choice: the spinner's value when it is visible, otherwise
                // the free-text field. The spinner's leading empty entry gives an empty string.
                if (_litteraSpinner.Visibility == ViewStates.Visible)
                {
                    parameters.Littera = _litteraSpinner.SelectedItem?.ToString();
                }
                else
                {
                    parameters.Littera = _litteraTv.Text;
                }

                var successfulMark = R2MSApp.MarkDone(task.Id, parameters);
                return successfulMark;
            }
            catch (Exception ex)
            {
                ex.AutoLog();
                return false;
            }
        }

        /// <summary>
        /// Runs through the static SignatureActivity event. It builds the acknowledgement with the
        /// current time, the signer's name and the signature as an attachment with a new Guid, then
        /// locks the hazardous-material page against edits.
        /// </summary>
        private void SignatureActivity_OnOKButtonPressed(string nameClarification, string contentType, string autographDataAsBase64String)
        {
            try
            {
                customerAcknowledgement = new RealmCustomerAcknowledgement()
                {
                    SignTime = Utils.GetDateNow(),
                    SignerName = nameClarification,
                    Signature = new RealmAttachment()
                    {
                        MimeType = contentType,
                        Content = autographDataAsBase64String,
                        Guid = Guid.NewGuid().ToString()
                    }
                };

                if (ViewPager != null)
                {
                    ViewPager.HazMatPage.SetEditable(false);
                }
            }
            catch (Exception e)
            {
                e.AutoLog();
            }
        }

        /// <summary>
        /// The focus and item-click handlers added here are removed in OnStop. The signature
        /// handler is removed only in OnDetach, so it stays subscribed while SignatureActivity
        /// covers this fragment and stops it.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            _editTextKilometers.FocusChange += _editTextKilometers_FocusChange;
            _litteraTv.FocusChange += _litteraTv_FocusChange;
            _editTextKilometers.ItemClick += _editTextKilometers_ItemClick;
            SignatureActivity.OnOKButtonPressed += SignatureActivity_OnOKButtonPressed;
        }

        /// <summary>
        /// Picking a kilometer suggestion calls RequestReset on the item when Cast gives an
        /// Odometer; ?. makes this do nothing when the cast gives null.
        /// </summary>
        private void _editTextKilometers_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            (_editTextKilometers.Adapter.GetItem(e.Position)).Cast<Odometer>()
                ?.RequestReset(Context);
        }

        /// <summary>
        /// Opens the littera suggestions as soon as the field gets focus, before anything is typed.
        /// </summary>
        private void _litteraTv_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                _litteraTv.ShowDropDown();
            }
        }

        /// <summary>
        /// Opens the kilometer suggestions as soon as the field gets focus, before anything is
        /// typed.
        /// </summary>
        private void _editTextKilometers_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                _editTextKilometers.ShowDropDown();
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            _editTextKilometers.FocusChange -= _editTextKilometers_FocusChange;
            _litteraTv.FocusChange -= _litteraTv_FocusChange;
            _editTextKilometers.ItemClick -= _editTextKilometers_ItemClick;
        }

        public override void OnDetach()
        {
            base.OnDetach();
            SignatureActivity.OnOKButtonPressed -= SignatureActivity_OnOKButtonPressed;
        }

        /// <summary>
        /// When the amount field loses focus, the page is editable and the text parses as a
        /// decimal, the amount and the unit label's text are passed to MaybeSetAmount on the
        /// hazardous-material page.
        /// </summary>
        private void Amount_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                if (ViewPager?.HazMatPage?.Editable == true && Utils.TryParseDecimal(_amount.Text, out var d))
                {
                    ViewPager?.HazMatPage?.MaybeSetAmount(d, _unit.Text);
                }
            }
        }

        /// <summary>
        /// Returns up to two infos, the non-office one and the office one, each only when it has
        /// content; with neither, the list is empty.
        /// </summary>
        private IList<RealmAdditionalInfo> CreateAdditionalInfos(RealmTask task)
        {
            List<RealmAdditionalInfo> infos = new List<RealmAdditionalInfo>();
            
            var ai = CreateAdditionalInfo(task);
            if (ai!=null) infos.Add(ai);

            var office = CreateOfficeInfo(task);
            if (office != null) infos.Add(office);

            return infos;
        }

        /// <summary>
        /// Updates the task's existing non-office info in place. The text comes from the details
        /// field, and each grid image whose Guid is not yet among the attachments is added.
        /// Example: attachments {g1} and grid {g1,g2} add only g2. Returns null when the text is
        /// empty and there are no attachments.
        /// </summary>
        private RealmAdditionalInfo CreateAdditionalInfo(RealmTask task)
        {
            // Actually, we should never have a null taskInfo here - the gui shows the available data
            // and we always start with the info that we have
            var taskInfo = task.GetEditableNonOfficeInfo();
            taskInfo.InfoText = _detailsTv.Text;

            // Add new attachments
            foreach (AttachmentImage image in imagesAdapter.Items)
            {
                bool alreadyExists = taskInfo.Attachments.Any(a => a.Guid == image.Guid);
                if (!alreadyExists)
                {
                    var attachment = image.ToAttachment();
                    taskInfo.Attachments.Add(attachment);
                }
            }

            if (string.IsNullOrEmpty(taskInfo.InfoText) && !taskInfo.Attachments.Any()
            ) return null;
            return taskInfo;
        }

        /// <summary>
        /// Reuses the task's office info, or makes a new one with a fresh Guid, and sets its text
        /// from the office field. Empty or whitespace-only text returns null, so no office info is
        /// sent, even when the task already had one.
        /// </summary>
        private RealmAdditionalInfo CreateOfficeInfo(RealmTask task)
        {
            var officeInfo = task.TaskAdditionalInfos.FirstOrDefault(ai => ai.TargetOffice == true);
            if (officeInfo == null)
            {
                officeInfo = new RealmAdditionalInfo
                {
                    Guid = Guid.NewGuid().ToString(),
                    TargetOffice = true
                };
            }
            officeInfo.InfoText = _editTextOfficeDetails.Text;
            
            if (string.IsNullOrWhiteSpace(officeInfo.InfoText)) return null;
            return officeInfo;
        }

        /// <summary>
        /// Locks orientation while the dialog is open; Tpd_CancelEvent or EndTimeCallback releases
        /// it. The dialog starts at the current end or at now, in 24-hour mode.
        /// </summary>
        private void _endTimeButton_Click(object sender, EventArgs e)
        {
            Utils.LockOrientation();
            DateTime time = _endTime ?? DateTime.Now;
            var tpd = new TimePickerDialog(Context, EndTimeCallback, time.Hour, time.Minute, true);
            tpd.CancelEvent += Tpd_CancelEvent;
            tpd.Show();
        }

        private void Tpd_CancelEvent(object sender, EventArgs e)
        {
            Utils.ReleaseOrientation();
        }

        /// <summary>
        /// Picking the same hour and minute as the begin makes the end equal to _beginTime exactly,
        /// keeping its seconds, so BeginTimeCallback still treats the end as following the begin.
        /// Any other pick becomes today plus the chosen time with zero seconds. Only the clock
        /// matters, since save and validation attach _endDate or _beginDate. Example: begin
        /// 07:30:20, pick 07:30 gives 07:30:20; pick 16:05 gives 16:05:00.
        /// </summary>
        private void EndTimeCallback(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            if (e.HourOfDay == _beginTime.Hour && e.Minute == _beginTime.Minute)
            {
                _endTime = _beginTime;
            }
            else
            {
                _endTime = DateTime.Now.Date + new TimeSpan(e.HourOfDay, e.Minute, 0);
            }

            _endTimeTv.Text = _endTime.Value.ToShortTimeString();
            _endTimeButton.Text = "vaihda";
            Utils.ReleaseOrientation();
        }

        /// <summary>
        /// The dialog starts at the current begin time, in 24-hour mode.
        /// </summary>
        private void _beginTimeButton_Click(object sender, EventArgs e)
        {
            Utils.LockOrientation();
            var tpd = new TimePickerDialog(Context, BeginTimeCallback, _beginTime.Hour, _beginTime.Minute, true);
            tpd.CancelEvent += Tpd_CancelEvent;
            tpd.Show();
        }

        /// <summary>
        /// Sets the begin to today plus the chosen time. The end moves with the begin when it is
        /// empty or equal to the old begin; that check runs before _beginTime changes. Example:
        /// begin and end 07:30, pick 08:00 gives both 08:00; with end 16:00, only the begin moves.
        /// </summary>
        private void BeginTimeCallback(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            Utils.ReleaseOrientation();
            DateTime time = DateTime.Now.Date + new TimeSpan(e.HourOfDay, e.Minute, 0);
            if (_endTime == null || _endTime == _beginTime)
            {
                _endTime = time;
                _endTimeTv.Text = time.ToShortTimeString();
            }

            _beginTime = time;
            _beginTimeTv.Text = time.ToShortTimeString();
        }

        /// <summary>
        /// Runs checks in a fixed order and stops at the first failure, which shows one error
        /// dialog. Kilometers are optional, and the amount is checked only while its view is
        /// visible. The end must not be before the begin, and the pickup's recorded departure must
        /// not be later than the unload begin. Both places need a Name, a cargo is required, and a
        /// unit is needed from the selection or the pickup's planned unit.
        /// </summary>
        private bool Validate(out double? kilometers, out double? amount)
        {
            kilometers = null;
            amount = null;

            if (!ParseAndValidateKilometers(out kilometers))
            {
                return false;
            }

            if (_amount.Visibility == ViewStates.Visible && !ParseValidateAmount(out amount))
            {
                return false;
            }

            // The end clock is passed to DateTimeUtil.DateTimeFrom with _endDate, or _beginDate
            // when there is no end date, and compared with the already merged _beginTime.
            if (_endTime.HasValue && DateTimeUtil.DateTimeFrom(_endTime.Value, _endDate ?? _beginDate) < _beginTime)
            {
                ShowError(_endTimeTv, Resource.String.EndTimeBeforeBeginningTime);
                return false;
            }

            var task = visit.Tasks.FirstOrDefault(t => t.TaskType == TaskType.Unloading);
            if (task.Pickup.Visit.RealDeparture.HasValue)
            {
                var departureTime = task.Pickup.Visit.RealDeparture.Value;
                var arrivalTime = DateTimeUtil.DateTimeFrom(_beginTime, _beginDate);
                if (departureTime > arrivalTime)
                {
                    // This pickup-order error is shown at the end-time view.
                    ShowError(_endTimeTv, Resource.String.PickupNotCompleted);
                    return false;
                }
            }

            if (SelectedDeparturePlace?.Name == null)
            {
                ShowError(_departurePlaceSelector, Resource.String.noDeparturePlaceSelected);
                return false;
            }

            if (SelectedDestinationPlace?.Name == null)
            {
                ShowError(_destinationPlaceSelector, Resource.String.noDestinationPlaceSelected);
                return false;
            }

            if (SelectedCargo == null)
            {
                ShowError(_editTextSelectedCargo, Resource.String.noCargoSelected);
                return false;
            }

            var unitId = SelectedUnit?.Id ?? task.Pickup.AmountsPlanned?.UnitId;
            if (unitId == null)
            {
                ShowError(_editTextUnit, Resource.String.noUnitSelected);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Blank text is allowed and gives null. Otherwise the text must parse, lie between 0 and
        /// 1,000,000, and have at most one decimal. Example: "123.4" passes, "123.45" gives the
        /// decimals error, "-1" the negative error. On a range or decimals error, the out value
        /// keeps the parsed number even though false is returned.
        /// </summary>
        private bool ParseAndValidateKilometers(out double? kilometers)
        {
            if (string.IsNullOrWhiteSpace(_editTextKilometers.Text))
            {
                kilometers = null;
                return true;
            }

            if (Utils.TryParseDecimal(_editTextKilometers.Text, out var k))
            {
                kilometers = (double) k;

                if (kilometers > 1000000)
                {
                    ShowError(_editTextKilometers, Resource.String.KilometersTooLarge);
                    return false;
                }

                if (kilometers < 0)
                {
                    ShowError(_editTextKilometers, Resource.String.NegativeKilometers);
                    return false;
                }

                if (Utils.NumberOfDecimals(k) > 1)
                {
                    ShowError(_editTextKilometers,
                        Resource.String.InvalidNumberOfDecimals);
                    return false;
                }
            }
            else
            {
                ShowError(_editTextKilometers, Resource.String.InvalidDecimalNumber);
                kilometers = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Blank or unparsable text gives missingAmount. A negative value gives negativeAmount, and
        /// a value below 0.00001, zero included, gives tooSmallAmount. Example: "0" is too small,
        /// "0.00001" passes. amount is set only when there is no error.
        /// </summary>
        private bool ParseValidateAmount(out double? amount)
        {
            bool success = false;
            decimal d = 0;
            amount = null;
            int? errorResourceId = null;

            if (string.IsNullOrWhiteSpace(_amount.Text))
            {
                errorResourceId = Resource.String.missingAmount;
            }
            else if (Utils.TryParseDecimal(_amount.Text, out d))
            {
                if (d < 0)
                {
                    errorResourceId = Resource.String.negativeAmount;
                }
                else if (d < 0.00001m)
                {
                    errorResourceId = Resource.String.tooSmallAmount;
                }
                else
                {
                    success = true;
                }
            }
            else
            {
                errorResourceId = Resource.String.missingAmount;
            }

            if (errorResourceId != null)
            {
                ShowError(_amount, errorResourceId.Value);
            }
            else
            {
                amount = (double) d;
            }

            return success;
        }

        private void ShowError(View sourceView, int errorFmtId, params object[] args)
        {
            // The string resource is used as a format with args. When the dialog is dismissed,
            // focus returns to the view that failed and the soft keyboard opens.
            string msg = string.Format(sourceView.Context.GetString(errorFmtId), args);
            AlertDialog alert = ErrorDialog.Show(sourceView.Context, msg); // For unknown reason, at least
            alert.DismissEvent += (object source, EventArgs eventArgs) =>  // Samsung XCover 2 gories if we try to
                                                                           // explicitly dismiss the currently open dialog
            {
                sourceView.RequestFocusAndShowSoftInput();
            };
        }

        private void _destinationPlaceSelector_SelectedItemChanged(object sender, EventArgs e)
        {
            SelectedDestinationPlace = _destinationPlaceSelector.GetPlace();
        }

        /// <summary>
        /// After a departure change, the chosen cargo is checked against the place's allowed cargo
        /// ids read from the database. A non-empty list without the cargo shows an error and clears
        /// it. Example: allowed {5,7} and cargo 9 clears the cargo. A null or empty list allows any
        /// cargo, and nothing is checked without a cargo or a place Id.
        /// </summary>
        private void _departurePlaceSelector_SelectedItemChanged(object sender, EventArgs e)
        {
            SelectedDeparturePlace = _departurePlaceSelector.GetPlace();
            
            if (SelectedCargo != null)
            {
                if(SelectedDeparturePlace?.Id != null)
                {
                    // Fetch the dbkeyed version of the selected place so we can do a good comparison here
                    RealmPlace dbPlace = DataSource.GetPlace(SelectedDeparturePlace.Id);
                    var alloweds = dbPlace.GetPlainAllowedCargoIds();

                    if (alloweds != null && alloweds.Count > 0)
                    {
                        var found = alloweds.Any(a => a == SelectedCargo.Id);
                        if (!found)
                        {
                            ErrorDialog.Show(Activity, Resource.String.product_not_allowed_by_loading_place,
                                Resource.String.GenericErrorDialogTitle);
                            SelectedCargo = null;
                            _editTextSelectedCargo.Text = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disables the button, then loads cargos and places on a background task. Cargos are
        /// narrowed to the departure place's allowed ids, unless that list is null or empty or the
        /// place selector's edit view is visible. Example: allowed {5,7} keeps only cargos with Id
        /// 5 or 7 and drops those without an Id. An empty result shows an error; otherwise the list
        /// fragment opens on the UI thread. The button is re-enabled after every path.
        /// </summary>
        private void _selectProductBt_Click(object sender, EventArgs e)
        {
            _selectProductBt.Enabled = false;

            Task.Run(async () =>
            {
                try
                {
                    var allCargos = await DataSource.GetCargosAsync(cargosForOpenOrder: true, noGroups: true, forOrderRow: false);
                    var places = (await DataSource.GetPlacesAsync(false)).ToList();
                    
                    RealmPlace place = null;
                    if (SelectedDeparturePlace != null)
                    {
                        // The place is looked up by Id in the fetched list rather than taken from
                        // SelectedDeparturePlace itself.
                        place = places.FirstOrDefault(pl =>
                        pl.Id == SelectedDeparturePlace.Id);
                    }

                    var alloweds = place?.GetPlainAllowedCargoIds();
                    var allowedCargos = (alloweds == null || alloweds.Count == 0 || _departurePlaceSelector.EditViewVisible)
                        ? allCargos
                        : allCargos.Where(c => c.Id.HasValue)
                            .Where(c => alloweds.Contains(c.Id.Value)).ToList();

                    if (allowedCargos?.Any() != true)
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            ErrorDialog.Show(Activity, Resource.String.noAllowedCargos,
                                Resource.String.GenericErrorDialogTitle);
                        });
                    }
                    else
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            var fragment = new ListViewSelectFragment("Haku: ",
                                CargoSelected);
                            Activity.Title = "Valitse tuote";
                            GetListSelection(this, fragment, allowedCargos);
                        });
                    }
                }
                catch (Exception ex)
                {
                    ErrorDialog.ShowDataRegisterFetchError(ex,
                        Resource.String.CargoDataRegisterFetchErrorMessageShort, true);
                }

                Activity.RunOnUiThread(() =>
                {
                    _selectProductBt.Enabled = true;
                });
            });
        }
 
        /// <summary>
        /// The position indexes _unitList, the same list that built the spinner's adapter in
        /// FetchUnits.
        /// </summary>
        private void _editTextUnit_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            SelectedUnit = _unitList[e.Position];
        }

        /// <summary>
        /// Callback from the cargo list. It stores the cargo and, when the cargo has a default
        /// unit, sets SelectedUnit to the matching entry of _unitList, or null when there is none;
        /// the spinner is not moved here. A cargo with hazardous material sends an editable clone
        /// to the pager's page. Going back then closes the list.
        /// </summary>
        private void CargoSelected(object selectedItem)
        {
            SelectedCargo = selectedItem as RealmCargo;

            if (SelectedCargo.DefaultUnitId != null) 
            {
                var unit = _unitList?.FirstOrDefault(u => u.Id == SelectedCargo.DefaultUnitId);
                SelectedUnit = unit;
            }

            if (SelectedCargo.HazardousMaterial != null)  
            {
                ViewPager?.HazMatPage?.SetHazardousMaterial(SelectedCargo.HazardousMaterial.CreateEditableClone());
            }
            R2MSApp.CurrentActivity.OnBackPressed();
        }

        /// <summary>
        /// Gives the items to the list fragment and shows it through MainActivity.
        /// </summary>
        private void GetListSelection(Android.Support.V4.App.Fragment pReturnFragment, ListViewSelectFragment pListFragment, IList pItems)
        {
            pListFragment.Items = pItems;
            ((MainActivity)Activity).ShowFragment(pListFragment, true);
        }

        /// <summary>
        /// Sets begin and end date together on the UI thread and shows the date in UnloadEndDate.
        /// </summary>
        private void SetUnloadBeginDate(DateTime dt)
        {
            Activity.RunOnUiThread((() =>
            {
                _beginDate = dt;
                _endDate = dt;
                UnloadEndDate.Text = Utils.DateTime2DateString(dt);
            }));
        }

        /// <summary>
        /// Sets only the end date, on the UI thread.
        /// </summary>
        private void SetUnloadEndDate(DateTime dt)
        {
            Activity.RunOnUiThread((() =>
            {
                _endDate = dt;
            }));
        }

        /// <summary>
        /// Sets begin and end time together on the UI thread and shows the time in UnloadEndTime.
        /// </summary>
        private void SetUnloadBeginTime(DateTime dt)
        {
            Activity.RunOnUiThread((() =>
            {
                _beginTime = dt;
                _endTime = dt;
                UnloadEndTime.Text = Utils.DateTime2TimeString(dt);
            }));
        }

        /// <summary>
        /// Sets only the end time, on the UI thread.
        /// </summary>
        private void SetUnloadEndTime(DateTime dt)
        {
            Activity.RunOnUiThread((() =>
            {
                _endTime = dt;
            }));
        }
    }
}
