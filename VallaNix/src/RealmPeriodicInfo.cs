using Realms;

namespace VallaNix
{
    /// <summary>
    /// How often an order row recurs.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmPeriodicInfo : RealmObject
    {
        /// <summary>
        /// Local key; each new object gets a fresh GUID.
        /// </summary>
        [PrimaryKey, Preserve]
        public string ID { get; set; } = System.Guid.NewGuid().ToString();

        [Preserve]
        public int MinWeeksBetween { get; set; }
    }
}
