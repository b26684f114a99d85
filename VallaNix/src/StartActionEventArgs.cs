/*
 * Event data carrying a Mode, set at construction and replaceable afterward through its public
 * setter.
 */
using System;
namespace VallaNix
{
    public class StartActionEventArgs : EventArgs { 
        public RealmRoute Route { get; private set; }
        public Mode Mode { get; set; }

        public StartActionEventArgs (Mode mode) {
            Mode = mode;
        }
    }
}
