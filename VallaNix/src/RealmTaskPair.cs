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

        /// <summary>
        /// ID, under the name the tasks' TaskPairId takes it from.
        /// </summary>
        [Ignored]
        public string Id => ID;

        [Preserve]
        public long? PickupTaskId { get; set; }

        [Preserve]
        public long? DeliveryTaskId { get; set; }

        [Preserve]
        public bool SynchronizedWithBackend { get; set; }

        /// <summary>
        /// Not stored: the paired tasks, set in memory when a new pair is stored.
        /// </summary>
        [Ignored]
        public RealmTask PickupTask { get; set; }

        [Ignored]
        public RealmTask DeliveryTask { get; set; }
    }
}
