/*
 * Builds the body that posts customer acknowledgements for a route's order rows to the
 * route-visits URI. The request nests orders, then order rows, then CustomerAcknowledgementDto
 * entries. The mapping from a RealmRoute is done by ObjectMapper. Every list starts out empty, so
 * the mapper can append without null checks, and an order with no rows serializes as an empty
 * array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace VallaNix
{
	internal class EndpointRouteVisitForOrderRowAcknowledgements
	{
		public static string Uri(long routeId)
		{
			// The route id is formatted with invariant culture into the route-visits template.
			return Constants.RemoteAddress + Constants.DriverAPIUri + string.Format(CultureInfo.InvariantCulture, Constants.EndpointRouteVisits, routeId);
		}

		public static RequestDto CreatePostRequestDto(RealmRoute route)
		{
			RequestDto b = ObjectMapper.RouteToRouteVisitDtoForOrderRowAcknowledgements(route);
			return b;
		}

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class RequestDto : RequestDtoBase
		{
			[JsonProperty("route")]
			public RouteDto Route { get; set; } = new RouteDto();

			[JsonProperty("orders")]
			public List<OrderDto> Orders { get; set; } = new List<OrderDto>();
		}

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class ResponseDto : ResponseDtoBase
		{

		}

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class RouteDto
		{

		}

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class OrderDto
		{
			[JsonProperty("id")]
			public long? Id { get; set; }

			[JsonProperty("orderRows")]
			public List<OrderRowDto> OrderRows { get; set; } = new List<OrderRowDto>();
		}

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class OrderRowDto
		{
			[JsonProperty("id")]
			public long? Id { get; set; }

			[JsonProperty("acknowledgements")]
			public List<CustomerAcknowledgementDto> Acknowledgements { get; set; } = new List<CustomerAcknowledgementDto>();
		}
	}
}
