/*
 * Binds one grouped open-order row in a RecyclerView. Bind stores the adapter, route, group and
 * callbacks, fills the text fields, picks which single action button to show from the group's
 * loading state, and builds a nested list of the group's sub task pairs. The click handlers are
 * wired once in the constructor but read the fields that the latest Bind stored, so Bind has to
 * run before any of them fire. Each handler reports the row's current LayoutPosition back through
 * a callback. A row click either toggles the multi-select checkbox or asks the owner to expand the
 * row, and a long click offers navigation to the departure or destination visit. The copy and
 * cancel-loading-request actions call the app asynchronously and show an error dialog if they
 * fail.
 */
namespace VallaNix
{
    using System;
    using Android.Views;
    using Android.Widget;
    using Android.Support.V7.Widget;
    using System.Linq;

    internal class OpenOrderTaskPairGroupViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Set on each Bind. The copy and cancel handlers use it to change the copying state and to
        /// redraw this row.
        /// </summary>
        private OpenOrderTaskPairGroupsAdapter adapter;
        /// <summary>
        /// The group from the latest Bind. Every handler and SetTaskPairListVisibility read it, and
        /// it is null until the first Bind.
        /// </summary>
        private TaskPairGroup taskPairGroup;
        private RealmRoute route;
        /// <summary>
        /// Callbacks from the latest Bind, each invoked with the row's LayoutPosition. The ?. calls
        /// skip a null callback.
        /// </summary>
        private Action<int> infoHandler;
        private Action<int> plusHandler;
        private Action<int> unloadHandler;

        public TextView CargoName { get; private set; }
        public TextView LoadPlaceName { get; private set; }
        public TextView UnloadPlaceName { get; private set; }
        public TextView LoadAddress { get; private set; }
        public TextView UnloadAddress { get; private set; }
        public TextView AmountString { get; private set; }
        public TextView Littera { get; private set; }
        public TextView LoadingTime { get; private set; }
        public TextView Details { get; private set; }
        public ImageButton PlusButton { get; private set; }
        public Button UnloadButton { get; set; }
        public Button CopyButton { get; set; }
        public Button CancelLoadingRequestButton { get; set; }
        public Button FinnishLoadingButton { get; set; }
        public ImageButton DepartureMapButton { get; set; }
        public ImageButton DestinationMapButton { get; set; }
        public ImageButton DropdownButton { get; set; }
        public ImageButton DropupButton { get; set; }
        public CheckBox MultiSelectButton { get; set; }
        public RecyclerView TaskPairList { get; set; }

        /// <summary>
        /// Item ids for the long-click popup. Popup_MenuItemClick treats any id other than
        /// LoadingItemID as unloading.
        /// </summary>
        private const int LoadingItemID = 0;
        private const int UnloadingItemID = 1;

