using System.Net;
using Newtonsoft.Json;

namespace VallaNix
{
    /// <summary>
    /// Shared base of the request and response payloads.
    /// </summary>
    public class JsonBase
    {
        /// <summary>
        /// Status of the reply the payload came with; set by the REST client, never sent or read
        /// as JSON.
        /// </summary>
        [JsonIgnore]
        public HttpStatusCode HttpError { get; set; }
    }
}
