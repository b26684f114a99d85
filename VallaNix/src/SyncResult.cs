namespace VallaNix
{
    /// <summary>
    /// Outcome of sending a route's changes to the backend, with the route as it stands after
    /// the send.
    /// </summary>
    public class SyncResult
    {
        public SyncResult(RealmRoute route, bool success)
        {
            UpdatedRoute = route;
            Success = success;
        }

        public bool Success { get; set; }

        public RealmRoute UpdatedRoute { get; set; }
    }
}
