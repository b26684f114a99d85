/*
 * Defines a stored reclamation record holding the complaint's text fields, its attachments and a
 * sync flag, keyed locally by a GUID made for each new object.
 */
using System.Collections.Generic;
using Realms;

namespace VallaNix
{
    /// <summary>
    /// A reclamation (complaint) made at a visit for one task.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmReclamation : RealmObject
    {
        /// <summary>
        /// Local key; each new object gets a fresh GUID.
        /// </summary>
        [PrimaryKey, Preserve]
        public string ID { get; set; } = System.Guid.NewGuid().ToString();

        [Preserve]
        public long? TaskId { get; set; }

        [Preserve]
        public string OrderNumber { get; set; }

        [Preserve]
        public string WaybillNumber { get; set; }

        [Preserve]
        public string TimeDT { get; set; }

        [Preserve]
        public string CustomTimeDT { get; set; }

        [Preserve]
        public string Info { get; set; }

        [Preserve]
        public string Location { get; set; }

        [Preserve]
        public string Product { get; set; }

        [Preserve]
        public string CorrectiveActions { get; set; }

        /// <summary>
        /// Unlike ID, Guid has no initializer, so it stays null until code sets it.
        /// </summary>
        [Preserve]
        public string Guid { get; set; }

        /// <summary>
        /// Get-only: Realm supplies the list, so attachments are added to it rather than assigned.
        /// </summary>
        [Preserve]
        public IList<RealmAttachment> Attachments { get; }

        /// <summary>
        /// Defaults to false, so a new reclamation starts out unsynchronized.
        /// </summary>
        [Preserve]
        public bool SynchronizedWithBackend { get; set; }
    }
}
