/*
 * Builds the acknowledgement posted after polling: the route ids go one per entry under ackRoutes,
 * sent to RemoteAddress plus the ack path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNix
{
    public class EndpointPollAck
    {
        public static bool UseTestData = false;

        public static string Uri => Constants.RemoteAddress + VallaNix.Constants.EndpointPollAck;

        /// <summary>
        /// Keeps input order, e.g. [5, 7] becomes ackRoutes [{id:5},{id:7}]; an empty array gives
        /// an empty list, and a null array makes Select throw ArgumentNullException.
        /// </summary>
        public static RequestDto CreatePostRequestDto(int[] routeIds)
        {
            var myroutes = routeIds.Select(c => new RouteIdentityDto()
            { RouteId = c }).ToList();

            var dto = new RequestDto()
            {
                Routes = myroutes
            };

            return dto;
        }

        public class RouteIdentityDto
        {
            [Newtonsoft.Json.JsonProperty("id")]
            public int RouteId { get; set; }
        }

        public class RequestDto : RequestDtoBase
        {
            [Newtonsoft.Json.JsonProperty("ackRoutes")]
            public List<RouteIdentityDto> Routes { get; set; }
        }
    }
}
