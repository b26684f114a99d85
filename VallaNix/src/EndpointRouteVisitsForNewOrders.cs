/*
 * Turns a locally edited route into the payload that posts new visits, tasks, task pairs and
 * orders for one route, and defines the reply that maps ids. Negative ids mark records created on
 * the device: CreatePostRequestDto calls ToDtoForNewOrder, which keeps only visits holding a
 * negative-id task, pairs whose pickup id is negative, and orders with negative ids. The reply's
 * idMap pairs each temporary id with a permanent one, which GetTestResponse imitates by issuing
 * R2MSApp.DebugAutoIncrementId for every negative id in the request.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace VallaNix
{
    public class EndpointRouteVisitsForNewOrders
    {
        /// <summary>
        /// Expression-bodied, so it always returns false and cannot be switched on at run time,
        /// unlike the static fields of the other endpoint classes.
        /// </summary>
        public static bool UseTestData => false;

        /// <summary>
        /// Formats routeId into the EndpointDriverRouteVisits template with the invariant culture,
        /// so the number is written the same way on any device, then prefixes RemoteAddress.
        /// </summary>
        public static string Uri(long routeId) => Constants.RemoteAddress + string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                VallaNix.Constants.EndpointDriverRouteVisits,
                routeId);

        /// <summary>
        /// Wraps the route and the new orders from ToDtoForNewOrder into one request.
        /// </summary>
        public static RequestDto CreatePostRequestDto(RealmRoute route)
        {
            var (route2dto, orders) = ToDtoForNewOrder(route);

            var dto = new RequestDto()
            {
                Route = route2dto,
                Orders = orders,
            };

            return dto;
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class RequestDto : RequestDtoBase
        {
            [JsonProperty("route")]
            public RouteDto Route { get; set; }

            [JsonProperty("orders")]
            public List<OrderDto> Orders { get; set; } = new List<OrderDto>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class ResponseDto : ResponseDtoBase
        {
            /// <summary>
            /// Each entry links a TemporaryId sent in the request to the PermanentId assigned for
            /// it.
            /// </summary>
            [JsonProperty("idMap")]
            public List<EndPointIdMap> IdMap { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class RouteDto
        {
            [JsonProperty("visits")]
            public List<VisitDto> Visits { get; set; } = new List<VisitDto>();

            [JsonProperty("taskPairs")]
            public List<TaskPairDto> TaskPairs { get; set; } = new List<TaskPairDto>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class VisitDto
        {
            [JsonProperty("visitId")]
            public long? Id { get; set; }

            [JsonProperty("placeId")]
            public long? PlaceId { get; set; }

            /// <summary>
            /// Ignored when null, so clearing PlaceName for an existing visit drops the key instead
            /// of sending placeName: null.
            /// </summary>
            [JsonProperty("placeName", NullValueHandling = NullValueHandling.Ignore)]
            public string PlaceName { get; set; }

            [JsonProperty("arrived")]
            public JsonTimedEvent Arrived { get; set; }

            [JsonProperty("departed")]
            public JsonTimedEvent Departed { get; set; }

            [JsonProperty("tasks")]
            public List<TaskDto> Tasks { get; set; } = new List<TaskDto>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class TaskPairDto
        {
            [JsonProperty("pickupTaskId")]
            public long? PickupTaskId { get; set; }

            [JsonProperty("deliveryTaskId")]
            public long? DeliveryTaskId { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class TaskDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            /// <summary>
            /// Subtype and OrderRowId are left out when null; ToDtoForNewOrder nulls both for
            /// existing tasks, so only new tasks carry them.
            /// </summary>
            [JsonProperty("subtype", NullValueHandling = NullValueHandling.Ignore)]
            public string Subtype { get; set; }

            [JsonProperty("orderRowId", NullValueHandling = NullValueHandling.Ignore)]
            public long? OrderRowId { get; set; }

            [JsonProperty("amountsOrdered")]
            public AmountsDto AmountsOrdered { get; set; }

            [JsonProperty("amountsPlanned")]
            public AmountsDto AmountsPlanned { get; set; }

            [JsonProperty("loader")]
            public LoaderDto Loader { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class LoaderDto
        {
            [JsonProperty("ident")]
            public string Ident { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class ExceptionTypeDto
        {
            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("info")]
            public string Info { get; set; }

            [JsonProperty("taskId")]
            public long? TaskId { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class OrderDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            [JsonProperty("customerId")]
            public Int64? CustomerId { get; set; }

            [JsonProperty("orderRows")]
            public List<OrderRowDto> OrderRows { get; set; } = new List<OrderRowDto>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class OrderRowDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            [JsonProperty("cargoId")]
            public long? CargoId { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class AmountsDto
        {
            [JsonProperty("unitId")]
            public long? UnitId { get; set; }

            [JsonProperty("amount")]
            public decimal? RealAmount { get; set; }

            [JsonProperty("planAmount")]
            public decimal? PlannedAmount { get; set; }
        }

        public static ResponseDto GetTestResponse(RequestDto req)
        {
            var serializedDto = Newtonsoft.Json.JsonConvert.SerializeObject(req);
            Console.WriteLine("POST START");
            Console.WriteLine("POST END");
            // Lifted comparison: an order row with a null Id fails Id < 0 and gets no mapping; the
            // same holds for the visits, tasks and orders below.
            var orderRowIdMaps = req.Orders.SelectMany(o => o.OrderRows).Where(or => or.Id < 0)
                                .Select(orow => new EndPointIdMap() { TemporaryId = orow.Id, PermanentId = R2MSApp.DebugAutoIncrementId }).ToList();
            var visitIdMaps = req.Route.Visits.Where(v => v.Id < 0)
                        .Select(v => new EndPointIdMap() { TemporaryId = v.Id, PermanentId = R2MSApp.DebugAutoIncrementId }).ToList();
            var taskIdMaps = req.Route.Visits.SelectMany(v => v.Tasks).Where(t => t.Id < 0)
                        .Select(t => new EndPointIdMap() { TemporaryId = t.Id, PermanentId = R2MSApp.DebugAutoIncrementId }).ToList();
            var orderIdMaps = req.Orders.Where(o => o.Id < 0)
                        .Select(o => new EndPointIdMap() { TemporaryId = o.Id, PermanentId = R2MSApp.DebugAutoIncrementId }).ToList();
            // The combined map lists order rows first, then visits, tasks and orders, e.g. one new
            // row -1 and one new visit -2 give two entries in that order.
            var idmaps = new List<EndPointIdMap>(orderRowIdMaps);
            idmaps.AddRange(visitIdMaps);
            idmaps.AddRange(taskIdMaps);
            idmaps.AddRange(orderIdMaps);

            var response = new ResponseDto()
            {
                IdMap = idmaps,
            };
            return response;
        }

        /// <summary>
        /// Returns the route DTO and a separate list of new orders; orders travel beside the route,
        /// not inside it.
        /// </summary>
        private static (RouteDto RouteDto, List<OrderDto> Orders)
                ToDtoForNewOrder(RealmRoute route)
        {
            var routeDto = UtilsReflection.GetAutoFilledMatchTypes<RouteDto>(route);
            var orders = new List<OrderDto>();

            var allTasksInVisits = route.Visits.SelectMany(v => v.Tasks.Where(t => t.Id < 0)).ToList();

            foreach (var visit in route.Visits)
            {
                // Only include visits with new tasks. Old ones already exist on server.
                if (!visit.Tasks.Any(t => t.Id < 0))
                    continue;

                VisitDto visitDto = UtilsReflection.GetAutoFilledMatchTypes<VisitDto>(visit);

                // Arrived is built only when ArrivedDT is non-blank, and a position only when both
                // coordinates are present; a single coordinate alone creates no position.
                if (!string.IsNullOrWhiteSpace(visit.ArrivedDT))
                {
                    visitDto.Arrived = new JsonTimedEvent();
                    visitDto.Arrived.DT = visit.ArrivedDT;
                    if (visit.ArrivedWgs84Latitude != null && visit.ArrivedWgs84Longitude != null)
                    {
                        visitDto.Arrived.Wgs84 = new JsonWgs84();
                        visitDto.Arrived.Wgs84.Latitude = visit.ArrivedWgs84Latitude;
                        visitDto.Arrived.Wgs84.Longitude = visit.ArrivedWgs84Longitude;
                    }
                }
                // Departed follows the same rule as Arrived.
                if (!string.IsNullOrWhiteSpace(visit.DepartedDT))
                {
                    visitDto.Departed = new JsonTimedEvent();
                    visitDto.Departed.DT = visit.DepartedDT;
                    if (visit.DepartedWgs84Latitude != null && visit.DepartedWgs84Longitude != null)
                    {
                        visitDto.Departed.Wgs84 = new JsonWgs84();
                        visitDto.Departed.Wgs84.Latitude = visit.DepartedWgs84Latitude;
                        visitDto.Departed.Wgs84.Longitude = visit.DepartedWgs84Longitude;
                    }
                }

                // Every task of an included visit is sent, old ones too; e.g. tasks -3 and 17 both
                // go out, but only -3 keeps subtype and orderRowId, since task 17 has both nulled
                // and they are then omitted from the JSON.
                foreach (var task in visit.Tasks)
                {
                    var taskDto = UtilsReflection.GetAutoFilledOneLevelDeep<TaskDto>(task, false);
                    if (task.Id >= 0)
                    {
                        taskDto.Subtype = null;
                        taskDto.OrderRowId = null;
                    }
                    visitDto.Tasks.Add(taskDto);
                }
                // A null visit id fails Id >= 0, so PlaceName is kept; only existing visits have
                // it cleared, while new visits send their place name.
                if (visitDto.Id >= 0)
                {
                    visitDto.PlaceName = null;
                }
                routeDto.Visits.Add(visitDto);
            }
            
            // Only the pickup id is tested: a pair is sent when PickupTaskId is negative.
            var newTaskPairs = route.TaskPairs.Where(tp => tp.PickupTaskId < 0);
            foreach (var tpair in newTaskPairs)
            {
                var taskPairDto = UtilsReflection.GetAutoFilledOneLevelDeep<TaskPairDto>(tpair, true);
                routeDto.TaskPairs.Add(taskPairDto);
            }

            // Only new orders are sent, each with all of its order rows, which are not filtered by
            // id.
            var newOrders = route.Orders.Where(o => o.Id < 0);
            foreach (var order in newOrders)
            {
                var orderDto = UtilsReflection.GetAutoFilledOneLevelDeep<OrderDto>(order, true);
                foreach (var orow in order.OrderRows)
                {
                    var orderRowDto = UtilsReflection.GetAutoFilledOneLevelDeep<OrderRowDto>(orow, true);
                    orderDto.OrderRows.Add(orderRowDto);
                }
                orders.Add(orderDto);
            }

            return (routeDto, orders);
        }
    }
}
