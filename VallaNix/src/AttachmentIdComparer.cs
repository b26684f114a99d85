/*
 * Treats two RealmAttachment objects as equal when their ID values match, and hashes a null
 * attachment or null ID to 0.
 */
using System.Collections.Generic;

namespace VallaNix
{
    class AttachmentIdComparer : IEqualityComparer<RealmAttachment>
    {
        public bool Equals(RealmAttachment x, RealmAttachment y)
        {
            return x.ID == y.ID;
        }

        public int GetHashCode(RealmAttachment obj)
        {
            return obj?.ID?.GetHashCode() ?? 0;
        }
    }
}
