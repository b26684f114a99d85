/*
 * Shows one category of routes (new, unfinished, finished or all) as cards in a RecyclerView, with
 * one card selected and expanded to list its visits. Routes come from R2MSApp's in-memory copy,
 * sorted by RouteSortManager, and are reloaded when the routes-changed notification handler calls
 * RoutesChanged, which also refreshes the category counts shown by MainActivity. Taps in the view
 * holders come back as position callbacks that either move the selection or raise ShowRoute,
 * ShowVisit, ShowVisitInfo or OnAddLocation for the hosting screen. While Refreshing is true,
 * selection, state-change and visit taps are ignored.
 */
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Android.Views.View;
using static VallaNix.R2MSApp;

namespace VallaNix
{
    class RouteListAdapterRD : RecyclerView.Adapter, IRouteListAdapter, ISubscriber
    {
        public event EventHandler<RouteActionEventArgs> OnAddLocation;

        /// <summary>
        /// View types chosen by GetItemViewType: a route with any open order gets the open-order
        /// card, every other route the normal route card.
        /// </summary>
        private const int ViewTypeNormalRoute = 0;
        private const int ViewTypeOpenOrder = 1;

        public static RealmConfiguration Config { get; set; }

        public event EventHandler<ShowRouteEventArgs> ShowRoute;
        public event EventHandler<ShowVisitEventArgs> ShowVisit;
        public event EventHandler<ShowVisitEventArgs> ShowVisitInfo;

        private Android.App.Activity context;
        private IDisposable mSubscription;
        private RealmRoute selectedRoute = null;
        private RecyclerView recyclerView;
        private RouteListType routeListType;
        /// <summary>
        /// Assigned by Load and read through Routes.
        /// </summary>
        public IEnumerable<RealmRoute> routes;
        private bool refreshing = false;
        /// <summary>
        /// Setting it redraws the whole list; while it is true, the selection, state-change and
        /// visit callbacks return early.
        /// </summary>
        public bool Refreshing
        {
            get { return refreshing; }
            set
            {
                refreshing = value;
                NotifyDataSetChanged();
            }
        }

        public RealmRoute Selected
        {
            // Falls back to the first route when nothing is selected yet and stores it, so later
            // reads return that same route.
            get
            {
                if (selectedRoute == null && Routes.Count() > 0)
                    selectedRoute = Routes.ElementAt<RealmRoute>(0);

                return selectedRoute;
            }
            // Stores a clone made by ObjectMapper rather than the passed route. The swap runs on
            // the UI thread, and rows are redrawn only when the position actually changes, the old
            // row only if it is still inside the list.
            set
            {
                long? oldRouteId = value.Id;
                RealmRoute clonedroute = ObjectMapper.RouteToCloneRoute(value);

                MainActivity.Current.RunOnUiThread(() =>
                {
                    int oldPos = SelectedPosition;
                    selectedRoute = clonedroute;
                    int newPos = SelectedPosition;

                    if (newPos != oldPos)
                    {
                        if (oldPos < Routes.Count())
                            NotifyItemChanged(oldPos);
                        NotifyItemChanged(newPos);
                    }
                });
            }
        }

        /// <summary>
        /// Finds the selection by Id, since the stored selection may be a clone. It yields 0 when
        /// nothing is selected or the Id is no longer in the list, so row 0 is then drawn as
        /// selected. The setter picks the route at that index, or clears the selection when the
        /// index is past the end.
        /// </summary>
        public int SelectedPosition
        {
            get
            {
                if (selectedRoute == null) return 0;

                var selectedIndex = Routes
                    .Select((g, i) => new { Route = g, Index = i })
                    .FirstOrDefault(x => x.Route.Id == selectedRoute.Id)?.Index;

                return (selectedIndex == null) ? 0 : selectedIndex.Value;
            }
            set
            {
                selectedRoute = (Routes != null && Routes.Count() > value) ? Routes.ElementAt<RealmRoute>(value) : null;
            }
        }

        public override int ItemCount
        {
            get { return Routes.Count(); }
        }

        public IEnumerable<RealmRoute> Routes
        {
            get {
                return routes;
            }
        }

