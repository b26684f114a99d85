/*
 * Builds the server addresses and request bodies for loading-request calls, in a driver and a
 * loader variant. The URI helpers join Constants.RemoteAddress with a path formatted from a route
 * id or a guid. The Create methods map a RealmLoadingRequest into the matching nested DTO and wrap
 * it in a request envelope. The response classes read the same loadingRequest key, and the loader
 * reply also carries units.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace VallaNix
{
    public class EndpointLoadingRequest
    {
        public static string GetRouteUri(long routeId, string guid = null)
        {
            // The invariant culture keeps the route id text the same whatever the device locale.
            // The guid is percent-encoded before it is appended, so "a b" becomes ?guid=a%20b.
            string url = Constants.RemoteAddress + String.Format(CultureInfo.InvariantCulture, Constants.EndpointLoadingRequest, routeId);
            if (guid != null)
            {
                url += "?guid=" + Uri.EscapeDataString(guid);
            }
            return url;
        }

        public static string GetLoaderUri(string guid)
        {
            // A null guid makes Uri.EscapeDataString throw ArgumentNullException.
            return Constants.RemoteAddress + String.Format(CultureInfo.InvariantCulture, "/ldr/v2/loadingRequest?guid={0}", Uri.EscapeDataString(guid));
        }

        public static DriverRequestDto CreateDriverPostRequest(RealmLoadingRequest loadingRequest)
        {
            var postData = new DriverRequestDto()
            {
                LoadingRequest = R2MSApp.AutoObjectMapper.Map<DriverLoadingRequestDto>(loadingRequest)
            };
            return postData;
        }

        public static LoaderRequestDto CreateLoaderPostRequest(RealmLoadingRequest loadingRequest)
        {
            var postData = new LoaderRequestDto()
            {
                LoadingRequest = R2MSApp.AutoObjectMapper.Map<LoaderLoadingRequestDto>(loadingRequest)
            };
            return postData;
        }

        public class DriverRequestDto : RequestDtoBase
        {
            [JsonProperty("loadingRequest")]
            public DriverLoadingRequestDto LoadingRequest { get; set; }
        }

        public class LoaderRequestDto : RequestDtoBase
        {
            [JsonProperty("loadingRequest")]
            public LoaderLoadingRequestDto LoadingRequest { get; set; }
        }

        public class DriverResponseDto : ResponseDtoBase
        {
            [JsonProperty("loadingRequest")]
            public DriverLoadingRequestDto LoadingRequest { get; set; }   
        }

        public class LoaderResponseDto : ResponseDtoBase
        {
            [JsonProperty("loadingRequest")]
            public LoaderLoadingRequestDto LoadingRequest { get; set; }

            /// <summary>
            /// A reply without a units key leaves this empty list in place, so the property is not
            /// null.
            /// </summary>
            [JsonProperty("units")]
            public List<UnitDto> Units { get; set; } = new List<UnitDto>();
        }
    }
}
