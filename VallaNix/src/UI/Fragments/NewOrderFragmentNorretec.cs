/*
 * Builds the screen for adding an order row to a visit: a cargo spinner, a unit spinner, an amount
 * field and an optional checkbox for the delivery place detail. The caller sets the static
 * OriginTask (and OriginOrder) before showing the fragment. OnCreateView wires the views and
 * starts the asynchronous spinner fill. When the add button is pressed, the handler rejects cargos
 * the visit already holds, using the groups of TaskGroupAdapterNorretec.Current. It then resolves
 * the customer, parses the amount and passes everything to R2MSApp.CreateNewOrder. On success it
 * starts a background send and pops the fragment off the back stack.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using VallaNix.RealmExtensions;
using VallaNix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Support.V4.App;
using Android.Views.InputMethods;

namespace VallaNix.UI.Fragments
{
    public class NewOrderFragmentNorretec : Fragment
    {
        private Button btnAddOrder;
        private Spinner spnCargos;
        private Spinner spnUnits;
        private EditText txtAmount;
        private CheckBox detailsInfo;

        /// <summary>
        /// Static, so every instance shares it; OnCreateView dereferences OriginTask at once, so it
        /// must be set before the fragment's view is created.
        /// </summary>
        public static RealmTask OriginTask { get; set; }

        public static RealmOrder OriginOrder { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.new_order, container, false);

            btnAddOrder = view.FindViewById<Button>(Resource.Id.btn_add_new_order);
            spnCargos = view.FindViewById<Spinner>(Resource.Id.spn_cargo);
            spnUnits = view.FindViewById<Spinner>(Resource.Id.spn_unit);
            txtAmount = view.FindViewById<EditText>(Resource.Id.txt_amount);
            detailsInfo = view.FindViewById<CheckBox>(Resource.Id.detailsInfo);

            btnAddOrder.Click += BtnAddOrder_Click;
            SetupCargoNamesAndUnits();

            // The checkbox appears only when the delivery place has a non-blank detail, and its
            // label is that detail after a prefix; AlreadyIncluded and the click handler treat a
            // Gone checkbox as unchecked.
            if (string.IsNullOrWhiteSpace(OriginTask.DeliveryPlace?.Detail))
            {
                detailsInfo.Visibility = ViewStates.Gone;
            }
            else
            {
                detailsInfo.Text = "Paikkaan "+ OriginTask.DeliveryPlace.Detail;
            }

            return view;
        }

        /// <summary>
        /// Runs as async void, so OnCreateView returns before the spinners are filled; until then
        /// both spinners have no selection and the add handler returns early.
        /// </summary>
        private async void SetupCargoNamesAndUnits()
        {
            var cargos = new List<RealmCargo>();
            var units = new List<RealmUnit>();

            // ConfigureAwait(false) lets the rest of the method run off the UI thread, which is
            // why the dialog and the adapter assignments are posted back with RunOnUiThread. If
            // the call throws, both lists stay empty and the spinners end up with nothing to
            // select.
            try
            {
                (cargos, units) = await Backend.GetCargosAndUnitsAsync().ConfigureAwait(false);
            }
            catch (Exception exp)
            {
                this.Activity.RunOnUiThread(() =>
                {
                    MessageDialog.Show(this.Activity, exp.Message);
                });
            }

            var usableCargos = new List<RealmCargo>();

            // The result is the flattened cargo tree, keeping only cargos marked ForOrderRow.
            GetUsableCargosRec(cargos, ref usableCargos);

            this.SetupAdapter<RealmCargo>(usableCargos, spnCargos);
            this.SetupAdapter<RealmUnit>(units, spnUnits);
        }

        /// <summary>
        /// Depth-first walk: it adds the qualifying cargos of one level before descending into each
        /// cargo's Subtypes. For example, [A(ForOrderRow), B(not, subtypes [C(ForOrderRow)])]
        /// collects [A, C].
        /// </summary>
        private void GetUsableCargosRec(IList<RealmCargo> cargos, ref List<RealmCargo> collect)
        {
            var usableCargos = cargos.Where(c => c.ForOrderRow == true);

            collect.AddRange(usableCargos);
            foreach (var cargo in cargos)
            {
                GetUsableCargosRec(cargo.Subtypes, ref collect);
            }
        }

        /// <summary>
        /// The adapter is built on the calling thread, but only the Adapter assignment is posted to
        /// the UI thread, because the spinner view may only be touched there.
        /// </summary>
        private void SetupAdapter<T>(List<T> items, Spinner spnr)
        {
            var adapter = new ArrayAdapter<T>(this.Activity, Android.Resource.Layout.SimpleSpinnerItem, items);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            MainActivity.Current.RunOnUiThread(() =>
            {
                spnr.Adapter = adapter;
            });
        }

        /// <summary>
        /// Returns true and shows an error when the selected cargo is already on the visit. It
        /// reads the groups from TaskGroupAdapterNorretec.Current, so that adapter must hold the
        /// same visit.
        /// </summary>
        private bool AlreadyIncluded()
        {
            //Otetaan talteen kaikki tuotteet jotka käynnillä jo on
            var tasks = TaskGroupAdapterNorretec.Current.TaskGroups;
            // CargoId of every task in every group, so a plain check compares against the whole
            // visit.
            var listWhole = tasks.SelectMany(tg => tg.Select(t => t.OrderRow.CargoId));

            // The unit position is read but only the cargo takes part in the duplicate check.
            var cargoSpinnerID = spnCargos.SelectedItemPosition;
            var unitSpinnerID = spnUnits.SelectedItemPosition;

            //Otetaan valittu tuote
            var cargoSelected = ((ArrayAdapter<RealmCargo>)spnCargos.Adapter).GetItem(cargoSpinnerID);

            //Onko tuote infolaatikossa merkitty?
            bool details = detailsInfo.Visibility == ViewStates.Visible && detailsInfo.Checked;

            //Suodatetaan listasta haluttu kohta
            if (!details)
            {
                //Kaikki tuotteet joiden paikka on tyhjä
                if (detailsInfo.Visibility == ViewStates.Gone)
                {
                    // When the checkbox is hidden, only the group keyed by null is compared. The
                    // ILookup indexer returns an empty sequence for a missing key, so this finds
                    // no duplicate rather than throwing.
                    listWhole = tasks[null].Select(t => t.OrderRow.CargoId);
                }

                //Tarkistetaan sisältääkö käynti jo kyseisen tuotteen
                if (listWhole.Contains(cargoSelected.Id))
                {
                    //Modal dialogi varoitus asia olemassa
                    ErrorDialog.ShowInUiThread("Käynti sisältää jo tuotteen " + cargoSelected.Name + ", suorita lisäys tuoteen lukumäärään, käynnin tiedoissa.", Resource.String.error);
                    return true;
                }
            }
            else
            {
                // With the detail checked, only the group keyed by the origin task's delivery
                // place detail is searched, so the same cargo may still exist under another place.
                var listPlace = tasks[OriginTask.DeliveryPlace.Detail].Select(t => t.OrderRow.CargoId);

                //Tarkistetaan sisältääkö käynti jo kyseisen tuotteen valitussa paikassa
                if (listPlace.Contains(cargoSelected.Id))
                {
                    //Modal dialogi varoitus asia olemassa
                    ErrorDialog.ShowInUiThread("Käynti sisältää jo tuotteen " + cargoSelected.Name + " paikassa " + OriginTask.DeliveryPlace.Detail + " , suorita lisäys tuoteen lukumäärään, käynnin tiedoissa.", Resource.String.error);
                    return true;
                }
            }
            // No dialog was shown, so the click handler continues with creating the order.
            return false;
        }

        private void BtnAddOrder_Click(object sender, EventArgs e)
        {
            // Wraps an action so it runs on the UI thread; every dialog and the back-stack pop
            // below go through it.
            Action<Action> finish = a =>
            {
                MainActivity.Current.RunOnUiThread(() =>
                {
                    a.Invoke();
                });
            };

            // Nothing can be added until both spinners hold a selectable item.
            if (spnCargos.SelectedItem == null || spnUnits.SelectedItem == null)
            {
                // Also covers the case where loading cargos or units failed and the spinners are
                // empty.
                return;
            }

            //Ulos jos tuote on jo listattu käynnillä
            if (AlreadyIncluded())
            {
                // After the duplicate warning, the keyboard is hidden and the fragment is closed.
                finish(()=>
                {
                    //Piilotetaan näppäimistö
                    InputMethodManager imm = (InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
                    imm.HideSoftInputFromWindow(btnAddOrder.WindowToken, 0);

                    this.Activity.SupportFragmentManager.PopBackStackImmediate();
                });

                return;
            }

            var route = OriginTask.Visit.Route;

            var context = DatabaseManager.GetDatabaseManager();
            var orderRow = context.GetObject<RealmOrderRow>(OriginTask.OrderRowId.Value);

            // The customer is taken from the route order whose rows include the origin task's
            // order row; without such an order, custId is null and the lookup is skipped.
            var origOrder = route.Orders.FirstOrDefault(o => o.OrderRows.Any(or => or.Id == OriginTask.OrderRowId));
            var custId = origOrder?.CustomerId;
            RealmCustomer cust = null;
            if (custId.HasValue)
            {
                cust = DatabaseManager.GetDatabaseManager().GetObject<RealmCustomer>(custId.Value);
            }
            // Without a customer, no order is created and the fragment stays open.
            if (cust == null)
            {
                ErrorDialogClass.ShowErrorDialog(this.Activity, $"Asiakas tietoa ei löydy, tilausta ei voida lisätä.",
                        null);
                return;
            }

            var cargoSpinnerID = spnCargos.SelectedItemPosition;
            var unitSpinnerID = spnUnits.SelectedItemPosition;
            var adapter = spnCargos.Adapter as ArrayAdapter<RealmCargo>;
            var cargoSelected = ((ArrayAdapter<RealmCargo>)spnCargos.Adapter).GetItem(cargoSpinnerID);
            var unitSelected = ((ArrayAdapter<RealmUnit>)spnUnits.Adapter).GetItem(unitSpinnerID);
            string amntTxt = txtAmount.Text;
            double amount = 0;

            //Onko tuote infolaatikossa merkitty?
            bool details = detailsInfo.Visibility == ViewStates.Visible && detailsInfo.Checked;

            // double.TryParse uses the current culture, so the accepted decimal separator follows
            // the device settings; empty or non-numeric text shows the amount error instead.
            if (double.TryParse(amntTxt, out amount))
            {
                // The drop side comes from OriginTask and the pick side from OriginTask.Pickup, so
                // both must be set on the task.
                var parm = new R2MSApp.CreateNewOrderToVisitParams
                {
                    IncludeDetails = details,
                    RouteID = route.Id,
                    DropVisitID = OriginTask.Visit.Id,
                    PickVisitID = OriginTask.Pickup.Visit.Id,
                    DropVisit = OriginTask.Visit,
                    PickVisit = OriginTask.Pickup.Visit,
                    Customer = cust,
                    Cargo = cargoSelected,
                    Amount = amount,
                    Unit = unitSelected,
                    PickPlace = OriginTask.Pickup.DeliveryPlace,
                    DropPlace = OriginTask.DeliveryPlace,
                    OriginTask = OriginTask,
                };

                string errTxt = "";

                // CreateNewOrder may write a message into errTxt; it stays "" when none is given.
                if (R2MSApp.CreateNewOrder(parm, ref errTxt))
                {
                    // Fire-and-forget: the send is neither awaited nor checked, so the fragment
                    // closes right away and a failure in the send is not reported here.
                    Task.Run(async () => await Backend.CheckAndSendNewOrdersAsync(OriginTask.Visit));

                    finish(() =>
                    {
                        //Piilotetaan näppäimistö
                        InputMethodManager imm = (InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
                        imm.HideSoftInputFromWindow(btnAddOrder.WindowToken, 0);

                        this.Activity.SupportFragmentManager.PopBackStackImmediate();
                    });
                }
                else
                {
                    // An empty errTxt falls back to the generic order-creation message.
                    var dialogTxt = errTxt == "" ? this.Activity.Resources.GetString(Resource.String.err_order_creation) : errTxt;

                    finish(() =>
                    {
                        MessageDialog.Show(MainActivity.Current, dialogTxt);
                    });
                }
            }
            else
            {
                finish(() =>
                {
                    MessageDialog.Show(MainActivity.Current, Resource.String.err_order_amount_not_a_number);
                });
            }
        }
    }
}
