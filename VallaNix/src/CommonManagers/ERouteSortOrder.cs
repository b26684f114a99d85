/*
 * Two route orderings, stored as 0 and 1: new or old first, then by order.
 */
namespace VallaNix.CommonManagers
{
    public enum ERouteSortOrder
    {
        NewFirstThenByOrder = 0,
        OldFirstThenByOrder = 1
    }
}
