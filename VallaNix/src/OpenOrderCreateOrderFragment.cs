/*
 * Builds the form for creating an open order and creates the order when the OK button is pressed.
 * The chosen places, cargo, customer, billing name and parties are kept in static members, so a
 * fragment that is re-created, for example by the view pager's factory, reads the same choices
 * back. Show clears them before opening a new form. OnStart loads the unit list on a background
 * task and then fills the unit spinner on the UI thread. When a ViewPager is set, cargo choices
 * and amount edits are also passed to the hazardous-material page, and the OK handler reads that
 * page's data.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Android.App;
using VallaNix.Utilities;
using System.Linq;
using System.Threading.Tasks;
using Realms;

namespace VallaNix
{
    /// <summary>
    /// Works either standalone, where ViewPager stays null, or as a page built by
    /// CreateOrderViewPagerFragment.
    /// </summary>
    internal class OpenOrderCreateOrderFragment : V4AppFragmentBase, IHazMatPageFragment
    {
        private EditText _editTextAmount;
        private EditText _editTextBillingName;
        private Spinner _editTextSelectedUnit;
        private Button _okButton;
        private CustomerSearchEditView _customerSelector;
        private PlaceSearchEditView _departureLocationSelector;
        private CheckBox _jobExecPlace;
        private TextView _destinationLocationTitle;
        private Button showHazardousMaterialButton;
        private PlaceSearchEditView _destinationLocationSelector;
        private CargoSearchEditView _cargoSelector;
        private ProgressBar _progressBar;
        private EditText _customerReference;
        private TextView _consignorTitle;
        private TextView _consigneeTitle;
        private PartyEditView _consignorEditor;
        private PartyEditView _consigneeEditor;

        /// <summary>
        /// These selections are static so that they outlive a single fragment instance.
        /// OnViewCreated copies them back into the selectors, and Show resets them to null.
        /// </summary>
        private static RealmPlace SelectedDeparturePlace { get; set; }
        private static RealmPlace SelectedDestinationPlace { get; set; }
        private static RealmCargo SelectedCargo { get; set; }
        public static RealmCustomer SelectedCustomer { get; set; }

        /// <summary>
        /// Holds the id of the wanted unit between the moment it is known (saved state, cargo
        /// default or spinner pick) and the moment the spinner adapter exists.
        /// InitAfterFetchingDataFromBackend uses it to choose the spinner position.
        /// </summary>
        private long? selectedUnitId = null;
        /// <summary>
        /// Serves as the spinner adapter's data, so spinner positions index straight into it,
        /// including the empty first item when the unit is optional.
        /// </summary>
        private List<RealmUnit> _unitList = null;
        /// <summary>
        /// billingName, consignor and consignee are saved in OnPause and written back to the views
        /// when the fragment is rebuilt.
        /// </summary>
        private static string billingName = null;
        private static RealmParty consignor = null;
        private static RealmParty consignee = null;

        /// <summary>
        /// Set by the hosting pager. When it is null, the title goes to the activity and the
        /// hazardous-material features stay off.
        /// </summary>
        public IHazMatViewPagerFragment ViewPager { get; set; }

        /// <summary>
        /// Starts a new order. It clears all static selections first so that no value from an
        /// earlier order shows up, builds the pager host and resets the hazardous-material fragment
        /// before showing it. Exceptions are only logged.
        /// </summary>
        public static void Show()
        {
            try
            {
                // Clear selections so that the fields are empty
                SelectedDeparturePlace = null;
                SelectedDestinationPlace = null;
                SelectedCargo = null;
                SelectedCustomer = null;                
                billingName = null;
                consignor = null;
                consignee = null;

                Android.Support.V4.App.Fragment fragment = new CreateOrderViewPagerFragment();

                HazardousMaterialFragment.Init();
                            
                R2MSApp.MainActivity?.ShowFragment(fragment, true);
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }

        public OpenOrderCreateOrderFragment()
        {
        }

        /// <summary>
        /// Restores only the selected unit id. The spinner is moved to it later, once units have
        /// been fetched.
        /// </summary>
        public void LoadInstanceState(Bundle savedInstanceState)
        {
            if (savedInstanceState != null && savedInstanceState != null)
            {
                if (savedInstanceState.ContainsKey("selectedUnitId"))
                {
                    selectedUnitId = savedInstanceState.GetLong("selectedUnitId");
                }
            }
        }

        /// <summary>
        /// Calls the base OnSaveInstanceState itself, because the OnSaveInstanceState override
        /// below delegates here and makes no base call of its own. When the selected item is the
        /// empty unit, whose Id is null, nothing is written.
        /// </summary>
        public void SaveInstanceState(Bundle outState)
        {
            if (outState != null)
            {
                base.OnSaveInstanceState(outState);

                selectedUnitId = _editTextSelectedUnit.SelectedItem.Cast<RealmUnit>()?.Id;

                if (selectedUnitId != null)
                {
                    outState.PutLong("selectedUnitId", selectedUnitId.Value);
                }
            }
        }

        public override void OnDetach()
        {
            base.OnDetach();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void OnPause()
        {
            base.OnPause();

            // Keeps the party editors and billing text in the static fields, so a re-created view
            // (OnViewCreated, InitAfterFetchingDataFromBackend) shows the same values.
            consignor = _consignorEditor.Party;
            consignee = _consigneeEditor.Party;
            billingName = _editTextBillingName.Text;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_create_order, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Views are looked up and their handlers attached in this method. Each selector is
            // seeded from the static selections so that earlier choices reappear.
            var mainActivity = Activity as MainActivity;
            string title = "Uusi tilaus";
            if (ViewPager == null)
            {
                mainActivity.Title = title;
            }
            else
            {
                ViewPager.SetTitle(title);
            }            

            _editTextAmount = view.FindViewById<EditText>(Resource.Id.editTextOrderAmount);
            _editTextSelectedUnit = view.FindViewById<Spinner>(Resource.Id.editTextSelectedUnit);
            _editTextSelectedUnit.ItemSelected += _editTextSelectedUnit_ItemSelected;
            _okButton = view.FindViewById<Button>(Resource.Id.okButton);
            _okButton.Click += okButton_Click;          
            _customerSelector = view.FindViewById<CustomerSearchEditView>(Resource.Id.customerSelector);
            _customerSelector.SelectedItem = SelectedCustomer;
            _customerSelector.SelectedItemChanged += _customerSelector_SelectedItemChanged;
            _departureLocationSelector = view.FindViewById<PlaceSearchEditView>(Resource.Id.departureLocationSelector);
            _departureLocationSelector.NormalPlaceAddressEditable = false;
            _departureLocationSelector.Hint = "Valitse lähtöpaikka";
            _departureLocationSelector.SelectedItem = SelectedDeparturePlace;
            _departureLocationSelector.SelectedItemChanged += _departureLocationSelector_SelectedItemChanged;
            _jobExecPlace = view.FindViewById<CheckBox>(Resource.Id.jobExecPlace);
            _destinationLocationTitle = view.FindViewById<TextView>(Resource.Id.destinationLocationTitle);
            // The lambda reads the _cargoSelector field when the edit click happens, not now, so
            // it can use that field although the field is assigned further down. Clearing the
            // departure place also removes the cargo selector's departure-place filter.
            _departureLocationSelector.OnEditClick += s => { SelectedDeparturePlace = null; _cargoSelector.DeparturePlace = null; };

            _destinationLocationSelector = view.FindViewById<PlaceSearchEditView>(Resource.Id.destinationLocationSelector);
            _destinationLocationSelector.NormalPlaceAddressEditable = true;
            _destinationLocationSelector.Hint = "Valitse määräpaikka";
            _destinationLocationSelector.SelectedItem = SelectedDestinationPlace;
            _destinationLocationSelector.SelectedItemChanged += _destinationLocationSelector_SelectedItemChanged;
            _cargoSelector = view.FindViewById<CargoSearchEditView>(Resource.Id.cargoSelector);
            _cargoSelector.SelectedItem = SelectedCargo;
            // Gives the cargo selector the current departure place, which
            // _departureLocationSelector_SelectedItemChanged keeps up to date.
            _cargoSelector.DeparturePlace = SelectedDeparturePlace;
            _cargoSelector.SelectedItemChanged += _cargoSelector_SelectedItemChanged;
            _editTextBillingName = view.FindViewById<EditText>(Resource.Id.editTextBillingName);
            _editTextBillingName.Visibility = ViewStates.Visible;
            view.FindViewById<TextView>(Resource.Id.billingNameTitle).Visibility = _editTextBillingName.Visibility;
            _jobExecPlace.CheckedChange += _jobExecPlace_CheckedChange;
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _customerReference = view.FindViewById<EditText>(Resource.Id.editTextCustomerReference);
            _consignorTitle = view.FindViewById<TextView>(Resource.Id.consignorTitle);
            _consigneeTitle = view.FindViewById<TextView>(Resource.Id.consigneeTitle);
            _consignorEditor = view.FindViewById<PartyEditView>(Resource.Id.consignorEditor);
            _consigneeEditor = view.FindViewById<PartyEditView>(Resource.Id.consigneeEditor);
            _consignorTitle.Visibility = ViewStates.Visible;
            _consigneeTitle.Visibility = ViewStates.Visible;
            _consignorEditor.Visibility = ViewStates.Visible;
            _consigneeEditor.Visibility = ViewStates.Visible;

            showHazardousMaterialButton = view.FindViewById<Button>(Resource.Id.showHazardousMaterialButton);

            // The hazardous-material button and the amount focus hook exist only inside a pager,
            // because both act on ViewPager.
            if (ViewPager == null)
            {
                showHazardousMaterialButton.Visibility = ViewStates.Gone;
            }
            else
            {
                showHazardousMaterialButton.Visibility = ViewStates.Visible;
                showHazardousMaterialButton.Click += ShowHazardousMaterialButton_Click;
                _editTextAmount.FocusChange += Amount_FocusChange;                
            }

            _consignorEditor.Party = consignor;
            _consigneeEditor.Party = consignee;
        }

        /// <summary>
        /// Moves the pager to its other page, which is the hazardous-material page.
        /// </summary>
        private void ShowHazardousMaterialButton_Click(object sender, EventArgs e)
        {
            ViewPager?.SwitchPage();
        }

        /// <summary>
        /// When the job runs at the departure place, the destination field is hidden. Validate then
        /// skips the destination check, and okButton_Click uses the departure place as the
        /// destination.
        /// </summary>
        private void _jobExecPlace_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            var visibility = ViewStates.Visible;
            if (_jobExecPlace.Checked)
            {
                visibility = ViewStates.Gone;
            }

            _destinationLocationTitle.Visibility = visibility;
            _destinationLocationSelector.Visibility = visibility;
        }

        /// <summary>
        /// The position maps directly to _unitList because that list is the adapter's data. With an
        /// optional unit, position 0 is the empty item with a null Id.
        /// </summary>
        private void _editTextSelectedUnit_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            selectedUnitId = _unitList[e.Position].Id;
        }

        /// <summary>
        /// Copies the cargo's default unit and billing name into the stored values only when the
        /// cargo has them. These values reach the spinner and billing text when
        /// InitAfterFetchingDataFromBackend applies them. If the cargo has hazardous material and a
        /// hazardous-material page exists, the cargo's data is mapped into a new
        /// RealmHazardousMaterial and given to that page.
        /// </summary>
        private void _cargoSelector_SelectedItemChanged(object sender, EventArgs e)
        {
            SelectedCargo = _cargoSelector.SelectedItem;

            if (SelectedCargo.DefaultUnitId != null)
            {
                selectedUnitId = SelectedCargo.DefaultUnitId;
            }

            if (string.IsNullOrWhiteSpace(SelectedCargo.BillingName) == false)
            {
                billingName = SelectedCargo.BillingName;
            }

            if (SelectedCargo.HazardousMaterial != null)
            {
                var hazardousMaterialPage = ViewPager?.HazMatPage;

                if (hazardousMaterialPage != null)
                {
                    var hazardousMaterial = R2MSApp.AutoObjectMapper.Map<RealmHazardousMaterial>(SelectedCargo.HazardousMaterial);
                    hazardousMaterialPage.SetHazardousMaterial(hazardousMaterial);
                }
            }
        }

        private void _destinationLocationSelector_SelectedItemChanged(object sender, EventArgs e)
        {
            SelectedDestinationPlace = _destinationLocationSelector.GetPlace();
        }

        /// <summary>
        /// A new departure place can make the chosen cargo invalid. The place is loaded again from
        /// DataSource by id to get its allowed cargo ids. A null or empty list counts as no
        /// restriction, so the cargo is kept. Example: allowed ids {3, 7} and selected cargo id 5
        /// shows the error dialog, clears the cargo and its restore state, and then narrows the
        /// cargo selector to the new place.
        /// </summary>
        private void _departureLocationSelector_SelectedItemChanged(object sender, EventArgs e)
        {
            SelectedDeparturePlace = _departureLocationSelector.GetPlace();

            if (SelectedCargo != null)
            {
                // Check whether the selected cargo is allowed at the newly selected place.
                // If not, clear the cargo selection
                var departurePlace = DataSource.GetPlace(SelectedDeparturePlace?.Id);
                var cargoIds = departurePlace?.GetPlainAllowedCargoIds();
                if (cargoIds != null && cargoIds.Count > 0)
                {
                    var cargoFoundInPlace = cargoIds.Any(a => a == SelectedCargo.Id);
                    if (cargoFoundInPlace == false)
                    {
                        // Departure place changed and the previously selected cargo was not found
                        // from the new place --> De select cargo
                        ErrorDialog.Show(Activity, Resource.String.fi_FI_OrderCargoNotFoundFromDeparturePlaceMessage, Resource.String.dialog_error_title);
                        SelectedCargo = null;
                        _cargoSelector.SelectedItem = null;
                        CargoSearchEditView.ClearOnRestore();
                    }
                }
            }

            _cargoSelector.DeparturePlace = SelectedDeparturePlace;
        }

        private void _customerSelector_SelectedItemChanged(object sender, EventArgs e)
        {
            SelectedCustomer = _customerSelector.SelectedItem;
        }

        /// <summary>
        /// Registers the fragment and starts the unit loading on a thread-pool task, so OnStart
        /// does not wait for it. Exceptions from loading or binding are only logged.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            SetProgressBarVisibility(false);
            R2MSApp.Instance.RegisterFragment(this);

            Task.Run(async () =>
            {
                try
                {
                    await FetchUnits();
                    InitAfterFetchingDataFromBackend();
                }
                catch (Exception ex)
                {
                    Log(NLog.Level.ERROR, ex.Message + ex.StackTrace);
                }
            });
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            SaveInstanceState(outState);
        }

        /// <summary>
        /// Loads units only once per instance. A non-empty _unitList returns at once. When the unit
        /// is optional, an empty item with a null Id is placed first so the user can choose no
        /// unit. The emptiness check uses the fetched list, not _unitList, so the added item does
        /// not hide an empty result. This runs off the UI thread, so dialogs are posted with
        /// RunOnUiThread.
        /// </summary>
        private async Task FetchUnits()
        {
            try
            {
                if (_unitList != null && _unitList.Count > 0)
                {
                    return;
                }

                var unitList = await DataSource.GetUnitsAsync();
                if (!IsMandatory(OpenOrderFields.Unit))
                {
                    var emptyItem = new RealmUnit {Id = null, Name = string.Empty};
                    _unitList = unitList.Prepend(emptyItem).ToList();
                }
                else
                {
                    _unitList = unitList;
                }

                if ((unitList == null || unitList.Any() == false))
                {
                    Activity.RunOnUiThread(() =>
                    {
                        ErrorDialog.Show(Context, Resource.String.fi_FI_ApplicationLoadError, Resource.String.dialog_error_title);
                    });
                }
            }
            catch (Exception ex)
            {
                Activity.RunOnUiThread(() =>
                {
                    ErrorDialog.ShowDataRegisterFetchError(ex, Resource.String.fi_FI_OrderUnitFetchErrorText, true);
                });
            }
        }

        /// <summary>
        /// Binds the units to the spinner on the UI thread, then selects the unit whose Id equals
        /// selectedUnitId. FindIndex returns -1 when there is no match, and the spinner then keeps
        /// its default position. Finally it restores the billing name.
        /// </summary>
        private void InitAfterFetchingDataFromBackend()
        {
            if (_unitList != null)
            {
                Activity.RunOnUiThread(() =>
                {
                    var editDataAdapter = new ArrayAdapter<RealmUnit>(
                        Activity,
                        Android.Resource.Layout.SimpleSpinnerItem,
                        _unitList);

                    editDataAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                    _editTextSelectedUnit.Adapter = editDataAdapter;

                    if (selectedUnitId != null)
                    {
                        var selectedUnitPosition = _unitList?.FindIndex(u => u.Id == selectedUnitId);
                        if (selectedUnitPosition >= 0)
                        {
                            _editTextSelectedUnit.SetSelection(selectedUnitPosition.Value);
                        }
                    }

                    _editTextBillingName.Text = billingName;
                });
            }
        }

        private void SetProgressBarVisibility(bool showProgressBar)
        {
        }
        
        /// <summary>
        /// Disables the button and shows progress while the order is created. The finally block
        /// turns both back, also when validation fails and the method returns early.
        /// </summary>
        private async void okButton_Click(object sender, EventArgs e)
        {
            RealmRoute route = null;

            try
            {
                _okButton.Enabled = false;
                _progressBar.Visibility = ViewStates.Visible;

                // Validate form fields.
                if (!Validate())
                {
                    return;
                }

                decimal amount;
                // Validate has already rejected non-blank text that cannot be parsed, so the parse
                // result is not checked here. For a blank field, amount is whatever
                // TryParseDecimal puts out when it fails.
                Utils.TryParseDecimal(_editTextAmount.Text, out amount);
                var selectedUnit = GetSelectedUnit();
                var customerReference = _customerReference.Text;
                
                var hazardousMaterial = ViewPager?.HazMatPage?.GetHazardousMaterialClone();
                                
                if (hazardousMaterial != null)
                {
                    // We know the user actively edited the hazardous material fields, so
                    // mark it as dirty for sync later.

                    hazardousMaterial.SyncWithBackend = true;
                }

                // The same unit and amount fill both the ordered and the planned values. The
                // billing name is trimmed, and blank text becomes null.
                var createParams = new R2MSApp.CreateVisitPairAndTaskPairParams()
                {   
                    DeparturePlace = _departureLocationSelector.GetPlace(),
                    DestinationPlace = _destinationLocationSelector.GetPlace(),
                    Cargo = _cargoSelector.SelectedItem,
                    BillingName = string.IsNullOrWhiteSpace(_editTextBillingName.Text) ? null : _editTextBillingName.Text.Trim(),
                    UnitPlanned = selectedUnit,
                    UnitOrdered = selectedUnit,
                    PlannedAmountOrdered = (double?)amount,
                    PlannedAmountPlanned = (double?)amount,

                    HazardousMaterial = hazardousMaterial
                };

                // With the job run at the departure place, the departure place replaces whatever
                // the hidden destination selector holds.
                if (_jobExecPlace.Checked)
                {
                    createParams.DestinationPlace = _departureLocationSelector.GetPlace();
                }

                var consignorParty = _consignorEditor.Party;
                var consigneeParty = _consigneeEditor.Party;
                var customItem = _customerSelector.GetCustomItem();

                var tmpRoute = await R2MSApp.CreateOpenOrderAsync(
                    _customerSelector.SelectedItem,
                    customItem,
                    consignorParty, 
                    consigneeParty,
                    createParams,
                    customerReference);
                // Reopens the created route by id as an in-memory clone for the task-pair view.
                // The sync task is started without waiting for it, so the UI moves on at once.
                route = R2MSApp.Db.GetRouteAsMemoryClone(tmpRoute.Id.Value);

                var ft = new OpenOrderTaskPairGroupsFragment(route);
                R2MSApp.MainActivity?.ShowFragment(ft);

                TaskScheduler.RunTaskImmediatelyAsync(TaskScheduler.TaskID.SynchronizationWithBackendTask);
            }
            catch(Exception err)
            {
                // Any failure is logged with its stack trace, and the user sees one generic error
                // dialog.
                Log(NLog.Level.ERROR, "An exception occurred when creating new route: " + err.Message + "\n" + err.StackTrace);
                ErrorDialog.Show("Tuntematon virhe reitin luonnissa", Resource.String.dialog_error_title);
            }
            finally
            {
                _okButton.Enabled = true;
                _progressBar.Visibility = ViewStates.Gone;
            }
        }  

        /// <summary>
        /// Can return the empty placeholder unit when the unit is optional and nothing was picked.
        /// </summary>
        private RealmUnit GetSelectedUnit()
        {
            return _editTextSelectedUnit.SelectedItem.Cast<RealmUnit>();
        }
        
        /// <summary>
        /// A field is mandatory when every bit of its enum value is also set in the fixed mask. An
        /// enum value of zero would always count as mandatory.
        /// </summary>
        private bool IsMandatory(OpenOrderFields field)
        {
            return (27 & (int)field) == (int)field;
        }

        /// <summary>
        /// Checks the fields in a fixed order: departure, destination, cargo, unit, amount. It
        /// stops at the first failure, which shows its own dialog.
        /// </summary>
        private bool Validate()
        {
            if (IsMandatory(OpenOrderFields.DepartureLocation))
            {
                if (string.IsNullOrEmpty(_departureLocationSelector.GetPlace()?.Name))
                {
                    ErrorDialog.Show("Valitse lähtöpaikka", Resource.String.dialog_error_title);
                    return false;
                }
            }

            if (!_jobExecPlace.Checked)
            { 
                if (IsMandatory(OpenOrderFields.DestinationLocation) && string.IsNullOrEmpty(_destinationLocationSelector.GetPlace()?.Name))
                {
                    ErrorDialog.Show("Valitse määräpaikka", Resource.String.dialog_error_title);
                    return false;
                }
            }

            if (IsMandatory(OpenOrderFields.Cargo) && _cargoSelector.SelectedItem == null)
            {
                ErrorDialog.Show("Valitse tuote", Resource.String.dialog_error_title);
                return false;
            }

            if (IsMandatory(OpenOrderFields.Unit) && _editTextSelectedUnit.SelectedItem == null)
            {
                ErrorDialog.Show("Valitse yksikkö", Resource.String.dialog_error_title);
                return false;
            }

            return ValidateAmount();
        }

        private bool ValidateCustomer()
        {
            if (_customerSelector.EditViewVisible)
            {
                return !string.IsNullOrEmpty(_customerSelector.GetCustomItem()?.Name);
            }

            return _customerSelector.SelectedItem != null;
        }

        /// <summary>
        /// An empty or whitespace amount is valid because the amount is optional. A parsed value
        /// below zero gets the negative message. A value from 0 up to just under 0.00001, such as 0
        /// or 0.000005, gets the too-small message. A value such as 0.5 passes. Text that cannot be
        /// parsed gets the invalid message.
        /// </summary>
        private bool ValidateAmount()
        {
            var success = false;
            decimal amount;
            int? errorFmtId = null;

            if (string.IsNullOrWhiteSpace(_editTextAmount.Text))
            {
                return true;
            }

            if (Utils.TryParseDecimal(_editTextAmount.Text, out amount))
            {
                if (amount < 0)
                {
                    errorFmtId = Resource.String.dialog_error_order_amount_negative;
                }
                else if (amount < 0.00001M)
                {
                    errorFmtId = Resource.String.dialog_error_order_amount_too_small;
                }
                else
                {
                    success = true;
                }
            }
            else
            {
                errorFmtId = Resource.String.dialog_error_order_amount_invalid;
            }

            if (errorFmtId != null)
            {
                ShowError(_editTextAmount, errorFmtId.Value);
            }

            return success;
        }

        /// <summary>
        /// Formats the resource text with args. When the dialog is dismissed, focus and the soft
        /// keyboard go back to the view that caused the error.
        /// </summary>
        private void ShowError(View sourceView, int errorFmtId, params object[] args)
        {
            var formatTxt = string.Format(sourceView.Context.GetString(errorFmtId), args);
            var dialog = ErrorDialog.Show(sourceView.Context, formatTxt, Resource.String.dialog_error_title);
            
            dialog.DismissEvent += (source, eventArgs) =>
            {
                sourceView.RequestFocusAndShowSoftInput();
            };
        }

        // Hazardous material

        private void Amount_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            decimal amount;

            // Only when focus leaves the field and the text parses is the amount, with the current
            // unit name, offered to the hazardous-material page. That page decides whether to use
            // it.
            if (!e.HasFocus && Utils.TryParseDecimal(_editTextAmount.Text, out amount))
            {
                ViewPager?.HazMatPage?.MaybeSetAmount(amount, GetSelectedUnit()?.Name);
            }
        }

        /// <summary>
        /// Pager host whose factory makes a new form fragment. Show creates it to open the order
        /// form together with the hazardous-material page.
        /// </summary>
        private class CreateOrderViewPagerFragment : HazMatViewPagerFragment<OpenOrderCreateOrderFragment>
        {
            public CreateOrderViewPagerFragment() : base( () => new OpenOrderCreateOrderFragment() )
            {
            }            
        }
        
    }
}
