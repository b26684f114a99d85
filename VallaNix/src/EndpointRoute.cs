/*
 * Maps the JSON of a route response onto nested classes that Newtonsoft.Json reads and writes, and
 * builds a hand-made sample of that response in memory. Uri joins shared constants and a route id
 * into a request address. ResponseDto is the root: a route holding visits, each visit holding
 * tasks, next to flat lists of orders, cargos, units, loaders and customers that the nested
 * objects point into by id or ident. GetTestResponse fills that same graph in code, and a static
 * counter makes it return a populated route and a null route on alternate calls.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VallaNix
{
    public class EndpointRoute
    {
        /// <summary>
        /// Static, so one setting is shared by the whole process; GetTestResponse does not check
        /// it, so callers that read this flag choose between the sample data and a real request.
        /// </summary>
        public static bool UseTestData = false;
        /// <summary>
        /// Call counter behind GetTestResponse's alternation; it only ever holds 0, 1 or 2 and is
        /// shared by all callers, because it is static.
        /// </summary>
        private static int TestResponseCount = 0;

        /// <summary>
        /// Concatenates three parts in a fixed order: remote address, then API path, then the route
        /// template with routeId formatted in. The invariant culture keeps the id's text the same
        /// whatever the device's regional settings are, so the address never changes with locale.
        /// </summary>
        public static string Uri(long routeId) { return Constants.RemoteAddress + Constants.DriverAPIUri + string.Format(CultureInfo.InvariantCulture, Constants.EndpointRoute, routeId);}


        /// <summary>
        /// Root object of the response; it adds its own collections to whatever ResponseDtoBase
        /// carries. Without a JsonObject attribute it uses Newtonsoft's default opt-out mode, so
        /// every public property is mapped, here each under the name its attribute gives.
        /// </summary>
        public class ResponseDto : ResponseDtoBase
        {
            [JsonProperty("route")]
            public RouteDto Route { get; set; }

            /// <summary>
            /// Every list starts as an empty instance, so a key missing from the JSON leaves an
            /// empty list rather than null; an explicit JSON null still overwrites it with null.
            /// </summary>
            [JsonProperty("orders")]
            public List<OrderDto> Orders { get; set; } = new List<OrderDto>();

            [JsonProperty("cargos")]
            public List<CargoDto> Cargos { get; set; } = new List<CargoDto>();

            [JsonProperty("units")]
            public List<UnitDto> Units { get; set; } = new List<UnitDto>();

            [JsonProperty("loaders")]
            public List<LoaderDto> Loaders { get; set; } = new List<LoaderDto>();

            [JsonProperty("customers")]
            public List<CustomerDto> Customers { get; set; } = new List<CustomerDto>();

            [JsonProperty("packageTypes")]
            public List<EndpointPackageTypes.PackageTypeDto> PackageTypes { get; set; } = new List<EndpointPackageTypes.PackageTypeDto>();
        }

        /// <summary>
        /// In opt-in mode only members carrying JsonProperty are read or written, so a new property
        /// stays invisible to JSON until it gets the attribute.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class RouteDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            /// <summary>
            /// Text identity, separate from the numeric Id; both are nullable or reference types,
            /// so either can be absent in a payload.
            /// </summary>
            [JsonProperty("ident")]
            public string RouteIdentity { get; set; }

            [JsonProperty("driverIdent")]
            public string DriverIdentification { get; set; }

            [JsonProperty("cancel")]
            public bool? Cancel { get; set; }

            [JsonProperty("name")]
            public string RouteName { get; set; }

            [JsonProperty("transportMode")]
            public string TransportMode { get; set; }

            /// <summary>
            /// Kept as raw text rather than parsed, so a malformed timestamp does not fail
            /// deserialization; whoever needs a date has to parse it.
            /// </summary>
            [JsonProperty("planStartDT")]
            public string PlannedStartDT { get; set; } // iso 8601

            [JsonProperty("started")]
            public JsonTimedEvent Started { get; set; }

            [JsonProperty("finished")]
            public JsonTimedEvent Finished { get; set; }

            /// <summary>
            /// Ordered stops of the route; in the sample data, pickups and deliveries alternate
            /// through this list.
            /// </summary>
            [JsonProperty("visits")]
            public List<VisitDto> Visits { get; set; } = new List<VisitDto>();

            /// <summary>
            /// Links a pickup task to its delivery task by TaskDto.Id, not by position in the visit
            /// list.
            /// </summary>
            [JsonProperty("taskPairs")]
            public List<TaskPairDto> TaskPairs { get; set; } = new List<TaskPairDto>();

            /// <summary>
            /// Route-level exception entries; each can point at a task through TaskId.
            /// </summary>
            [JsonProperty("exceptions")]
            public List<ExceptionTypeDto> Exceptions { get; set; } = new List<ExceptionTypeDto>();
        }

        /// <summary>
        /// One stop on the route, with place details, planned times and the tasks done there.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class VisitDto
        {
            [JsonProperty("visitId")]
            public long? Id { get; set; }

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

            [JsonProperty("contactPerson")]
            public string ContactPerson { get; set; }

            [JsonProperty("telephone")]
            public string Telephone { get; set; }

            [JsonProperty("drivingInstructions")]
            public string DrivingInstructions { get; set; }

            [JsonProperty("extId")]
            public string ExtId { get; set; }

            /// <summary>
            /// Coordinates arrive as a nested object of the JsonWgs84 type, not as two flat
            /// numbers.
            /// </summary>
            [JsonProperty("wgs84")]
            public JsonWgs84 Wgs84 { get; set; }

            [JsonProperty("planArriveDT")]
            public string PlannedArrivalDT { get; set; } // iso 8601

            [JsonProperty("planDepartDT")]
            public string PlannedDepartureDT { get; set; } // iso 8601

            [JsonProperty("info")]
            public string Info { get; set; }

            [JsonProperty("isHazMat")]
            public bool? IsHazMat { get; set; }

            [JsonProperty("arrived")]
            public JsonTimedEvent Arrived { get; set; }

            [JsonProperty("departed")]
            public JsonTimedEvent Departed { get; set; }

            /// <summary>
            /// Unlike the nullable flags of this class, these two are plain bools: a key missing
            /// from the JSON reads as false, so absent and false cannot be told apart.
            /// </summary>
            [JsonProperty("allowLoadingRequest")]
            public bool AllowLoadingRequest { get; set; }
            [JsonProperty("requireLoader")]
            public bool RequireLoader { get; set; }

            /// <summary>
            /// Per-customer package counts tied to this visit, each referring to a package type by
            /// ident and to a customer by id.
            /// </summary>
            [JsonProperty("reverseLogistics")]
            public List<ReverseLogisticsDto> ReverseLogistics { get; set; } = new List<ReverseLogisticsDto>();

            /// <summary>
            /// Tasks done at this stop; the sample data puts exactly one task in each visit.
            /// </summary>
            [JsonProperty("tasks")]
            public List<TaskDto> Tasks { get; set; } = new List<TaskDto>();
        }

        /// <summary>
        /// One reverse-logistics line: how many packages of one type belong to one customer.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class ReverseLogisticsDto
        {
            [JsonProperty("packageType")]
            public PackageTypeIdentityDto PackageType { get; set; }

            [JsonProperty("customer")]
            public CustomerIdDto Customer { get; set; }

            /// <summary>
            /// Plain int, so an absent count reads as 0.
            /// </summary>
            [JsonProperty("count")]
            public int Count { get; set; }
        }

        /// <summary>
        /// Reference to a package type by text ident only, used where a full package type object
        /// isn't embedded.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class PackageTypeIdentityDto
        {
            [JsonProperty("ident")]
            public string Ident { get; set; }
        }

        /// <summary>
        /// Reference to a customer by id only; the id is a non-nullable long, so a missing key
        /// reads as 0 instead of null.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class CustomerIdDto
        {
            [JsonProperty("id")]
            public long Id { get; set; }
        }

        /// <summary>
        /// Pairs a pickup task with its delivery task; both ids refer to TaskDto.Id values found in
        /// the route's visits.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class TaskPairDto
        {
            [JsonProperty("pickupTaskId")]
            public long? PickupTaskId { get; set; }

            [JsonProperty("deliveryTaskId")]
            public long? DeliveryTaskId { get; set; }
        }

        /// <summary>
        /// One unit of work at a visit; it points into the response's lookup lists through
        /// OrderRowId, AmountsDto.UnitId and LoaderIdentityDto.Ident.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class TaskDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            /// <summary>
            /// When written out, a null value is left out of the JSON entirely instead of being
            /// sent as null; this setting has no effect on reading.
            /// </summary>
            [JsonProperty("replacedWith", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public long? ReplacedWith { get; set; }

            [JsonProperty("subtype")]
            public string Subtype { get; set; }

            [JsonProperty("waybillnumber")]
            public string WaybillNumber { get; set; }

            [JsonProperty("mandatoryPackageRead")]
            public string MandatoryPackageRead { get; set; } // Only NONE/same as in API spec

            [JsonProperty("mandatorySignature")]
            public bool? MandatorySignature { get; set; }

            /// <summary>
            /// Refers to OrderRowDto.Id inside one of the response's orders; in the sample data,
            /// tasks 1 and 2 use row 1 and tasks 3 to 6 use row 2.
            /// </summary>
            [JsonProperty("orderRowId")]
            public long? OrderRowId { get; set; }

            /// <summary>
            /// Both amount sets share the AmountsDto shape, so each carries its own unit id and may
            /// use a different unit.
            /// </summary>
            [JsonProperty("amountsOrdered")]
            public AmountsDto AmountsOrdered { get; set; }

            [JsonProperty("amountsPlanned")]
            public AmountsDto AmountsPlanned { get; set; }

            /// <summary>
            /// Nullable position of the task in the handling sequence; absent means no order was
            /// given.
            /// </summary>
            [JsonProperty("handlingOrder")]
            public int? HandlingOrder { get; set; }

            /// <summary>
            /// Carries only the loader's ident; the full title lives in the response's Loaders list
            /// under the same ident.
            /// </summary>
            [JsonProperty("loader")]
            public LoaderIdentityDto Loader { get; set; }

            [JsonProperty("weighingIdentifier")]
            public string WeighingIdentifier { get; set; }

            /// <summary>
            /// Uses the same place type as OrderRowDto, so changing its shape changes both JSON
            /// forms.
            /// </summary>
            [JsonProperty("deliveryPlace")]
            public DeliveryPlaceDto DeliveryPlace { get; set; }

            [JsonProperty("km")]
            public double? Km { get; set; }

            [JsonProperty("customerReference")]
            public string CustomerReference { get; set; }

            [JsonProperty("taskAdditionalInfos")]
            public List<AdditionalInfoDto> TaskAdditionalInfos { get; set; } = new List<AdditionalInfoDto>();

            /// <summary>
            /// Planned and read packages share one shape, so the two lists can be compared by
            /// IdentificationCode.
            /// </summary>
            [JsonProperty("plannedPackages")]
            public List<PackageDto> PlannedPackages { get; set; } = new List<PackageDto>();

            [JsonProperty("readPackages")]
            public List<PackageDto> ReadPackages { get; set; } = new List<PackageDto>();
        }


        /// <summary>
        /// A single package, identified by code and typed through a package type ident.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class PackageDto
        {
            [JsonProperty("identificationCode")]
            public string IdentificationCode { get; set; }

            [JsonProperty("packageType")]
            public PackageTypeIdentityDto PackageType { get; set; }
        }

        /// <summary>
        /// Opt-out mode maps every public property; only PlaceId is renamed, so the rest are
        /// written under their C# names, such as PlaceName. On reading, Newtonsoft falls back to a
        /// case-insensitive name match, so placeName would still bind.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class PickupPlaceDto
        {
            [JsonProperty("placeId")]
            public long? PlaceId { get; set; }
            public string PlaceName { get; set; }
            public string Address { get; set; }
            public string PostalCode { get; set; }
            public string Town { get; set; }
            public string Detail { get; set; }
        }

        /// <summary>
        /// Same shape and same serialization rules as PickupPlaceDto, but a separate type, so the
        /// two can diverge without affecting each other.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class DeliveryPlaceDto
        {
            [JsonProperty("placeId")]
            public long? PlaceId { get; set; }
            public string PlaceName { get; set; }
            public string Address { get; set; }
            public string PostalCode { get; set; }
            public string Town { get; set; }
            public string Detail { get; set; }
        }

        /// <summary>
        /// An exception entry; TaskId ties it to a TaskDto.Id, and when TaskId is null the entry
        /// has no task.
        /// </summary>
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

        /// <summary>
        /// An order; it points to a customer through CustomerId and holds the rows that tasks refer
        /// to.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class OrderDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            [JsonProperty("autoNumber")]
            public long? AutoNumber { get; set; }

            [JsonProperty("number")]
            public string Number { get; set; }

            [JsonProperty("orderer")]
            public string Orderer { get; set; }
            [JsonProperty("originalFreeFormTelephone")]
            public string OriginalFreeFormTelephone { get; set; }

            /// <summary>
            /// Both parties use the same JsonParty shape.
            /// </summary>
            [JsonProperty("consignor")]
            public JsonParty Consignor { get; set; }
            [JsonProperty("consignee")]
            public JsonParty Consignee { get; set; }

            /// <summary>
            /// Matched against CustomerDto.Id in the response's Customers list; the sample uses 6
            /// on both sides.
            /// </summary>
            [JsonProperty("customerId")]
            public long? CustomerId { get; set; }

            [JsonProperty("customerReference")]
            public string CustomerReference { get; set; }

            /// <summary>
            /// Nullable, so an absent key differs from an explicit false.
            /// </summary>
            [JsonProperty("open")]
            public bool? Open { get; set; }

            [JsonProperty("orderRows")]
            public List<OrderRowDto> OrderRows { get; set; } = new List<OrderRowDto>();

            [JsonProperty("additionalInfos")]
            public List<AdditionalInfoDto> AdditionalInfos { get; set; } = new List<AdditionalInfoDto>();
        }

        /// <summary>
        /// Opt-out mode: the vehicle fields and dimensions with no attribute are mapped under their
        /// C# names, such as BillingName and RegNumber.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class OrderRowDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            /// <summary>
            /// Matched against CargoDto.Id in the Cargos list; sample rows 1 and 2 point at cargos
            /// 1 and 2.
            /// </summary>
            [JsonProperty("cargoId")]
            public long? CargoId { get; set; }

            public string BillingName { get; set; }

            public string RegNumber { get; set; }

            public string PlatformNumber { get; set; }

            public string ModelAndType { get; set; }

            public string Color { get; set; }

            public string Brand { get; set; }

            [JsonProperty("pickupPlace")]
            public PickupPlaceDto PickupPlace { get; set; }

            [JsonProperty("deliveryPlace")]
            public DeliveryPlaceDto DeliveryPlace { get; set; }

            /// <summary>
            /// Dimensions are nullable doubles, so a missing size stays null rather than becoming
            /// 0.
            /// </summary>
            public double? Length { get; set; }

            public double? Width { get; set; }

            public double? Height { get; set; }
            
            [JsonProperty("custProduct")]
            public string CustProduct { get; set; }
            [JsonProperty("hazardousMaterial")]
            public JsonHazardousMaterial HazardousMaterial { get; set; }

            /// <summary>
            /// Nested object; when the key is absent it stays null, and it is not pre-created like
            /// the lists.
            /// </summary>
            [JsonProperty("periodicInfo")]
            public PeriodicInfoDto PeriodicInfo { get; set; }

            [JsonProperty("additionalInfos")]
            public List<AdditionalInfoDto> AdditionalInfos { get; set; } = new List<AdditionalInfoDto>();
        }

        /// <summary>
        /// MinWeeksBetween is a plain int, so an absent key reads as 0.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class PeriodicInfoDto
        {
            [JsonProperty("minWeeksBetween")]
            public int MinWeeksBetween { get; set; }
        }

        /// <summary>
        /// Opt-out mode maps InfoText under its C# name; ShouldSerializeTargetOffice is a method,
        /// not a property, so it is never sent as data.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class AdditionalInfoDto
        {
            public string InfoText { get; set; } // Only OCM and LOADINFO in drivers interface

            [JsonProperty("targetOffice")]
            public bool? TargetOffice { get; set; } // Nullable because for TRANS-type messages target office should not be sent at all
            // Used only for FREETEXT type of messages

            [JsonProperty("guid")]
            public string Guid { get; set; } // maybe used to tell the other party which message we have already seen

            /// <summary>
            /// Starts as an empty list, so an info with no attachments still writes an empty array.
            /// </summary>
            [JsonProperty("preStoredAttachments")]
            public List<FileReferenceDto> PreStoredAttachments { get; set; } = new List<FileReferenceDto>();

            /// <summary>
            /// Newtonsoft calls a public ShouldSerialize method named after a property before
            /// writing it; returning false for null drops the targetOffice key altogether instead
            /// of writing targetOffice: null.
            /// </summary>
            public bool ShouldSerializeTargetOffice() => TargetOffice.HasValue;
        }

        /// <summary>
        /// One set of quantities; JSON amount maps to RealAmount and planAmount maps to
        /// PlannedAmount, kept as decimal so that values such as 40.0 are not rounded by binary
        /// floating point.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class AmountsDto
        {
            /// <summary>
            /// Matched against UnitDto.Id; every sample amount uses unit 1.
            /// </summary>
            [JsonProperty("unitId")]
            public long? UnitId { get; set; }

            [JsonProperty("amount")]
            public decimal? RealAmount { get; set; }

            [JsonProperty("planAmount")]
            public decimal? PlannedAmount { get; set; }
        }

        /// <summary>
        /// Cargo entry looked up from OrderRowDto.CargoId.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class CargoDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("transportName")]
            public string TransportName { get; set; }

            [JsonProperty("kdi")]
            public string Kdi { get; set; }

            /// <summary>
            /// Nullable, so a cargo with no loadable key stays null rather than false.
            /// </summary>
            [JsonProperty("loadable")]
            public bool? Loadable { get; set; }
        }

        /// <summary>
        /// Unit entry looked up from AmountsDto.UnitId.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class UnitDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }
        }

        /// <summary>
        /// Full loader record, keyed by Ident; LoaderIdentityDto carries just that key.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class LoaderDto
        {
            [JsonProperty("ident")]
            public string Ident { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }
        }

        /// <summary>
        /// Ident-only reference to a LoaderDto, used inside TaskDto so the loader title is not
        /// repeated in each task.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class LoaderIdentityDto
        {
            [JsonProperty("ident")]
            public string Ident { get; set; }
        }

        /// <summary>
        /// Builds a complete response in code, with no network or file access. Route depends on the
        /// call count: the first call returns a six-visit route, the second returns null, and this
        /// repeats. The lookup lists are filled on every call. A new object graph is created each
        /// time, so one caller's changes don't reach the next call's result.
        /// </summary>
        public static ResponseDto GetTestResponse()
        {
            // Resets before incrementing, so the counter runs 1, 2, 1, 2: from 0 it becomes 1,
            // from 1 it becomes 2, and from 2 it resets to 0 and then becomes 1.
            if (TestResponseCount == 2) TestResponseCount = 0;
            TestResponseCount++;

            // Starts as null so that any count other than 1 ends with no route.
            RouteDto responseRouteDto = null;

            List<OrderDto> responseOrders;
            List<CargoDto> responseCargos;
            List<UnitDto> responseUnits;
            List<LoaderDto> responseLoaders;
            List<CustomerDto> responseCustomers;

            ResponseDto response;

            // Only count 1 builds a route; count 2 falls to default, which gives callers a
            // response without a route to test against.
            switch (TestResponseCount)
            {
                case 1:

                    // Six visits, each with one task, alternating pickup and delivery, with task
                    // Id equal to visit Id; the three TaskPairs below join 1 to 2, 3 to 4 and 5 to
                    // 6.
                    responseRouteDto = new EndpointRoute.RouteDto
                    {
                        Id = 1,
                        RouteIdentity = "Route ident 1",
                        RouteName = "Test route 1",
                        Cancel = false,
                        PlannedStartDT = "2020-06-21T21:09:22",
                        Started = null,
                        Finished = null,
                        Visits = new List<VisitDto>
                        {
                            new EndpointRoute.VisitDto
                            {
                                // PlaceId repeats between visits, so several visits can share one
                                // place while keeping distinct visit Ids.
                                Id = 1,
                                PlaceId = 7509,
                                PlaceName = "Lahtopaikka 1",
                                Address = "Osoite",
                                PostalCode = "90000",
                                Town = "Kaupunki 1",
                                Wgs84 = new VallaNix.JsonWgs84
                                {
                                    Latitude = 84.2,
                                    Longitude = 64.3
                                },
                                PlannedArrivalDT = "2020-06-21T21:09:22",
                                PlannedDepartureDT = "2020-06-21T21:09:22",
                                Info = "Details",
                                IsHazMat = false,
                                Tasks = new List<TaskDto>
                                {
                                    new EndpointRoute.TaskDto
                                    {
                                        // Only this task names a loader; its ident matches the
                                        // single entry built in responseLoaders.
                                        Id = 1,
                                        Subtype = "PICKUP",
                                        OrderRowId = 1,
                                        AmountsOrdered = new EndpointRoute.AmountsDto
                                        {
                                            PlannedAmount = 40.0M,
                                            UnitId = 1
                                        },
                                        AmountsPlanned = new EndpointRoute.AmountsDto
                                        {
                                            PlannedAmount = 40.0M,
                                            UnitId = 1
                                        },
                                        Loader = new EndpointRoute.LoaderIdentityDto
                                        {
                                            Ident = "loaderident1"
                                        }
                                    }
                                }
                            },
                            new EndpointRoute.VisitDto
                            {
                                Id = 2,
                                PlaceId = 7396,
                                PlaceName = "Kohdepaikka 1",
                                Address = "Osoite 2",
                                PostalCode = "90000",
                                Town = "Kaupunki 2",
                                Wgs84 = new VallaNix.JsonWgs84
                                {
                                    Latitude = 84.2,
                                    Longitude = 64.3
                                },
                                PlannedArrivalDT = "2020-06-21T21:09:22",
                                PlannedDepartureDT = "2020-06-21T21:09:22",
                                Info = "Details 2",
                                IsHazMat = false,
                                Tasks = new List<TaskDto>
                                {
                                    new EndpointRoute.TaskDto
                                    {
                                        // Delivery half of the first pair, on the same order row 1
                                        // as task 1.
                                        Id = 2,
                                        Subtype = "DELIV",
                                        OrderRowId = 1,
                                        AmountsOrdered = new EndpointRoute.AmountsDto
                                        {
                                            PlannedAmount = 40.0M,
                                            UnitId = 1
                                        },
                                        AmountsPlanned = new EndpointRoute.AmountsDto
                                        {
                                            PlannedAmount = 40.0M,
                                            UnitId = 1
                                        }
                                    }
                                }
                            },
                            new EndpointRoute.VisitDto
                            {
                                Id = 3,
                                PlaceId = 7509,
                                PlaceName = "Lahtopaikka 2",
                                Address = "Osoite",
                                PostalCode = "90000",
                                Town = "Kaupunki 1",
                                Wgs84 = new VallaNix.JsonWgs84
                                {
                                    Latitude = 84.2,
                                    Longitude = 64.3
                                },
                                PlannedArrivalDT = "2020-06-21T21:09:22",
                                PlannedDepartureDT = "2020-06-21T21:09:22",
                                Info = "Details",
                                IsHazMat = false,
                                Tasks = new List<TaskDto>
                                {
                                    new EndpointRoute.TaskDto
                                    {
                                        // Tasks 3 to 6 all use order row 2, so one row carries two
                                        // pickup/delivery pairs.
                                        Id = 3,
                                        Subtype = "PICKUP",
                                        OrderRowId = 2,
                                        AmountsOrdered = new EndpointRoute.AmountsDto
                                        {
                                            PlannedAmount = 40.0M,
                                            UnitId = 1
                                        },
                                        AmountsPlanned = new EndpointRoute.AmountsDto
                                        {
                                            PlannedAmount = 40.0M,
                                            UnitId = 1
                                        }
                                    }
                                }
                            },
                            new EndpointRoute.VisitDto
                            {
                                Id = 4,
                                PlaceId = 7396,
                                PlaceName = "Kohdepaikka 2",
                                Address = "Osoite 2",
                                PostalCode = "90000",
                                Town = "Kaupunki 2",
                                Wgs84 = new VallaNix.JsonWgs84
                                {
                                    Latitude = 84.2,
                                    Longitude = 64.3
                                },
                                PlannedArrivalDT = "2020-06-21T21:09:22",
                                PlannedDepartureDT = "2020-06-21T21:09:22",
                                Info = "Details 2",
                                IsHazMat = false,
                                Tasks = new List<TaskDto>
                                {
                                    new EndpointRoute.TaskDto
                                    {
                                        // Delivery half of the second pair.
                                        Id = 4,
                                        Subtype = "DELIV",
                                        OrderRowId = 2,
                                        AmountsOrdered = new EndpointRoute.AmountsDto
                                        {
                                            PlannedAmount = 40.0M,
                                            UnitId = 1
                                        },
                                        AmountsPlanned = new EndpointRoute.AmountsDto
                                        {
                                            PlannedAmount = 40.0M,
                                            UnitId = 1
                                        }
                                    }
                                }
                            },
                            new EndpointRoute.VisitDto
                            {
                                Id = 5,
                                PlaceId = 7509,
                                PlaceName = "Lahtopaikka 2",
                                Address = "Osoite",
                                PostalCode = "90000",
                                Town = "Kaupunki 1",
                                Wgs84 = new VallaNix.JsonWgs84
                                {
                                    Latitude = 84.2,
                                    Longitude = 64.3
                                },
                                PlannedArrivalDT = "2020-06-21T21:09:22",
                                PlannedDepartureDT = "2020-06-21T21:09:22",
                                Info = "Details",
                                IsHazMat = false,
                                Tasks = new List<TaskDto>
                                {
                                    new EndpointRoute.TaskDto
                                    {
                                        // Pickup half of the third pair, again on order row 2.
                                        Id = 5,
                                        Subtype = "PICKUP",
                                        OrderRowId = 2,
                                        AmountsOrdered = new EndpointRoute.AmountsDto
                                        {
                                            PlannedAmount = 40.0M,
                                            UnitId = 1
                                        },
                                        AmountsPlanned = new EndpointRoute.AmountsDto
                                        {
                                            PlannedAmount = 40.0M,
                                            UnitId = 1
                                        }
                                    }
                                }
                            },
                            new EndpointRoute.VisitDto
                            {
                                Id = 6,
                                PlaceId = 7396,
                                PlaceName = "Kohdepaikka 2",
                                Address = "Osoite 2",
                                PostalCode = "90000",
                                Town = "Kaupunki 2",
                                Wgs84 = new VallaNix.JsonWgs84
                                {
                                    Latitude = 84.2,
                                    Longitude = 64.3
                                },
                                PlannedArrivalDT = "2020-06-21T21:09:22",
                                PlannedDepartureDT = "2020-06-21T21:09:22",
                                Info = "Details 2",
                                IsHazMat = false,
                                Tasks = new List<TaskDto>
                                {
                                    new EndpointRoute.TaskDto
                                    {
                                        // Delivery half of the third pair; it has no loader, like
                                        // every task except task 1.
                                        Id = 6,
                                        Subtype = "DELIV",
                                        OrderRowId = 2,
                                        AmountsOrdered = new EndpointRoute.AmountsDto
                                        {
                                            PlannedAmount = 40.0M,
                                            UnitId = 1
                                        },
                                        AmountsPlanned = new EndpointRoute.AmountsDto
                                        {
                                            PlannedAmount = 40.0M,
                                            UnitId = 1
                                        }
                                    }
                                }
                            }
                        },
                        TaskPairs = new List<TaskPairDto>
                        {
                            new EndpointRoute.TaskPairDto
                            {
                                // Each pair links ids that exist among the visit tasks above, so
                                // code that resolves the pairs finds both ends.
                                PickupTaskId = 1,
                                DeliveryTaskId = 2
                            },
                            new EndpointRoute.TaskPairDto
                            {
                                PickupTaskId = 3,
                                DeliveryTaskId = 4
                            },
                            new EndpointRoute.TaskPairDto
                            {
                                PickupTaskId = 5,
                                DeliveryTaskId = 6
                            }
                        },
                        Exceptions = new List<ExceptionTypeDto>
                        {
                            new EndpointRoute.ExceptionTypeDto
                            {
                                // TaskId 1 refers to the first pickup task, so the route exception
                                // is tied to that task.
                                Code = "test 1",
                                Info = "test Poikkeama 1",
                                TaskId = 1
                            }
                        }
                    };
                    break;
                default:
                    responseRouteDto = null;    
                    break;
            }

            // Built outside the switch, so even the null-route response still carries orders and
            // the other lookup lists.
            responseOrders = new List<OrderDto>
            {
                new EndpointRoute.OrderDto
                {
                    // CustomerId 6 below matches the single customer in responseCustomers.
                    Id = 1,
                    Number = $"test: Tilausnro",
                    Orderer = "test: Tilaajan nimi",
                    CustomerId = 6,
                    CustomerReference = "test: Asiakkaan viite",
                    Open = true,
                    OrderRows = new List<OrderRowDto>
                    {
                        new EndpointRoute.OrderRowDto
                        {
                            // Row ids 1 and 2 are the values the tasks use for OrderRowId; CargoId
                            // 1 and 2 match responseCargos.
                            Id = 1,
                            CargoId = 1
                        },
                        new EndpointRoute.OrderRowDto
                        {
                            Id = 2,
                            CargoId = 2
                        }
                    }
                }
            };

            responseCargos = new List<CargoDto>
            {
                new EndpointRoute.CargoDto
                {
                    // Ids match the CargoId values in the order rows above.
                    Id = 1,
                    Name = "test Tavaranimike 1"
                },
                new EndpointRoute.CargoDto
                {
                    Id = 2,
                    Name = "test Tavaranimike 2"
                }
            };

            responseUnits = new List<UnitDto>
            {
                new EndpointRoute.UnitDto
                {
                    // Unit 1 is the one every sample amount uses; unit 2 is listed but not used by
                    // any task.
                    Id = 1,
                    Name = "test t"
                },
                new EndpointRoute.UnitDto
                {
                    Id = 2,
                    Name = "test kg"
                }
            };

            responseLoaders = new List<LoaderDto>
            {
                new EndpointRoute.LoaderDto
                {
                    // Same ident as task 1's Loader, so a lookup by ident finds this title.
                    Ident = "loaderident1",
                    Title = "test Kuormaaja 1"
                }
            };

            responseCustomers = new List<CustomerDto>
            {
                new CustomerDto
                {
                    // Id 6 matches the order's CustomerId.
                    Id = 6,
                    Name = "Aatu Asiakas"
                }
            };

            // PackageTypes is not assigned here, so it keeps the empty list from its initializer,
            // and nothing inherited from ResponseDtoBase is set.
            response = new ResponseDto
            {
                Route = responseRouteDto,
                Orders = responseOrders,
                Cargos = responseCargos,
                Units = responseUnits,
                Customers = responseCustomers,
                Loaders = responseLoaders
            }; 

            // The response is new on each call; only the counter's state survives from one call to
            // the next.
            return response;
        }
    }
}
