using Realms;

namespace VallaNix
{
    /// <summary>
    /// A file (photo, signature) attached to an info, a reclamation or an acknowledgement.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmAttachment : RealmObject
    {
        /// <summary>
        /// Local key; each new object gets a fresh GUID.
        /// </summary>
        [PrimaryKey, Preserve]
        public string ID { get; set; } = System.Guid.NewGuid().ToString();

        [Preserve]
        public string Guid { get; set; }

        [Preserve]
        public string MimeType { get; set; }

        [Preserve]
        public string Content { get; set; }

        [Preserve]
        public string Uri { get; set; }

        [Preserve]
        public bool PreStoredToBackend { get; set; }

        [Preserve]
        public string PrestoredAttachmentUriFromBackend { get; set; }

        [Preserve]
        public bool SynchronizedWithBackend { get; set; }

        [Preserve]
        public bool? UserSaved { get; set; }
    }
}
