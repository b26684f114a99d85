/*
 * Shows an order held in a route: a list of task pair groups, a header with order, customer and
 * party details, and action buttons to start or finish the route, log work time, show details and
 * copy rows. RefreshRoute reloads the route on start and whenever EventDispatcher reports a state
 * change or update for it. Each reload feeds the adapter, reapplies saved group expansion states,
 * and rebuilds the header and buttons when the view exists. Expansion states are taken from the
 * adapter before reloads, on pause and on save, and restored in OnCreate with the route. Copy mode
 * puts the adapter into multiselect and swaps the state buttons for a confirm/dismiss bar.
 */
using System;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using System.Linq;
using System.Text;
using Java.Util;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V4.View;
using System.Collections.Generic;

namespace VallaNix
{
    partial class OpenOrderTaskPairGroupsFragment : V4AppFragmentBase
    {
        const float WideScreenTreshold = 450f;
        /// <summary>
        /// Screen-width threshold passed to Utils.ScreenIsWiderThan in OnCreateView; above it the
        /// task pair list uses two staggered columns instead of one.
        /// </summary>
        const float VeryWideScreenTreshold = 840f;

        /// <summary>
        /// Current route object. RefreshRoute replaces it with the in-memory copy found by id, so
        /// it can point at a different instance after each refresh.
        /// </summary>
        RealmRoute route;
        OpenOrderTaskPairGroupsAdapter taskPairGroupsAdapter;
        LinearLayout stateButtons = null;
        LinearLayout changeStateButton = null;
        LinearLayout addProductButton = null;
        LinearLayout workTimeButton = null;
        LinearLayout menuButton = null;
        LinearLayout detailsButton = null;
        LinearLayout copyButton = null;
        LinearLayout receiptButton = null;
        ImageButton editCustomerButton = null;

        Android.Support.Constraints.ConstraintLayout copyBar = null;
        Android.Widget.Button copyBarOk = null;
        Android.Widget.Button copyBarDissmiss = null;

        /// <summary>
        /// Expansion state per task pair group, captured from the adapter by SaveExpandedStates. It
        /// stays null until first saved or restored from the bundle, and RefreshRoute reapplies it
        /// after every adapter load.
        /// </summary>
        bool[] groupExpandedStates = null;

        TextView customerTv;

        TextView consignorTitle;
        TextView consignorName;
        ImageButton viewConsignorButton;
        TextView consigneeTitle;
        TextView consigneeName;
        ImageButton viewConsigneeButton;

        public OpenOrderTaskPairGroupsFragment()
        {

        }

        /// <summary>
        /// Prunes tasks whose order rows no longer exist before keeping the route. When the
        /// database reports a removal, the passed object is stale, so a fresh memory clone is
        /// loaded by the same id. The parameter is reassigned first and only then stored in the
        /// field.
        /// </summary>
        internal OpenOrderTaskPairGroupsFragment(RealmRoute route)
        {
            if (R2MSApp.Db.RemoveTasksWithUnexistingOrderRows(route.Id.Value))
            {
                route = R2MSApp.Db.GetRouteAsMemoryClone(route.Id.Value);
            }
            this.route = route;
        }

        /// <summary>
        /// Called when the fragment becomes visible to the user.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            // Reloads before subscribing, so the first refresh is not interleaved with an
            // event-driven one.
            RefreshRoute();

            EventDispatcher.OnRouteStateChanged += EventDispatcher_OnRouteStateChanged;
            EventDispatcher.OnRouteUpdated += EventDispatcher_OnRouteUpdated;
        }

        /// <summary>
        /// Called when the fragment is no longer started.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            // These unsubscriptions pair with the subscriptions in OnStart. Without them a stopped
            // fragment would keep reacting to route events and stay referenced by the dispatcher.
            EventDispatcher.OnRouteStateChanged -= EventDispatcher_OnRouteStateChanged;
            EventDispatcher.OnRouteUpdated -= EventDispatcher_OnRouteUpdated;
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        private void EventDispatcher_OnRouteStateChanged(object sender, RouteStateChangedEventInfo e)
        {
            // Only events for this route matter; the ids are compared as nullable longs.
            if (e.RouteId == route.Id)
            {
                if (e.NewState == RouteStateChangedEventInfo.RouteState.RouteFinished)
                {
                    // A finished route leaves this screen by popping the back stack. The refresh
                    // is still queued on the UI thread, because the event's thread is not assumed
                    // to be the UI thread.
                    FragmentManager.PopBackStack();
                    Activity.RunOnUiThread(() => RefreshRoute());
                }
                else if (e.NewState == RouteStateChangedEventInfo.RouteState.RouteStarted)
                {
                    Activity.RunOnUiThread(() => RefreshRoute());
                }
            }
        }

