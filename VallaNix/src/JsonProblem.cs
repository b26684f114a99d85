using Newtonsoft.Json;

namespace VallaNix
{
    /// <summary>
    /// A failed reply as an RFC 7807 problem: its title and HTTP status.
    /// </summary>
    public class JsonProblem
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }
    }
}
