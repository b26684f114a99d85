/*
 * Describes the route drop call: an address formatted from the route id, and a body listing the
 * pickup and delivery task pairs to drop at one place id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace VallaNix
{
    public class EndpointRouteDrop
    {
        public static string GetUri(long routeId)
        {
            return Constants.RemoteAddress + String.Format(CultureInfo.InvariantCulture, Constants.EndpointRouteDrop, routeId);
        }

        public class RequestDto : RequestDtoBase
        {
            [JsonProperty("dropTaskPairs")]
            public List<TaskPairDto> DropTaskPairs { get; set; }

            [JsonProperty("dropPlaceId")]
            public long DropPlaceId { get; set; }
        }

        /// <summary>
        /// Both ids are non-nullable, so each pair always has a value for both, and a missing key
        /// reads as 0.
        /// </summary>
        public class TaskPairDto
        {
            [JsonProperty("pickupTaskId")]
            public long PickupTaskId { get; set; }

            [JsonProperty("deliveryTaskId")]
            public long DeliveryTaskId { get; set; }
        }

    }
}
