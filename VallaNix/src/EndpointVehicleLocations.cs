/*
 * Builds the request that sends a batch of recorded positions for one vehicle, and the endpoint
 * URL it goes to.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNix
{
    class EndpointVehicleLocations
    {
        /// <summary>
        /// Unlike the driver API endpoints, this path joins the remote address and the endpoint
        /// constant directly.
        /// </summary>
        public static string Uri => Constants.RemoteAddress + Constants.EndpointVehicleLocations;

        public static RequestDto CreatePostRequest(string vehicleIdent, IEnumerable<RealmVehicleLocation> locations)
        {
            // Each stored location is mapped to a LocationDto through the app's object mapper;
            // ToList runs that mapping once, here, rather than on each enumeration.
            return new RequestDto
            {
                VehicleIdent = vehicleIdent,
                Locations = locations.Select(l => R2MSApp.AutoObjectMapper.Map<LocationDto>(l)).ToList()
            };
        }

        #region JSON DTO

        [JsonObject(MemberSerialization.OptIn)]
        public class RequestDto : RequestDtoBase
        {
            [JsonProperty("vehicleIdent")]
            public string VehicleIdent { get; set; }

            [JsonProperty("locations")]
            public List<LocationDto> Locations { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class LocationDto
        {
            [JsonProperty("dto")]
            public string Dto { get; set; }

            /// <summary>
            /// Lat and lon are non-nullable and always written, while heading and speed may be
            /// null.
            /// </summary>
            [JsonProperty("lat")]
            public double Lat { get; set; }

            [JsonProperty("lon")]
            public double Lon { get; set; }

            [JsonProperty("heading")]
            public double? Heading { get; set; }

            [JsonProperty("speed")]
            public double? Speed { get; set; }
        }
        #endregion
    }
}
