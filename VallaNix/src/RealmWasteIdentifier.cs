/*
 * Realm-stored waste identifier record keyed by a unique Ident, with a display form built from
 * both fields.
 */
using Realms;

namespace VallaNix
{
    public partial class RealmWasteIdentifier : RealmObject
    {
        /// <summary>
        /// Joins Ident and Name with one space; a null part concatenates as empty text.
        /// </summary>
        public override string ToString()
        {
            return Ident + " " + Name;
        }
    }

    public partial class RealmWasteIdentifier : RealmObject
    {
        [PrimaryKey, Preserve]
        public string Ident { get; set; }
        [Preserve]
        public string Name { get; set; }
    }
}
