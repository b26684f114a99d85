/*
 * Supplies the addresses used to fetch places, plus a fixed sample reply for working without a
 * server. All three URIs start from the account base URI: the plain places path, the same path
 * with a query asking for allowed cargo ids, and a loading-request places path. GetTestResp builds
 * ten hard-coded places and wraps them in the same ResponseDto type a real call deserializes into,
 * so the calling code handles both through one type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
    public class EndpointPlaces
    {
        public static string Uri { get { return MobApiMyAccount.Uri + Constants.EndpointPlaces; } }
        /// <summary>
        /// Adds a query flag asking for each place's allowed cargo ids, the same AllowedCargoIds
        /// field that the sample data below fills in.
        /// </summary>
        public static string UriWithCargoIds { get { return MobApiMyAccount.Uri + Constants.EndpointPlaces + "?includeAllowedCargoIds=true"; } }
        /// <summary>
        /// The path and its use=loadingRequest filter are written inline here rather than taken
        /// from Constants like the other two URIs.
        /// </summary>
        public static string LoadingRequestPlacesUri { get { return MobApiMyAccount.Uri + "/ldr/v2/places?use=loadingRequest"; } }

        /// <summary>
        /// Builds a new list and a new reply on each call, so a caller may change the result
        /// without affecting later calls.
        /// </summary>
        public static ResponseDto GetTestResp()
        {
            // Some sample places have a null Address, PostalCode and Town, and places 3759 and
            // 3762 share one address, so code reading this reply has to cope with missing address
            // parts and repeated addresses.
            var places = new List<JsonPlace> {
                new JsonPlace() {
                    Id = 3796,
                    Name = "420072",
                    Address = null,
                    PostalCode = null,
                    Town = null,
                    AllowedCargoIds = new List<long> { 1266, 1269, 1343, 1349, 1350 },
                },
                new JsonPlace() {
                    Id = 3755,
                    Name = "Auvila",
                    Address = "Testikatu 1",
                    PostalCode = "41310",
                    Town = "Leppävesi",
                    AllowedCargoIds = new List<long> { 1266, 1269, 1343, 1349, 1350, 1354 },
                },
                new JsonPlace()
                {
                    Id = 3797,
                    Name = "Hankasalmi AS",
                    Address = "Hankasalmen aseman seutu",
                    PostalCode = null,
                    Town = null,
                    AllowedCargoIds = new List<long> { 1266, 1269, 1343, 1349, 1350, 1354, 1265 }
                },
                new JsonPlace()
                {
                    Id = 3795,
                    Name = "Hankasalmi kk",
                    Address = null,
                    PostalCode = null,
                    Town = null,
                    AllowedCargoIds = new List<long> { 1266, 1269, 1343, 1349, 1350, 1354, 1265 }
                },
                new JsonPlace()
                {
                    Id = 3778,
                    Name = "Testipaikka A",
                    Address = "Testikatu 2",
                    PostalCode = "40740",
                    Town = "Jyväskylä",
                    AllowedCargoIds = new List<long> { 1349, 1350, 1354, 1265 }
                },
                new JsonPlace()
                {
                    Id = 3801,
                    Name = "Testipaikka B",
                    Address = null,
                    PostalCode = null,
                    Town = null,
                    AllowedCargoIds = new List<long> { 1349, 1350, 1354, 1265 }
                },
                new JsonPlace()
                {
                    Id = 3783,
                    Name = "Kaakkolahti",
                    Address = null,
                    PostalCode = null,
                    Town = null,
                    AllowedCargoIds = new List<long> { 1349, 1350, 1354, 1265, 1298 }
                },
                new JsonPlace()
                {
                    Id = 3804,
                    Name = "Kaasumäki",
                    Address = null,
                    PostalCode = null,
                    Town = null,
                    AllowedCargoIds = new List<long> { 1349, 1350, 1354, 1265, 1298, 1299 }
                },
                new JsonPlace()
                {
                    Id = 3759,
                    Name = "Kivimäki",
                    Address = "Testikatu 3",
                    PostalCode = "40320",
                    Town = "Jyväskylä",
                    AllowedCargoIds = new List<long> { 1349, 1350, 1354, 1265, 1298, 1299 }
                },
                new JsonPlace()
                {
                    Id = 3762,
                    Name = "Kivimäki Vastaanotot",
                    Address = "Testikatu 3",
                    PostalCode = "40320",
                    Town = "Jyväskylä",
                    AllowedCargoIds = new List<long> { 1350, 1354, 1265, 1298, 1299, 1300 }
                },
                    };

            // Only Places is set; anything inherited from ResponseDtoBase keeps its default value.
            var testResp = new ResponseDto
            {
                Places = places
            };

            return testResp;
        }

        public class ResponseDto : ResponseDtoBase
        {
            /// <summary>
            /// Has no JsonProperty attribute, so the JSON key is matched by property name, which
            /// Json.NET compares case-insensitively when reading.
            /// </summary>
            public List<JsonPlace> Places { get; set; }
        }
    }
}
