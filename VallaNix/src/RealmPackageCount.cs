using Realms;

namespace VallaNix
{
    /// <summary>
    /// The count of one package type returned by one customer (reverse logistics).
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmPackageCount : RealmObject
    {
        [Preserve]
        public string PackageTypeIdent { get; set; }

        [Preserve]
        public long? CustomerId { get; set; }

        [Preserve]
        public int? Count { get; set; }
    }
}
