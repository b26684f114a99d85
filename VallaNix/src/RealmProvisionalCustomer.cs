using Realms;

namespace VallaNix
{
    /// <summary>
    /// A customer typed in on the device that the backend does not know yet.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmProvisionalCustomer : RealmObject
    {
        [Preserve]
        public string Name { get; set; }

        [Preserve]
        public string Address { get; set; }

        [Preserve]
        public string PostalCode { get; set; }

        [Preserve]
        public string PostOffice { get; set; }

        [Preserve]
        public string Email { get; set; }

        [Preserve]
        public string Telephone { get; set; }
    }
}
