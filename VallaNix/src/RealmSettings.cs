/*
 * Realm-persisted settings object holding two nullable long values, both null until assigned.
 */
using Realms;

namespace VallaNix
{
    /// <summary>
    /// The app's stored settings.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmSettings : RealmObject
    {
        [Preserve]
        public long? LatestTemporaryId3 { get; set; }

        [Preserve]
        public long? DebugAutoIncrementId { get; set; }
    }
}
