/*
 * Maps a JSON object holding a Base64 string under "base64" and, under "h", a nested object with a
 * "Content-Type" string.
 */
using Newtonsoft.Json;

namespace VallaNix
{
    /// <summary>
    /// OptIn serializes only members marked with JsonProperty.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonSignature
    {
        [JsonProperty("h")]
        public JsonContentType ContentType { get; set; }

        [JsonProperty("base64")]
        public string Base64 { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class JsonContentType
    {
        [JsonProperty("Content-Type")]
        public string ContentType { get; set; }
    }
}
