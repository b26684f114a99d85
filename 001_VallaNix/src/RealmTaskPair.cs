using Realms;

namespace VallaNix
{
    /// <summary>
    /// Pairs a pickup task with its delivery task.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmTaskPair : RealmObject
    {
        /// <summary>
        /// Local key; each new object gets a fresh GUID.
        /// </summary>
        [PrimaryKey, Preserve]
        public string ID { get; set; } = System.Guid.NewGuid().ToString();

        [Preserve]
        public long? PickupTaskId { get; set; }

        [Preserve]
        public long? DeliveryTaskId { get; set; }

        [Preserve]
        public bool SynchronizedWithBackend { get; set; }
    }
}
