/*
 * Realm-stored party record holding name, address, contact and business-ID text, plus a check for
 * whether the record holds any data. The check is in a separate partial declaration from the
 * stored properties and reads each of the nine string fields.
 */
using Realms;

namespace VallaNix
{
    public partial class RealmParty : RealmObject
    {
        /// <summary>
        /// Returns true only when all nine fields are null, empty or whitespace; any field with a
        /// visible character makes it false. For example, a party whose only value is Telephone "
        /// " counts as empty, while one with Email "a" does not.
        /// </summary>
        public bool IsEmpty()
        {
            // Starts true and is only ever cleared, so the checks may run in any order, and all
            // nine are evaluated with no early exit.
            var AllAreEmpty = true;

            if(! string.IsNullOrWhiteSpace(Name))
            {
                AllAreEmpty = false;
            }
            if (!string.IsNullOrWhiteSpace(StreetAddress))
            {
                AllAreEmpty = false;
            }
            if (!string.IsNullOrWhiteSpace(PostCode))
            {
                AllAreEmpty = false;
            }
            if (!string.IsNullOrWhiteSpace(PostOffice))
            {
                AllAreEmpty = false;
            }
            if (!string.IsNullOrWhiteSpace(ContactPerson))
            {
                AllAreEmpty = false;
            }
            if (!string.IsNullOrWhiteSpace(Email))
            {
                AllAreEmpty = false;
            }
            if (!string.IsNullOrWhiteSpace(Telephone))
            {
                AllAreEmpty = false;
            }
            if (!string.IsNullOrWhiteSpace(OfficialName))
            {
                AllAreEmpty = false;
            }
            if (!string.IsNullOrWhiteSpace(BusinessID))
            {
                AllAreEmpty = false;
            }

            return AllAreEmpty;
        }
    }

    public partial class RealmParty : RealmObject
    {
        [Preserve]
        public string Name { get; set; }

        [Preserve]
        public string StreetAddress { get; set; }

        [Preserve]
        public string PostCode { get; set; }

        [Preserve]
        public string PostOffice { get; set; }

        [Preserve]
        public string ContactPerson { get; set; }

        [Preserve]
        public string Email { get; set; }

        [Preserve]
        public string Telephone { get; set; }

        [Preserve]
        public string OfficialName { get; set; }

        [Preserve]
        public string BusinessID { get; set; }
    }
}
