using System;

namespace VallaNix
{
    /// <summary>
    /// An action asked for on the given route.
    /// </summary>
    public class RouteActionEventArgs : EventArgs
    {
        public RouteActionEventArgs(RealmRoute route)
        {
            Route = route;
        }

        public RealmRoute Route { get; private set; }
    }
}
