/*
 * Builds the address for fetching a route's suggested drop places and models the reply as a list
 * of places. The route id is put into the Constants template with InvariantCulture, and unlike the
 * route-visit URIs no DriverAPIUri segment is added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace VallaNix
{
    public class EndpointSuggestedDropPlaces
    {
        public static string GetUri(long routeId)
        {
            return MobApiMyAccount.Uri + string.Format(CultureInfo.InvariantCulture, Constants.EndpointSuggestedDropPlaces, routeId);
        }

        public class ResponseDto : ResponseDtoBase
        {
            [JsonProperty("suggestedDropPlaces")]
            public List<JsonPlace> SuggestedDropPlaces { get; set; }
        }

    }
}
