/*
 * Collects a new order for a route (customer, departure and destination place, cargo, unit,
 * optional amount and free-text details) and submits it through R2MSApp.AddOrderToRoute. Show
 * clears the static selections and opens a fresh fragment. OnViewCreated wires the views and
 * pushes the static selections back into the selectors, and each selector's change handler writes
 * the new choice back into the statics so it survives view recreation. OnStart loads the unit list
 * on a background task and fills the spinner on the UI thread. Save runs Validate first and, on
 * success, either keeps the form filled for another order or navigates back.
 */
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaNix
{
    class AddOrderFragment : V4AppFragmentBase
    {
        /// <summary>
        /// Route the order is added to; set by Show and reloaded from the saved instance state when
        /// the view is recreated.
        /// </summary>
        private RealmRoute route;
        
        private EditText _editTextAmount;
        private Spinner _editTextSelectedUnit;
        private Button _okButton;
        private Button _saveAndCopyButton;
        private CustomerSearchEditView _customerSelector;
        private PlaceSearchEditView _departureLocationSelector;
        private TextView _destinationLocationTitle;
        private PlaceSearchEditView _destinationLocationSelector;
        private CargoSearchEditView _cargoSelector;
        private ProgressBar _progressBar;
        private EditText _additionalDetails;

        /// <summary>
        /// Preferred unit id. It is set by the spinner, by a cargo's usual units and by the saved
        /// instance state, and SetUnits uses it to choose the spinner position once the unit list
        /// is loaded.
        /// </summary>
        private long? selectedUnitId;

        // tallennetaan seleviteltävät paikat siten, että ne eivät katoa lapsi activityjen välillä
        private static RealmPlace SelectedDeparturePlace { get; set; }
        private static RealmPlace SelectedDestinationPlace { get; set; }
        private static RealmCargo SelectedCargo { get; set; }
        public static RealmCustomer SelectedCustomer { get; set; }

        /// <summary>
        /// Unit list behind the spinner adapter; spinner positions map directly to indexes in this
        /// list, which _editTextSelectedUnit_ItemSelected relies on.
        /// </summary>
        private List<RealmUnit> _unitList;

        public static void Show(RealmRoute route)
        {
            try
            {
                // Clearing the statics makes each new order start blank; otherwise the previous
                // order's customer, places and cargo would be preselected.
                SelectedDeparturePlace = null;
                SelectedDestinationPlace = null;
                SelectedCargo = null;
                SelectedCustomer = null;
                var fragment = new AddOrderFragment();
                fragment.route = route;
                // The null-conditional call means nothing is shown when no main activity is
                // available; exceptions are logged, not rethrown.
                R2MSApp.MainActivity?.ShowFragment(fragment, true);
            }
            catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.add_order, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // On recreation the unit id and route come from the bundle written by
            // OnSaveInstanceState; the id is read only when its key exists, since it is written
            // only when a unit was selected.
            if (savedInstanceState != null)
            {
                if (savedInstanceState?.ContainsKey("selectedUnitId") ?? false)
                {
                    this.selectedUnitId = savedInstanceState.GetLong("selectedUnitId");
                }
                this.route = savedInstanceState.LoadRouteInstanceState();
            }

            // The cast assumes the host is MainActivity; the drawer is disabled and the up arrow
            // shown while the form is open.
            var mainActivity = this.Activity as MainActivity;
            mainActivity.SetDrawerEnabled(false);
            mainActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            mainActivity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            mainActivity.Title = "Uusi tilaus";
            _editTextAmount = view.FindViewById<EditText>(Resource.Id.editTextAmount);
            _editTextSelectedUnit = view.FindViewById<Spinner>(Resource.Id.editTextSelectedUnit);
            _editTextSelectedUnit.ItemSelected += _editTextSelectedUnit_ItemSelected;
            _okButton = view.FindViewById<Button>(Resource.Id.ok_button);
            _okButton.Click += okButton_Click;
            _saveAndCopyButton = view.FindViewById<Button>(Resource.Id.save_and_copy_button);
            _saveAndCopyButton.Click += _saveAndCopyButton_Click;

            _customerSelector = view.FindViewById<CustomerSearchEditView>(Resource.Id.customerSelector);
            // Selectors are seeded from the statics before their change handlers are attached, so
            // the seeding itself does not run a handler.
            _customerSelector.SelectedItem = SelectedCustomer;
            _customerSelector.SelectedItemChanged += _customerSelector_SelectedItemChanged;

            _departureLocationSelector = view.FindViewById<PlaceSearchEditView>(Resource.Id.departureLocationSelector);
            _departureLocationSelector.NormalPlaceAddressEditable = false;
            _departureLocationSelector.Hint = "Valitse lähtöpaikka";

            _departureLocationSelector.SelectedItem = SelectedDeparturePlace;
            _departureLocationSelector.SelectedItemChanged += _departureLocationSelector_SelectedItemChanged;

            _destinationLocationTitle = view.FindViewById<TextView>(Resource.Id.destinationLocationTitle);
            // These lambdas use _cargoSelector, which is assigned further down; they only run on a
            // later click, by which time the field is set. Starting a new edit or search drops the
            // remembered departure place and removes the cargo selector's place filter.
            _departureLocationSelector.OnEditClick += s =>
            {
                SelectedDeparturePlace = null;
                _cargoSelector.DeparturePlace = null;
            };
            _departureLocationSelector.OnSearchClick += s =>
            {
                SelectedDeparturePlace = null;
                _cargoSelector.DeparturePlace = null;
            };

            _destinationLocationSelector = view.FindViewById<PlaceSearchEditView>(Resource.Id.destinationLocationSelector);
            _destinationLocationSelector.NormalPlaceAddressEditable = false;
            _destinationLocationSelector.Hint = "Valitse määräpaikka";

            _destinationLocationSelector.SelectedItem = SelectedDestinationPlace;
            _destinationLocationSelector.SelectedItemChanged += _destinationLocationSelector_SelectedItemChanged;

            _cargoSelector = view.FindViewById<CargoSearchEditView>(Resource.Id.cargoSelector);
            // The cargo selector is configured for order rows and given the current departure
            // place, which it receives again whenever the departure changes.
            _cargoSelector.ForOpenOrder = false;
            _cargoSelector.ForOrderRow = true;
            _cargoSelector.SelectedItem = SelectedCargo;
            _cargoSelector.DeparturePlace = SelectedDeparturePlace;
            _cargoSelector.SelectedItemChanged += _cargoSelector_SelectedItemChanged;

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _additionalDetails = view.FindViewById<EditText>(Resource.Id.additionalDetails);
        }

        void _editTextSelectedUnit_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                // e.Position indexes _unitList because SetUnits builds the adapter from that same
                // list; an exception here is logged and leaves the previous id.
                this.selectedUnitId = _unitList[e.Position].Id;
            } catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        void _cargoSelector_SelectedItemChanged(object sender, EventArgs e)
        {
            try
            {
                SelectedCargo = _cargoSelector.SelectedItem;
                // When the cargo has usual units, the first one becomes the preferred unit; for
                // example UsualUnitIds [4, 2] gives selectedUnitId 4. Null or empty UsualUnitIds
                // leave the current choice unchanged.
                IList<long> usualUnitIds = SelectedCargo.UsualUnitIds;
                if (usualUnitIds?.Any() == true)
                {
                    this.selectedUnitId = SelectedCargo.UsualUnitIds.First();
                }
            } catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        void _destinationLocationSelector_SelectedItemChanged(object sender, EventArgs e)
        {
            try
            {
                // The destination is kept in the static so it is reapplied after view recreation;
                // unlike the departure, it does not affect cargo filtering.
                SelectedDestinationPlace = _destinationLocationSelector.GetPlace();
            } catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        void _departureLocationSelector_SelectedItemChanged(object sender, EventArgs e)
        {
            try
            {
                SelectedDeparturePlace = _departureLocationSelector.GetPlace();
                // Cargo compatibility is checked only when both a cargo and a departure place id
                // exist. The place is reloaded from DataSource for its allowed cargo ids, and a
                // null or empty list means no restriction. Example: allowed ids [5, 7] and cargo
                // id 9 give no match, so a warning is shown and the cargo is cleared in the
                // static, in the selector and in CargoSearchEditView's restore state.
                if (SelectedCargo != null && SelectedDeparturePlace?.Id != null)
                {
                    var place = DataSource.GetPlace(SelectedDeparturePlace.Id);
                    var allowedCargoIds = place.GetPlainAllowedCargoIds();
                    if (allowedCargoIds != null && allowedCargoIds.Count > 0)
                    {
                        var match = allowedCargoIds.Any(a => a == SelectedCargo.Id);
                        if (!match)
                        {
                            ErrorDialog.Show(this.Activity, Resource.String.AddOrderFragment_DepartureLocationSelector_SelectedItemChanged_Warning_Cargo_rowed_donot_exits_in_departure_place,
                                Resource.String.error_title);
                            SelectedCargo = null;
                            _cargoSelector.SelectedItem = null;
                            CargoSearchEditView.ClearOnRestore();
                        }
                    }
                }
                // Runs on every change, including a cleared departure, so the cargo selector's
                // filter follows the current departure place.
                _cargoSelector.DeparturePlace = SelectedDeparturePlace;
            } catch(Exception ex)
            {
                ex.AutoLog();
            }
        }

        void _customerSelector_SelectedItemChanged(object sender, EventArgs e)
        {
            try
            {
                // Kept in the public static so the choice survives view recreation and can be read
                // outside this fragment.
                SelectedCustomer = _customerSelector.SelectedItem;
            } catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        public override void OnStart()
        {
            base.OnStart();

            SetProgressBarVisibility(false);

            R2MSApp.Instance.RegisterFragment(this);

            // Units are fetched off the UI thread; InitAfterFetchingDataFromBackend then switches
            // back with RunOnUiThread before touching the spinner. Failures are logged with
            // message and stack trace.
            Task.Run(async () =>
            {
                try
                {
                    await FetchUnits();
                    InitAfterFetchingDataFromBackend();
                } catch (Exception ex)
                {
                    Log(NLog.Level.ERROR, ex.Message + ex.StackTrace);
                }
            });
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // The route and the current spinner selection are saved so OnViewCreated can restore
            // them; the unit id is written only when a unit is selected, and reading it also
            // refreshes selectedUnitId.
            outState.SaveInstanceState(this.route);

            this.selectedUnitId = this._editTextSelectedUnit.SelectedItem.Cast<RealmUnit>()?.Id;
            if (this.selectedUnitId.HasValue)
            {
                outState.PutLong("selectedUnitId", this.selectedUnitId.Value);
            }
        }

        async Task FetchUnits()
        {
            try
            {
                // A non-empty list from an earlier start is reused, so returning to the fragment
                // does not refetch units. A null or empty result still replaces the list and shows
                // a warning; a fetch exception shows a data-register error dialog instead.
                if (this._unitList != null && this._unitList.Count != 0)
                {
                    return;
                }
                var units = await DataSource.GetUnitsAsync();
                this._unitList = units;
                if (units == null || !units.Any())
                {
                    ErrorDialog.Show(Context, Resource.String.add_order_fragment_warningUnitList, Resource.String.error_title);
                }
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowDataRegisterFetchError(ex, Resource.String.Units, true);
            }
        }

        private void InitAfterFetchingDataFromBackend()
        {
            Activity.RunOnUiThread(() =>
            {
                SetUnits();
            });
        }

        private void SetUnits()
        {
            // A null list leaves the spinner without an adapter. The adapter uses the platform's
            // simple spinner layouts and shows each RealmUnit through its ToString.
            var unitList = this._unitList;
            if (unitList == null)
            {
                return;
            }
            var adapter = new ArrayAdapter<RealmUnit>(this.Activity, Android.Resource.Layout.SimpleSpinnerItem, unitList);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            this._editTextSelectedUnit.Adapter = adapter;
            // Restores the preferred unit; if its id is not in the list, FindIndex returns -1 and
            // the spinner keeps its default position.
            if (this.selectedUnitId.HasValue)
            {
                var idx = unitList.FindIndex(u => u.Id == this.selectedUnitId);
                if (idx >= 0)
                {
                    this._editTextSelectedUnit.SetSelection(idx);
                }
            }
        }

        private void SetProgressBarVisibility(bool showProgressBar)
        {
        }

        private void _saveAndCopyButton_Click(object sender, EventArgs e)
        {
            // Save-and-copy keeps the form and its selections, so another order with similar
            // values can be added; a toast confirms the addition.
            var result = Save();
            if (result)
            {
                Toast.MakeText(this.Context, "Tilaus lisättiin reitille.", ToastLength.Long).Show();
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // OK closes the form by simulating back navigation, and only after a successful save.
            var result = Save();
            if (result)
            {
                this.Activity.OnBackPressed();
            }
        }

        private bool Save()
        {
            try
            {
                // Both buttons are disabled and the progress bar shown while saving; the finally
                // block restores them on every exit path, including validation failure and
                // exceptions.
                _okButton.Enabled = false;
                _saveAndCopyButton.Enabled = false;
                _progressBar.Visibility = ViewStates.Visible;

                var validationResult = Validate();
                if (!validationResult)
                {
                    return false;
                }

                // Validate has already rejected unparsable, negative or too-small input, so only a
                // valid amount or blank text reaches this parse.
                Utils.TryParseDecimal(_editTextAmount.Text, out var parseDecimal);
                var selectedUnit = this._editTextSelectedUnit.SelectedItem.Cast<RealmUnit>();
                // Both the customer selected from the list and the provisional customer typed into
                // the selector are passed.
                var createNewOrderToRouteParams = new R2MSApp.CreateNewOrderToRouteParams()
                {
                    RouteID = route.Id,
                    Customer = _customerSelector.SelectedItem,
                    ProvisionalCustomer = _customerSelector.GetCustomItem(),
                    DeparturePlace = _departureLocationSelector.GetPlace(),
                    DestinationPlace = _destinationLocationSelector.GetPlace(),
                    Cargo = _cargoSelector.SelectedItem,
                    Unit = selectedUnit,
                    Amount = (double?)parseDecimal,
                    OrderRowDetails = _additionalDetails.Text
                };
                string errorMessage = null;
                // errorMessage is checked after the call. The method returns true only when no
                // exception was thrown and no error message was set.
                R2MSApp.AddOrderToRoute(createNewOrderToRouteParams, ref errorMessage);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ErrorDialog.Show(errorMessage, Resource.String.error_title);
                    return false;
                }
                
                return true;
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged with the stack trace and shown as a generic dialog,
                // and the method reports failure.
                Log(NLog.Level.ERROR, "An exception occurred when creating new route: " + ex.Message + "\n" + ex.StackTrace);
                ErrorDialog.Show("Tuntematon virhe reitin luonnissa", Resource.String.error_title);
                return false;
            }
            finally
            {
                _okButton.Enabled = true;
                _saveAndCopyButton.Enabled = true;
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        private bool Validate()
        {
             // Checks run in form order and stop at the first failure, showing one dialog:
             // customer, departure place name, cargo, unit, then amount. The destination place is
             // not checked.
             if (!ValidateCustomer())
            {
                ErrorDialog.Show(@"Valitse asiakas", Resource.String.error_title);
                return false;
            }

            if (string.IsNullOrEmpty(_departureLocationSelector.GetPlace()?.Name))
            {
                ErrorDialog.Show("Valitse lähtöpaikka", Resource.String.error_title);
                return false;
            }

            if (_cargoSelector.SelectedItem == null)
            {
                ErrorDialog.Show("Valitse tuote", Resource.String.error_title);
                return false;
            }

            if (this._editTextSelectedUnit.SelectedItem == null)
            {
                ErrorDialog.Show("Valitse yksikkö", Resource.String.error_title);
                return false;
            }

            return ValidateAmount();
        }

        private bool ValidateCustomer()
        {
            // When the selector's edit view is visible, the typed custom item must have a
            // non-empty name; otherwise an item selected from the list is required.
            if (_customerSelector.EditViewVisible)
            {
                return !string.IsNullOrEmpty(_customerSelector.GetCustomItem()?.Name);
            }
            return _customerSelector.SelectedItem != null;
        }

        private bool ValidateAmount()
        {
            var amountValid = false;
            // Blank or whitespace input is valid because the amount is optional.
            if (string.IsNullOrWhiteSpace(_editTextAmount.Text))
            {
                return true;
            }

            int? errorResourceId = null;
            // Example: "-1" gives amount_negative, "0" or "0.000001" gives amount_too_small, "2.5"
            // is valid, and text that does not parse gives amount_digits_only. Only the valid case
            // returns true; every other case shows an error.
            if (Utils.TryParseDecimal(_editTextAmount.Text, out var amount))
            {
                if (amount < 0)
                {
                    errorResourceId = Resource.String.amount_negative;
                }
                else if (amount < 0.00001m)
                {
                    errorResourceId = Resource.String.amount_too_small;
                }
                else
                {
                    amountValid = true;
                }
            }
            else
            {
                errorResourceId = Resource.String.amount_digits_only;
            }

            if (errorResourceId.HasValue)
            {
                ShowError(_editTextAmount, errorResourceId.Value);
            }

            return amountValid;
        }

        private void ShowError(View sourceView, int errorFmtId, params object[] args)
        {
            // The resource string is used as a format string with args; after the dialog is
            // dismissed, focus returns to the field and the soft keyboard opens so the value can
            // be corrected.
            var errorMsg = string.Format(sourceView.Context.GetString(errorFmtId), args);
            var dlg = ErrorDialog.Show(sourceView.Context, errorMsg, Resource.String.error_title);
            dlg.DismissEvent += (source, eventArgs) =>
            {
                sourceView.RequestFocusAndShowSoftInput();
            };
        }
    }
}
