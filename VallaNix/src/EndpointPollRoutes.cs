/*
 * Describes the route poll endpoint, whose reply lists route ids, and offers a canned reply for
 * running without the server.
 */
using System;
using System.Collections.Generic;

namespace VallaNix
{
    public class EndpointPollRoutes
    {
        public static bool UseTestData = false;

        public static string Uri => Constants.RemoteAddress + VallaNix.Constants.EndpointPoll;

        public class ResponseDto : ResponseDtoBase
        {
            /// <summary>
            /// Starts as an empty list, so a reply without routes yields no entries rather than
            /// null, and the collection initializer in GetTestResponse adds straight into it.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("routes")]
            public List<ResponseRouteIdentityDto> Routes { get; set; } = new List<ResponseRouteIdentityDto>();
        }

        public class ResponseRouteIdentityDto
        {
            [Newtonsoft.Json.JsonProperty("id")]
            public int? RouteId { get; set; }
        }

        /// <summary>
        /// Builds two fixed route ids in memory; no request is made.
        /// </summary>
        public static ResponseDto GetTestResponse()
        {
            var response = new ResponseDto()
            {
                Routes =
                {
                     new ResponseRouteIdentityDto()
                    {
                        RouteId = 12345,
                    },
                     new ResponseRouteIdentityDto()
                    {
                        RouteId = 23456,
                    },
                }
            };
            return response;
        }

    }
}