        private void EventDispatcher_OnRouteUpdated(object sender, RouteUpdatedEventInfo e)
        {
            // Matches on either the old or the new id, so an update that renumbers the route is
            // still caught. The new id is handed to RefreshRoute, which tries it if the current id
            // no longer resolves.
            if (e.OldRouteId == route.Id || e.RouteId == route.Id)
            {
                Activity.RunOnUiThread(() => RefreshRoute(e.RouteId));
            }
        }

        /// <summary>
        /// Called when the fragment is first created
        /// </summary>
        /// <param name="savedInstanceState"></param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                if (savedInstanceState != null)
                {
                    // Restores the route saved by Utils.SaveInstanceState in OnSaveInstanceState.
                    // The expansion-state key must match the one written there.
                    route = Utils.LoadRouteInstanceState(savedInstanceState);
                    if (savedInstanceState.ContainsKey("TaskPairGroupExpandedStates"))
                    {
                        groupExpandedStates = savedInstanceState.GetBooleanArray("TaskPairGroupExpandedStates");
                    }
                }

                // Required for OnCreateOptionsMenu to be called.
                HasOptionsMenu = true;
            }
            catch (Exception e)
            {
                e.AutoLog();
            }
        }

        /// <summary>
        /// Creates the fragment's view hierarchy
        /// </summary>
        /// <param name="inflater"></param>
        /// <param name="container"></param>
        /// <param name="savedInstanceState"></param>
        /// <returns></returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_openOrderTaskPairGroups, container, false);

            try
            {
                // The cast assumes the host is MainActivity; any other host makes activity null
                // and the following calls throw, which the catch below only logs.
                MainActivity activity = Activity as MainActivity;
                //MainActivity will be needed to call setDrawerEnabled and setBackButtonEabled
                activity.SetDrawerEnabled(false);
                activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                activity.SupportActionBar.SetDisplayShowHomeEnabled(true);

                consignorTitle = view.FindViewById<TextView>(Resource.Id.consignorTitle);
                consignorName = view.FindViewById<TextView>(Resource.Id.consignorName);
                viewConsignorButton = view.FindViewById<ImageButton>(Resource.Id.viewConsignorButton);
                consigneeTitle = view.FindViewById<TextView>(Resource.Id.consigneeTitle);
                consigneeName = view.FindViewById<TextView>(Resource.Id.consigneeName);
                viewConsigneeButton = view.FindViewById<ImageButton>(Resource.Id.viewConsigneeButton);
                viewConsignorButton.Click += ViewConsignorButton_Click;
                viewConsigneeButton.Click += ViewConsigneeButton_Click;

                // Several buttons are null-checked because the inflated layout may not contain
                // them; copyButton, the copy bar buttons and the state button container are used
                // without checks, so the layout must contain them.
                changeStateButton = view.FindViewById<LinearLayout>(Resource.Id.changeStateButton);
                if (changeStateButton != null)
                {
                    changeStateButton.Click += ChangeStateButton_Click;
                }
                addProductButton = view.FindViewById<LinearLayout>(Resource.Id.addProductButton);
                if (addProductButton != null)
                {
                    addProductButton.Click += AddProductButton_Click;
                }
                workTimeButton = view.FindViewById<LinearLayout>(Resource.Id.workTimeButton);
                if (workTimeButton != null)
                {
                    workTimeButton.Click += WorkTimeButton_Click;
                }
                menuButton = view.FindViewById<LinearLayout>(Resource.Id.menuButton);
                if (menuButton != null)
                {
                    menuButton.Click += MenuButton_Click;
                }
                detailsButton = view.FindViewById<LinearLayout>(Resource.Id.detailsButton);
                if (detailsButton != null)
                {
                    detailsButton.Click += DetailsButton_Click;
                }
                copyButton = view.FindViewById<LinearLayout>(Resource.Id.copyButton);
                copyButton.Click += CopyButton_Click;
                receiptButton = view.FindViewById<LinearLayout>(Resource.Id.receiptButton);
                if (receiptButton != null)
                {
                    receiptButton.Click += ReceiptButton_Click;
                }

                copyBar = view.FindViewById<Android.Support.Constraints.ConstraintLayout>(Resource.Id.copyBar);
                copyBarOk = view.FindViewById<Button>(Resource.Id.copyBarOkButton);
                copyBarDissmiss = view.FindViewById<Button>(Resource.Id.copyBarDissmissButton);
                stateButtons = view.FindViewById<LinearLayout>(Resource.Id.stateButtonsContainer);
                copyBarOk.Click += CopyBarOk_Click;
                copyBarDissmiss.Click += CopyBarDissmiss_Click;

                editCustomerButton = view.FindViewById<ImageButton>(Resource.Id.faye_editCustomerButton);
                if (editCustomerButton != null)
                {
                    editCustomerButton.Click += EditCustomerButton_Click;
                }

                // Both init calls read fields assigned above (editCustomerButton, the party views,
                // the action buttons), so they must run after the lookups.
                InitHeader(view);

                InitActionButtons(view);

                // The adapter is created here but only filled by RefreshRoute, which runs in
                // OnStart after the view exists.
                taskPairGroupsAdapter = new OpenOrderTaskPairGroupsAdapter();
                RecyclerView recyclerView = view.FindViewById<RecyclerView>(Resource.Id.taskPairTableLayout);
                recyclerView.SetAdapter(taskPairGroupsAdapter);

                int columns = Utils.ScreenIsWiderThan(Context, VeryWideScreenTreshold) ? 2 : 1;
                var mLayoutManager = new StaggeredGridLayoutManager(columns, StaggeredGridLayoutManager.Vertical);
                recyclerView.SetLayoutManager(mLayoutManager);
                // The RecyclerView does not take part in nested scrolling, so an enclosing
                // scrolling parent handles the scroll.
                ViewCompat.SetNestedScrollingEnabled(recyclerView, false);

                if (menuButton != null)
                {
                    // Deferred to the first pre-draw pass because the menu button's position is
                    // only known after layout.
                    menuButton.ViewTreeObserver.PreDraw += ViewTreeObserver_PreDraw;
                }
            }
            catch (Exception e)
            {
                e.AutoLog();
            }

            return view;
        }

        private void ViewConsigneeButton_Click(object sender, EventArgs e)
        {
            // Only the first order's consignee is shown. With no orders or no consignee the tap
            // does nothing.
            var party = route.Orders.FirstOrDefault()?.Consignee;
            if (party != null)
            {
                ShowParty(party, "Vastaanottaja");
            }
        }

        private void ViewConsignorButton_Click(object sender, EventArgs e)
        {
            var party = route.Orders.FirstOrDefault()?.Consignor;
            if (party != null)
            {
                ShowParty(party, "Lähettäjä");
            }
        }

        private void ReceiptButton_Click(object sender, EventArgs e)
        {
            ReceiptRecipientsFragment.Show(FragmentManager, route);
        }

        private void CopyBarDissmiss_Click(object sender, EventArgs e)
        {
            SetCopyBarVisibility(false);
        }

        /// <summary>
        /// The OK button is disabled first, so repeated taps cannot start a second copy while the
        /// await is pending. An empty selection shows a toast and re-enables it; a failure
        /// re-enables it, logs and shows an error dialog.
        /// </summary>
        private async void CopyBarOk_Click(object sender, EventArgs e)
        {
            try
            {
                copyBarOk.Enabled = false;
                var selectedItems = taskPairGroupsAdapter.GetSelectedItems();
                if (!selectedItems.Any())
                {
                    Toast toast = Toast.MakeText(Context, "Valitse ainakin yksi rivi", ToastLength.Short);
                    toast.Show();
                    copyBarOk.Enabled = true;
                    return;
                }
                await R2MSApp.CopyOpenOrderAsync(route, selectedItems);
                return;
            }
            catch (Exception ex)
            {
                copyBarOk.Enabled = true;
                Log(ex, "Failed to copy open order");
                ErrorDialog.Show("Virhe tilauksen kopioinnissa.");
            }
        }

        void SetCopyBarVisibility(bool visible)
        {
            // Copy mode and the state buttons are mutually exclusive: the adapter's multiselect
            // mode follows the copy bar, and the state button container is hidden while the bar is
            // shown.
            taskPairGroupsAdapter.MultiselectMode = visible;
            if (visible)
            {
                copyBar.Visibility = ViewStates.Visible;

                stateButtons.Visibility = ViewStates.Gone;

            }
            else
            {
                copyBar.Visibility = ViewStates.Gone;
                stateButtons.Visibility = ViewStates.Visible;
            }
        }

        private void CopyButton_Click(object sender, EventArgs e)
        {
            SetCopyBarVisibility(true);
        }

        void EditCustomerButton_Click(object sender, EventArgs e)
        {
            MainActivity activity = Activity as MainActivity;
            var frag = new SelectCustomerFragment(route, false);
            activity.ShowFragment(frag);
        }

        /// <summary>
        /// If work is running for the route, it is ended. Otherwise the route is started first when
        /// needed, then work is started, so work time is never logged against an unstarted route.
        /// </summary>
        async void WorkTimeButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (R2MSApp.Instance.IsWorkingForRoute(route.Id.Value))
                {
                    await R2MSApp.Instance.EndWorkForRouteAsync(route.Id.Value);
                }
                else
                {
                    if (!route.IsStarted)
                    {
                        StartRoute();
                    }
                    await R2MSApp.Instance.StartWorkForRouteAsync(route.Id.Value);
                }

                //Sorry this is kludgy, currently it's the only way to handle ordertype stuff like not showing one row if the arrival and departure parts
                //are done and they're drops
                SaveExpandedStates();
                RefreshRoute();
            }
            catch (Exception ex)
            {
                ErrorDialog.Show(ex.Message);
                ex.AutoLog();
            }


        }

        private void InitHeader(View view)
        {
            MainActivity activity = Activity as MainActivity;
            TextView timePeriodText = view.FindViewById<TextView>(Resource.Id.timePeriodText);
            // The displayed period covers only visits that have an unloading task. Earliest
            // planned arrival and latest planned departure are taken among visits whose
            // corresponding DT value is set. The text is shown only when both ends exist;
            // otherwise it is hidden.
            var unloadingVisits = route.Visits.Where(v => v.Tasks.Any(t => t.TaskType == TaskType.Unloading));
            DateTime? earliestDate = unloadingVisits.Where(v => v.PlannedArrivalDT != null).Min(v => v.PlannedArrival);
            DateTime? latestDate = unloadingVisits.Where(v => v.PlannedDepartureDT != null).Max(v => v.PlannedDeparture);
            if (earliestDate != null && latestDate != null)
            {
                timePeriodText.Text = DurationString(earliestDate, latestDate);
            }
            else
            {
                timePeriodText.Visibility = ViewStates.Gone;
            }

            // The header is built from the first order only. FormatParty below dereferences
            // firstOrder directly, so the route must hold at least one order.
            var firstOrder = route.Orders.FirstOrDefault();
            string orderNo = $"{firstOrder?.Id}";
            // A provisional customer's name takes precedence over the regular customer's name.
            string customer = firstOrder?.ProvisionalCustomer?.Name ?? firstOrder?.Customer?.Name;

            TextView customerReferenceText = view.FindViewById<TextView>(Resource.Id.customerReferenceText2);
            customerTv = view.FindViewById<TextView>(Resource.Id.customerReferenceText3);

            // Called again on every refresh, so the edit button follows route state changes
            // without recreating the view.
            editCustomerButton.Visibility = CustomerIsEditable() ? ViewStates.Visible : ViewStates.Gone;

            FormatParty(firstOrder.Consignor, consignorTitle, consignorName, viewConsignorButton);
            FormatParty(firstOrder.Consignee, consigneeTitle, consigneeName, viewConsigneeButton);

            activity.Title = $"Tilaus: {orderNo}";
            customerTv.Text = customer;

            customerReferenceText.Text = route?.Orders.FirstOrDefault()?.CustomerReference;

            TextView ordererText = view.FindViewById<TextView>(Resource.Id.ordererText2);
            ordererText.Text = route?.Orders.FirstOrDefault()?.Orderer;

        }

        /// <summary>
        /// Title, name and view button are shown or hidden together. A null party or one reporting
        /// IsEmpty hides all three, so an empty party leaves no blank row.
        /// </summary>
        void FormatParty(RealmParty party, TextView titleView, TextView nameView, ImageButton viewButton)
        {
            if (party == null || party.IsEmpty())
            {
                titleView.Visibility = ViewStates.Gone;
                nameView.Visibility = ViewStates.Gone;
                viewButton.Visibility = ViewStates.Gone;

            }
            else
            {
                titleView.Visibility = ViewStates.Visible;
                nameView.Visibility = ViewStates.Visible;
                viewButton.Visibility = ViewStates.Visible;
                nameView.Text = party.Name;
            }
        }

        /// <summary>
        /// Builds a multi-line text from the party's non-blank fields and shows it with the given
        /// title. The address row always contains two separating spaces. When street, postcode and
        /// post office are all null or empty, the row is just "  ", which IsNullOrWhiteSpace treats
        /// as blank, so it is skipped.
        /// </summary>
        void ShowParty(RealmParty party, string title)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(party.Name))
            {
                sb.AppendLine(party.Name);
            }

            string addressRow = party.StreetAddress + " " + party.PostCode + " " + party.PostOffice;
            if (!string.IsNullOrWhiteSpace(addressRow))
            {
                sb.AppendLine(addressRow);
            }

            if (!string.IsNullOrWhiteSpace(party.Telephone))
            {
                sb.AppendLine("Puh: " + party.Telephone + "  ");
            }

            if (!string.IsNullOrWhiteSpace(party.Email))
            {
                sb.AppendLine("Email: " + party.Email);
            }

            if (!string.IsNullOrWhiteSpace(party.BusinessID))
            {
                sb.AppendLine("Y-Tunnus: " + party.BusinessID);
            }

            MessageDialog.Show(Context, title, sb.ToString());
        }

        /// <summary>
        /// The customer can be changed only while the route is started and not finished, and only
        /// for a first order the user created. First() throws on a route with no orders.
        /// </summary>
        bool CustomerIsEditable()
        {
            if (route.Started.HasValue && !route.Finished.HasValue)
            {
                var firstOrder = route.Orders.First();
                return firstOrder.UserCreated;
            }
            return false;
        }

        /// <summary>
        /// Sets visibility, text and enabled state of the action row from the current route. It is
        /// rerun on each refresh, so every branch sets each value it touches rather than relying on
        /// defaults.
        /// </summary>
        void InitActionButtons(View view)
        {
            var routesManager = RoutesManager.GetRoutesManager();

            ImageView changeStateButtonIcon = view.FindViewById<ImageView>(Resource.Id.changeStateButtonIcon);
            TextView changeStateButtonText = view.FindViewById<TextView>(Resource.Id.changeStateButtonText);
            TextView detailsButtonText = view.FindViewById<TextView>(Resource.Id.detailsButtonText);

            if (addProductButton != null)
            {
                addProductButton.Visibility = AddProductButtonEnabled() ? ViewStates.Visible : ViewStates.Gone;
                // Each optional button has a spacer view that mirrors its visibility, so hiding a
                // button also removes its gap.
                view.FindViewById(Resource.Id.addProductSpace).Visibility = addProductButton.Visibility;
            }
            if (workTimeButton != null)
            {
                workTimeButton.Visibility = WorkTimeButtonEnabled() ? ViewStates.Visible : ViewStates.Gone;
                TextView workTimeText = view.FindViewById<TextView>(Resource.Id.workTimeText);
                workTimeText.Text = GetWorkTimeButtonText();
                view.FindViewById(Resource.Id.workTimeTextSpace).Visibility = workTimeButton.Visibility;
            }
            if (receiptButton != null)
            {
                receiptButton.Visibility = ReceiptButtonVisible() ? ViewStates.Visible : ViewStates.Gone;
                view.FindViewById(Resource.Id.receiptSpace).Visibility = receiptButton.Visibility;
            }

            // A finished route can only be copied. A started route offers finish, enabled only
            // when Utils.RouteHasUndroppedRows reports none. An unstarted route offers an
            // always-enabled start.
            if (route.IsFinished)
            {
                changeStateButton.Visibility = ViewStates.Gone;
                copyButton.Visibility = ViewStates.Visible;
            }
            else if (route.IsStarted)
            {
                copyButton.Visibility = ViewStates.Gone;
                changeStateButton.Visibility = ViewStates.Visible;
                changeStateButtonIcon.SetImageResource(Resource.Drawable.finish_control_export_24dp);
                // Without a menu button there is room for the longer finish label; with one, the
                // short label is used.
                if (menuButton == null)
                {
                    changeStateButtonText.Text = "Lopeta tilaus";
                }
                else
                {
                    changeStateButtonText.Text = "Lopeta";
                }
                SetActionButtonEnabled(changeStateButton, changeStateButtonIcon, changeStateButtonText, !Utils.RouteHasUndroppedRows(route));
            }
            else
            {
                copyButton.Visibility = ViewStates.Gone;
                changeStateButton.Visibility = ViewStates.Visible;
                changeStateButtonIcon.SetImageResource(Resource.Drawable.start_control_24dp);
                changeStateButtonText.Text = "Ajoon";
                SetActionButtonEnabled(changeStateButton, changeStateButtonIcon, changeStateButtonText, true);
            }

            ImageView detailsButtonIcon = view.FindViewById<ImageView>(Resource.Id.detailsButtonIcon);

            detailsButton.Visibility = ViewStates.Visible;
            // The details button is always visible but greyed out when Utils.OpenOrderHasDetails
            // returns false.
            SetActionButtonEnabled(detailsButton, detailsButtonIcon, detailsButtonText, Utils.OpenOrderHasDetails(route));

            if (menuButton != null)
            {
                // The menu is hidden for a finished route when its receipt item would be hidden
                // too.
                if (route.IsFinished && !ReceiptButtonVisible())
                {
                    menuButton.Visibility = ViewStates.Gone;
                    return;
                }
                else
                {
                    menuButton.Visibility = ViewStates.Visible;
                }
            }
        }

        private void ViewTreeObserver_PreDraw(object sender, ViewTreeObserver.PreDrawEventArgs e)
        {
            // Unsubscribes on the first call, so the width check runs once per view creation. If
            // the menu button's right edge lies beyond the fragment view's width, the details
            // label is hidden, leaving only its icon, so the row fits.
            menuButton.ViewTreeObserver.PreDraw -= ViewTreeObserver_PreDraw;
            if (menuButton?.Right > View?.Width)
            {
                TextView detailsText = View.FindViewById<TextView>(Resource.Id.detailsButtonText);
                detailsText.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Disabling also tints the icon with the disabled colour; passing null clears the tint
        /// when re-enabled. The text view is optional and only toggled when given.
        /// </summary>
        void SetActionButtonEnabled(LinearLayout button, ImageView icon, TextView text, bool enabled)
        {
            button.Enabled = enabled;
            if (enabled)
            {
                icon.SetColorFilter(null);
            }
            else
            {
                icon.SetColorFilter(ColorUtils.ColorFromResource(Context, Resource.Color.actionButtonTextColorDisabled));
            }
            if (text != null)
            {
                text.Enabled = enabled;
            }
        }

        private void MenuButton_Click(object sender, EventArgs e)
        {
            View popupRoot = sender as View;
            GravityFlags gravityFlags = GravityFlags.Bottom | GravityFlags.Right;

            // The theme wrapper styles the popup, which is anchored to the tapped view with
            // bottom-right gravity.
            var ctw = new Android.Views.ContextThemeWrapper(Context, Resource.Style.popupMenuActionButtonTheme);
            var popup = new Android.Support.V7.Widget.PopupMenu(ctw, popupRoot, (int)gravityFlags);

            popup.Inflate(Resource.Menu.openOrdersOtherMenu);

            // Menu items follow the same rules as the inline buttons, AddProductButtonEnabled,
            // WorkTimeButtonEnabled and ReceiptButtonVisible, so both paths offer the same
            // actions.
            var addProductMenuItem = popup.Menu.FindItem(Resource.Id.addProductMenuItem);
            addProductMenuItem.SetVisible(AddProductButtonEnabled());
            var workTimeMenuItem = popup.Menu.FindItem(Resource.Id.workTimeMenuItem);
            workTimeMenuItem.SetTitle(GetWorkTimeButtonText());
            workTimeMenuItem.SetEnabled(WorkTimeButtonEnabled());

            var receiptMenuItem = popup.Menu.FindItem(Resource.Id.receiptMenuItem);
            receiptMenuItem.SetVisible(ReceiptButtonVisible());

            popup.MenuItemClick += PopUp_MenuItemClick;
            popup.Show();
        }

        bool ReceiptButtonVisible()
        {
            return false;
        }

        bool CancelOrderVisible()
        {
            return false;
        }

        string GetWorkTimeButtonText()
        {
            if (RouteIsActive())
            {
                return "Lopeta työt";
            }
            else
            {
                return "Aloita työt";
            }
        }

        bool WorkTimeButtonEnabled()
        {
            return !route.IsFinished;
        }

        bool AddProductButtonEnabled()
        {
            return false;
        }

        /// <summary>
        /// "Active" here means work time is currently running for the route in R2MSApp, not that
        /// the route is started.
        /// </summary>
        bool RouteIsActive()
        {
            return R2MSApp.Instance.IsWorkingForRoute(route.Id.Value);
        }

        /// <summary>
        /// Dispatches to the same handlers as the inline buttons. They ignore their arguments, so
        /// passing null event args is harmless.
        /// </summary>
        private void PopUp_MenuItemClick(object sender, Android.Support.V7.Widget.PopupMenu.MenuItemClickEventArgs e)
        {
            if (e.Item.ItemId == Resource.Id.addProductMenuItem)
            {
                AddProductButton_Click(this, null);
            }
            if (e.Item.ItemId == Resource.Id.workTimeMenuItem)
            {
                WorkTimeButton_Click(this, null);
            }
            if (e.Item.ItemId == Resource.Id.receiptMenuItem)
            {
                ReceiptButton_Click(this, null);
            }
        }

        /// <summary>
        /// Resolves the route to reload, in order: the current id, then newId, then the old id,
        /// falling back to the old object so route is never left null. A negative current id with
        /// no newId is looked up in the id update manager for its replacement id. Example: a route
        /// with id -3 that the manager maps to 57 is reloaded under 57 once the lookup by -3 fails.
        /// </summary>
        void RefreshRoute(long? newId = null)
        {
            try
            {
                if (newId == null)
                {
                    if (route.Id.Value < 0)
                    {
                        long? routeId = route.Id.Value;
                        newId = CommonManagers.IDUpdateMngr.GetIDUpdateMngr().GetNewID(routeId);
                    }
                }

                RealmRoute oldRoute = route;
                route = R2MSApp.Instance.GetRouteInMemoryByRouteId(route.Id.Value);
                if (route == null && newId != null)
                {
                    route = R2MSApp.Instance.GetRouteInMemoryByRouteId(newId.Value);
                }
                if (route == null)
                {
                    route = R2MSApp.Instance.GetRouteInMemoryByRouteId(oldRoute.Id.Value);
                }
                if (route == null)
                {
                    route = oldRoute;
                }

                // Expansion states must be applied after Load, since loading replaces the
                // adapter's groups.
                taskPairGroupsAdapter.Load(route);
                if (groupExpandedStates != null)
                {
                    taskPairGroupsAdapter.LoadExpandedStates(groupExpandedStates);
                }

                // Events can arrive when the fragment has no view, so the header and buttons are
                // rebuilt only if one exists. Any failure is logged and the old state stays on
                // screen.
                if (View != null)
                {
                    InitHeader(View);
                    InitActionButtons(View);
                }
            }
            catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        /// <summary>
        /// Handles action button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeStateButton_Click(object sender, EventArgs e)
        {
            // The button's meaning depends on route state: started routes go to the finish
            // confirmation and others are started directly.
            if (route.IsStarted)
            {
                FinishRoute();
            }
            else
            {
                StartRoute();
            }
        }

        Android.Support.V7.App.AlertDialog.Builder CreateDialog(string title, string message)
        {
            // The dialog is built on R2MSApp.CurrentActivity rather than this fragment's context.
            Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(R2MSApp.CurrentActivity);
            alert.SetTitle(title);
            alert.SetMessage(message);
            return alert;
        }

        private void StartRoute()
        {
            R2MSApp.ChangeRouteState(route.Id);
        }

        private void FinishRoute()
        {
            // Confirmation is asked only for a route that is started and not finished; otherwise
            // the tap does nothing. The negative button only closes the dialog.
            if (route.StartedDT != null && route.FinishedDT == null)
            {
                Android.Support.V7.App.AlertDialog.Builder alert = CreateDialog("", R2MSApp.CurrentActivity.GetString(Resource.String.want_to_finish_route));
                alert.SetPositiveButton(Resource.String.yes, FinishAlertPositiveButtonHandler);

                alert.SetNegativeButton(R2MSApp.CurrentActivity.GetString(Android.Resource.String.Cancel), (senderAlert, args) =>
                {
                });
                alert.Show();
            }
        }

        private void FinishAlertPositiveButtonHandler(object sender, DialogClickEventArgs args)
        {
            try
            {
                // The same R2MSApp.ChangeRouteState call as in StartRoute; which transition
                // follows is decided there from the route's state. A failure is logged without a
                // message to the user.
                R2MSApp.ChangeRouteState(route.Id);
            }
            catch (Exception ex)
            {
                Utils.Log(VallaNix.NLog.Level.ERROR, "Change Route state " + ex.Message + ex.StackTrace);
            }
        }

        private void DetailsButton_Click(object sender, EventArgs e)
        {
            try
            {
                DetailsDialog.Show(Context, route);
            }
            catch (Exception ex)
            {
                ex.AutoLog();
                ErrorDialog.Show("Lisätietoja ei voida näyttää");
            }
        }

        private void AddProductButton_Click(object sender, EventArgs e)
        {
            OpenOrderCreateTaskPairFragment.Show(route, null);
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);
        }

        public override void OnPause()
        {
            (Activity as AppCompatActivity).SupportActionBar.Subtitle = null;
            // Saved here so the groups the user expanded survive the refresh in the next OnStart.
            SaveExpandedStates();
            base.OnPause();
        }

        /// <summary>
        /// Returns empty when start is null. When both fall on the same date, the end shows only
        /// the culture's short time. Example: 8.05 to 16.30 on one day gives the start date with
        /// "8.05 - " followed by 16.30 in short-time form; on different days both ends carry the
        /// full d.M.yy H.mm form.
        /// </summary>
        private string DurationString(DateTime? start, DateTime? end)
        {
            if (start == null)
            {
                return String.Empty;
            }
            else if (start?.Date == end?.Date)
            {
                return $"{start:d.M.yy H.mm} - {end:t}";
            }
            else
            {
                return $"{start:d.M.yy H.mm} - {end:d.M.yy H.mm}";
            }
        }

        /// <summary>
        /// Shows the title and text pair only when the text is not blank; otherwise both views are
        /// hidden, so no empty label is left.
        /// </summary>
        private void SetTextAndVisibility(View view, int titleId, int textId, string text)
        {
            TextView title = view.FindViewById<TextView>(titleId);
            TextView textView = view.FindViewById<TextView>(textId);
            if (string.IsNullOrWhiteSpace(text))
            {
                title.Visibility = ViewStates.Gone;
                textView.Visibility = ViewStates.Gone;
            }
            else
            {
                title.Visibility = ViewStates.Visible;
                textView.Visibility = ViewStates.Visible;
                textView.Text = text;
            }
        }

        public override void OnCreateOptionsMenu(global::Android.Views.IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.open_order_route_menu, menu);
            base.OnCreateOptionsMenu(menu, inflater);

            // The cancel item is first hidden with the others and then, at the end, set from
            // CancelOrderVisible; the later call decides.
            menu.FindItem(Resource.Id.action_cancel_route_v3).SetVisible(false);
            menu.FindItem(Resource.Id.call).SetVisible(false);

            // Navigation is offered when any visit reports CanBeNavigatedTo.
            if (route.Visits.Any(v => v.CanBeNavigatedTo()))
            {
                menu.FindItem(Resource.Id.navigate).SetVisible(true);
            }
            else
            {
                menu.FindItem(Resource.Id.navigate).SetVisible(false);
            }

            menu.FindItem(Resource.Id.attend_route).SetVisible(false);
            menu.FindItem(Resource.Id.action_cancel_route_v3).SetVisible(CancelOrderVisible());
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.navigate:
                    ShowMap();
                    return true;
                case Resource.Id.call:
                    Call();
                    return true;
                case Resource.Id.attend_route:
                    return true;
                case Resource.Id.action_cancel_route_v3:
                    // Cancelling runs asynchronously; AfterRouteCancel decides in the continuation
                    // whether to leave the screen.
                    R2MSApp.CancelRoute(route).ContinueWith(AfterRouteCancel);
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// A cancelled route is no longer listed, so the screen is left; the continuation may run
        /// off the UI thread.
        /// </summary>
        void AfterRouteCancel(System.Threading.Tasks.Task<bool> cancelTask)
        {
            // Status is checked before Result, so a faulted or cancelled task never has Result
            // read. Activity may be null once the fragment is detached, in which case nothing
            // happens.
            if (cancelTask.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && cancelTask.Result)
            {
                Activity?.RunOnUiThread(() => FragmentManager.PopBackStack());
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The route and expansion states written here are read back in OnCreate under the same
            // key. States are first refreshed from the adapter so the bundle holds the current
            // ones.
            Utils.SaveInstanceState(outState, route);
            SaveExpandedStates();
            outState.PutBooleanArray("TaskPairGroupExpandedStates", groupExpandedStates);
        }

        void SaveExpandedStates()
        {
            groupExpandedStates = taskPairGroupsAdapter.GetExpandedStates();
        }

        void ScrollToTop()
        {
        }

        void ShowMap()
        {
            // Keeps visits that have both coordinates or a non-blank address, then drops
            // duplicates as defined by VisitNameComparer. No candidates does nothing and a single
            // one navigates directly without a menu.
            List<RealmVisit> visits = route.Visits.Where(v => v.Latitude != null && v.Longitude != null || !string.IsNullOrWhiteSpace(v.Address)).Distinct(new VisitNameComparer()).ToList();

            if (visits.Count == 0)
            {
                return;
            }

            if (visits.Count == 1)
            {
                Utils.NavigateToVisit(visits.First());
                return;
            }

            // With several candidates a popup is anchored to the activity's map button. Each
            // item's id is its index in visits, and the click handler uses that index to find the
            // chosen visit in the captured list.
            View anchor = Activity.FindViewById(Resource.Id.faye_mapButton);

            Android.Support.V7.Widget.PopupMenu menu = new Android.Support.V7.Widget.PopupMenu(Context, anchor, (int)GravityFlags.Right);

            for (int i = 0; i < visits.Count; i++)
            {
                menu.Menu.Add(0, i, 0, visits[i].PlaceName);
            }

            menu.MenuItemClick +=
            (object s, Android.Support.V7.Widget.PopupMenu.MenuItemClickEventArgs e) =>
            {
                var visit = visits[e.Item.ItemId];
                Utils.NavigateToVisit(visit);
            };

            menu.Show();
        }

        void Call()
        {
        }

    }
}
