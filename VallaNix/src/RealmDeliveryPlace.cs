using Realms;

namespace VallaNix
{
    /// <summary>
    /// The delivery place of an order row or a task.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmDeliveryPlace : RealmObject
    {
        /// <summary>
        /// Local key; each new object gets a fresh GUID.
        /// </summary>
        [PrimaryKey, Preserve]
        public string ID { get; set; } = System.Guid.NewGuid().ToString();

        [Preserve]
        public long? PlaceId { get; set; }

        [Preserve]
        public string PlaceName { get; set; }

        [Preserve]
        public string Address { get; set; }

        [Preserve]
        public string PostalCode { get; set; }

        [Preserve]
        public string Town { get; set; }

        [Preserve]
        public string Detail { get; set; }

        [Preserve]
        public bool NotSynchronizedWithBackend { get; set; }
    }
}
