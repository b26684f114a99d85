/*
 * Shows one route as a card row in a RecyclerView list and turns taps on it into callbacks that
 * carry the row's layout position. The constructor looks up the row's views once and wires the
 * click, long-click and button handlers. Bind then fills those views from a RealmRoute each time
 * the row is reused, and it stores the list type. Later handlers read that stored list type to
 * decide what the action button does and which popup menu items are shown. Of the three delegates
 * passed in by the owner, showRouteListener also gets a flag, which is true only from the action
 * button on unfinished routes and from the continue-unfinished menu item.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using static VallaNix.R2MSApp;
using Realms;

namespace VallaNix
{
    class OpenOrderGigItemViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {


        /// <summary>
        /// Width in dp above which the show button stays visible beside the action button for new
        /// and unfinished routes. Narrower screens hide it.
        /// </summary>
        private const int WideScreenTreshold = 640; // in dp

        private Android.Support.V7.Widget.CardView card;

        private TextView gigTitle;
        private TextView duration;
        private TextView transportDate;

        private TextView customer;
        private TextView orderTitle;
        private TextView order;
        private TextView locations;
        private TextView cargos;

        private Button actionButton;
        private Button showButton;

        /// <summary>
        /// Callbacks from the owner. Each one receives LayoutPosition at event time, so the owner
        /// has to map that position back to its route.
        /// </summary>
        private Action<int, bool> showRouteListener;
        /// <summary>
        /// Set on every Bind and read by the click and long-click handlers, so they act on the list
        /// type of the route currently bound to this reused row.
        /// </summary>
        private RouteListType routeListType;
        private Action<int> stateChangeListener;
        private Action<int> cancelListener;

        public OpenOrderGigItemViewHolder(View itemView, Action<int, bool> showRouteListener, Action<int> stateChangeListener, Action<int> cancelListener, Context context) : base(itemView)
        {
            this.showRouteListener = showRouteListener;
            this.stateChangeListener = stateChangeListener;
            this.cancelListener = cancelListener;

            card = itemView.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.card);

            gigTitle = itemView.FindViewById<TextView>(Resource.Id.title);
            duration = itemView.FindViewById<TextView>(Resource.Id.duration);
            transportDate = itemView.FindViewById<TextView>(Resource.Id.transport_date);

            customer = itemView.FindViewById<TextView>(Resource.Id.open_order_gig_item_row_customer);
            orderTitle = itemView.FindViewById<TextView>(Resource.Id.order_title);
            order = itemView.FindViewById<TextView>(Resource.Id.order);
            locations = itemView.FindViewById<TextView>(Resource.Id.locations);
            cargos = itemView.FindViewById<TextView>(Resource.Id.cargo);

            showButton = itemView.FindViewById<Button>(Resource.Id.open_order_gig_item_row_button_show);
            actionButton = itemView.FindViewById<Button>(Resource.Id.open_order_gig_item_row_actionbutton);

            // A plain tap anywhere on the row opens the route with the flag false, the same as the
            // show button and the continue-current menu item.
            itemView.Click += delegate
            {
                showRouteListener(LayoutPosition, false);
            };

            itemView.LongClick += ItemView_LongClick;
            actionButton.Click += ActionButton_Click;

            // The show button is wired only when the layout has one.
            if (showButton != null)
            {
                showButton.Click += ShowButton_Click;
            }
        }

        public void Bind(RealmRoute route, bool selected, RouteListType routeListType, bool enabled = true)
        {
            // Checked against the dp threshold on each Bind rather than cached.
            var isWideScreen = Utils.ScreenIsWiderThan(Android.App.Application.Context, WideScreenTreshold);

            this.routeListType = routeListType;

            // Only visits with at least one unloading task count for the duration and date lines.
            var transportVisits = route.Visits.Where(v => v.Tasks.Any(t => t.TaskType == TaskType.Unloading));

            transportDate.Text = null;  // default
            // Min and Max over a nullable selector return null for an empty sequence. So when no
            // such visit has a planned time, the duration line is cleared instead of throwing.
            var firstPlanned = transportVisits.Where(v => v.PlannedArrivalDT != null).Min(v => v.PlannedArrival);
            var lastPlanned = transportVisits.Where(v => v.PlannedDepartureDT != null).Max(v => v.PlannedDeparture);
            if (firstPlanned.HasValue && lastPlanned.HasValue)
            {
                // Both ends show day.month hour:minute, with no year and no leading zeros.
                duration.Text = String.Format("{0:d.M. H:mm} - {1:d.M. H:mm}", firstPlanned, lastPlanned);
            }
            else
            {
                duration.Text = null;
            }


            var dateFormat = "d.M.yyyy";
            transportDate.Visibility = ViewStates.Visible;
            // The date line prefers real departures, then real arrivals, then planned departures.
            // It takes the earliest time in the first group that has any, and hides the line when
            // all three groups are empty.
            var depatured = transportVisits.Where(u => !String.IsNullOrEmpty(u.DepartedDT));
            var arrived = transportVisits.Where(u => !String.IsNullOrEmpty(u.ArrivedDT));
            var planned = transportVisits.Where(u => u.PlannedDepartureDT != null);
            if (depatured.Count() > 0)
            {
                DateTime? date = depatured.Min(u => u.RealDeparture);
                transportDate.Text = date.Value.ToString(dateFormat);
            }
            else if (arrived.Count() > 0)
            {
                DateTime? date = arrived.Min(u => u.RealArrival);
                transportDate.Text = date.Value.ToString(dateFormat);
            }
            else if (planned.Count() > 0)
            {
                DateTime? date = planned.Min(u => u.PlannedDeparture);
                transportDate.Text = date.Value.ToString(dateFormat);
            }
            else
            {
                transportDate.Visibility = ViewStates.Gone;
            }

            // Only the first order of the route is shown.
            var order = route.Orders.FirstOrDefault();

            // The local variable order shadows the TextView field, hence this.order. A missing
            // order or id leaves the text null.
            this.order.Text = order?.Id?.ToString();
            // The typeface is reset because a reused row may still carry the bold-italic style set
            // below.
            customer.SetTypeface(null, TypefaceStyle.Normal);
            if (order?.ProvisionalCustomer != null)
            {
                customer.Text = order.ProvisionalCustomer.Name;
            }
            else
            {
                var customerId = order?.CustomerId;
                if (customerId != null)
                {
                    // The route's own customer list is searched first, and DataSource.GetCustomer
                    // is called only when that list has no match.
                    customer.Text = (route.Customers.FirstOrDefault(c => c.Id == customerId) ?? DataSource.GetCustomer(customerId.Value))?.Name;
                }
                else
                {
                    customer.Text = null;
                }
            }

            // With no customer name, a user-created order shows a fixed reminder text in bold
            // italic, and any other order leaves the line empty.
            if (String.IsNullOrEmpty(customer.Text))
            {
                if (order != null && order.UserCreated)
                {
                    customer.SetTypeface(null, TypefaceStyle.BoldItalic);
                    customer.Text = "Muista kirjata asiakas";

                }
                else
                {
                    customer.Text = null;
                }
            }
            
            cargos.Text = GetCargosTxt(route);


            // The locations line reads loading place, then unloading place, each taken from the
            // first visit of that kind. Each side prefers the address and falls back to the place
            // name, and a missing visit gives an empty side around the arrow.
            var firstUnloadingTask = route.Visits.FirstOrDefault(v => v.Tasks.Any(t => t.TaskType == TaskType.Unloading));
            var unloadingArrivalName = String.IsNullOrWhiteSpace(firstUnloadingTask?.Address) ? $"{firstUnloadingTask?.PlaceName}" : $"{firstUnloadingTask.Address}";
            var firstLoadintTask = route.Visits.FirstOrDefault(v => v.Tasks.Any(t => t.TaskType == TaskType.Loading));
            var loadingArrivalName = String.IsNullOrWhiteSpace(firstLoadintTask?.Address) ? $"{firstLoadintTask?.PlaceName}" : $"{firstLoadintTask.Address}";
            locations.Text = $"{loadingArrivalName}  \u2794  {unloadingArrivalName}";
            // Finished routes get only the show button. New routes get an acknowledge action and
            // other types a start action, and for those the show button appears only on wide
            // screens.
            if (routeListType == RouteListType.FinishedRoutes)
            {
                actionButton.Visibility = ViewStates.Gone;
                showButton.Visibility = ViewStates.Visible;
            }
            else if (routeListType == RouteListType.NewRoutes)
            {
                actionButton.Visibility = ViewStates.Visible;
                actionButton.SetText(Resource.String.acknowledge);
                if (isWideScreen)
                {
                    showButton.Visibility = ViewStates.Visible;
                }
                else
                {
                    showButton.Visibility = ViewStates.Gone;
                }

            }
            else
            {
                actionButton.Visibility = ViewStates.Visible;
                actionButton.SetText(Resource.String.start);
                if (isWideScreen)
                {
                    showButton.Visibility = ViewStates.Visible;
                }
                else
                {
                    showButton.Visibility = ViewStates.Gone;
                }

            }

            // Disabling the row also disables its buttons.
            ItemView.Clickable = enabled;
            actionButton.Enabled = enabled;
            if (showButton != null)
            {
                showButton.Enabled = enabled;
            }
        }
        /// <summary>
        /// Builds the cargo line from loading tasks grouped by cargo and unit, with one description
        /// per group joined by spaces. Any exception is logged and yields an empty string, while an
        /// empty result yields a fixed placeholder text.
        /// </summary>
        string GetCargosTxt(RealmRoute route)
        {
            try
            {
                var itemsByLoadingTask = route.Visits.SelectMany(v => v.Tasks).Where(t => t.TaskType == TaskType.Loading)
                    .GroupBy(t => new
                    {
                        Cargo = t.OrderRow?.Cargo,
                        Unit = t.AmountsPlanned?.Unit
                    });
                var descriptions = itemsByLoadingTask.Select(g =>
                {
                    // These are the distinct billing names of the group, joined with commas. The
                    // query runs again when Count is called below.
                    var customerNames = g.Where(t => !String.IsNullOrWhiteSpace(t.OrderRow?.BillingName)).Select(t => t.OrderRow?.BillingName).Distinct();
                    var c = String.Join(",", customerNames);

                    // Each task counts its drop's ordered amount when there is one, and its own
                    // otherwise. A nullable Sum skips nulls and returns zero when all are null, so
                    // zero is turned into null to drop that part; a real total of zero is hidden
                    // the same way.
                    var amount = g.Sum(t => t.Drop?.AmountsOrdered?.RealAmount ?? t.AmountsOrdered?.RealAmount);
                    if (amount == 0) amount = null;
                    var amountPlanned = g.Where(t => t.AmountsPlanned != null).Sum(t => t.AmountsPlanned?.PlannedAmount);
                    if (amountPlanned == 0) amountPlanned = null;
                    // With both amounts present, real 8 and planned 10 are joined as 8/10. The
                    // group then reads "name 8/10 unit", with the billing names in parentheses on
                    // a new line when there are any.
                    var amountText = Utils.JoinNonEmpty("/", amount?.ToString(), amountPlanned?.ToString());
                    // With no amounts, the group shows only the cargo name, without unit or
                    // customers.
                    if (String.IsNullOrWhiteSpace(amountText))
                    {
                        return $"{g.Key.Cargo?.Name}";
                    }
                    else
                    {
                        if (customerNames.Count() == 0)
                        {
                            return $"{g.Key.Cargo?.Name} {amountText} {g.Key.Unit}";
                        }
                        else
                        {
                            return $"{g.Key.Cargo?.Name} {amountText} {g.Key.Unit}\n({c})";
                        }
                    }
                });
                string s = string.Join(" ", descriptions);
                if (string.IsNullOrWhiteSpace(s))
                {
                    return "Tuote puuttuu";
                }
                return s;
            }
            catch (Exception e)
            {
                Utils.Log(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Applies one color to the text views and leaves transportDate and the buttons unchanged.
        /// </summary>
        void SetTextColor(Color color)
        {
            gigTitle.SetTextColor(color);
            duration.SetTextColor(color);
            customer.SetTextColor(color);
            orderTitle.SetTextColor(color);
            order.SetTextColor(color);
            locations.SetTextColor(color);
            cargos.SetTextColor(color);
        }

        /// <summary>
        /// The button is disabled while the callback runs so a second tap cannot re-enter, and
        /// finally re-enables it even if the callback throws. New routes trigger the state change
        /// callback, unfinished routes open the route with the flag true, and other types do
        /// nothing.
        /// </summary>
        private void ActionButton_Click(object sender, EventArgs e)
        {
            try
            {
                actionButton.Enabled = false;
                if (routeListType == RouteListType.NewRoutes)
                {
                    stateChangeListener?.Invoke(LayoutPosition);

                }
                else if (routeListType == RouteListType.UnfinishedRoutes)
                {
                    showRouteListener?.Invoke(LayoutPosition, true);
                }
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
            finally
            {
                actionButton.Enabled = true;
            }
        }

        private void ShowButton_Click(object sender, EventArgs e)
        {
            showRouteListener?.Invoke(LayoutPosition, false);
        }


        /// <summary>
        /// A new popup is built from the menu resource on every long press, then items are hidden
        /// by list type. Of the five items looked up, new routes keep continue-current and start,
        /// and finished routes keep only continue-current. Unfinished routes keep continue-current,
        /// continue-unfinished and accept, and other list types hide nothing.
        /// </summary>
        private void ItemView_LongClick(object sender, View.LongClickEventArgs e)
        {
            var popup = new Android.Support.V7.Widget.PopupMenu(ItemView.Context, ItemView);
            popup.Inflate(Resource.Menu.route_button_menu);
            popup.MenuItemClick += PopUp_MenuItemClick;

            var continueCurrentMenuItem = popup.Menu.FindItem(Resource.Id.route_button_menu_continue_current);
            var continueUnfinishedMenuItem = popup.Menu.FindItem(Resource.Id.route_button_menu_continue_unfinished);
            var acceptRouteMenuItem = popup.Menu.FindItem(Resource.Id.route_button_menu_accept);
            var startRouteMenuItem = popup.Menu.FindItem(Resource.Id.route_button_menu_start);
            var cancelRouteMenuItem = popup.Menu.FindItem(Resource.Id.route_button_menu_cancel);

            switch (routeListType)
            {
                case RouteListType.NewRoutes:
                    acceptRouteMenuItem.SetVisible(false);
                    continueUnfinishedMenuItem.SetVisible(false);
                    cancelRouteMenuItem.SetVisible(false);
                    break;
                case RouteListType.FinishedRoutes:
                    acceptRouteMenuItem.SetVisible(false);
                    continueUnfinishedMenuItem.SetVisible(false);
                    startRouteMenuItem.SetVisible(false);
                    cancelRouteMenuItem.SetVisible(false);
                    break;
                case RouteListType.UnfinishedRoutes:
                    startRouteMenuItem.SetVisible(false);
                    cancelRouteMenuItem.SetVisible(false);
                    break;
            }
            popup.Show();
        }

        /// <summary>
        /// Accept and start both call stateChangeListener, so they differ only in which list type
        /// shows them.
        /// </summary>
        private void PopUp_MenuItemClick(object sender, Android.Support.V7.Widget.PopupMenu.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.route_button_menu_continue_current:
                    showRouteListener?.Invoke(LayoutPosition, false);
                    break;
                case Resource.Id.route_button_menu_continue_unfinished:
                    showRouteListener?.Invoke(LayoutPosition, true);
                    break;
                case Resource.Id.route_button_menu_accept:
                    stateChangeListener?.Invoke(LayoutPosition);
                    break;
                case Resource.Id.route_button_menu_start:
                    stateChangeListener?.Invoke(LayoutPosition);
                    break;
                case Resource.Id.route_button_menu_cancel:
                    cancelListener?.Invoke(LayoutPosition);
                    break;

            }
        }
    }
}
