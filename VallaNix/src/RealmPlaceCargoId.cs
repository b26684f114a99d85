using Realms;

namespace VallaNix
{
    /// <summary>
    /// One cargo id allowed at a place; Realm keeps lists of objects, so the id is wrapped.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmPlaceCargoId : RealmObject
    {
        [Preserve]
        public long PlaceCargoId { get; set; }
    }
}
