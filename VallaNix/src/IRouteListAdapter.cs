/*
 * Defines a RecyclerView adapter for the route list. It mirrors the adapter's view-type, create
 * and bind methods and adds Load and a Refreshing flag. It raises events to add a location, show a
 * route, or show a visit or its info; both visit events share ShowVisitEventArgs.
 */
using System;
using Android.Graphics;
using Android.Support.V7.Widget;
using VallaNix;
using VallaNix.NLog;
using Realms;

namespace VallaNix
{
    interface IRouteListAdapter
    {
        int ItemCount { get; }
        event EventHandler<RouteActionEventArgs> OnAddLocation;
        event EventHandler<ShowRouteEventArgs> ShowRoute;
        event EventHandler<ShowVisitEventArgs> ShowVisit;
        event EventHandler<ShowVisitEventArgs> ShowVisitInfo;
        /// <summary>
        /// The selection is held both as the route object and as its list position.
        /// </summary>
        RealmRoute Selected { get; set; }
        int SelectedPosition { get; set; }
        bool Refreshing { get; set; }
        int GetItemViewType(int position);
        void Load();
        void Log(Level level, string message, params object[] args);
        void OnAttachedToRecyclerView(RecyclerView recyclerView);
        void OnBindViewHolder(RecyclerView.ViewHolder holder, int position);
        RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType);
        /// <summary>
        /// Selects by route id; the id is nullable.
        /// </summary>
        void SetSelectedRouteByRouteID(long? routeID);
    }
}
