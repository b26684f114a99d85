using Android.Views;
using Android.Widget;

namespace VallaNix.UI.Fragments
{
    /// <summary>
    /// Norretec row for one visit: the default row plus the places where the visit's loads are
    /// dropped.
    /// </summary>
    class RouteListVisitViewHolderNorretec : RouteListVisitViewHolder
    {
        public TextView Cargos { get; private set; }

        /// <summary>
        /// The parameter names match the default holder's, since the adapter resolves either one
        /// by name.
        /// </summary>
        public RouteListVisitViewHolderNorretec(View view, System.Action<int, long?> actionListener, System.Action<long?> showListener, System.Action<int> infoButtonListener) : base(view, actionListener, showListener, infoButtonListener)
        {
            Cargos = view.FindViewById<TextView>(Resource.Id.visit_item_cargos);
        }

        public override void Bind(RealmVisit visit)
        {
            base.Bind(visit);
            Cargos.Text = visit.GetCargos();
        }
    }
}
