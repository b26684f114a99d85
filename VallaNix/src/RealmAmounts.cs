using Realms;

namespace VallaNix
{
    /// <summary>
    /// The planned and real amount of a task in one unit.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmAmounts : RealmObject
    {
        /// <summary>
        /// Local key; each new object gets a fresh GUID.
        /// </summary>
        [PrimaryKey, Preserve]
        public string ID { get; set; } = System.Guid.NewGuid().ToString();

        [Preserve]
        public long? UnitId { get; set; }

        [Preserve]
        public double? RealAmount { get; set; }

        [Preserve]
        public double? PlannedAmount { get; set; }

        [Preserve]
        public RealmUnit Unit { get; set; }
    }
}
