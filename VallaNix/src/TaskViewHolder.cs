/*
 * Shows one task record in a RecyclerView row and writes the user's edits back into that task. The
 * constructor looks up every view and subscribes all event handlers once, and Bind runs each time
 * the row is reused. Bind stores the task, the adapter and four callbacks, and shows or hides
 * views by task type, order data and whether the parent is editable. Waybill and amount edits
 * reach the task on focus loss or after a barcode scan. The visit is then stored and the adapter
 * redraws the row, and two static fields pass a pending focus request to the next Bind at that
 * position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;
using ZXing.Mobile;
using static Android.App.DatePickerDialog;
using static Android.Views.View;
using Math = System.Math;

namespace VallaNix
{
    /// <summary>
    /// The view properties are filled only by the three-argument constructor. The buttons and
    /// handlers read the fields that the latest Bind call set.
    /// </summary>
    class TaskViewHolder : RecyclerView.ViewHolder, ITaskViewHolder
    {
        public TextView EventType { get; private set; }

        public TextView ProductName { get; private set; }

        public TextView CustomerNameTitle { get; private set; }
        public TextView CustomerName { get; private set; }
        
        public TextView DeliveryPlaceTitle { get; private set; }
        public TextView DeliveryPlace { get; private set; }

        public TextView PickupPlaceTitle { get; private set; }
        public TextView PickupPlace { get; private set; }

        public TextView UnloadingTitle { get; private set; }
        public TextView UnloadingLocationName { get; private set; }

        public TextView OrderNumberTitle { get; private set; }
        public TextView OrderNumber { get; private set; }

        public TextView ShipmentTitle { get; private set; }
        public TextView Shipment { get; private set; }

        /// <summary>
        /// These two have no setter, so they can be assigned only in the constructor.
        /// </summary>
        public TextView ReferenceTitle { get; }
        public TextView Reference { get; }
        
        public TextView ReceiptNumTitle { get; private set; }
        public TextView ReceiptNum { get; private set; }
        
        public TextView Waybill { get; private set; }

        public TextView PlannedString { get; private set; }

        public TextView ActualTitle { get; private set; }
        public TextView ActualAmount { get; private set; }

        public TextView UnitName { get; private set; }

        public TextView DryPercentageTitle { get; private set; }
        public TextView DryPercentage { get; private set; }

        public TextView PhTitle { get; private set; }
        public TextView Ph { get; private set; }
        
        public TextView SodiumTitle { get; private set; }
        public TextView Sodium { get; private set; }

        public Spinner UnitSpinner { get; private set; }

        public Button CalculateButton { get; private set; }
        public ImageButton InfoButton { get; private set; }
        public ImageButton WaybillBarcodeButton { get; set; }
        public ImageButton ReceiptNumBarcodeButton { get; set; }
        public ImageButton AmountBarcodeButton { get; set; }
        public Button ReclamationButton { get; set; }
        public Button AdditionalInfoButton { get; set; }

        public GridLayout PercentagesGrid { get; set; }

        /// <summary>
        /// Used to start the dial intent, to marshal the waybill text update onto the UI thread,
        /// and as the owner of error dialogs.
        /// </summary>
        public Activity Activity { set; get; }

        public TextView OrdererTitle { get; set; }
        public TextView Orderer { get; set; }
        public TextView OriginalFreeFormTelephoneTitle { get; set; }
        public TextView OriginalFreeFormTelephone { get; set; }
        public Button PackageCodesButton { get; set; }

        /// <summary>
        /// These are static, so one holder can set them and whichever holder binds that adapter
        /// position next can use them. Bind clears both after restoring focus once.
        /// </summary>
        private static int? focusPosition;
        private static int? focusViewId;

        /// <summary>
        /// A fixed array of three package records, each pairing an identification code with a
        /// package type identifier. Every holder instance builds its own copy.
        /// </summary>
        private readonly RealmPackage[] plannedCodes = new RealmPackage[]
        {
            new RealmPackage
            {
                IdentificationCode = "00054100001234567897",
                PackageTypeIdent = "RLK"
            },
            new RealmPackage
            {
                IdentificationCode = "00054100001234567651",
                PackageTypeIdent = "MRLK"
            },
            new RealmPackage
            {
                IdentificationCode = "09659087897979833483",
                PackageTypeIdent = "MLTK"
            }
        };

        /// <summary>
        /// This constructor looks up no views and wires no handlers, so all view properties stay
        /// null.
        /// </summary>
        public TaskViewHolder(View view) : base(view) {}

        /// <summary>
        /// Resolves every view once and subscribes all handlers here rather than in Bind, so a
        /// recycled holder never gets the same handler twice. The handlers act on whatever task was
        /// bound last.
        /// </summary>
        public TaskViewHolder(View view, IList<string> units, Activity activity) : base(view)
        {
            Activity = activity;

            EventType = view.FindViewById<TextView>(Resource.Id.taskTypePlaceholder);
            ProductName = view.FindViewById<TextView>(Resource.Id.cargoNamePlaceholder);
            CustomerNameTitle = view.FindViewById<TextView>(Resource.Id.customerNameTitle);
            CustomerName = view.FindViewById<TextView>(Resource.Id.customerName);
            DeliveryPlaceTitle = view.FindViewById<TextView>(Resource.Id.deliveryPlaceTitle);
            DeliveryPlace = view.FindViewById<TextView>(Resource.Id.deliveryPlace);
            PickupPlaceTitle = view.FindViewById<TextView>(Resource.Id.pickupPlaceTitle);
            PickupPlace = view.FindViewById<TextView>(Resource.Id.pickupPlace);
            UnloadingTitle = view.FindViewById<TextView>(Resource.Id.unloadingTitle);
            UnloadingLocationName = view.FindViewById<TextView>(Resource.Id.unloadingLocation);
            OrderNumberTitle = view.FindViewById<TextView>(Resource.Id.orderNumberTitle);
            OrderNumber = view.FindViewById<TextView>(Resource.Id.orderNumber);
            ShipmentTitle = view.FindViewById<TextView>(Resource.Id.shipmentTitle);
            Shipment = view.FindViewById<TextView>(Resource.Id.shipment);
            ReferenceTitle = view.FindViewById<TextView>(Resource.Id.referenceTitle);
            Reference = view.FindViewById<TextView>(Resource.Id.reference);
            ReceiptNumTitle = view.FindViewById<TextView>(Resource.Id.receiptNumTitle);
            ReceiptNum = view.FindViewById<TextView>(Resource.Id.receiptNum);
            Waybill = view.FindViewById<TextView>(Resource.Id.waybillNum);
            PlannedString = view.FindViewById<TextView>(Resource.Id.plannedString);
            ActualTitle = view.FindViewById<TextView>(Resource.Id.actualTitle);
            ActualAmount = view.FindViewById<TextView>(Resource.Id.actualAmount);
            UnitName = view.FindViewById<TextView>(Resource.Id.unitName);
            UnitSpinner = view.FindViewById<Spinner>(Resource.Id.unitSpinner);

            DryPercentageTitle = view.FindViewById<TextView>(Resource.Id.dryPercentageTitle);
            DryPercentage = view.FindViewById<TextView>(Resource.Id.dryPercentage);
            PhTitle = view.FindViewById<TextView>(Resource.Id.phTitle);
            Ph = view.FindViewById<TextView>(Resource.Id.ph);
            SodiumTitle = view.FindViewById<TextView>(Resource.Id.sodiumTitle);
            Sodium = view.FindViewById<TextView>(Resource.Id.sodium);

            CalculateButton = view.FindViewById<Button>(Resource.Id.calculateButton);
            InfoButton = view.FindViewById<ImageButton>(Resource.Id.infoButton);
            WaybillBarcodeButton = view.FindViewById<ImageButton>(Resource.Id.waybillBarcodeButton);
            ReceiptNumBarcodeButton = view.FindViewById<ImageButton>(Resource.Id.receiptNumBarcodeButton);
            AmountBarcodeButton = view.FindViewById<ImageButton>(Resource.Id.amountBarcodeButton);
            ReclamationButton = view.FindViewById<Button>(Resource.Id.reclamationButton);
            AdditionalInfoButton = view.FindViewById<Button>(Resource.Id.additionalInfoButton);

            PercentagesGrid = view.FindViewById<GridLayout>(Resource.Id.percentagesGrid);
            // Fires whenever the grid's bounds change. The handler reacts only to width changes.
            PercentagesGrid.LayoutChange += PercentagesGrid_LayoutChange;

            OrdererTitle = view.FindViewById<TextView>(Resource.Id.ordererTitle);
            Orderer = view.FindViewById<TextView>(Resource.Id.orderer);
            OriginalFreeFormTelephoneTitle = view.FindViewById<TextView>(Resource.Id.originalFreeFormTelephoneTitle);
            OriginalFreeFormTelephone = view.FindViewById<TextView>(Resource.Id.originalFreeFormTelephone);
            PackageCodesButton = view.FindViewById<Button>(Resource.Id.packageCodesButton);
            PackageCodesButton.Click += PackageCodesButton_Click;

            ReceiptNum.FocusChange += ReceiptNum_FocusChange;
            Waybill.FocusChange += Waybill_FocusChange;
            Waybill.TextChanged += Waybill_TextChanged;

            ActualAmount.FocusChange += ActualAmount_FocusChange;

            UnitSpinner.ItemSelected += UnitSpinner_ItemSelected;

            WaybillBarcodeButton.Click += ReadWaybillBarcode;
            ReceiptNumBarcodeButton.Click += ReadReceiptNumBarcode;
            AmountBarcodeButton.Click += ReadAmountBarcode;

            CalculateButton.Click += CalculateButton_Click;
            InfoButton.Click += InfoButton_Click;
            ReclamationButton.Click += ReclamationButton_Click;
            AdditionalInfoButton.Click += AdditionalInfoButton_Click;

            // The call is not awaited, so the constructor returns before the units arrive. The
            // spinner gets its adapter, and the units field gets its list, only when the query
            // completes.
            LoadUnits();
        }

        private void PackageCodesButton_Click(object sender, EventArgs e)
        {
            // Opens the package view for the task from the most recent Bind.
            PackageFragment.Show(task);
        }

        private async Task LoadUnits()
        {
            units = await DataSource.GetUnitsAsync();
            // An empty label is put first so that position 0 means "no unit"; for example, units A
            // and B give the labels "", "A", "B". Bind selects position 0 when an editable task
            // has no unit.
            var labels = units.Select(u => u.Name).Prepend(string.Empty).ToList();
            UnitSpinner.Adapter = new ArrayAdapter<string>(UnitSpinner.Context, Android.Resource.Layout.SimpleSpinnerDropDownItem, labels);
        }

        /// <summary>
        /// These fields are replaced on every Bind. The click and focus handlers read them, so they
        /// always refer to the currently bound task.
        /// </summary>
        private RecyclerView.Adapter adapter;
        private List<RealmUnit> units;
        private RealmTask task;
        private Action<int> calculateHandler;
        protected Action<int> infoHandler;
        private Action<int> reclamationHandler;
        protected Action<int> additionalInfoHandler;

        /// <summary>
        /// Everything runs inside a try block, so a null anywhere in the task graph is logged
        /// through Utils.AutoLog and leaves the row partly updated rather than crashing the list.
        /// </summary>
        public void Bind(
            RecyclerView.Adapter adapter,
            RealmTask task,
            Action<int> calculateHandler,
            Action<int> infoHandler,
            Action<int> reclamationHandler,
            Action<int> additionalInfoHandler)
        {
            try
            {
                this.task = task;
                this.adapter = adapter;

                // Invisible rather than Gone, so the button keeps its layout space.
                CalculateButton.Visibility = ViewStates.Invisible;

                this.calculateHandler = calculateHandler;
                this.infoHandler = infoHandler;
                this.reclamationHandler = reclamationHandler;
                this.additionalInfoHandler = additionalInfoHandler;

                // The orderer and telephone views are hidden only when both values are blank. The
                // other branch sets them back to Visible for a recycled holder.
                if (string.IsNullOrWhiteSpace(task.OrderRow?.Order?.OriginalFreeFormTelephone) && string.IsNullOrWhiteSpace(task.OrderRow?.Order?.Orderer))
                {
                    OrdererTitle.Visibility = ViewStates.Gone;
                    Orderer.Visibility = ViewStates.Gone;
                    OriginalFreeFormTelephoneTitle.Visibility = ViewStates.Gone;
                    OriginalFreeFormTelephone.Visibility = ViewStates.Gone;
                }
                else
                {
                    OrdererTitle.Visibility = ViewStates.Visible;
                    Orderer.Visibility = ViewStates.Visible;
                    OriginalFreeFormTelephoneTitle.Visibility = ViewStates.Visible;
                    OriginalFreeFormTelephone.Visibility = ViewStates.Visible;
                    Orderer.Text = task.OrderRow?.Order?.Orderer;
                    OriginalFreeFormTelephone.Text = task.OrderRow?.Order?.OriginalFreeFormTelephone ?? "";
                    if (OriginalFreeFormTelephone.Text != "")
                    {
                        // Removing the handler before adding it keeps a single subscription no
                        // matter how often this holder is rebound.
                        OriginalFreeFormTelephone.Click -= OriginalFreeFormTelephone_Click;
                        OriginalFreeFormTelephone.Click += OriginalFreeFormTelephone_Click;
                    }
                }

                // Both branches set every view they touch, so a recycled row never keeps the
                // visibility from its previous task. Customer name and receipt number are hidden
                // in both, and only loading tasks show the unloading location.
                if (task.TaskType == TaskType.Loading)
                {
                    EventType.SetText(Resource.String.TASK_LOADING);
                    ActualTitle.SetText(Resource.String.ACTUAL_LOAD_AMOUNT);
                    UnloadingTitle.Visibility = ViewStates.Visible;
                    UnloadingLocationName.Visibility = ViewStates.Visible;
                    CustomerNameTitle.Visibility = ViewStates.Gone;
                    CustomerName.Visibility = ViewStates.Gone;
                    ReceiptNumTitle.Visibility = ViewStates.Gone;
                    ReceiptNum.Visibility = ViewStates.Gone;
                    OrderNumberTitle.Visibility = ViewStates.Visible;
                    OrderNumber.Visibility = ViewStates.Visible;
                    ShipmentTitle.Visibility = ViewStates.Visible;
                    Shipment.Visibility = ViewStates.Visible;
                }
                else
                {
                    EventType.SetText(Resource.String.TASK_UNLOADING);
                    ActualTitle.SetText(Resource.String.ACTUAL_UNLOAD_AMOUNT);
                    UnloadingTitle.Visibility = ViewStates.Gone;
                    UnloadingLocationName.Visibility = ViewStates.Gone;
                    CustomerNameTitle.Visibility = ViewStates.Gone;
                    CustomerName.Visibility = ViewStates.Gone;
                    OrderNumberTitle.Visibility = ViewStates.Visible;
                    OrderNumber.Visibility = ViewStates.Visible;
                    ShipmentTitle.Visibility = ViewStates.Visible;
                    Shipment.Visibility = ViewStates.Visible;
                    ReceiptNumTitle.Visibility = ViewStates.Gone;
                    ReceiptNum.Visibility = ViewStates.Gone;
                }

                // Each of these helpers sets its title and value to Gone.
                SetPhVisibility();
                SetSodiumVisibility();
                SetDryPercentageVisibility();

                ProductName.Text = task.OrderRow?.Cargo?.Name;
                string product_dimension = "";
                // The dimensions line is built when at least one of the three sizes is set. A part
                // for which Utils.NumberFormat returns null is shown as "-".
                if (task.OrderRow?.Length != null || task.OrderRow?.Height != null || task.OrderRow?.Width != null)
                {
                    string length = Utils.NumberFormat(task.OrderRow?.Length);
                    string width = Utils.NumberFormat(task.OrderRow?.Width);
                    string height = Utils.NumberFormat(task.OrderRow?.Height);
                    product_dimension = "\nP x L x K: " + (length ?? "-") + " x " + (width ?? "-") + " x " + (height ?? "-");
                }
                // The string always starts with a newline and holds space separators. When every
                // part is null or empty it is only whitespace, and the check below skips it.
                string businessInfo = "\n" + task.OrderRow?.RegNumber + " " + task.OrderRow?.Brand + " " + task.OrderRow?.ModelAndType + " " + task.OrderRow?.Color + " " + task.OrderRow?.PlatformNumber + " " + product_dimension;
                if (!string.IsNullOrWhiteSpace(businessInfo))
                {
                    ProductName.Text += businessInfo;
                }

                string otherInfo = task.OrderRow?.BillingName;
                if (!string.IsNullOrWhiteSpace(otherInfo))
                {
                    ProductName.Text += "\n" + otherInfo;
                }

                OrderNumber.Text = task.OrderRow?.Order?.Id?.ToString();
                Shipment.Text = task.OrderRow?.Order?.CustomerReference;
                Waybill.Text = task.WaybillNumberToShow;

                PlannedString.Text = task.PlannedString;

                // Creates an empty amounts object on the task itself, so the lines below can
                // dereference it without null checks.
                if (task.AmountsOrdered == null)
                {
                    task.AmountsOrdered = new RealmAmounts();
                }

                // The suggestion is written into the task object, not only shown. It is not stored
                // to the database here.
                if (!task.AmountsOrdered.RealAmount.HasValue)
                {
                    task.AmountsOrdered.RealAmount = GetSuggestedAmount(task);
                }
                // A nullable double with no value prints as an empty string, so the field shows
                // blank when no suggestion exists.
                ActualAmount.Text = task.AmountsOrdered.RealAmount.ToString();
                var pickupPlaceName = task.UnloadingPlaceName;
                UnloadingLocationName.Text = pickupPlaceName;
                CustomerName.Text = task.OrderRow?.Order?.Customer?.Name ?? task.OrderRow?.Order?.ProvisionalCustomer?.Name;

                var place = task.OrderRow?.DeliveryPlace;
                var destPlace = string.Empty;
                // The delivery place is shown only when its name differs from the unloading place
                // name, ignoring case. For example, "Harbor" and "HARBOR" count as the same place
                // and the field is hidden.
                if (place != null && !string.Equals(place.PlaceName, pickupPlaceName, StringComparison.OrdinalIgnoreCase))
                {
                    DeliveryPlaceTitle.Visibility = ViewStates.Visible;
                    DeliveryPlace.Visibility = ViewStates.Visible;
                    // Adding a char to a string concatenates, so the four parts end up separated
                    // by single spaces.
                    destPlace = place.PlaceName + ' ' + place.Address + ' ' + place.PostalCode + ' ' + place.Town;
                    DeliveryPlace.Text = destPlace;
                }
                else
                {
                    DeliveryPlaceTitle.Visibility = ViewStates.Gone;
                    DeliveryPlace.Visibility = ViewStates.Gone;
                }

                PickupPlaceTitle.Visibility = ViewStates.Gone;
                PickupPlace.Visibility = ViewStates.Gone;

                ReceiptNum.Text = task.OrderRow?.Order?.CustomerReference;
                var editable = task.Parent.IsEditable;
                // A fixed unit name, or a read-only parent, shows a plain label. The spinner is
                // then Invisible, keeping its space. Otherwise the spinner is shown and reset to
                // the empty first entry.
                if (!string.IsNullOrEmpty(task.AmountsOrdered?.Unit?.Name) || !editable)
                {
                    UnitName.Text = task.AmountsOrdered?.Unit?.Name;
                    UnitName.Visibility = ViewStates.Visible;
                    UnitSpinner.Visibility = ViewStates.Invisible;
                }
                else
                {
                    UnitName.Visibility = ViewStates.Gone;
                    UnitSpinner.Visibility = ViewStates.Visible;
                    UnitSpinner.SetSelection(0);
                }
                InfoButton.Visibility = task.HasDetails ? ViewStates.Visible : ViewStates.Gone;

                ReceiptNumBarcodeButton.Visibility = ViewStates.Gone;
                // Bind never changes the waybill field's visibility, so this follows the layout's
                // own setting for that view.
                WaybillBarcodeButton.Visibility = (Waybill.Visibility == ViewStates.Visible) && editable ? ViewStates.Visible : ViewStates.Gone;
                AmountBarcodeButton.Visibility = editable ? ViewStates.Visible : ViewStates.Invisible;
                Waybill.Enabled = editable;
                ReceiptNum.Enabled = editable;
                ActualAmount.Enabled = editable;
                DryPercentage.Enabled = editable;
                Ph.Enabled = editable;
                Sodium.Enabled = editable;
                UnitSpinner.Enabled = editable;
                ReclamationButton.Enabled = editable;
                ReclamationButton.Visibility = ViewStates.Visible;
                AdditionalInfoButton.Enabled = editable;

                // Restores focus requested by FocusOnBind before the redraw. The lifted int?
                // comparison is false when no request is pending.
                if (focusPosition == LayoutPosition && focusViewId != null)
                {
                    ItemView.FindViewById(focusViewId.Value).RequestFocus();
                    focusPosition = null;
                    focusViewId = null;
                }

                // The package codes button needs both conditions: the route's transport mode is
                // not "FRAME", and package reading is "ALL" or "COMBINED".
                if (task.Visit.Route.TransportMode != "FRAME" &&
                    (task.MandatoryPackageRead == "ALL" || task.MandatoryPackageRead == "COMBINED"))
                {
                    PackageCodesButton.Visibility = ViewStates.Visible;
                }
                else
                {
                    PackageCodesButton.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }
        }

        private void OriginalFreeFormTelephone_Click(object sender, EventArgs e)
        {
            // ActionDial only opens the dialer with the number filled in. ResolveActivity returns
            // null when no app can handle the intent, and then nothing is started.
            Android.Net.Uri uri = Android.Net.Uri.Parse("tel:" + OriginalFreeFormTelephone.Text);
            Intent intent = new Intent(Intent.ActionDial);
            intent.SetData(uri);
            if (intent.ResolveActivity(Activity.PackageManager) != null)
            {
                Activity.StartActivity(intent);
            }
        }

        /// <summary>
        /// Returns the first match in this order: the global default; for unloading, the pickup's
        /// real amount made positive (-12.5 gives 12.5); the ordered planned amount; the planned
        /// amount, only when its unit id matches the ordered unit id. Otherwise it returns null.
        /// </summary>
        private double? GetSuggestedAmount(RealmTask task)
        {
            if (ConstantDefaults.DefaultAmountOrdered != null)
                return ConstantDefaults.DefaultAmountOrdered;

            if (task.TaskType == TaskType.Unloading)
            {
                if (task.Pickup.AmountsOrdered.RealAmount != null)
                    return (task.Pickup.AmountsOrdered.RealAmount == null ? null : (double?)Math.Abs((double)task.Pickup.AmountsOrdered.RealAmount));
            }

            if (task.AmountsOrdered.PlannedAmount != null)
                return task.AmountsOrdered.PlannedAmount;

            if (task.AmountsPlanned.PlannedAmount != null && task.AmountsPlanned.UnitId == task.AmountsOrdered.UnitId)
                return task.AmountsPlanned.PlannedAmount;

            return null;
        }

        /// <summary>
        /// Rounds the local time elapsed since the pickup visit started up to the next quarter
        /// hour. For example, 1 h 10 min is about 1.167 h; times 4 is 4.67, the ceiling is 5, and 5
        /// / 4 gives 1.25. Returns null when the visit has not started.
        /// </summary>
        private double? CalculateWorkingTime(RealmTask task)
        {
            var started = task.Pickup.Visit.Started;
            if (started == null)
            {
                return null;
            }

            var now = DateTime.Now;
            var timeSpan = now - (DateTime)started;
            return Math.Ceiling(timeSpan.TotalHours * 4) / 4.0;
        }

        private void SetPhVisibility()
        {
            var visibility = ViewStates.Gone;
            PhTitle.Visibility = visibility;
            Ph.Visibility = visibility;
        }

        private void SetDryPercentageVisibility()
        {
            var visibility = ViewStates.Gone;
            DryPercentageTitle.Visibility = visibility;
            DryPercentage.Visibility = visibility;
        }

        private void SetSodiumVisibility()
        {
            var visibility = ViewStates.Gone;
            SodiumTitle.Visibility = visibility;
            Sodium.Visibility = visibility;
        }

        /// <summary>
        /// A cancelled scan, or a code longer than 20 characters, ends here. Otherwise the receipt
        /// field is marked for focus and the row is redrawn.
        /// </summary>
        private async void ReadReceiptNumBarcode(object sender, EventArgs e)
        {
            var code = await ReadBarcode();
            if (code == null || code.Length > 20) return;
            FocusOnBind(Resource.Id.receiptNum);
            adapter.NotifyItemChanged(LayoutPosition);
        }

        /// <summary>
        /// A null code means the scan produced no result. Codes over 20 characters are reported
        /// with the code and the limit and are not stored.
        /// </summary>
        private async void ReadWaybillBarcode(object sender, EventArgs e)
        {
            var code = await ReadBarcode();
            if (code == null) return;
            if (code.Length > 20)
            {
                ShowError((View)sender, Resource.String.EXCEEDS_MAX_LENGTH, code, 20);
                return;
            }

            task.WaybillNumber = code;
            // The text is set on the UI thread because this code resumes after an await.
            Activity.RunOnUiThread(() => Waybill.Text = code);
            var db = R2MSApp.Db;
            var success = db.StoreVisitAndMergeWithExisting(task.Visit);
            // A failed save only shows a dialog. The task keeps the new waybill, and the row is
            // still redrawn.
            if (!success)
            {
                ErrorDialog.Show(Activity, Resource.String.SAVING_VISIT_FAILED);
            }
            adapter.NotifyItemChanged(LayoutPosition);
            // The focus request is recorded after the notify call. The rebind happens in a later
            // layout pass, which then finds the request.
            FocusOnBind(Resource.Id.waybillNum);
        }

        /// <summary>
        /// Records this row's position and the view to focus there. Bind uses this and clears it on
        /// the next bind at that position.
        /// </summary>
        private void FocusOnBind(int viewId)
        {
            focusPosition = LayoutPosition;
            focusViewId = viewId;
        }

        /// <summary>
        /// The four click handlers pass the row's current LayoutPosition to the callbacks from
        /// Bind. A callback that was never set makes its click do nothing.
        /// </summary>
        private void ReclamationButton_Click(object sender, EventArgs e)
        {
            reclamationHandler?.Invoke(LayoutPosition);
        }

        protected void AdditionalInfoButton_Click(object sender, EventArgs e)
        {
            additionalInfoHandler?.Invoke(LayoutPosition);
        }

        protected void InfoButton_Click(object sender, EventArgs e)
        {
            infoHandler?.Invoke(LayoutPosition);
        }

        private void CalculateButton_Click(object sender, EventArgs e)
        {
            calculateHandler?.Invoke(LayoutPosition);
        }

        /// <summary>
        /// double.Parse uses the current culture. Its failure, like any failure while storing,
        /// lands in the catch block, which shows the scanned text in the "expected amount" error.
        /// </summary>
        private async void ReadAmountBarcode(object sender, EventArgs e)
        {
            var code = await ReadBarcode();
            if (code == null) return;
            try
            {
                task.AmountsOrdered.RealAmount = double.Parse(code);
                // Marks the task as changed locally before the visit is stored.
                task.NotSynchronizedWithBackend = true;
                var db = R2MSApp.Db;
                var success = db.StoreVisitAndMergeWithExisting(task.Visit);
                if (!success)
                {
                    ErrorDialog.Show(Activity, Resource.String.SAVING_VISIT_FAILED);
                }
                adapter.NotifyItemChanged(LayoutPosition);
                FocusOnBind(Resource.Id.actualAmount);
            }
            catch (Exception)
            {
                ShowError((View)sender, Resource.String.EXPECTED_AMOUNT, code);
            }
        }

        /// <summary>
        /// Runs only when the grid's width actually changes; a move that keeps the same width does
        /// nothing. Any exception here is ignored.
        /// </summary>
        private void PercentagesGrid_LayoutChange(object sender, LayoutChangeEventArgs e)
        {
            try
            {
                var newWidth = e.Right - e.Left;
                var oldWidth = e.OldRight - e.OldLeft;

                if (oldWidth != newWidth)
                {
                    var grid = (GridLayout)sender;
                    grid.ColumnCount = 6;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ignored while the spinner is hidden. The empty first entry matches no unit name (unless
        /// a unit is named ""), so picking it sets the unit to null.
        /// </summary>
        private void UnitSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (UnitSpinner.Visibility == ViewStates.Visible)
            {
                var unitName = UnitSpinner.SelectedItem.ToString();
                var unit = units.FirstOrDefault(u => u.Name == unitName);
                task.AmountsOrdered.Unit = unit;
            }
        }

        /// <summary>
        /// Copies the typed waybill into the task when the field loses focus. Nothing is written to
        /// the database here.
        /// </summary>
        private void Waybill_FocusChange(object sender, FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                // store value in focus lost event
                task.WaybillNumber = Waybill.Text;
            }
        }

        private void Waybill_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void ReceiptNum_FocusChange(object sender, FocusChangeEventArgs e)
        {
        }

        private void DriverDetails_FocusChange(object sender, FocusChangeEventArgs e)
        {
        }

        /// <summary>
        /// A blank field clears the amount and stores the visit. A negative number shows an error
        /// and leaves the task unchanged. A valid number is parsed as a decimal, stored as a
        /// double, and saved. Any other text shows a "decimal expected" error.
        /// </summary>
        private void ActualAmount_FocusChange(object sender, FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                var amount = ActualAmount.Text;
                if (string.IsNullOrWhiteSpace(amount))
                {
                    task.AmountsOrdered.RealAmount = null;
                    var db = R2MSApp.Db;
                    var success = db.StoreVisitAndMergeWithExisting(task.Visit);
                    if (!success)
                    {
                        ErrorDialog.Show(Activity, Resource.String.SAVING_VISIT_FAILED);
                    }
                    return;
                }

                if (Utils.TryParseDecimal(amount, out decimal result))
                {
                    if (result < 0)
                    {
                        ShowError(ActualAmount, Resource.String.BELOW_ZERO);
                    }
                    else
                    {
                        task.AmountsOrdered.RealAmount = (double)result;
                        task.NotSynchronizedWithBackend = true;
                        var db = R2MSApp.Db;
                        var success = db.StoreVisitAndMergeWithExisting(task.Visit);
                        if (!success)
                        {
                            ErrorDialog.Show(Activity, Resource.String.SAVING_VISIT_FAILED);
                        }
                    }
                }
                else
                {
                    ShowError(ActualAmount, Resource.String.EXPECTED_DECIMAL);
                }
            }
        }

        /// <summary>
        /// Fills the resource format with args; for example, EXCEEDS_MAX_LENGTH gets the code and
        /// 20. When the dialog closes, focus and the soft keyboard return to the view that caused
        /// the error.
        /// </summary>
        private void ShowError(View sourceView, int errorFmtId, params object[] args)
        {
            var errorMsg = string.Format(sourceView.Context.GetString(errorFmtId), args);
            var dialog = ErrorDialog.Show(sourceView.Context, errorMsg);
            dialog.DismissEvent += (object source, EventArgs eventArgs) => {
                sourceView.RequestFocusAndShowSoftInput();
            };
        }

        /// <summary>
        /// TryHarder makes the scanner spend more effort per frame.
        /// </summary>
        private async Task<string> ReadBarcode()
        {
            var scanner = new MobileBarcodeScanner();
            var options = new MobileBarcodeScanningOptions()
            {
                TryHarder = true
            };

            ((ViewGroup)ItemView.Parent.Parent).GetChildAt(0).RequestFocus(); // focus on some widget outside until focus gets back after barcode reading
            // result?.Text gives null when the scanner returns no result, and every caller treats
            // null as "nothing scanned".
            var result = await scanner.Scan(options);
            return result?.Text;
        }
    }
}
