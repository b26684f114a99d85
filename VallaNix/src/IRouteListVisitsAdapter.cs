/*
 * Defines a RecyclerView adapter for one route's visits. It carries the route id, the visit list
 * it shows, and flags for showing visits and minimizing finished locations.
 */
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using VallaNix.NLog;
using Realms;

namespace VallaNix
{
    interface IRouteListVisitsAdapter
    {
        int ItemCount { get; }
        /// <summary>
        /// Flags that change what the adapter shows; the rest of the interface mirrors
        /// RecyclerView.Adapter.
        /// </summary>
        bool MinimizeFinishedLocations { get; set; }
        long? RouteId { get; set; }
        IList<RealmVisit> Visits { get; set; }
        bool ShowVisits { get; set; }
        void OnAttachedToRecyclerView(RecyclerView recyclerView);
        void OnBindViewHolder(RecyclerView.ViewHolder holder, int position);
        RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
        void OnDetachedFromRecyclerView(RecyclerView recyclerView);
    }
}
