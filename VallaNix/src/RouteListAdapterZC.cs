/*
 * Shows the database's routes in a RecyclerView, filtered by the list type given to the
 * constructor, and lets the user select, open and change the state of a route. The Routes property
 * queries a fresh Realm instance on every access, so ItemCount, binding and every click handler
 * see the current database contents. A Realm subscription set up in the constructor rebinds the
 * whole list and recounts routes on each change. Selection is held as a route copy and matched
 * back to a row by Id. Row and nested visit-list events are passed on through the public events.
 */
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using VallaNix;
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;
using Android.App;
using static VallaNix.R2MSApp;
using VallaNix.Configuration;
using Color = Android.Graphics.Color;
using Autofac;
using VallaNix.NLog;
using System.Threading.Tasks;

namespace VallaNix
{
    /// <summary>
    /// Each row is either a plain route card or an open-order card, chosen per position by
    /// GetItemViewType.
    /// </summary>
    internal class RouteListAdapterZC : RecyclerView.Adapter, IRouteListAdapter
    {
        const int ViewTypeNormalRoute = 0;
        const int ViewTypeOpenOrder = 1;

        public static RealmConfiguration Config { get; set; }
        
        /// <summary>
        /// While true, the selection, state-change and visit handlers return without acting.
        /// </summary>
        public bool Refreshing { get; set; }

        Activity context;
        IDisposable mSubscription;
        RealmRoute selectedRoute;
        RecyclerView recyclerView;

        RouteListType routeListType;

        public event EventHandler<RouteActionEventArgs> OnAddLocation;
        public event EventHandler<ShowRouteEventArgs> ShowRoute;
        public event EventHandler<ShowVisitEventArgs> ShowVisit;
        public event EventHandler<ShowVisitEventArgs> ShowVisitInfo;

        /// <summary>
        /// The getter falls back to the first route when nothing is selected yet, and is null only
        /// for an empty list.
        /// </summary>
        public RealmRoute Selected
        {
            get
            {
                if (selectedRoute == null && Routes.Count() > 0)
                {
                    selectedRoute = Routes.ElementAt(0);
                }
                return selectedRoute;
            }
            set
            {
                // The value from RouteToCloneRoute is taken on the calling thread, before the work
                // is posted to the UI thread. Old and new positions are both worked out through
                // SelectedPosition, so only rows that actually changed are redrawn.
                var id = value.Id; var clonedroute = value.RouteToCloneRoute(); MainActivity.Current.RunOnUiThread(() =>
                {
                    var oldSelected = SelectedPosition;
                    selectedRoute = clonedroute;
                    var newSelected = SelectedPosition;
                    if (newSelected != oldSelected)
                    {
                        // The list may have shrunk since the old row was selected, so it is
                        // redrawn only while its index still exists.
                        if (oldSelected < Routes.Count())
                        {
                            NotifyItemChanged(oldSelected);
                        }
                        NotifyItemChanged(newSelected);
                    }

                });
            }
        }
        /// <summary>
        /// Matches the selected route to a row by Id, so a copy of a route finds its row. For
        /// example, with routes whose ids are 5 and 9, a selected route with id 9 gives 1, while id
        /// 12 is not found and gives 0, the same as having no selection.
        /// </summary>
        public int SelectedPosition
        {
            get
            {
                if (selectedRoute == null)
                {
                    return 0;
                }
                var pos = Routes.Select((g, i) => new { Route = g, Index = i })
                                                    .FirstOrDefault(x => x.Route.Id == selectedRoute.Id)?.Index;
                return pos != null ? (int)pos : 0;
            }
            set
            {
                // An index past the end clears the selection.
                selectedRoute = Routes != null && Routes.Count() > value ? Routes.ElementAt(value) : null;
            }
        }



        public override int ItemCount => Routes.Count();

        public IEnumerable<RealmRoute> Routes
        {
            get
            {
                var realmInst = Realm.GetInstance(Config);
                return GetRoutesCollection(realmInst);
            }
        }

