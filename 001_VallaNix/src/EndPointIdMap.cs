using Newtonsoft.Json;

namespace VallaNix
{
    /// <summary>
    /// Pairs a temporary id with a permanent id. Either may be null in the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EndPointIdMap
    {
        #region Json Properties

        [JsonProperty("temporaryId")]
        public long? TemporaryId { get; set; }

        [JsonProperty("permanentId")]
        public long? PermanentId { get; set; }

        #endregion
    }
}