        public OpenOrderTaskPairGroupViewHolder(View view, Action<int> toggleExpanded) : base(view)
        {
            // In multi-select mode a tap flips the checkbox instead of expanding the row. The
            // CheckedChange handler then copies the new state into the group.
            view.Click += (sender, e) =>
            {
                if (this.MultiSelectButton.Visibility == ViewStates.Visible)
                {
                    this.MultiSelectButton.Checked = !this.MultiSelectButton.Checked;
                    return;
                }
                // LayoutPosition is read at click time, so the owner gets the row's current
                // position even after items have moved.
                toggleExpanded?.Invoke(this.LayoutPosition);
            };
            this.CargoName = view.FindViewById<TextView>(Resource.Id.cargo_name);
            this.LoadPlaceName = view.FindViewById<TextView>(Resource.Id.open_order_load_place_name);
            this.UnloadPlaceName = view.FindViewById<TextView>(Resource.Id.unload_place_name);
            this.LoadAddress = view.FindViewById<TextView>(Resource.Id.open_order_load_address);
            this.UnloadAddress = view.FindViewById<TextView>(Resource.Id.unload_address);
            this.AmountString = view.FindViewById<TextView>(Resource.Id.amount_string);
            this.Littera = view.FindViewById<TextView>(Resource.Id.open_order_littera);
            this.LoadingTime = view.FindViewById<TextView>(Resource.Id.load_start_time);
            this.Details = view.FindViewById<TextView>(Resource.Id.details);
            this.PlusButton = view.FindViewById<ImageButton>(Resource.Id.plus);
            this.MultiSelectButton = view.FindViewById<CheckBox>(Resource.Id.plus_multiselect);
            CopyButton = view.FindViewById<Button>(Resource.Id.copy);
            CancelLoadingRequestButton = view.FindViewById<Button>(Resource.Id.cancel_loading_request);
            DestinationMapButton = view.FindViewById<ImageButton>(Resource.Id.destination_map_button);
            DepartureMapButton = view.FindViewById<ImageButton>(Resource.Id.departure_map_button);
            DropdownButton = view.FindViewById<ImageButton>(Resource.Id.dropdown);
            DropupButton = view.FindViewById<ImageButton>(Resource.Id.dropup);
            FinnishLoadingButton = view.FindViewById<Button>(Resource.Id.finnish_loading);
            // The finish-loading button shares the plus handler, so both buttons report through
            // the same plusHandler callback.
            PlusButton.Click += PlusButton_Click;
            FinnishLoadingButton.Click += PlusButton_Click;
            UnloadButton = view.FindViewById<Button>(Resource.Id.unload);
            UnloadButton.Click += UnloadButton_Click;
            CopyButton.Click += CopyButton_Click;
            CancelLoadingRequestButton.Click += CancelLoadingRequestButton_Click;
            // FindViewById returns null when the id is not in the inflated layout, so the two map
            // buttons are only wired when they are found.
            if (DepartureMapButton != null)
                DepartureMapButton.Click += DepartureMapButton_Click;
            if (DestinationMapButton != null)
                DestinationMapButton.Click += DestinationMapButton_Click;
            TaskPairList = view.FindViewById<RecyclerView>(Resource.Id.task_pair_list);
            view.LongClick += View_LongClick;
            // Both arrow buttons and the row click go through the same toggleExpanded callback.
            // The list's shown or hidden state is then taken from taskPairGroup.IsExpanded on the
            // next Bind.
            DropdownButton.Click += (sender, e) => toggleExpanded?.Invoke(this.LayoutPosition);
            DropupButton.Click += (sender, e) => toggleExpanded?.Invoke(this.LayoutPosition);
            MultiSelectButton.CheckedChange += MultiSelectButton_CheckedChange;
        }

