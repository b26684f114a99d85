using System;

namespace VallaNix
{
    /// <summary>
    /// Tells that an item was added to or removed from a list.
    /// </summary>
    public class ItemChangeEventArgs : EventArgs
    {
        internal ItemChangeEventArgs(ItemChangeType changeType)
        {
            ChangeType = changeType;
        }

        internal ItemChangeType ChangeType { get; private set; }
    }
}
