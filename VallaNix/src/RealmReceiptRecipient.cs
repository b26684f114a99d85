using Realms;

namespace VallaNix
{
    /// <summary>
    /// A person who receives the receipt of an order by e-mail.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmReceiptRecipient : RealmObject
    {
        [Preserve]
        public string Name { get; set; }

        [Preserve]
        public string EmailAddress { get; set; }

        [Preserve]
        public bool NotSynchronizedWithBackend { get; set; }
    }
}
