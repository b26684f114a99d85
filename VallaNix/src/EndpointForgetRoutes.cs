/*
 * Gives the address of the forget-routes endpoint and builds its request body, which holds one
 * identity object per route id.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace VallaNix
{
	public class EndpointForgetRoutes
	{
		public static string Uri
		{
			get { return Constants.ServerUrl + Constants.EndpointForgetRoutes; }
		}

		/// <summary>
		/// The ids are copied into a list right away, so the input is enumerated once. An empty
		/// input gives an empty array. Example: ids 5 and 9 give forgetRoutes entries {"id":5} and
		/// {"id":9}.
		/// </summary>
		public static RequestDto CreatePostRequestDto(IEnumerable<long> routeIds)
		{
			var routes = routeIds.Select(c => new RouteIdentityDto() { RouteId = c }).ToList();
            var dto = new RequestDto() { Routes = routes };
            return dto;
        }

		[JsonObject(MemberSerialization.OptIn)]
        public class RouteIdentityDto
        {
            [JsonProperty("id")]
            public long RouteId { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class RequestDto : RequestDtoBase
        {
            [JsonProperty("forgetRoutes")]
            public List<RouteIdentityDto> Routes { get; set; }
		}
	}
}
