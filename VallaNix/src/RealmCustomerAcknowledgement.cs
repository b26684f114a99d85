using Realms;

namespace VallaNix
{
    /// <summary>
    /// A customer's signed acknowledgement of a visit or an order row.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmCustomerAcknowledgement : RealmObject
    {
        /// <summary>
        /// Local key; each new object gets a fresh GUID.
        /// </summary>
        [PrimaryKey, Preserve]
        public string ID { get; set; } = System.Guid.NewGuid().ToString();

        [Preserve]
        public string SignTime { get; set; }

        [Preserve]
        public string SignerName { get; set; }

        [Preserve]
        public RealmAttachment Signature { get; set; }

        [Preserve]
        public bool SynchronizedWithBackend { get; set; }
    }
}
