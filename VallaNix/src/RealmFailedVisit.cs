using Realms;

namespace VallaNix
{
    /// <summary>
    /// A visit that could not be sent to the backend.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmFailedVisit : RealmObject
    {
    }
}
