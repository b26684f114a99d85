using System.Collections.Generic;

namespace VallaNix
{
    /// <summary>
    /// Treats visits as equal when their place names match, so a place visited several times on a
    /// route is listed once.
    /// </summary>
    class VisitNameComparer : IEqualityComparer<RealmVisit>
    {
        public bool Equals(RealmVisit x, RealmVisit y)
        {
            return x?.PlaceName == y?.PlaceName;
        }

        public int GetHashCode(RealmVisit obj)
        {
            return obj?.PlaceName?.GetHashCode() ?? 0;
        }
    }
}
