/*
 * Holds one hazardous-waste entry as a Realm-persisted object, covering waste identity, net mass,
 * packing, matter state and transport data, then the UN number, name, class, subrisks and packing
 * group. Two local flags for backend sync and signing describe the entry's status rather than its
 * data. CreateEditableClone copies the entry with both flags reset, and IsEmpty reports whether no
 * data field is filled.
 */
using System.Collections.Generic;
using System.Linq;
using Realms;

namespace VallaNix
{
    [Preserve(AllMembers = true)]
    public class RealmHazardousMaterial : RealmObject
    {
        [Preserve]
        public string WasteIdentifier { get; set; }

        [Preserve]
        public double? NetMass { get; set; }

        [Preserve]
        public string NetMassUnit { get; set; }

        [Preserve]
        public string Description { get; set; }

        [Preserve]
        public string Structure { get; set; }

        /// <summary>
        /// Get-only, so items go into the existing collection; IsEmpty treats a null list and an
        /// empty one alike.
        /// </summary>
        [Preserve]
        public IList<string> WasteQualities { get; }

        [Preserve]
        public string PackingType { get; set; }

        [Preserve]
        public string PackingTypeDescription { get; set; }

        [Preserve]
        public string MatterState { get; set; }

        [Preserve]
        public string MatterStateDescription { get; set; }

        [Preserve]
        public string TransportType { get; set; }

        [Preserve]
        public string TransportTypeDescription { get; set; }

        // GGVV UN number
        [Preserve]
        public long? UnNumber { get; set; }

        [Preserve]
        public string OfficialName { get; set; }

        [Preserve]
        public string HazardClass { get; set; }

        [Preserve]
        public IList<string> Subrisks { get; }

        [Preserve]
        public string PackingGroup { get; set; }

        // Local Status-Flag for Sync check
        // Only after sync set to true - if data are changed before sync it's false again 
        [Preserve]
        public bool SyncWithBackend { get; set; }

        // IsSigned used to prevent clone if it is signed before
        [Preserve]
        public bool IsSigned { get; set; }

        public RealmHazardousMaterial CreateEditableClone()
        {
            var clone = R2MSApp.AutoObjectMapper.Map<RealmHazardousMaterial>(this);
            // Resetting both flags makes the copy unsigned and not yet synced, whatever the
            // source's state, so it can be edited and needs a fresh sync.
            clone.IsSigned = false;
            clone.SyncWithBackend = false;
            return clone;
        }

        public bool IsEmpty()
        {
            // Whitespace-only strings count as blank and the two status flags are ignored; for
            // example, Description "  " and an empty Subrisks list, with all else unset, returns
            // true.
            return string.IsNullOrWhiteSpace(WasteIdentifier)
                   && !NetMass.HasValue
                   && string.IsNullOrWhiteSpace(NetMassUnit)
                   && string.IsNullOrWhiteSpace(Description)
                   && string.IsNullOrWhiteSpace(Structure)
                   && (WasteQualities?.Any() != true)
                   && string.IsNullOrWhiteSpace(PackingType)
                   && string.IsNullOrWhiteSpace(PackingTypeDescription)
                   && string.IsNullOrWhiteSpace(MatterState)
                   && string.IsNullOrWhiteSpace(MatterStateDescription)
                   && string.IsNullOrWhiteSpace(TransportType)
                   && string.IsNullOrWhiteSpace(TransportTypeDescription)
                   && !UnNumber.HasValue
                   && string.IsNullOrWhiteSpace(OfficialName)
                   && string.IsNullOrWhiteSpace(HazardClass)
                   && (Subrisks?.Any() != true)
                   && string.IsNullOrWhiteSpace(PackingGroup);
        }
    }
}
