/*
 * Two kinds of list change: an item added (0) or removed (1).
 */
namespace VallaNix
{
    internal enum ItemChangeType
    {
        ItemAdded = 0,
        ItemReomved = 1
    }
}