        /// <summary>
        /// Finished routes need both a start and a finish time; unfinished and new routes exclude
        /// cancelled ones and need a start time without a finish, or neither time. All-routes and
        /// any other type keep every route, cancelled ones included.
        /// </summary>
        private IEnumerable<RealmRoute> GetRoutesCollection(Realm realmInst)
        {
            IQueryable<RealmRoute> allRoutes = realmInst.All<RealmRoute>();

            IEnumerable<RealmRoute> filteredRoutes = allRoutes;

            switch (routeListType)
            {
                case RouteListType.AllRoutes:
                    filteredRoutes = filteredRoutes;
                    break;
                case RouteListType.FinishedRoutes:
                    filteredRoutes = filteredRoutes.Where(r => r.StartedDT != null && r.FinishedDT != null);
                    break;
                case RouteListType.UnfinishedRoutes:
                    filteredRoutes = filteredRoutes
                        .Where(r => !r.Cancel.GetValueOrDefault() && r.StartedDT != null && r.FinishedDT == null);
                    break;
                case RouteListType.NewRoutes:
                    filteredRoutes = filteredRoutes
                         .Where(r => !r.Cancel.GetValueOrDefault() && r.StartedDT == null && r.FinishedDT == null);
                    break;
                default:
                    filteredRoutes = filteredRoutes;
                    break;
            }
            return filteredRoutes;
        }

        /// <summary>
        /// Does nothing for a null id or one not in the current list; otherwise selects through
        /// Selected, which clones and redraws.
        /// </summary>
        public void SetSelectedRouteByRouteID(long? routeID)
        {
            if (!routeID.HasValue)return;

            if (Routes.Count() > 0)
            {
                RealmRoute route = Routes.FirstOrDefault(r => r.Id == routeID);
                if (route != null)
                    Selected = route;
            }
        }

        /// <summary>
        /// The subscription made here is removed in Dispose.
        /// </summary>
        public RouteListAdapterRD(Android.App.Activity context, RouteListType routeListType)
        {
            this.routeListType = routeListType;
            this.context = context;
            RoutesChangedHandler.GetNotificationHandler().Subscribe(this);
            UpdateCounts();
        }

        /// <summary>
        /// Counts are computed on a thread-pool thread and handed to MainActivity in new,
        /// unfinished, finished order.
        /// </summary>
        public static void UpdateCounts()
        {
            Task.Run(() =>
            {
                int finishedRouteCount = R2MSApp.GetRoutesInMemory(RouteListType.FinishedRoutes, false).Count();
                int unfinishedRouteCount = R2MSApp.GetRoutesInMemory(RouteListType.UnfinishedRoutes, false).Count();
                int newRouteCount = R2MSApp.GetRoutesInMemory(RouteListType.NewRoutes, false).Count();
                ((MainActivity)MainActivity.Current).UpdateRouteCounts(newRouteCount, unfinishedRouteCount, finishedRouteCount);
            });
        }

        private void EventDispatcher_OnRouteStateChanged(object sender, RouteStateChangedEventInfo e)
        {
        }

        private void EventDispatcher_RouteListUpdated(object sender, RouteListUpdatedFromDatabaseEventInfo e)
        {
        }

        /// <summary>
        /// Replaces the list on the UI thread and re-points the selection at the route with the
        /// same Id in the new list, or null if it is gone, before redrawing. A failure while
        /// loading or sorting is logged and leaves the previous list in place.
        /// </summary>
        public void Load()
        {
            context.RunOnUiThread(() =>
            {
                try
                {
                    routes = VallaNix.CommonManagers.RouteSortManager.GetManager().Sort(R2MSApp.GetRoutesInMemory(routeListType, false));
                    if (selectedRoute != null)
                        selectedRoute = routes.FirstOrDefault(r => r.Id == selectedRoute.Id);
                    NotifyDataSetChanged();
                }
                catch (Exception exc)
                {
                    Utils.Log(NLog.Level.ERROR, "Error loading Route list" + exc.Message + exc.StackTrace);
                }
            });
        }

        public void OnRoutesUpdated(Action afterAct)
        {
            Task.Run(() =>
            {
                Load();
                afterAct();
            });
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Position indexes Routes directly, so the list must match what the RecyclerView was
            // last told about.
            RealmRoute route = Routes.ElementAt<RealmRoute>(position);

            if (holder is RouteViewHolder routeViewHolder)
            {
                BindNormalRoute(routeViewHolder, position, route);
            }
            else if (holder is OpenOrderGigItemViewHolder openOrderGigItemViewHolder)
            {
                openOrderGigItemViewHolder.Bind(route, position == SelectedPosition, routeListType);
            }
        }

