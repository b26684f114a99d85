/*
 * Builds the body that posts a vehicle identifier to the session vehicle endpoint, whose path
 * comes from Constants. CreatePostRequest puts the given string into VehicleIdent unchanged,
 * without checking for null or empty.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace VallaNix
{
    class EndpointSessionVehicle
    {
        public static string Uri => MobApiMyAccount.Uri + Constants.EndpointSessionVehicle;

        public class RequestDto : RequestDtoBase
        {
            [JsonProperty("vehicleIdent")]
            public string VehicleIdent { get; set; }
        }

        internal static RequestDto CreatePostRequest(string vehicle)
        {
            return new RequestDto
            {
                VehicleIdent = vehicle
            };
        }
    }
}
