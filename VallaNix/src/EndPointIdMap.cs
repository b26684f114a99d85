using System;
using Newtonsoft.Json;
using Realms;

namespace VallaNix
{
    /// <summary>
    /// Pairs a temporary id with a permanent id. Either may be null in the JSON. Stored in Realm,
    /// it also remembers which object (and which parent property) the pair belongs to, until its
    /// DtStart has passed.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EndPointIdMap : RealmObject
    {
        public EndPointIdMap()
        {
        }

        public EndPointIdMap(long oldId, long newId, string classTypeNameAffected, string name, bool isList)
        {
            TemporaryId = oldId;
            PermanentId = newId;
            ClassTypeNameAffected = classTypeNameAffected;
            Name = name;
            IsList = isList;
        }

        #region Json Properties

        [JsonProperty("temporaryId")]
        public long? TemporaryId { get; set; }

        [JsonProperty("permanentId")]
        public long? PermanentId { get; set; }

        #endregion

        /// <summary>
        /// The temporary id, under the names the id mapping code uses.
        /// </summary>
        [Ignored]
        public long? OldId => TemporaryId;

        [Ignored]
        public long? OriginalEndPointId => TemporaryId;

        /// <summary>
        /// The permanent id.
        /// </summary>
        [Ignored]
        public long? Id => PermanentId;

        /// <summary>
        /// Class name of the object whose id changes.
        /// </summary>
        public string ClassTypeNameAffected { get; set; }

        public string Name { get; set; }

        public bool IsList { get; set; }

        /// <summary>
        /// Id, class name and property of the parent that holds the object.
        /// </summary>
        public long? ParentId { get; set; }

        public string ClassTypeParent { get; set; }

        public string ClassTypeParentProperty { get; set; }

        /// <summary>
        /// When the mapping was made; older mappings are removed.
        /// </summary>
        public DateTimeOffset DtStart { get; set; } = DateTimeOffset.UtcNow;
    }
}