        private void BindNormalRoute(RouteViewHolder routeViewHolder, int position, RealmRoute route)
        {
            string title = route.RouteName;

            routeViewHolder.CargoName.Text = title;

            // The card's time span runs from the earliest planned arrival to the latest planned
            // departure across its visits, for example "5.3. 8:00 - 5.3. 16:30", and is set only
            // when both exist.
            DateTime? earliestDepartureTime = route.Visits.Where(v => v.PlannedArrivalDT != null).Min(v => v.PlannedArrival);
            DateTime? latestDepartureTime = route.Visits.Where(v => v.PlannedDepartureDT != null).Max(v => v.PlannedDeparture);

            if (earliestDepartureTime.HasValue && latestDepartureTime.HasValue)
            {
                routeViewHolder.Duration.Text = string.Format("{0:d.M. H:mm} - {1:d.M. H:mm}", earliestDepartureTime, latestDepartureTime);
            }

            // The selected card is highlighted and expanded with its visits; every other card gets
            // list colors and an empty, hidden visit list.
            if (position == SelectedPosition)
            {
                routeViewHolder.Card.SetCardBackgroundColor(context.GetColor(Resource.Color.color_primary));
                routeViewHolder.Title.SetTextColor(Color.White);
                routeViewHolder.CargoName.SetTextColor(Color.White);
                routeViewHolder.Duration.SetTextColor(Color.White);
                routeViewHolder.LockReason.SetTextColor(Color.White);
                routeViewHolder.AddVisitButton.Visibility = ViewStates.Gone;
                // A route with no orders gives null here, which is not equal to false, so visits
                // are assigned only when the first order exists and is closed.
                if (route.Orders.FirstOrDefault()?.Open == false)
                {
                    routeViewHolder.VisitsAdapter.Visits = route.Visits;
                }
                routeViewHolder.VisitsAdapter.ShowVisits = true;
                // The visits adapter reads its rows from the route that RouteId loads, so it is
                // set after ShowVisits: setting it reloads the route and redraws.
                routeViewHolder.VisitsAdapter.RouteId = route.Id;
            }
            else
            {
                Color lightGrayColor = new Color(ContextCompat.GetColor(context, Android.Resource.Color.BackgroundLight));
                routeViewHolder.Card.SetCardBackgroundColor(context.GetColor(Resource.Color.listBackground));
                routeViewHolder.AddVisitButton.Visibility = ViewStates.Gone;
                routeViewHolder.Title.SetTextColor(lightGrayColor);
                routeViewHolder.CargoName.SetTextColor(lightGrayColor);
                routeViewHolder.Duration.SetTextColor(lightGrayColor);
                routeViewHolder.LockReason.SetTextColor(lightGrayColor);
                routeViewHolder.VisitsAdapter.Visits = new RealmVisit[0];
                routeViewHolder.VisitsAdapter.ShowVisits = false;
            }
            // Finished lists never show the state button; new lists offer start; other lists offer
            // finish only for routes in the Ready state.
            if (routeListType == RouteListType.FinishedRoutes)
            {
                routeViewHolder.ChangeStateButton.Visibility = ViewStates.Invisible;
            }
            else if (routeListType == RouteListType.NewRoutes)
            {
                routeViewHolder.ChangeStateButton.Visibility = ViewStates.Visible;
                routeViewHolder.ChangeStateButton.SetText(Resource.String.start_route);
            }
            else
            {
                if (route.State == EventState.Ready)
                {
                    routeViewHolder.ChangeStateButton.Visibility = ViewStates.Visible;
                    routeViewHolder.ChangeStateButton.SetText(Resource.String.finish_route);
                }
                else
                {
                    routeViewHolder.ChangeStateButton.Visibility = ViewStates.Invisible;
                }
            }

            routeViewHolder.LockReason.Visibility = ViewStates.Gone;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Layout and holder type follow GetItemViewType; any other view type throws.
            if (viewType == ViewTypeNormalRoute)
            {
                View view = LayoutInflater
                    .From(parent.Context)
                    .Inflate(Resource.Layout.RouteListEntry, parent, false);
                return new RouteViewHolder(view, OnSelect, HandleAddLocation, OnStateChange,OnShowVisit, OnShowVisitInfo, OnVisitChange, OnShowPopup, OnAddOrder, context);
            }
            else if (viewType == ViewTypeOpenOrder)
            {
                View view = LayoutInflater
                    .From(parent.Context)
                    .Inflate(Resource.Layout.OpenOrderGigEntry, parent, false);
                return new OpenOrderGigItemViewHolder(view, OnShowRoute, OnStateChange, OnCancel, context);
            }
            else
            {
                throw new Exception($"Unknown ViewType: {viewType}");
            }
        }

