/*
 * Holds the views of one route card in a RecyclerView and wires its clicks to the owner's
 * callbacks, each given the card's current LayoutPosition. The nested visit list gets an adapter
 * resolved from the Autofac container with named parameters, so those names have to match the
 * resolved adapter's constructor. The visit-change callback is wrapped so it also carries this
 * card's position.
 */
namespace VallaNix
{
    using Android.Views;
    using Android.Widget;
    using Android.Content;
    using Android.OS;
    using System;
    using Android.Support.V7.Widget;
    using Autofac;

    internal class RouteViewHolder : RecyclerView.ViewHolder
    {
        public CardView Card { get; private set; }
        public TextView Title { get; private set; }
        public TextView CargoName { get; private set; }
        public TextView RouteType { get; private set; }
        public TextView Duration { get; private set; }
        public TextView LockReason { get; private set; }
        public RecyclerView Visits { get; private set; }
        public Button ChangeStateButton { get; private set; }
        public Button AddVisitButton { get; private set; }
        public Button AddOrderButton { get; private set; }

        /// <summary>
        /// Casts the nested list's adapter back to the interface. It yields null if the adapter set
        /// there does not implement it.
        /// </summary>
        public IRouteListVisitsAdapter VisitsAdapter => this.Visits.GetAdapter() as IRouteListVisitsAdapter;

        public RouteViewHolder(View itemView, Action<int> selectListener, Action<int> addVisitListener, Action<int> stateChangeListener, Action<RealmVisit> showVisitListener, Action<RealmVisit> showVisitInfoListener, Action<int> visitChangeListener, Action<object, int> longClickListener, Action<int> addOrderListener, Context context) : base(itemView)
        {
            this.Title = itemView.FindViewById<TextView>(Resource.Id.title);
            this.Card = itemView.FindViewById<CardView>(Resource.Id.card);
            this.CargoName = itemView.FindViewById<TextView>(Resource.Id.cargo_name);
            this.Duration = itemView.FindViewById<TextView>(Resource.Id.route_duration);
            this.LockReason = itemView.FindViewById<TextView>(Resource.Id.route_lock_reason);
            this.AddVisitButton = itemView.FindViewById<Button>(Resource.Id.add_visit);
            this.ChangeStateButton = itemView.FindViewById<Button>(Resource.Id.change_state);
            this.AddOrderButton = itemView.FindViewById<Button>(Resource.Id.confirm_open_order);
            this.Visits = itemView.FindViewById<RecyclerView>(Resource.Id.visits);
            // LayoutPosition is read when a visit changes, not when the holder is built, so the
            // callback reports the card's current position.
            Action localVisitChangeListener = () => visitChangeListener(this.LayoutPosition);
            var visitsAdapter = Configuration.Container.Scope.Resolve<IRouteListVisitsAdapter>(
                new NamedParameter("context", context),
                new NamedParameter("showVisitListener", showVisitListener),
                new NamedParameter("showVisitInfoListener", showVisitInfoListener),
                new NamedParameter("visitChangeListener", localVisitChangeListener)
                );
            // The resolved adapter has to also be a RecyclerView.Adapter, because the as cast
            // otherwise passes null to SetAdapter.
            this.Visits.SetAdapter(visitsAdapter as RecyclerView.Adapter);
            this.Visits.SetLayoutManager(new LinearLayoutManager(context));

            itemView.Click += (sender, e) => selectListener(this.LayoutPosition);
            itemView.LongClick += (sender, e) => longClickListener(sender, this.LayoutPosition);
            this.AddOrderButton.Click += (sender, e) => addOrderListener(this.LayoutPosition);
            // The state button is disabled before the listener runs, so a second tap cannot start
            // another change. Nothing in this holder enables it again.
            this.ChangeStateButton.Click += (sender, e) => {
                this.ChangeStateButton.Enabled = false;
                stateChangeListener(this.LayoutPosition);
            };
        }
    }
}