        /// <summary>
        /// Cancel is compared with != true, so a null Cancel counts as not cancelled. Finished
        /// routes are those with both start and finish times, whether or not they were cancelled.
        /// </summary>
        private IEnumerable<RealmRoute> GetRoutesCollection(Realm realmInst)
        {
            IEnumerable<RealmRoute> routesCollection = realmInst.All<RealmRoute>();

            return routeListType switch
            {
                RouteListType.AllRoutes => routesCollection,
                RouteListType.FinishedRoutes => routesCollection.Where(r => r.StartedDT != null && r.FinishedDT != null),
                RouteListType.UnfinishedRoutes => routesCollection.Where(r => r.Cancel != true && r.StartedDT != null && r.FinishedDT == null),
                RouteListType.NewRoutes => routesCollection.Where(r => r.Cancel != true && r.StartedDT == null && r.FinishedDT == null),
                _ => routesCollection,
            };


        }

        public void SetSelectedRouteByRouteID(long? routeID)
        {
            if (routeID == null)
            {
                return;
            }
            // A route id that is not in the list leaves the selection unchanged.
            if (Routes.Count() > 0)
            {
                var route = Routes.FirstOrDefault(r => r.Id == routeID);
                if (route != null)
                {
                    Selected = route;
                }
            }
        }

        public RouteListAdapterZC(Activity context, RouteListType routeListType)
        {
            this.routeListType = routeListType;
            Config = DatabaseManager.GetDatabaseManager().RealmConfiguration;
            this.context = context;

            var realmInst = Realm.GetInstance(Config);

            // Realm's first callback carries null changes, so the null check skips it. Later
            // callbacks redraw every row rather than only the changed indices.
            mSubscription = realmInst.All<RealmRoute>().SubscribeForNotifications((x, changes, error) =>
            {
                try
                {
                    if (changes != null)
                    {
                        NotifyDataSetChanged();
                        UpdateCounts();                        
                    }
                }
                catch (Exception ex)
                {

                }

            });
            UpdateCounts();

        }

        /// <summary>
        /// Counts for the three tabs are made on a worker thread with its own Realm instance. They
        /// only take in routes with no driver, or with a driver that matches the current user
        /// ignoring case. The three filters use the same conditions as GetRoutesCollection.
        /// </summary>
        public static void UpdateCounts()
        {
           
            Task.Run(() =>
            {
                var realmInst = Realm.GetInstance(DatabaseManager.GetDatabaseManager().RealmConfiguration); 
                var allroutes = realmInst.All<RealmRoute>().ToList();
                var visroutes = allroutes.Where(r => (string.IsNullOrEmpty(r.DriverIdentification) || r.DriverIdentification.Equals(R2MSApp.User.UserIdentification,StringComparison.OrdinalIgnoreCase))).ToList();
                int nc = visroutes.Where(r => r.Cancel != true && r.StartedDT == null && r.FinishedDT == null).Count();            
                int uc = visroutes.Where(r => r.Cancel != true && r.StartedDT != null && r.FinishedDT == null).Count(); 
                int f = visroutes.Where(r => r.StartedDT != null && r.FinishedDT != null).Count();         
                ((MainActivity)MainActivity.Current).UpdateRouteCounts(nc, uc, f);              
            });
        }

        private void EventDispatcher_OnRouteStateChanged(object sender, RouteStateChangedEventInfo e)
        {
        }

        private void EventDispatcher_RouteListUpdated(object sender, RouteListUpdatedFromDatabaseEventInfo e)
        {
            Load();
        }

        public void Load()
        {

        }
        /// <summary>
        /// Fetches the route by position once more. This relies on GetItemViewType having chosen
        /// the holder type for the same route.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var route = Routes.ElementAt(position);

            if (holder is RouteViewHolder routeViewHolder)
            {
                BindNormalRoute(routeViewHolder, position, route);
            }
            else if (holder is OpenOrderGigItemViewHolder openOrderGigItemViewHolder)
            {
                openOrderGigItemViewHolder.Bind(route, position == SelectedPosition, routeListType,true);
            }
        }

