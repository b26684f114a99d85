/*
 * Defines the parcel status update: a request that sets one status, optionally at one place, on a
 * batch of packages with their scan times, and a response saying per package ident whether an
 * order exists. None of these classes carries a JsonObject attribute, so Newtonsoft serializes
 * every public property, under the JsonProperty names given.
 */
using System;

namespace VallaNix
{
    public class EndpointParcelStatus
    {
        public static string Uri => Constants.RemoteAddress + VallaNix.Constants.EndpointParcelStatus;

        public class RequestDto : RequestDtoBase
        {
            /// <summary>Packages to update</summary>
            [Newtonsoft.Json.JsonProperty("packages")]
            public PackageDto[] Packages { get; set; }

            /// <summary>The new status of the given Packages.</summary>
            [Newtonsoft.Json.JsonProperty("status")]
            public int Status { get; set; }

            /// <summary>
            /// Nullable, so it goes out as null when no place is given, while Status is always
            /// sent, as 0 if never set.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("placeId")]
            public int? PlaceId { get; set; }

            public class PackageDto
            {
                [Newtonsoft.Json.JsonProperty("ident")]
                public string PackageIdentity { get; set; }

                /// <summary>
                /// Kept as a string, so the scan time is sent exactly as the caller wrote it.
                /// </summary>
                [Newtonsoft.Json.JsonProperty("scanDt")]
                public string DateTimeScanned { get; set; }
            }
        }

        public class ResponseDto : ResponseDtoBase
        {
            [Newtonsoft.Json.JsonProperty("packages")]
            public PackagePlanOrderInfoDto[] Packages { get; set; }

            public class PackagePlanOrderInfoDto
            {
                [Newtonsoft.Json.JsonProperty("ident")]
                public string PackageIdentity { get; set; }

                /// <summary>
                /// Null when the reply omits the flag, which is distinct from false.
                /// </summary>
                [Newtonsoft.Json.JsonProperty("orderExists")]
                public bool? OrderExists { get; set; }
            }
        }
    }
}
