using Realms;

namespace VallaNix
{
    /// <summary>
    /// Where a customer resides.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmResidence : RealmObject
    {
    }
}
