/*
 * Shows the visits of one route inside a route row and turns taps on a visit into state changes or
 * requests to open it. Setting RouteId loads a copy of the route from the database and refreshes
 * the list, and the visits are then read from that copy. ShowVisits decides whether any rows are
 * shown at all. After a visit action, the route is loaded again and the parent is told through
 * visitChangeListener.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using VallaNix;
using VallaNix.Configuration;
using Realms;
using System.Collections.Generic;
using Autofac;

namespace VallaNix
{
    internal class RouteListVisitsAdapterC : RecyclerView.Adapter, IRouteListVisitsAdapter
    {
        public bool ShowVisits { get; set; }

        Context context;
        public RealmConfiguration Config { get; set; }
        public bool MinimizeFinishedLocations { get; set; }
        IList<RealmVisit> visits = new RealmVisit[] { };

        System.Action<RealmVisit> showVisitHandler;
        System.Action<RealmVisit> showVisitInfoHandler;
        System.Action visitChangeListener;

        /// <summary>
        /// Always reads Route.Visits, so RouteId must have been set before anything is bound.
        /// Assigned values are ignored.
        /// </summary>
        public IList<RealmVisit> Visits
        {
            get
            {
                return Route.Visits; 
            }
            set
            {

            }
        }

        public long? routeId;
        public long? RouteId
        {
            get => routeId;
            // Needs a non-null value, since it is dereferenced to load the route. Each assignment
            // reloads from the database and redraws every row.
            set
            {
                routeId = value;
                Route = DatabaseManager.GetDatabaseManager().GetRouteAsMemoryClone(RouteId.Value);
                NotifyDataSetChanged();
            }
        }
        public RealmRoute Route { get; set; }

        /// <summary>
        /// A collapsed list reports no rows, even when the route has visits.
        /// </summary>
        public override int ItemCount => ShowVisits ? Visits.Count : 0;

        public RouteListVisitsAdapterC(Context context, System.Action<RealmVisit> showVisitListener, System.Action<RealmVisit> showVisitInfoListener, System.Action visitChangeListener)
        {

            this.context = context;
            this.showVisitHandler = showVisitListener;
            this.showVisitInfoHandler = showVisitInfoListener;
            this.visitChangeListener = visitChangeListener;
        }


        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            
            // The static event is unsubscribed again in OnDetachedFromRecyclerView, so the event
            // does not keep the adapter referenced once it is detached.
            EventDispatcher.OnVisitStateChanged += EventDispatcher_OnVisitStateChanged;
        }

        

        private void EventDispatcher_OnVisitStateChanged(object sender, VisitStateChangedEventInfo e)
        {
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            base.OnDetachedFromRecyclerView(recyclerView);
            
            EventDispatcher.OnVisitStateChanged -= EventDispatcher_OnVisitStateChanged;
            
        }


        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            IRouteListVisitViewHolder visitHolder = holder as IRouteListVisitViewHolder;
            var visit = Visits[position];
            visitHolder.Bind(visit);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View v = LayoutInflater.From(parent.Context).Inflate(ContainerConfig.VisitItemId, parent, false);

            System.Action<int,long?> action = new System.Action<int, long?>(OnVisitAction);
            System.Action<long?> showLocation = new System.Action<long?>(OnShowLocation);
            System.Action<int> showVisitInfo = new System.Action<int>(OnShowVisitInfo);

            // The view holder type comes from the dependency container. The parameter names must
            // match the constructor parameter names of the registered holder type.
            return Container.Scope.Resolve<IRouteListVisitViewHolder>(new NamedParameter("view", v),
                new NamedParameter("actionListener", action), new NamedParameter("showListener", showLocation),
                new NamedParameter("infoButtonListener", showVisitInfo)) as RecyclerView.ViewHolder;


        }

        /// <summary>
        /// The step taken depends on the visit's current state. Not arrived: the state is changed,
        /// and the visit is opened only if it is now Started. Arrived: the state is changed and the
        /// visit is always opened. Started, departed or route not active: the visit is opened
        /// without a state change. Not departed: the state is changed only. The handler receives
        /// the copy fetched before the change.
        /// </summary>
        async void OnVisitAction(int position,long? visitId)
        {
            var visit = DatabaseManager.GetDatabaseManager().GetVisitAsMemoryClone(visitId.Value, RouteId.Value);

            VisitState state = visit.VisitState;

            VisitState newState = VisitState.None;
            switch (state)
            {
                case VisitState.NotArrived:
                    newState = await R2MSApp.ChangeVisitStateAsync(visit.Id, visit.Route.Id, visit);

                    if (newState == VisitState.Started)
                    {
                        if (showVisitHandler != null)
                        {
                            showVisitHandler(visit);
                        }
                    }
                    break;
                case VisitState.Arrived:

                    newState = await R2MSApp.ChangeVisitStateAsync(visit.Id, visit.Route.Id, visit);
                    if (showVisitHandler != null)
                    {
                        showVisitHandler(visit);
                    }
                    break;
                case VisitState.Started:
                case VisitState.Departed:
                case VisitState.RouteNotActive:

                    if (showVisitHandler != null)
                    {
                        showVisitHandler(visit);
                    }
                    break;
                case VisitState.NotDeparted:
                    newState = await R2MSApp.ChangeVisitStateAsync(visit.Id, visit.Route.Id, visit);
                    break;


            }

            // The route is reloaded in every case, including states with no matching case, so that
            // the redrawn row shows the stored state.
            Route = DatabaseManager.GetDatabaseManager().GetRouteAsMemoryClone(RouteId.Value);
            NotifyItemChanged(position);

            if (visitChangeListener != null)
            {
                visitChangeListener();
            }

        }

        private void OnShowLocation(long? visitId)
        {
            var visit = DatabaseManager.GetDatabaseManager().GetVisitAsMemoryClone(visitId.Value, RouteId.Value);
            if (showVisitHandler != null)
            {
                showVisitHandler(visit);
            }
        }

        private void OnShowVisitInfo(int position)
        {
            // The visit is found by row position and then fetched again by Id, so the info handler
            // gets a fresh copy.
            var visit = Visits[position];
            var x = DatabaseManager.GetDatabaseManager().GetVisitAsMemoryClone(visit.Id.Value, RouteId.Value);

            if (showVisitInfoHandler != null)
            {
                showVisitInfoHandler(x);
            }
        }

    }
}
