/*
 * Realm-stored subrisk record with a unique Ident primary key and a Name.
 */
using Realms;

namespace VallaNix
{
    public partial class RealmHazMatSubrisk : RealmObject
    {
        [Preserve, PrimaryKey]
        public string Ident { get; set; }
        [Preserve]
        public string Name { get; set; }
    }
}
