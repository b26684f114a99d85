/*
 * Defines the address and the JSON contract for sending a newly built route to the server.
 * CreateRequestDto leaves the mapping to ObjectMapper.RouteToNewRouteRequest and returns its
 * RequestDto. In that shape, visits and task pairs nest under the route, tasks under each visit,
 * and order rows under each order. The reply repeats route and orders and adds an IdMap list that
 * pairs temporary ids with permanent ones. Most classes are OptIn, so only JsonProperty members
 * are written, and NullValueHandling.Ignore drops chosen optional fields when they are null.
 */
using System;
using System.Collections.Generic;
using Android.Locations;
using Newtonsoft.Json;

namespace VallaNix
{
    public class EndpointRouteNew
    {
        public static string Uri
        {
            get
            {
                return Constants.RemoteAddress + Constants.DriverAPIUri + Constants.EndpointRouteNew;
            }
        }

        public static RequestDto CreateRequestDto(RealmRoute route)
        {                            
            RequestDto requestDto = ObjectMapper.RouteToNewRouteRequest(route);            
            return requestDto;
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class ResponseDto : ResponseDtoBase
        {
            [JsonProperty("route")]
            public RouteDto Route { get; set; }            

            /// <summary>
            /// Orders starts as an empty list, so a reply without orders leaves it empty rather
            /// than null. IdMap has no initializer and stays null when the key is absent.
            /// </summary>
            [JsonProperty("orders")]
            public List<OrderDto> Orders { get; set; } = new List<OrderDto>();

            [JsonProperty("idMap")]
            public List<IdMapItemDto> IdMap { get; set; }
        }

        /// <summary>
        /// Each entry pairs a temporary id with a permanent one. Both are nullable, so either may
        /// be missing in a reply.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class IdMapItemDto
        {
            [JsonProperty("temporaryId")]
            public long? TemporaryId { get; set; }

            [JsonProperty("permanentId")]
            public long? PermanentId { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class RequestDto : RequestDtoBase
        {
            [JsonProperty("route")]
            public RouteDto Route { get; set; }

            /// <summary>
            /// Initialized empty, so a request built with no orders still writes orders as an empty
            /// array.
            /// </summary>
            [JsonProperty("orders")]
            public List<OrderDto> Orders { get; set; } = new List<OrderDto>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class RouteDto
        {
            [JsonProperty("Id")]
            public long? Id { get; set; }

            /// <summary>
            /// Left out of the output when null, while Id, name and the lists carry no such
            /// setting.
            /// </summary>
            [JsonProperty("ident", NullValueHandling = NullValueHandling.Ignore)]
            public string RouteIdentity { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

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

            /// <summary>
            /// Each place field is dropped from the output when null, so only the place details
            /// that were set appear in the JSON.
            /// </summary>
            [JsonProperty("placeId", NullValueHandling = NullValueHandling.Ignore)]
            public long? PlaceId { get; set; }

            [JsonProperty("placeName", NullValueHandling = NullValueHandling.Ignore)]
            public string PlaceName { get; set; }

            [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
            public string Address { get; set; }

            [JsonProperty("postalCode", NullValueHandling = NullValueHandling.Ignore)]
            public string PostalCode { get; set; }

            [JsonProperty("town", NullValueHandling = NullValueHandling.Ignore)]
            public string Town { get; set; }

            [JsonProperty("tasks")]
            public List<TaskDto> Tasks { get; set; } = new List<TaskDto>();
        }

        /// <summary>
        /// OptOut writes every public property. With no JsonProperty names, the keys come from the
        /// property names rather than the camel-case keys used elsewhere.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class AdditionalInfoDto
        {
            public string InfoText { get; set; }
            public string Guid { get; set; }
            public List<AttachmentDto> Attachments { get; set; } = new List<AttachmentDto>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class AttachmentDto
        {
            [JsonProperty("mimeType")]
            public string MimeType { get; set; }

            /// <summary>
            /// Content is written under the key base64, not content.
            /// </summary>
            [JsonProperty("base64")]
            public string Content { get; set; }

            [JsonProperty("guid")]
            public string Guid { get; set; }
        }

        /// <summary>
        /// Unlike EndpointRouteDrop.TaskPairDto, both ids are nullable here, so an unset id is not
        /// forced to 0.
        /// </summary>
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

            [JsonProperty("subtype")]
            public string SubType { get; set; }

            [JsonProperty("orderRowId")]
            public long? OrderRowId { get; set; }

            /// <summary>
            /// The two amount blocks and the loader are omitted when null, whereas id, subtype and
            /// orderRowId carry no such setting.
            /// </summary>
            [JsonProperty("amountsOrdered", NullValueHandling = NullValueHandling.Ignore)]
            public AmountsDto AmountsOrdered { get; set; }

            [JsonProperty("amountsPlanned", NullValueHandling = NullValueHandling.Ignore)]
            public AmountsDto AmountsPlanned { get; set; }

            [JsonProperty("loader", NullValueHandling = NullValueHandling.Ignore)]
            public LoaderDto Loader { get; set; }

            [JsonProperty("waybillnumber", NullValueHandling = NullValueHandling.Ignore)]
            public string WaybillNumber { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class LoaderDto
        {
            [JsonProperty("ident")]
            public string Ident { get; set; }
        }

        /// <summary>
        /// OptOut with no JsonProperty names, so every public property is written under its own
        /// name. TimeDT and CustomTimeDT are strings, so their format is whatever the caller puts
        /// in.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class ReclamationDto
        {
            public long? TaskId { get; set; }
            public string OrderNumber { get; set; }
            public string WaybillNumber { get; set; }
            public string TimeDT { get; set; }
            public string CustomTimeDT { get; set; }
            public string Info { get; set; }
            public string Location { get; set; }
            public string Product { get; set; }
            public string CorrectiveActions { get; set; }
            public string Guid { get; set; }
            public IList<AttachmentDto> Attachments { get; set; } = new List<AttachmentDto>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class AmountsDto
        {
            [JsonProperty("unitId")]
            public long? UnitId { get; set; }

            /// <summary>
            /// RealAmount maps to the key amount and PlannedAmount to planAmount. Both are nullable
            /// decimals, so a missing value stays null instead of 0.
            /// </summary>
            [JsonProperty("amount")]
            public decimal? RealAmount { get; set; }

            [JsonProperty("planAmount")]
            public decimal? PlannedAmount { get; set; }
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

            [JsonProperty("autoNumber")]
            public long? AutoNumber { get; set; }

            [JsonProperty("customerId", NullValueHandling = NullValueHandling.Ignore)]
            public long? CustomerId { get; set; }

            [JsonProperty("provisionalCustomer", NullValueHandling = NullValueHandling.Ignore)]
            public ProvisionalCustomerDto ProvisionalCustomer { get; set; }

            [JsonProperty("customerReference")]
            public string CustomerReference { get; set; }

            [JsonProperty("open")]
            public bool? Open { get; set; }

            /// <summary>
            /// IgnoreAndPopulate leaves the party out of the output when it is null, its default.
            /// On reading, it sets that default when the key is missing.
            /// </summary>
            [JsonProperty("consignor", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
            public JsonParty Consignor { get; set; }

            [JsonProperty("consignee", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
            public JsonParty Consignee { get; set; }


            /// <summary>
            /// Json.NET calls ShouldSerialize methods by naming convention. Returning false keeps
            /// autoNumber out of every outgoing order, while a reply can still fill it.
            /// </summary>
            public bool ShouldSerializeAutoNumber()
            {
                return false;
            }

            /// <summary>
            /// Null and empty both skip the key: "" writes nothing, while "R1" writes
            /// customerReference: "R1".
            /// </summary>
            public bool ShouldSerializeCustomerReference()
            {
                return !string.IsNullOrEmpty(CustomerReference);
            }

            [JsonProperty("orderRows")]
            public List<OrderRowDto> OrderRows { get; set; } = new List<OrderRowDto>();
        }

        /// <summary>
        /// OptOut, but each member has JsonProperty, so the explicit keys still apply. The
        /// hazardous material block follows the same IgnoreAndPopulate rule as the order parties.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class OrderRowDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            [JsonProperty("cargoId", NullValueHandling = NullValueHandling.Ignore)]
            public long? CargoId { get; set; }

            [JsonProperty("billingName", NullValueHandling = NullValueHandling.Ignore)]
            public string BillingName { get; set; }


            [JsonProperty("hazardousMaterial", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
            public JsonHazardousMaterial HazardousMaterial { get; set; }
        }

        /// <summary>
        /// Unlike the visit place fields, none of these carries NullValueHandling, so no attribute
        /// drops them when they are null.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class ProvisionalCustomerDto
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("address")]
            public string Address { get; set; }

            [JsonProperty("postalCode")]
            public string PostalCode { get; set; }

            [JsonProperty("postOffice")]
            public string PostOffice { get; set; }

            [JsonProperty("email")]
            public string Email { get; set; }

            [JsonProperty("telephone")]
            public string Telephone { get; set; }
        }
    }
}
