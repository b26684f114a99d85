/*
 * A view holder that fills its views from one RealmVisit through Bind.
 */
using Android.Support.V7.Widget;
using Android.Views;
using VallaNix.NLog;
using Realms;

namespace VallaNix
{
    interface IRouteListVisitViewHolder
    {
        void Bind(RealmVisit visit);
    }
}