        private void OnCancel(int position)
        {
            var route = Routes.ElementAt(position);
            R2MSApp.CancelRoute(route);
        }

        private void OnAddOrder(int obj)
        {
        }

        public override int GetItemViewType(int position)
        {
            RealmRoute route = Routes.ElementAt(position);

            // Example: a route with one order whose Open is true gets the open-order card; a route
            // with a null Orders list gets the normal card.
            if (route.Orders != null && route.Orders.Any(o => o.Open == true))
            {
                return ViewTypeOpenOrder;
            }
            else
            {
                return ViewTypeNormalRoute;
            }
        }

        private void OnVisitChange(int position)
        {
            if (Refreshing) return;
            NotifyItemChanged(position);
        }

        private void OnShowVisit(RealmVisit visit)
        {
            if (Refreshing) return;

            ShowVisit?.Invoke(this, new ShowVisitEventArgs(visit));
        }

        private void OnShowVisitInfo(RealmVisit visit)
        {
            if (Refreshing) return;

            ShowVisitInfo?.Invoke(this, new ShowVisitEventArgs(visit));
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            this.recyclerView = recyclerView;

            // When the list holds no routes on attach, R2MSApp's route cache is refreshed from the
            // database and then loaded.
            if (Routes.Count()==0)
            { 
                R2MSApp.UpdateRoutesCacheFromDatase();
                Load();
            }
                
        }

        /// <summary>
        /// Tapping the card that is already selected opens a fresh memory clone of that route
        /// through ShowRoute; tapping another card moves the selection. The previously selected row
        /// is redrawn first, then the tapped one.
        /// </summary>
        private void OnSelect(int position)
        {
            if (Refreshing)return;

            NotifyItemChanged(SelectedPosition);

            if (SelectedPosition == position)
            {
                RealmRoute route = Routes.ElementAt(position);
                RealmRoute cloneWork = DatabaseManager.GetDatabaseManager().GetRouteAsMemoryClone(route.Id.Value);
                ShowRoute?.Invoke(this, new ShowRouteEventArgs(cloneWork, false));
            }
            else
            {
                SelectedPosition = position;
            }
            NotifyItemChanged(position);
        }

        private void HandleAddLocation(int position)
        {
            RealmRoute route = Routes.ElementAt(position);
            OnAddLocation?.Invoke(this, new RouteActionEventArgs(route));
        }

        /// <summary>
        /// Acts only on routes that are not cancelled and are not both started and finished; errors
        /// are logged.
        /// </summary>
        private void OnStateChange(int position)
        {
            if (Refreshing) return;

            try
            {
                RealmRoute route = Routes.ElementAt(position);
                if (!route.Cancel.GetValueOrDefault())
                {
                    if (route.StartedDT == null || route.FinishedDT == null)
                    {
                        ChangeRouteState(route.Id);
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.Log(NLog.Level.ERROR, "Change Route state " + exc.Message + exc.StackTrace);
            }
        }

        /// <summary>
        /// Raises ShowRoute with the list's own route rather than a clone as OnSelect does;
        /// startWork comes from the open-order holder.
        /// </summary>
        private void OnShowRoute(int position, bool startWork)
        {
            RealmRoute route = Routes.ElementAt(position);
            ShowRoute.Invoke(this, new ShowRouteEventArgs(route, startWork));
        }

        private void OnShowPopup(object sender, int position)
        {
        }

        /// <summary>
        /// Removes the subscription made in the constructor, so the notification handler stops
        /// calling RoutesChanged.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            RoutesChangedHandler.GetNotificationHandler().UnSubscribe(this);
        }

        public void Log(NLog.Level level, string message, params object[] args)
        {
            Utils.Log(level, message, args);
        }

        /// <summary>
        /// Reloads routes on a thread-pool thread, then redraws only if the RecyclerView is still
        /// attached to a window, and refreshes the counts. Load and the callback both post to the
        /// UI thread from the same background thread, so the redraw is queued after the reload.
        /// Errors during the redraw are logged and rethrown.
        /// </summary>
        void ISubscriber.RoutesChanged()
        {
            OnRoutesUpdated(() =>
            {
                context.RunOnUiThread(() =>
                {
                    try
                    {
                        if (recyclerView?.IsAttachedToWindow ?? false)
                        {
                            NotifyDataSetChanged();
                        }
                    }
                    catch (Exception e)
                    {
                        Utils.Log(e);
                        throw;
                    }
                });
                UpdateCounts();
            });
        }
    }
}
