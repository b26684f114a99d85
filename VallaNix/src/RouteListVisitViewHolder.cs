using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
    /// <summary>
    /// Row for one visit in a route card: the place, its planned times and amounts, a button that
    /// takes the visit to its next state, and an info button. Listeners get the row's position at
    /// click time.
    /// </summary>
    class RouteListVisitViewHolder : RecyclerView.ViewHolder, IRouteListVisitViewHolder
    {
        public TextView Name { get; private set; }
        public TextView Address { get; private set; }
        public TextView Times { get; private set; }
        public TextView Amounts { get; private set; }
        public Button ActionButton { get; private set; }
        public ImageButton InfoButton { get; private set; }

        private long? visitId;

        /// <summary>
        /// RouteListVisitsAdapterC resolves this holder from the container by parameter name, so
        /// the parameter names must stay as they are.
        /// </summary>
        public RouteListVisitViewHolder(View view, Action<int, long?> actionListener, Action<long?> showListener, Action<int> infoButtonListener) : base(view)
        {
            Name = view.FindViewById<TextView>(Resource.Id.visit_item_name);
            Address = view.FindViewById<TextView>(Resource.Id.visit_item_address);
            Times = view.FindViewById<TextView>(Resource.Id.visit_item_times);
            Amounts = view.FindViewById<TextView>(Resource.Id.visit_item_amounts);
            ActionButton = view.FindViewById<Button>(Resource.Id.visit_item_action);
            InfoButton = view.FindViewById<ImageButton>(Resource.Id.visit_item_info);

            view.Click += (sender, e) => showListener(visitId);
            InfoButton.Click += (sender, e) => infoButtonListener(LayoutPosition);
            // The button is disabled until the row is bound again, so a second tap cannot start
            // another state change while the first one runs.
            ActionButton.Click += (sender, e) =>
            {
                ActionButton.Enabled = false;
                actionListener(LayoutPosition, visitId);
            };
        }

        public virtual void Bind(RealmVisit visit)
        {
            visitId = visit.Id;
            Name.Text = visit.PlaceName;
            Address.Text = Utils.JoinNonEmpty(", ", visit.Address, visit.PostalCode, visit.Town);
            // Shown as for example "8:00 - 9:30"; a missing time leaves its side empty.
            Times.Text = string.Format("{0:H:mm} - {1:H:mm}", visit.PlannedArrival, visit.PlannedDeparture);
            Amounts.Text = visit.CalculateAmounts();

            // The text names what a tap does in each state; before the route is started a visit
            // can only be looked at, which a tap on the row does.
            ActionButton.Enabled = true;
            ActionButton.Visibility = ViewStates.Visible;
            switch (visit.VisitState)
            {
                case VisitState.NotArrived:
                    ActionButton.SetText(Resource.String.visit_action_arrive);
                    break;
                case VisitState.Arrived:
                    ActionButton.SetText(Resource.String.start);
                    break;
                case VisitState.NotDeparted:
                    ActionButton.SetText(Resource.String.visit_action_depart);
                    break;
                case VisitState.Started:
                case VisitState.Departed:
                    ActionButton.SetText(Resource.String.visit_action_open);
                    break;
                default:
                    ActionButton.Visibility = ViewStates.Gone;
                    break;
            }
        }
    }
}