        /// <summary>
        /// This also fires when Bind sets Checked, which writes back the value the group already
        /// holds.
        /// </summary>
        private void MultiSelectButton_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            this.taskPairGroup.Checked = e.IsChecked; 
        }

        /// <summary>
        /// The nested list and the up arrow appear only when the group is expanded and at least one
        /// sub pair has a non-empty departure ArrivedDT. The down arrow shows whenever any sub pair
        /// has departed or has an active loading request. Example: an expanded group with three sub
        /// pairs, none arrived at departure, and one with an active loading request. The list is
        /// hidden and the down arrow is visible with the down icon.
        /// </summary>
        private void SetTaskPairListVisibility()
        {
            var subTaskitems = taskPairGroup.SubTaskPairInfos.Count(tp => !String.IsNullOrEmpty(tp.DepartureVisit?.ArrivedDT));
            if (taskPairGroup.IsExpanded && subTaskitems > 0)
            {
                TaskPairList.Visibility = ViewStates.Visible;
                DropupButton.Visibility = ViewStates.Visible;
                DropdownButton.SetImageResource(Resource.Drawable.icon_up);
            }
            else
            {
                TaskPairList.Visibility = ViewStates.Gone;
                DropupButton.Visibility = ViewStates.Gone;
                DropdownButton.SetImageResource(Resource.Drawable.icon_down);
            }
            if(taskPairGroup.SubTaskPairInfos.Any(tp => tp.DepartureVisit?.DepartedDT != null || tp.PickupTask?.HasActiveLoadingRequest() == true))
            {
                DropdownButton.Visibility = ViewStates.Visible;
            }
            else
            {
                DropdownButton.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Adds a loading item when the departure visit exists and can be navigated to, and an
        /// unloading item when the destination visit can. If neither item is added, the popup is
        /// not shown.
        /// </summary>
        private void View_LongClick(object sender, View.LongClickEventArgs e)
        {
            var view = sender as View;
            var popup = new Android.Support.V7.Widget.PopupMenu(view.Context, view);
            if (this.taskPairGroup.DepartureVisit?.CanBeNavigatedTo() == true)
                popup.Menu.Add(0, LoadingItemID, 0, Resource.String.loading);
            if (this.taskPairGroup.DestinationVisit.CanBeNavigatedTo())
                popup.Menu.Add(0, UnloadingItemID, 0, Resource.String.unloading);
            if(popup.Menu.HasVisibleItems)
            {
                // The handler is attached to this new popup only, so repeated long clicks do not
                // stack handlers.
                popup.MenuItemClick += Popup_MenuItemClick;
                popup.Show();
            }
        }

        private void Popup_MenuItemClick(object sender, Android.Support.V7.Widget.PopupMenu.MenuItemClickEventArgs e)
        {
            if (e.Item.ItemId == LoadingItemID)
                Utils.NavigateToVisit(this.taskPairGroup.DepartureVisit);
            else
                Utils.NavigateToVisit(this.taskPairGroup.DestinationVisit);
        }

        private void DestinationMapButton_Click(object sender, EventArgs e)
        {
            Utils.NavigateToVisit(this.taskPairGroup.DestinationVisit);
        }

        private void DepartureMapButton_Click(object sender, EventArgs e)
        {
            Utils.NavigateToVisit(this.taskPairGroup.DepartureVisit);
        }

        /// <summary>
        /// adapter.SetCopying(false) is called before the copy starts, and SetCopying(true) is
        /// called only if the copy throws. The copy covers just this group, passed as a one-element
        /// array. The catch keeps exceptions inside this async void handler.
        /// </summary>
        private async void CopyButton_Click(object sender, EventArgs e)
        {
            try
            {
                adapter.SetCopying(false);
                await R2MSApp.CopyOpenOrderAsync(route, new TaskPairGroup[] { taskPairGroup });
            }
            catch(Exception ex)
            {
                Utils.Log(ex);
                ErrorDialog.Show("Virhe tilausrivin kopioinnissa.", Resource.String.error);
                adapter.SetCopying(true);
            }
        }

        /// <summary>
        /// Screen orientation is locked and the button disabled while the request runs. Orientation
        /// is released on both success and failure. On success, NotifyItemChanged asks the adapter
        /// to rebind this position. On failure, the button is enabled again.
        /// </summary>
        private async void CancelLoadingRequestButton_Click(object sender, EventArgs e)
        {
            Utils.LockOrientation();
            CancelLoadingRequestButton.Enabled = false;
            try
            {
                // Takes the loading request of the first sub pair whose pickup task has an active
                // one. First throws if none has, which lands in the catch and shows the error
                // dialog.
                var loadingRequest = taskPairGroup.SubTaskPairInfos.Select(tp => tp.PickupTask).First(t => t.HasActiveLoadingRequest()).LoadingRequest;
                await R2MSApp.CancelLoadingRequest(this.taskPairGroup.DepartureVisit.Route, loadingRequest);
                adapter.NotifyItemChanged(LayoutPosition);
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
                ErrorDialog.Show("Lastauspyynnön peruminen epäonnistui.", Resource.String.error);
                CancelLoadingRequestButton.Enabled = true;
            }
            Utils.ReleaseOrientation();
        }

        private void UnloadButton_Click(object sender, EventArgs e)
        {
            unloadHandler?.Invoke(LayoutPosition);
        }

        private void PlusButton_Click(object sender, EventArgs e)
        {
            plusHandler?.Invoke(LayoutPosition);
        }

        private void InfoButton_Click(object sender, EventArgs e)
        {
            infoHandler?.Invoke(LayoutPosition);
        }

        /// <summary>
        /// Stores the collaborators first, because the handlers and SetTaskPairListVisibility read
        /// them, and then sets every view from the group.
        /// </summary>
        public void Bind(OpenOrderTaskPairGroupsAdapter adapter, RealmRoute route, TaskPairGroup taskPair, bool multiSelectMode, Action<int> calculateHandler, Action<int> infoHandler, Action<int> plusHandler, Action<int> unloadHandler)
        {
            this.route = route;
            this.taskPairGroup = taskPair;
            this.adapter = adapter;
            this.infoHandler = infoHandler;
            this.plusHandler = plusHandler;
            this.unloadHandler = unloadHandler;

            // On a route the app is working for, one action is chosen in priority order: cancel an
            // active loading request, finish an unfinished loading, unload when a sub pair has
            // departed but not arrived at its destination, otherwise plus. Example: no active
            // request and no unfinished loading, with one sub pair that has DepartedDT set and a
            // null destination ArrivedDT. Only the unload button shows.
            if (R2MSApp.Instance.IsWorkingForRoute(route.Id.Value))
            {
                if (taskPair.HasActiveLoadingRequest())
                {
                    CancelLoadingRequestButton.Visibility = ViewStates.Visible;
                    CancelLoadingRequestButton.Enabled = true;
                    UnloadButton.Visibility = ViewStates.Gone;
                    PlusButton.Visibility = ViewStates.Gone;
                    FinnishLoadingButton.Visibility = ViewStates.Gone;
                }
                else if (taskPair.HasUnfinishedLoading())
                {
                    CancelLoadingRequestButton.Visibility = ViewStates.Gone;
                    UnloadButton.Visibility = ViewStates.Gone;
                    PlusButton.Visibility = ViewStates.Gone;
                    FinnishLoadingButton.Visibility = ViewStates.Visible;
                }
                else if (taskPair.SubTaskPairInfos.Where(tp => tp.DestinationVisit != null).Any(tp => tp.DepartureVisit?.DepartedDT != null && tp.DestinationVisit.ArrivedDT == null))
                {
                    UnloadButton.Visibility = ViewStates.Visible;
                    PlusButton.Visibility = ViewStates.Gone;
                    CancelLoadingRequestButton.Visibility = ViewStates.Gone;
                    FinnishLoadingButton.Visibility = ViewStates.Gone;
                }
                else
                {
                    UnloadButton.Visibility = ViewStates.Gone;
                    PlusButton.Visibility = ViewStates.Visible;
                    CancelLoadingRequestButton.Visibility = ViewStates.Gone;
                    FinnishLoadingButton.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                UnloadButton.Visibility = ViewStates.Gone;
                PlusButton.Visibility = ViewStates.Gone;
                CancelLoadingRequestButton.Visibility = ViewStates.Gone;
            }

            // Sub pairs are sorted ascending by departure RealArrival, so Last takes the latest
            // one, and that sub pair drives the loading-time text. An empty SubTaskPairInfos makes
            // Last throw.
            var lastSubTaskPairs = taskPair.SubTaskPairInfos.OrderBy(tp => tp.DepartureVisit?.RealArrival).Last();
            if (lastSubTaskPairs.PickupTask?.HasActiveLoadingRequest() == true) {
                var loadingRequest = lastSubTaskPairs.PickupTask.LoadingRequest;
                // A null state means the request is still being sent. REQUEST and STARTED each get
                // their own text, and STARTED also shows the start time as day.month hour:minutes.
                if (loadingRequest.State == null)
                    this.LoadingTime.Text = String.Format($"Lastauspyyntöä lähetetään");
                else if (loadingRequest.State == "REQUEST")
                    this.LoadingTime.Text = "Lastauspyyntö lähetetty";
                else if (loadingRequest.State == "STARTED")
                    this.LoadingTime.Text = String.Format($"Lastaus aloitettu: {loadingRequest.Started:d.M. H:mm}");
            }
            else if (!String.IsNullOrEmpty(lastSubTaskPairs.DepartureVisit?.DepartedDT))
                this.LoadingTime.Text = String.Format($"Lastaus: {lastSubTaskPairs.DepartureVisit.RealDeparture:d.M. H:mm}");
            else
                this.LoadingTime.Text = String.Empty;

            // A missing place gets a fixed placeholder name and an empty address. Otherwise the
            // address is built from Address, PostalCode and Town with JoinNonEmpty, using ", " as
            // the separator.
            if (PlaceMissing(taskPair.DepartureVisit))
            {
                this.LoadPlaceName.Text = "Lastauspaikka puuttuu";
                this.LoadAddress.Text = String.Empty;
            }
            else
            {
                this.LoadPlaceName.Text = taskPair.DepartureVisit?.PlaceName;
                this.LoadAddress.Text = Utils.JoinNonEmpty(", ", taskPair.DepartureVisit?.Address, taskPair.DepartureVisit?.PostalCode, taskPair.DepartureVisit?.Town);
            }

            if (PlaceMissing(taskPair.DestinationVisit))
            {
                this.UnloadPlaceName.Text = "Purkupaikka puuttuu";
                this.UnloadAddress.Text = String.Empty;
            }
            else
            {
                this.UnloadPlaceName.Text = taskPair.DestinationVisit?.PlaceName;
                this.UnloadAddress.Text = Utils.JoinNonEmpty(", ", taskPair.DestinationVisit?.Address, taskPair.DestinationVisit?.PostalCode, taskPair.DestinationVisit?.Town);
            }

            // The planned amount of the group's own pickup task. It is shown after a slash only
            // when it is greater than zero.
            var amountPlanned = taskPair.PickupTask?.AmountsPlanned?.PlannedAmount;
            decimal? amountPlannedInteger = amountPlanned.HasValue ? (decimal?)amountPlanned.GetValueOrDefault() : null;

            // Sums real amounts over the sub pairs, preferring the delivery task's real amount and
            // falling back to the pickup task's. Example: sub pair one has delivery 10, and sub
            // pair two has no delivery but pickup 4. The sum is 14, and with a planned 20 and unit
            // name kg the text reads 14/20 kg.
            decimal? amountSum = new decimal(0);
            foreach (TaskPairGroup tp in taskPair.SubTaskPairInfos)
            {
                if (tp.DeliveryTask?.AmountsOrdered?.RealAmount != null)
                {
                    amountSum = amountSum + (tp.DeliveryTask?.AmountsOrdered?.RealAmount != null ? (decimal?)(decimal)tp.DeliveryTask?.AmountsOrdered?.RealAmount : null);
                }
                else if (tp.PickupTask?.AmountsOrdered?.RealAmount != null)
                {
                    amountSum = amountSum + (tp.PickupTask?.AmountsOrdered?.RealAmount != null ? (decimal?)tp.PickupTask?.AmountsOrdered?.RealAmount : null);
                }
            }
            // The unit name is looked up in the route's unit list by the planned amount's UnitId.
            // When nothing matches, the name is null and the text still ends with the appended
            // space.
            var unitName = route.Units.FirstOrDefault(u => u.Id == taskPair.PickupTask?.AmountsPlanned?.UnitId)?.Name;
            this.AmountString.Text = amountSum?.ToString() ?? "";
            if (amountPlannedInteger > (decimal)default)
                this.AmountString.Text += String.Format($"/{amountPlannedInteger}");
            this.AmountString.Text += " " + unitName;
            // The cargo name comes from the order row, else from the route's cargo list by
            // CargoId, else a fixed placeholder. A billing name that is not blank is appended in
            // parentheses.
            string name = taskPair.OrderRow?.Cargo?.Name;
            name ??= route.Cargos.FirstOrDefault(c => c.Id == taskPair.OrderRow.CargoId)?.Name;
            if (string.IsNullOrEmpty(name))
                name = "Tuote puuttuu";
            var billingName = taskPair.OrderRow.BillingName;
            if (string.IsNullOrWhiteSpace(billingName))
                this.CargoName.Text = name;
            else
                this.CargoName.Text = name + " (" + billingName + ")";
            // Only the first additional info text is shown. With no infos, the text is set to
            // null.
            this.Details.Text = taskPair.OrderRow.AdditionalInfos?.FirstOrDefault()?.InfoText;
            MultiSelectButton.Visibility = multiSelectMode ? ViewStates.Visible : ViewStates.Gone;
            // Copy is offered only on routes whose Finished is set, and only outside multi-select
            // mode.
            CopyButton.Visibility = route.Finished != null && !multiSelectMode ? ViewStates.Visible : ViewStates.Gone;

            // This comes after taskPairGroup is reassigned, so the CheckedChange handler it
            // triggers writes to the group now bound, not to the previous one.
            this.MultiSelectButton.Checked = taskPair.Checked;

            // The destination map button shows when the destination can be navigated to. The
            // departure button also needs the departure visit to exist.
            if (DestinationMapButton != null)
            {
                var canBeShown = taskPair.DestinationVisit.CanBeNavigatedTo();
                this.DestinationMapButton.Visibility = canBeShown ? ViewStates.Visible : ViewStates.Gone;
            }
            if (DepartureMapButton != null)
            {
                var canBeShown = taskPair.DepartureVisit?.CanBeNavigatedTo() == true;
                this.DepartureMapButton.Visibility = canBeShown ? ViewStates.Visible : ViewStates.Gone;
            }

            // A fresh nested adapter and layout manager are built on every bind and loaded with
            // the whole group.
            var tasksAdapter = new OpenOrderTaskPairAdapter();
            tasksAdapter.Load(taskPair);
            TaskPairList.SetAdapter(tasksAdapter);
            TaskPairList.SetLayoutManager(new LinearLayoutManager(this.TaskPairList.Context));

            // Runs after the fields are set, because it reads the group's expanded flag and sub
            // pairs.
            SetTaskPairListVisibility();
        }

        /// <summary>
        /// A visit counts as missing only when it has no place id and every text field is empty;
        /// any one of them is enough to show it. A delivery-only group has no departure visit to miss.
        /// </summary>
        private bool PlaceMissing(RealmVisit visit)
        {
            return (
                visit != null &&
                visit.PlaceId == null &&
                string.IsNullOrEmpty(visit.PlaceName) &&
                string.IsNullOrEmpty(visit.Address) &&
                string.IsNullOrEmpty(visit.Town) &&
                string.IsNullOrEmpty(visit.PostalCode)
                );
        }
    }
}
