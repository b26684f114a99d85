/*
 * Realm-stored packing group record with a unique Ident primary key and a Name.
 */
using Realms;

namespace VallaNix
{
    public partial class RealmHazMatPackingGroup : RealmObject
    {
        [Preserve, PrimaryKey]
        public string Ident { get; set; }
        [Preserve]
        public string Name { get; set; }
    }
}
