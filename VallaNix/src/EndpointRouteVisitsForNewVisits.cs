/*
 * Models the request that posts new or changed route visits, and the reply that pairs temporary
 * ids with permanent ones. Order rows, visits and tasks with negative ids are treated as
 * temporary, and the reply's IdMap gives each of them its permanent id. GetTestResponse imitates
 * that reply locally. CreatePostRequestDto fills the request through ObjectMapper. During Json.NET
 * serialization, the ShouldSerialize methods drop fields depending on the task type or on whether
 * an order is new.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace VallaNix
{
    public class EndpointRouteVisitsForNewVisits
    {
        public static bool UseTestData = false;

        public static string Uri(long routeId)
        {
            return MobApiMyAccount.Uri + Constants.DriverAPIUri + string.Format(CultureInfo.InvariantCulture, Constants.EndpointRouteVisits, routeId);
        }

        /// <summary>
        /// Collects every order row, visit and task whose id is negative and pairs each one with a
        /// value read from R2MSApp.DebugAutoIncrementId. Null, zero and positive ids are skipped,
        /// because a null long? compared with &lt; 0 gives false.
        /// </summary>
        public static ResponseDto GetTestResponse(RequestDto req)
        {
            // The result keeps the order used here: order rows first, then visits, then tasks. For
            // example, order row -1, visit -2 and task -3 give three map items in that order.
            var routeVisitOrderRows = req.Orders.SelectMany(o => o.OrderRows).Where(or => or.Id < 0);
            // ToList runs the query at this point, so each item reads DebugAutoIncrementId once,
            // rather than again every time a lazy query is enumerated.
            var orderRowMapItems = routeVisitOrderRows.Select(orow => new IdMapItemDto { TemporaryId = orow.Id, PermanentId = R2MSApp.DebugAutoIncrementId }).ToList();
            // Route has no default value in RequestDto, so it must be set before this call; a null
            // Route throws here.
            var routeVisits = req.Route.Visits.Where(v => v.Id < 0);
            var routeVisitMapItems = routeVisits.Select(v => new IdMapItemDto { TemporaryId = v.Id, PermanentId = R2MSApp.DebugAutoIncrementId }).ToList();
            // Takes tasks from every visit, including visits whose own id is not temporary.
            var taskVisitTasks = req.Route.Visits.SelectMany(v => v.Tasks).Where(t => t.Id < 0);
            var taskVisitTaskMapItems = taskVisitTasks.Select(t => new IdMapItemDto { TemporaryId = t.Id, PermanentId = R2MSApp.DebugAutoIncrementId }).ToList();

            // Copies into a new list, so the three partial lists are left unchanged when the
            // others are appended.
            var operations = new List<IdMapItemDto>(orderRowMapItems);
            operations.AddRange(routeVisitMapItems);
            operations.AddRange(taskVisitTaskMapItems);

            var testResp = new ResponseDto
            {
                IdMap = operations
            };

            return testResp;
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class RequestDto: RequestDtoBase
        {
            [JsonProperty("route")]
            public RouteDto Route { get; set; }

            [JsonProperty("orders")]
            public List<OrderDto> Orders { get; set; } = new List<OrderDto>();
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class ResponseDto: ResponseDtoBase
        {
            /// <summary>
            /// Each entry pairs a temporary id that was sent in the request with the permanent id
            /// to use from then on.
            /// </summary>
            [JsonProperty("idMap")]
            public List<IdMapItemDto> IdMap { get; set; }
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class IdMapItemDto
        {
            [JsonProperty("temporaryId")]
            public long? TemporaryId { get; set; }

            [JsonProperty("permanentId")]
            public long? PermanentId { get; set; }
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class RouteDto
        {
            [JsonProperty("visits")]
            public List<VisitDto> Visits { get; set; } = new List<VisitDto>();

            [JsonProperty("taskPairs")]
            public List<TaskPairDto> TaskPairs { get; set; } = new List<TaskPairDto>();
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class VisitDto
        {
            /// <summary>
            /// Serialized under the key visitId, not id as in the other DTOs here.
            /// </summary>
            [JsonProperty("visitId")]
            public long? Id { get; set; }

            [JsonProperty("placeId")]
            public long? PlaceId { get; set; }

            [JsonProperty("placeName")]
            public string PlaceName { get; set; }

            /// <summary>
            /// A null address, postal code or town is left out of the JSON instead of being written
            /// as null.
            /// </summary>
            [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
            public string Address { get; set; }

            [JsonProperty("postalCode", NullValueHandling = NullValueHandling.Ignore)]
            public string PostalCode { get; set; }

            [JsonProperty("town", NullValueHandling = NullValueHandling.Ignore)]
            public string Town { get; set; }

            [JsonProperty("arrived")]
            public JsonTimedEvent Arrived { get; set; }

            [JsonProperty("departed")]
            public JsonTimedEvent Departed { get; set; }

            [JsonProperty("tasks")]
            public List<TaskDto> Tasks { get; set; } = new List<TaskDto>();

            [JsonProperty("customerAcknowledgements")]
            public List<CustomerAcknowledgementDto> CustomerAcknowledgements { get; set; } = new List<CustomerAcknowledgementDto>();
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class TaskPairDto
        {
            [JsonProperty("pickupTaskId")]
            public long? PickupTaskId { get; set; }

            [JsonProperty("deliveryTaskId")]
            public long? DeliveryTaskId { get; set; }
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class TaskDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            /// <summary>
            /// Ignore leaves out the key when the value is null, which is the default for long?.
            /// </summary>
            [JsonProperty("replacedWith", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public long? ReplacedWith { get; set; }

            [JsonProperty("subtype")]
            public string Subtype { get; set; }

            [JsonProperty("orderRowId")]
            public long? OrderRowId { get; set; }

            [JsonProperty("amountsOrdered")]
            public AmountsDto AmountsOrdered { get; set; }

            [JsonProperty("amountsPlanned")]
            public AmountsDto AmountsPlanned { get; set; }

            [JsonProperty("loader")]
            public LoaderDto Loader { get; set; }

            [JsonProperty("weighingIdentifier")]
            public string WeighingIdentifier { get; set; }

            [JsonProperty("km")]
            public double? Km { get; set; }

            [JsonProperty("customerReference")]
            public string CustomerReference { get; set; }

            /// <summary>
            /// Has no JsonProperty, yet OptOut serialization still writes it under its property
            /// name; the ShouldSerialize methods below decide what to send based on it.
            /// </summary>
            public TaskType TaskType { get; set; }

            /// <summary>
            /// Json.NET calls ShouldSerializeX before writing X. Km is written only for unloading
            /// tasks, while CustomerReference and Loader are written only for loading tasks; any
            /// other task type sends none of the three.
            /// </summary>
            public bool ShouldSerializeKm()
            {
                return TaskType == TaskType.Unloading;
            }

            public bool ShouldSerializeCustomerReference()
            {
                return TaskType == TaskType.Loading;
            }

            public bool ShouldSerializeLoader()
            {
                return TaskType == TaskType.Loading;
            }

            [JsonProperty("taskAdditionalInfos")]
            public List<AdditionalInfoDto> TaskAdditionalInfos { get; set; } = new List<AdditionalInfoDto>();
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class LoaderDto
        {
            [JsonProperty("ident")]
            public string Ident { get; set; }
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class ExceptionTypeDto
        {
            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("info")]
            public string Info { get; set; }

            [JsonProperty("taskId")]
            public long? TaskId { get; set; }
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class OrderDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            [JsonProperty("provisionalCustomer")]
            public IProvisionalCustomerDto ProvisionalCustomer { get; set; }

            [JsonProperty("customerId")]
            public long? CustomerId { get; set; }

            /// <summary>
            /// The provisionalCustomer key is written only when an object is present, never as
            /// null.
            /// </summary>
            public bool ShouldSerializeProvisionalCustomer()
            {
                return ProvisionalCustomer != null;
            }

            /// <summary>
            /// CustomerId is sent only for an order with a negative Id that has a customer id, and
            /// a null Id counts as 0 so it never qualifies. For example, Id -5 with CustomerId 12
            /// writes customerId, while Id 7 with CustomerId 12 does not.
            /// </summary>
            public bool ShouldSerializeCustomerId()
            {
                return (Id ?? 0) < 0 && CustomerId.HasValue;
            }

            [JsonProperty("orderRows")]
            public List<OrderRowDto> OrderRows { get; set; } = new List<OrderRowDto>();
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class OrderRowDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            [JsonProperty("cargoId")]
            public long? CargoId { get; set; }

            [JsonProperty("billingName")]
            public string BillingName { get; set; }

            /// <summary>
            /// For a reference type, Ignore leaves out the key when the value is null.
            /// </summary>
            [JsonProperty("hazardousMaterial", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public JsonHazardousMaterial HazardousMaterial { get; set; }

            /// <summary>
            /// Get-only, so Json.NET adds items into the existing list when reading, and code must
            /// add items to the list rather than assign a new one.
            /// </summary>
            [JsonProperty("additionalInfos")]
            public List<AdditionalInfoDto> AdditionalInfos { get; } = new List<AdditionalInfoDto>();
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class AmountsDto
        {
            [JsonProperty("unitId")]
            public long? UnitId { get; set; }

            /// <summary>
            /// The JSON key amount maps to RealAmount, and planAmount maps to PlannedAmount.
            /// </summary>
            [JsonProperty("amount")]
            public decimal? RealAmount { get; set; }

            [JsonProperty("planAmount")]
            public decimal? PlannedAmount { get; set; }
        }
        /// <summary>
        /// ObjectMapper builds the whole body from the stored route, and the result is returned
        /// unchanged.
        /// </summary>
        public static RequestDto CreatePostRequestDto(RealmRoute route)
        {
            var dto = ObjectMapper.RouteToRouteVisitDtoForNewVisits(route);
            return dto;
        }
    }
}
