using Realms;

namespace VallaNix
{
    /// <summary>
    /// A place of a route, which an order row refers to by its LocationId.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmLocation : RealmObject
    {
        [Preserve]
        public string Id { get; set; }
    }
}
