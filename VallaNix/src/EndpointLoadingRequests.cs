/*
 * Gives the address for listing loading requests at one place, and the response that carries those
 * requests together with a list of units.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
    public class EndpointLoadingRequests
    {
        public static string GetUri(long placeId)
        {
            // The id becomes a placeId query parameter. Example: 42 gives "?placeId=42" appended
            // to the endpoint.
            return Constants.ServerUrl + String.Format(System.Globalization.CultureInfo.InvariantCulture, Constants.EndpointLoadingRequests + "?placeId={0}", placeId);
        }

        public class ReponseDto : ResponseDtoBase
        {
            [JsonProperty("loadingRequests")]
            public List<LoaderLoadingRequestDto> LoadingRequests { get; set; } = new List<LoaderLoadingRequestDto>();

            [JsonProperty("units")]
            public List<UnitDto> Units { get; set; } = new List<UnitDto>();
        }
    }
}
