/*
 * Builds the address and body for posting a place to the loader named in the address.
 */
using System;
using Newtonsoft.Json;

namespace VallaNix
{
    class EndpointLoadingRequestPlace
    {
        /// <summary>
        /// The loader ident is percent-escaped before it goes into the format string, so a slash or
        /// a space in it can't change the path. InvariantCulture keeps the formatting fixed.
        /// </summary>
        public static string GetUri(string loaderIdent)
        {
            return Constants.ServerUrl + String.Format(System.Globalization.CultureInfo.InvariantCulture, Constants.EndpointLoadingRequestPlace, Uri.EscapeDataString(loaderIdent));
        }

        /// <summary>
        /// Only the place id is sent, wrapped in a place object.
        /// </summary>
        public static RequestDto CreateRequest(long placeId)
        {
            return new RequestDto()
            {
                Place = new PlaceDto()
                {
                    Id = placeId
                }
            };
        }

		public class RequestDto : RequestDtoBase
        {
            [JsonProperty("place")]
            public PlaceDto Place { get; set; }
		}

        public class PlaceDto
        {
            [JsonProperty("id")]
            public long Id { get; set; }
        }
	}
}
