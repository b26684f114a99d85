/*
 * Reports a route's start and finish, each as a time with optional WGS84 coordinates, to the route
 * status address. CreatePostRequestDto reads the RealmRoute fields and wraps the two events in a
 * RouteDto inside the request.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace VallaNix
{
    public class EndpointRouteStatus
    {
        public static string Uri(long routeId)
        {
            string url = Constants.RemoteAddress + Constants.DriverAPIUri + String.Format(CultureInfo.InvariantCulture, Constants.EndpointRouteStatus, routeId);
            return url;
        }

        public static RequestDto CreatePostRequestDto(RealmRoute route)
        {
            // No event object exists when the time is missing, so coordinates alone never produce
            // a started entry.
            JsonTimedEvent started = route.StartedDT == null ? null : new JsonTimedEvent { DT = route.StartedDT };
            if (started != null)
            {
                // Coordinates are attached only when both are set. A latitude with a null
                // longitude leaves Wgs84 unset.
                if (route.StartedWgs84Latitude != null && route.StartedWgs84Longitude != null)
                {
                    started.Wgs84 = new JsonWgs84 { Latitude = route.StartedWgs84Latitude, Longitude = route.StartedWgs84Longitude };
                }
            }

            // Finished follows the same rules, so a route with StartedDT set and FinishedDT null
            // sends a started event and a null finished.
            JsonTimedEvent finished = route.FinishedDT == null ? null : new JsonTimedEvent { DT = route.FinishedDT };
            if (finished != null)
            {
                if (route.FinishedWgs84Latitude != null && route.FinishedWgs84Longitude != null)
                {
                    finished.Wgs84 = new JsonWgs84 { Latitude = route.FinishedWgs84Latitude, Longitude = route.FinishedWgs84Longitude };
                }
            }

            var requestDto = new RequestDto {
                                Route = new RouteDto {  Started = started, Finished = finished }
                            };

            return requestDto;
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class RequestDto : RequestDtoBase
        {
            [JsonProperty("route")]
            public RouteDto Route { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class RouteDto
        {            
            [JsonProperty("started")]
            public JsonTimedEvent Started { get; set; }

            [JsonProperty("finished")]
            public JsonTimedEvent Finished { get; set; }
        }
        
    }
}