        private void BindNormalRoute(RouteViewHolder routeViewHolder, int position, RealmRoute route)
        {           
            routeViewHolder.CargoName.Text = route.RouteName;

            // The shown span runs from the earliest planned arrival to the latest planned
            // departure, over visits that have those times set. For example, with arrivals at 8:05
            // and 10:00 and departures at 9:00 and 16:30 on the 3rd of July, the text is "3.7.
            // 8:05 - 3.7. 16:30".
            DateTime? start = route.Visits.Where(v => v.PlannedArrivalDT != null).Min(v => v.PlannedArrival);
            DateTime? end = route.Visits.Where(v => v.PlannedDepartureDT != null).Max(v => v.PlannedDeparture);

            if (start != null && end != null)
            {
                routeViewHolder.Duration.Text = string.Format("{0:d.M. H:mm} - {1:d.M. H:mm}", start, end);
            }
           
            // The selected row is drawn dark and expands its nested visit list. Other rows are
            // drawn light with the list collapsed.
            if (position == SelectedPosition)
            {
                routeViewHolder.Card.SetCardBackgroundColor(context.GetColor(Resource.Color.cardview_dark_background));
                routeViewHolder.Title.SetTextColor(Color.White);
                routeViewHolder.CargoName.SetTextColor(Color.White);
                routeViewHolder.Duration.SetTextColor(Color.White);
                routeViewHolder.LockReason.SetTextColor(Color.White);
                routeViewHolder.AddVisitButton.Visibility = Android.Views.ViewStates.Gone;

                if (route.Orders.FirstOrDefault()?.Open == false)
                {

                    routeViewHolder.VisitsAdapter.RouteId = route.Id;

                }
                
                // Setting RouteId makes the nested adapter load a copy of the route and refresh
                // itself, so ShowVisits has to be set before it.
                routeViewHolder.VisitsAdapter.ShowVisits = true;
                routeViewHolder.VisitsAdapter.RouteId = route.Id;
                
            }

            else
            {
                // Text colour for rows that are not selected comes from the platform's primary
                // light text colour.
                Color c = new Color(Android.Support.V4.Content.ContextCompat.GetColor(context, Android.Resource.Color.PrimaryTextLight));


                routeViewHolder.Card.SetCardBackgroundColor(context.GetColor(Resource.Color.cardview_light_background));
                routeViewHolder.AddVisitButton.Visibility = Android.Views.ViewStates.Gone;
                routeViewHolder.Title.SetTextColor(c);
                routeViewHolder.CargoName.SetTextColor(c);
                routeViewHolder.Duration.SetTextColor(c);
                routeViewHolder.LockReason.SetTextColor(c);

                routeViewHolder.VisitsAdapter.ShowVisits = false;
                routeViewHolder.VisitsAdapter.RouteId = route.Id;
            }

            // The Finished list never shows the state button, and the New list always offers
            // start. Other lists offer continue only when the route is Ready.
            if (routeListType == RouteListType.FinishedRoutes)
            {
                routeViewHolder.ChangeStateButton.Visibility = Android.Views.ViewStates.Invisible;
            }
            else if (routeListType == RouteListType.NewRoutes)
            {
                routeViewHolder.ChangeStateButton.Visibility = Android.Views.ViewStates.Visible;
                routeViewHolder.ChangeStateButton.SetText(Resource.String.label_route_start);
            }

            else
            {
                if (route.State == EventState.Ready)
                {
                    routeViewHolder.ChangeStateButton.Visibility = Android.Views.ViewStates.Visible;
                    routeViewHolder.ChangeStateButton.SetText(Resource.String.label_route_continue);
                }

                else
                {
                    routeViewHolder.ChangeStateButton.Visibility = Android.Views.ViewStates.Invisible;

                }
            }
            routeViewHolder.LockReason.Visibility = Android.Views.ViewStates.Gone;
        }


        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {


            if (viewType == ViewTypeNormalRoute)
            {
                View v = LayoutInflater.From(parent.Context)
                    .Inflate(Resource.Layout.route_item_list_d2rs, parent, false);


                // The holder receives this adapter's handlers, so taps inside a row come back here
                // with the row's position.
                return new RouteViewHolder(v, OnSelect, HandleAddLocation, OnStateChange, OnShowVisit, OnShowVisitInfo, OnVisitChange, OnShowPopup, OnAddOrder, context);

            }
            else if (viewType == ViewTypeOpenOrder)
            {
                View v = LayoutInflater.From(parent.Context)
                    .Inflate(Resource.Layout.openordergigitem_d2rs, parent, false);

                return new OpenOrderGigItemViewHolder(v, OnShowRoute, OnStateChange, OnCancel, context);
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

        void OnAddOrder(int obj)
        {
        }

        public override int GetItemViewType(int position)
        {
            var route = Routes.ElementAt(position);

            // A route with at least one open order uses the open-order layout. A null Orders
            // collection yields a normal route row.
            if (route.Orders?.Any(o => o.Open == true) == true)
            {
                return ViewTypeOpenOrder;
            }

            return ViewTypeNormalRoute;
        }

        private void OnVisitChange(int position)
        {
            if (Refreshing)
                return;

            this.NotifyItemChanged(position);
        }
        private void OnShowVisit(RealmVisit visit)
        {
            if (Refreshing)
                return;

            ShowVisit?.Invoke(this, new ShowVisitEventArgs(visit));
        }
        private void OnShowVisitInfo(RealmVisit visit)
        {
            if (Refreshing)
                return;

            ShowVisitInfo?.Invoke(this, new ShowVisitEventArgs(visit));
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            this.recyclerView = recyclerView;
        }
        /// <summary>
        /// Tapping a row that is not selected only selects it. Tapping the selected row again
        /// raises ShowRoute with a route copy loaded from the database. The old selected row is
        /// marked changed first, so that its highlight is removed.
        /// </summary>
        private void OnSelect(int position)
        {
            if (Refreshing)
            {
                return;
            }

            NotifyItemChanged(SelectedPosition);
            
            if (this.SelectedPosition == position)
            {
                var route = Routes.ElementAt(position);
                var routeWithCounts = DatabaseManager.GetDatabaseManager().GetRouteAsMemoryClone(route.Id.Value); 
                ShowRoute?.Invoke(this, new ShowRouteEventArgs(routeWithCounts, false));
            }
            else
            {
                // Goes through the SelectedPosition setter, which stores the live route at that
                // index rather than a copy.
                this.SelectedPosition = position;
            }

           
            this.NotifyItemChanged(position);
        }

        private void HandleAddLocation(int position)
        {
            var route = Routes.ElementAt(position);

            OnAddLocation?.Invoke(this, new RouteActionEventArgs(route));
        }

        void OnStateChange(int position)
        {
            if (Refreshing)
                return;

            try
            {
                RealmRoute route = Routes.ElementAt(position);

                // Only routes that are not cancelled and not both started and finished are passed
                // on for a state change. Errors are logged, not thrown.
                if (route.Cancel != true)
                {
                    if (route.StartedDT == null || route.FinishedDT == null)
                    {
                        R2MSApp.ChangeRouteState(route.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(Level.ERROR, "Change Route state " + ex.Message + ex.StackTrace);
            }

        }

        private void OnShowRoute(int position, bool startWork)
        {
            var route = Routes.ElementAt(position);
            // Passes the live route from the query, unlike OnSelect, which passes a copy.
            ShowRoute.Invoke(this, new ShowRouteEventArgs(route, startWork));
        }

        void OnShowPopup(object sender, int position)
        {

        }

        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);
            // Ends the Realm subscription so that change callbacks stop reaching this adapter.
            mSubscription.Dispose();

        }

        public void Log(Level level, string message, params object[] args)
        {
            Utils.Log(level, message, args);
        }
    }
}
