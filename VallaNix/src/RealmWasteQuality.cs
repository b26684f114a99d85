/*
 * Realm-stored waste quality record with a unique Ident primary key and a Name.
 */
using Realms;

namespace VallaNix
{
    public partial class RealmWasteQuality : RealmObject
    {
        [PrimaryKey, Preserve]
        public string Ident { get; set; }
        [Preserve]
        public string Name { get; set; }
    }
}
