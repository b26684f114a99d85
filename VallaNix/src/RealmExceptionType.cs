using Realms;

namespace VallaNix
{
    /// <summary>
    /// A type of exception (deviation) that can be reported for a task.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmExceptionType : RealmObject
    {
        [Preserve]
        public string Code { get; set; }

        [Preserve]
        public string Title { get; set; }

        [Preserve]
        public string Info { get; set; }

        [Preserve]
        public long? TaskId { get; set; }
    }
}
