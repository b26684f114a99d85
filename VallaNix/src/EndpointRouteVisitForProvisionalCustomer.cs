/*
 * Defines the request that posts a route's visits when an order belongs to a provisional customer.
 * The URI is built for each route id. The body holds an empty route object and a list of orders,
 * each carrying an id plus either a customer id or a provisional customer. CreatePostRequestDto
 * leaves all mapping from the stored route to ObjectMapper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace VallaNix
{
    class EndpointRouteVisitForProvisionalCustomer
    {
        public static string Uri(long routeId)
        {
            // InvariantCulture keeps the route id free of culture-specific digit formatting; the
            // result is the same path as EndpointRouteVisitsForNewVisits.Uri.
            return MobApiMyAccount.Uri + Constants.DriverAPIUri + string.Format(CultureInfo.InvariantCulture, Constants.EndpointRouteVisits, routeId);
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class RequestDto : RequestDtoBase
        {
            [JsonProperty("route")]
            public RouteDto Route { get; set; } = new RouteDto();

            [JsonProperty("orders")]
            public List<OrderDto> Orders { get; set; } = new List<OrderDto>();
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class ResponseDto : ResponseDtoBase
        {
        }

        /// <summary>
        /// Has no properties, so it serializes as an empty JSON object under the route key.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class RouteDto
        {
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class OrderDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            [JsonProperty("customerId")]
            public long? CustomerId { get; set; }

            [JsonProperty("provisionalCustomer")]
            public IProvisionalCustomerDto ProvisionalCustomer { get; set; }
        }

        public static RequestDto CreatePostRequestDto(RealmRoute route)
        {
            var dto = ObjectMapper.OrderToRouteVisitDtoForProvisionalCustomer(route);
            return dto;
        }
    }
}
