using Realms;

namespace VallaNix
{
    /// <summary>
    /// A customer from the backend's customer list.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmCustomer : RealmObject
    {
        [PrimaryKey, Preserve]
        public long? Id { get; set; }

        [Preserve]
        public string Name { get; set; }

        [Preserve]
        public string Address { get; set; }

        [Preserve]
        public string PostalCode { get; set; }

        [Preserve]
        public string PostOffice { get; set; }

        [Preserve]
        public bool? ReverseLogistics { get; set; }

        /// <summary>
        /// The text lists, spinners and pickers show for it.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
