/*
 * Realm-stored hazard class record, keyed by a unique Ident string, with a Name.
 */
using Realms;

namespace VallaNix
{
    public partial class RealmHazMatHazardClass : RealmObject
    {
        [Preserve, PrimaryKey]
        public string Ident { get; set; }
        [Preserve]
        public string Name { get; set; }
    }
}
