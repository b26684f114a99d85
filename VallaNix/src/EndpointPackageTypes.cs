/*
 * Builds the package type catalogue address and reads its response; with opt-in serialization only
 * the listed keys are read into package type records.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VallaNix
{
    /// <summary>
    /// Endpoint for fetching the package type catalogue.
    /// </summary>
    public class EndpointPackageTypes
    {
        /// <summary>
        /// Recomputed on each access from the remote address and endpoint constants.
        /// </summary>
        public static string PackageTypesUri => Constants.RemoteAddress + Constants.EndpointPackageTypes;

        [JsonObject(MemberSerialization.OptIn)]
        public class ResponseDto: ResponseDtoBase
        {
            /// <summary>
            /// No initializer, so this stays null when the response has no "packageTypes" key;
            /// callers must check before iterating.
            /// </summary>
            [JsonProperty("packageTypes")]
            public List<PackageTypeDto> PackageTypes { get; set; }            
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class PackageTypeDto
        {
            [JsonProperty("ident")]
            public string Ident { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("abbr")]
            public string Abbr { get; set; }

            /// <summary>
            /// Lets the client filter package types shown in reverse logistics.
            /// </summary>
            [JsonProperty("visibleAtReverseLogistics")]
            public bool VisibleAtReverseLogistics { get; set; }
        }
    }
}
