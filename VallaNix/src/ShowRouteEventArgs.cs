using System;

namespace VallaNix
{
    /// <summary>
    /// Asks for the given route to be shown; StartWork tells to start the work on it too.
    /// </summary>
    public class ShowRouteEventArgs : EventArgs
    {
        public ShowRouteEventArgs(RealmRoute route, bool startWork)
        {
            Route = route;
            StartWork = startWork;
        }

        public RealmRoute Route { get; private set; }

        public bool StartWork { get; private set; }
    }
}
