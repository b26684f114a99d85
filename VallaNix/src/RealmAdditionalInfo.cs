using System.Collections.Generic;
using Realms;

namespace VallaNix
{
    /// <summary>
    /// A free-text info of an order, an order row, a task or a visit, with its attachments.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmAdditionalInfo : RealmObject
    {
        /// <summary>
        /// Local key; each new object gets a fresh GUID.
        /// </summary>
        [PrimaryKey, Preserve]
        public string ID { get; set; } = System.Guid.NewGuid().ToString();

        [Preserve]
        public string Guid { get; set; }

        [Preserve]
        public string InfoText { get; set; }

        [Preserve]
        public bool? TargetOffice { get; set; }

        [Preserve]
        public IList<RealmAttachment> Attachments { get; }

        [Preserve]
        public bool SynchronizedWithBackend { get; set; }

        [Preserve]
        public long? TaskId { get; set; }
    }
}
