using System;

namespace VallaNix
{
    /// <summary>
    /// Asks for the given visit to be shown.
    /// </summary>
    public class ShowVisitEventArgs : EventArgs
    {
        public ShowVisitEventArgs(RealmVisit visit)
        {
            Visit = visit;
        }

        public RealmVisit Visit { get; private set; }
    }
}
