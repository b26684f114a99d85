/*
 * Describes the request sent to the route visits endpoint for a route whose visits already exist,
 * and builds the URL it goes to. Uri joins the remote address, the driver API path and a
 * route-specific path. CreatePostRequestDto hands the route to ObjectMapper, which fills the
 * nested DTOs below. The body holds a route with its visits, and the route's orders with their
 * rows. Each visit carries its tasks, acknowledgements, reclamations and reverse logistics.
 * Several DTOs use Json.NET ShouldSerialize methods or null and default handling, so the JSON that
 * is written differs from the object graph.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using VallaNix;

namespace VallaNix
{
    public class EndpointRouteVisitsForExistingVisits
    {
        public static bool UseTestData = false;

        /// <summary>
        /// Formats routeId into the endpoint path with the invariant culture, so the URL text does
        /// not depend on the device's culture settings.
        /// </summary>
        public static string Uri(long routeId)
        {
            var url = Constants.RemoteAddress + Constants.DriverAPIUri + string.Format(CultureInfo.InvariantCulture, Constants.EndpointRouteVisits, routeId);
            return url;
        }

        // For testing
        public static ResponseDto GetTestResponse(RequestDto req)
        {
            // Returns a response with no values set; ResponseDto declares no members of its own.
            var response = new ResponseDto();

            return response;
        }

        /// <summary>
        /// All mapping from the route happens in ObjectMapper; this method adds nothing to its
        /// result.
        /// </summary>
        public static RequestDto CreatePostRequestDto(RealmRoute route)
        {
            return ObjectMapper.RouteToRequestDtoForExistingVisits(route);
        }

        #region JSON DTO



        [JsonObject(MemberSerialization.OptIn)]
        public class RequestDto : RequestDtoBase
        {
            [JsonProperty("route")]
            public RouteDto Route { get; set; }
            
            /// <summary>
            /// Json.NET calls this before writing Orders, so the orders key is left out of the JSON
            /// when the list is empty instead of being written as an empty array.
            /// </summary>
            public bool ShouldSerializeOrders()
            {
                return Orders.Any();
            }
            
            [JsonProperty("orders")]
            public List<OrderDto> Orders { get; set; } = new List<OrderDto>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class ResponseDto : ResponseDtoBase
        {
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class RouteDto
        {
            [JsonProperty("visits")]
            public List<VisitDto> Visits { get; set; } = new List<VisitDto>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class VisitDto
        {
            /// <summary>
            /// Id, PlaceId and PlaceName have no null handling, so under default settings they are
            /// written as null when unset, unlike the three address fields below.
            /// </summary>
            [JsonProperty("visitId")]
            public long? Id { get; set; }

            [JsonProperty("placeId")]
            public long? PlaceId { get; set; }

            [JsonProperty("placeName")]
            public string PlaceName { get; set; }

            /// <summary>
            /// NullValueHandling.Ignore drops the key entirely when the value is null, so the
            /// backend receives no address key rather than a null one; postalCode and town work the
            /// same way.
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

            [JsonProperty("reclamations")]
            public List<ReclamationDto> Reclamations { get; set; } = new List<ReclamationDto>();

            [JsonProperty("reverseLogistics")]
            public List<ReverseLogisticsDto> ReverseLogistics { get; set; } = new List<ReverseLogisticsDto>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class TaskDto
        {
            #region FROM DRIVER APP

            [JsonProperty("id")]
            public long? Id { get; set; }

            /// <summary>
            /// The default of a long? is null, so DefaultValueHandling.Ignore omits replacedWith
            /// whenever no replacement id is set.
            /// </summary>
            [JsonProperty("replacedWith", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public long? ReplacedWith { get; set; }

            [JsonProperty("waybillNumber")]
            public string WaybillNumber { get; set; }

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
            /// Has no JsonProperty, so under OptIn it is never written; it only steers the three
            /// ShouldSerialize methods below.
            /// </summary>
            public TaskType TaskType { get; set; }

            /// <summary>
            /// Km is written only for unloading tasks, and for every other type the key is omitted.
            /// Example: a Loading task with Km 12.5 sends no km key at all.
            /// </summary>
            public bool ShouldSerializeKm()
            {
                return TaskType == TaskType.Unloading;
            }

            /// <summary>
            /// CustomerReference, and Loader in the next method, are written only for loading
            /// tasks.
            /// </summary>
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


            [JsonProperty("readPackages")]
            public List<PackageDto> ReadPackages { get; set; } = new List<PackageDto>();
            #endregion
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class PackageDto
        {
            [JsonProperty("identificationCode")]
            public string IdentificationCode { get; set; }

            [JsonProperty("packageType")]
            public PackageTypeIdentityDto PackageType { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class LoaderDto
        {
            [JsonProperty("ident")]
            public string Ident { get; set; }
        }

        /// <summary>
        /// OptOut writes every public property, and none here has a JsonProperty attribute, so the
        /// keys follow the property names as the serializer settings render them, not the camelCase
        /// names set explicitly elsewhere in this file.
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

            public IList<FileReferenceDto> PreStoredAttachments { get; set; } = new List<FileReferenceDto>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class AmountsDto
        {
            [JsonProperty("unitId")]
            public long? UnitId { get; set; }

            /// <summary>
            /// Appears in JSON as amount; decimal? keeps the quantity exact instead of storing it
            /// as a binary floating-point value.
            /// </summary>
            [JsonProperty("amount")]
            public decimal? RealAmount { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class ReverseLogisticsDto
        {
            [JsonProperty("packageType")]
            public PackageTypeIdentityDto PackageType { get; set; }

            [JsonProperty("customer")]
            public CustomerIdDto Customer { get; set; }

            /// <summary>
            /// Non-nullable, so count is always written, as 0 when it was never assigned.
            /// </summary>
            [JsonProperty("count")]
            public int Count { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class PackageTypeIdentityDto
        {
            [JsonProperty("ident")]
            public string Ident { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class CustomerIdDto
        {
            /// <summary>
            /// Non-nullable long, so id is always present, as 0 if it was not assigned.
            /// </summary>
            [JsonProperty("id")]
            public long Id { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class OrderDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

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

            /// <summary>
            /// These are null by default, so DefaultValueHandling.Ignore omits hazardousMaterial,
            /// pickupPlace and deliveryPlace when they are not set.
            /// </summary>
            [JsonProperty("hazardousMaterial", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public JsonHazardousMaterial HazardousMaterial { get; set; }

            [JsonProperty("pickupPlace", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public OrderRowPlaceDto PickupPlace { get; set; }

            [JsonProperty("deliveryPlace", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public OrderRowPlaceDto DeliveryPlace { get; set; }

            /// <summary>
            /// Has no setter, so callers add to the list created here, and Json.NET fills this same
            /// list when reading.
            /// </summary>
            [JsonProperty("additionalInfos")]
            public List<AdditionalInfoDto> AdditionalInfos { get; } = new List<AdditionalInfoDto>();
        }

        /// <summary>
        /// OptOut with a JsonProperty on every member, so all six are written under the names given
        /// in the attributes.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class OrderRowPlaceDto
        {
            [JsonProperty("placeId")]
            public long? PlaceId { get; set; }
            [JsonProperty("placeName")]
            public string PlaceName { get; set; }
            [JsonProperty("address")]
            public string Address { get; set; }
            [JsonProperty("postalCode")]
            public string PostalCode { get; set; }
            [JsonProperty("town")]
            public string Town { get; set; }
            [JsonProperty("detail")]
            public string Detail { get; set; }
        }

        #endregion
    }
}
