/*
 * Builds the one AutoMapper IMapper that copies data between local Realm objects, other Realm
 * objects and the backend's DTO and JSON classes. Two global rules are set first and apply to
 * every map: fields are never mapped, and properties without a setter are skipped unless a map
 * names their source. Next come the Realm-to-Realm copies, which leave each object's Realm binding
 * members alone, then inbound maps that keep locally held state out of backend data, then outbound
 * maps that leave nested lists such as visits, tasks and order rows unset. A few members and whole
 * objects are finished by methods on MappingCallbacks.Instance or by AfterMap methods of this
 * partial class.
 */
using AutoMapper;
using AutoMapper.Internal;
using Realms;
using System.Linq;

namespace VallaNix {
    public static partial class ObjectMapper {
        /// <summary>
        /// Each call builds a new MapperConfiguration from scratch and hands the compiled mapper
        /// back through the out parameter, so nothing is shared between calls except the callbacks
        /// the maps point to.
        /// </summary>
        public static void InitAutoMapper(out IMapper autoMapper) {
            // The MapperConfiguration constructor runs this lambda at once, so every rule and map
            // below is fixed before CreateMapper is called at the end.
            var config = new MapperConfiguration(cfg =>
            {
                // Only properties take part in mapping; a public field with a matching name on
                // both sides is left at its default or kept as it was.
                cfg.ShouldMapField = fi => false;

                // A list property without a setter (the lists of the Realm objects) is not
                // mapped unless its map says how: the clone and request builders copy those
                // lists item by item.
                cfg.Internal().ForAllPropertyMaps(pm => !pm.CanBeSet && pm.CustomMapExpression == null, (pm, opt) => opt.Ignore());

                // Settings copy: IsValid, IsManaged, ObjectSchema and Realm describe the object's
                // link to a Realm instance, not its data, so the destination keeps its own. There
                // is no null condition here, so a null in the source overwrites the destination.
                cfg.CreateMap<RealmSettings, RealmSettings>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Unlike the settings copy, null source values are skipped here, so mapping a
                // partly filled route onto an existing one merges them. Value-type members box to
                // non-null and are always copied: a source 0 replaces a destination 5, while a
                // null string leaves the old text.
                cfg.CreateMap<RealmRoute, RealmRoute>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore())
                .ForAllMembers(o => o.Condition((source, destination, member) => member != null)); //Ignores all null members from source to destination

                // Visit copy with the same null-skipping merge as the route copy; the Realm
                // binding members are excluded before the condition is applied, and the condition
                // does not bring them back.
                cfg.CreateMap<RealmVisit, RealmVisit>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore())
                .ForAllMembers(o => o.Condition((source, destination, member) => member != null)); //Ignores all null members from source to destination

                // Task copy; because nulls are skipped, clearing a member by mapping a null onto
                // an existing task has no effect, and it must be cleared directly.
                cfg.CreateMap<RealmTask, RealmTask>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore())
                .ForAllMembers(o => o.Condition((source, destination, member) => member != null)); //Ignores all null members from source to destination

                // Amounts copy with null skipping, so an unset amount in the source never erases a
                // value already stored in the destination.
                cfg.CreateMap<RealmAmounts, RealmAmounts>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore())
                .ForAllMembers(o => o.Condition((source, destination, member) => member != null)); //Ignores all null members from source to destination

                // Task pair copy without the null condition, so every mapped member, null or not,
                // is written to the destination.
                cfg.CreateMap<RealmTaskPair, RealmTaskPair>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // The rows are not copied; the callers copy or move them themselves.
                cfg.CreateMap<RealmOrder, RealmOrder>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore())
                .ForMember(x => x.OrderRows, opt => opt.Ignore());

                // Order rows are copied member by member; members whose type has its own map above
                // go through that map rather than being assigned directly.
                cfg.CreateMap<RealmOrderRow, RealmOrderRow>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());
                
                // Cargo copy; only settable properties are written, so list-like Realm properties
                // without setters stay as the destination has them.
                cfg.CreateMap<RealmCargo, RealmCargo>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Unit copy that excludes only the Realm binding members; nulls in the source
                // overwrite.
                cfg.CreateMap<RealmUnit, RealmUnit>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Exception type copy; the same four binding members are kept out as in every
                // Realm self-map above.
                cfg.CreateMap<RealmExceptionType, RealmExceptionType>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Reclamation copy with the plain pattern: data members by name, binding members
                // excluded, nulls copied.
                cfg.CreateMap<RealmReclamation, RealmReclamation>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // CodeNumbers gets an explicit source, which means the global rule at the top no
                // longer skips it even if it has no setter. AllowedCargoIds is not copied, so the
                // destination keeps its own list.
                cfg.CreateMap<RealmPlace, RealmPlace>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore())
                .ForMember(x => x.CodeNumbers, opt => opt.MapFrom(rp => rp.CodeNumbers))
                .ForMember(x => x.AllowedCargoIds, opt => opt.Ignore());

                // Delivery place copy, binding members excluded.
                cfg.CreateMap<RealmDeliveryPlace, RealmDeliveryPlace>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Pickup place copy with the same shape as the delivery place copy.
                cfg.CreateMap<RealmPickupPlace, RealmPickupPlace>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Customer copy; nulls in the source replace destination values.
                cfg.CreateMap<RealmCustomer, RealmCustomer>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Loader copy with only the binding members excluded.
                cfg.CreateMap<RealmLoader, RealmLoader>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Additional info copy with the plain self-map pattern.
                cfg.CreateMap<RealmAdditionalInfo, RealmAdditionalInfo>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Attachment copy; every settable data member is copied by name.
                cfg.CreateMap<RealmAttachment, RealmAttachment>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Customer acknowledgement copy with the plain pattern.
                cfg.CreateMap<RealmCustomerAcknowledgement, RealmCustomerAcknowledgement>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Package type copy that merges: null source values leave the destination's values
                // in place.
                cfg.CreateMap<RealmPackageType, RealmPackageType>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore())
                .ForAllMembers(o => o.Condition((source, destination, member) => member != null)); //Ignores all null members from source to destination

                // Package count copy, also with null skipping, so a count object mapped onto a
                // stored one only fills the members it has set.
                cfg.CreateMap<RealmPackageCount, RealmPackageCount>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore())
                .ForAllMembers(o => o.Condition((source, destination, member) => member != null)); //Ignores all null members from source to destination

                // Provisional customer copy, nulls copied as they are.
                cfg.CreateMap<RealmProvisionalCustomer, RealmProvisionalCustomer>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Working time copy with the plain pattern.
                cfg.CreateMap<RealmWorkingTime, RealmWorkingTime>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Receipt recipient copy with the plain pattern.
                cfg.CreateMap<RealmReceiptRecipient, RealmReceiptRecipient>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Drop copy with the plain pattern.
                cfg.CreateMap<RealmDrop, RealmDrop>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Package copy with the plain pattern.
                cfg.CreateMap<RealmPackage, RealmPackage>()
                .ForMember(x => x.IsValid, opt => opt.Ignore())
                .ForMember(x => x.IsManaged, opt => opt.Ignore())
                .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                .ForMember(x => x.Realm, opt => opt.Ignore());

                // Route data from the backend: the ignored members are the route's local send and
                // delete flags and the starting vehicle, which the backend data must not set. With
                // no null condition, a null from the backend overwrites a stored value when
                // mapping onto an existing route.
                cfg.CreateMap<EndpointRoute.RouteDto, RealmRoute>()
                .ForMember(x => x.NeedToRouteForget, opt => opt.Ignore())
                .ForMember(x => x.NeedToSendRouteStarted, opt => opt.Ignore())
                .ForMember(x => x.NeedToSendRouteCancel, opt => opt.Ignore())
                .ForMember(x => x.CheckedForRemovingDT, opt => opt.Ignore())
                .ForMember(x => x.NeedToSendRouteEnd, opt => opt.Ignore())
                .ForMember(x => x.RouteCanBeDeleted, opt => opt.Ignore())
                .ForMember(x => x.StartedBy_VehicleToken, opt => opt.Ignore())
                .ForMember(x => x.StartedBy_Vehicle, opt => opt.Ignore())
                .ForMember(x => x.BadRequestEncountered, opt => opt.Ignore());

                // Visit from the backend: the parent Route, the sync flags, the coordinates and
                // the arrival, departure, start and completion times are not taken from the DTO,
                // so mapping onto a stored visit keeps those recorded values.
                cfg.CreateMap<EndpointRoute.VisitDto, RealmVisit>()
                .ForMember(x => x.Route, opt => opt.Ignore())
                .ForMember(x => x.NotSynchronizedWithBackend, opt => opt.Ignore())
                .ForMember(x => x.SyncCancelledBecauseOfError, opt => opt.Ignore())
                .ForMember(x => x.Latitude, opt => opt.Ignore())
                .ForMember(x => x.Longitude, opt => opt.Ignore())
                .ForMember(x => x.ArrivedDT, opt => opt.Ignore())
                .ForMember(x => x.ArrivedWgs84Latitude, opt => opt.Ignore())
                .ForMember(x => x.ArrivedWgs84Longitude, opt => opt.Ignore())
                .ForMember(x => x.DepartedDT, opt => opt.Ignore())
                .ForMember(x => x.DepartedWgs84Latitude, opt => opt.Ignore())
                .ForMember(x => x.DepartedWgs84Longitude, opt => opt.Ignore())
                .ForMember(x => x.StartedDT, opt => opt.Ignore())
                .ForMember(x => x.CompletedDT, opt => opt.Ignore());

                // Loader from the route data, matched purely by member name with no exclusions.
                cfg.CreateMap<EndpointRoute.LoaderDto, RealmLoader>();

                // Task from the backend: the links to its visit, pair, loading request and order
                // row, plus the waybill number, loader ident and sync flags, are left out of this
                // map.
                cfg.CreateMap<EndpointRoute.TaskDto, RealmTask>()
                .ForMember(x => x.WaybillNumber, opt => opt.Ignore())
                .ForMember(x => x.NotSynchronizedWithBackend, opt => opt.Ignore())
                .ForMember(x => x.SyncCancelledBecauseOfError, opt => opt.Ignore())
                .ForMember(x => x.LoaderIdent, opt => opt.Ignore())
                .ForMember(x => x.Visit, opt => opt.Ignore())
                .ForMember(x => x.Pair, opt => opt.Ignore())
                .ForMember(x => x.LoadingRequest, opt => opt.Ignore())
                .ForMember(x => x.OrderRow, opt => opt.Ignore());

                // ID is not taken from the DTO, so the place keeps the key it already has, or the
                // default key of a new object.
                cfg.CreateMap<EndpointRoute.DeliveryPlaceDto, RealmDeliveryPlace>()
                .ForMember(x => x.NotSynchronizedWithBackend, opt => opt.Ignore())
                .ForMember(x => x.ID, opt => opt.Ignore());

                // Same rule as for delivery places: the local ID and sync flag stay out of the
                // mapping.
                cfg.CreateMap<EndpointRoute.PickupPlaceDto, RealmPickupPlace>()
                .ForMember(x => x.NotSynchronizedWithBackend, opt => opt.Ignore())
                .ForMember(x => x.ID, opt => opt.Ignore());

                // One OrderRowPlaceDto class feeds both place kinds; this is the delivery side,
                // again without ID and the sync flag.
                cfg.CreateMap<EndpointRouteVisitsForExistingVisits.OrderRowPlaceDto, RealmDeliveryPlace>()
                .ForMember(x => x.NotSynchronizedWithBackend, opt => opt.Ignore())
                .ForMember(x => x.ID, opt => opt.Ignore());

                // Pickup side of the shared place DTO, with the same two members excluded.
                cfg.CreateMap<EndpointRouteVisitsForExistingVisits.OrderRowPlaceDto, RealmPickupPlace>()
                .ForMember(x => x.NotSynchronizedWithBackend, opt => opt.Ignore())
                .ForMember(x => x.ID, opt => opt.Ignore());

                // Reverse direction, with no exclusions: every matching member, ID included if the
                // DTO has one, is written to the DTO.
                cfg.CreateMap<RealmDeliveryPlace, EndpointRouteVisitsForExistingVisits.OrderRowPlaceDto>(); //RealmDeliveryPlace to EndpointRouteVisitsForExistingVisits.OrderRowPlaceDto

                // Same reverse map for pickup places, so a place of either kind yields the same
                // DTO shape.
                cfg.CreateMap<RealmPickupPlace, EndpointRouteVisitsForExistingVisits.OrderRowPlaceDto>(); //RealmPickupPlace to EndpointRouteVisitsForExistingVisits.OrderRowPlaceDto

                // Task pair from the backend; the local ID and the sync flag are kept out.
                cfg.CreateMap<EndpointRoute.TaskPairDto, RealmTaskPair>()
                .ForMember(x => x.SynchronizedWithBackend, opt => opt.Ignore())
                .ForMember(x => x.ID, opt => opt.Ignore());

                // Order from the backend: the customer links, provisional customer, receipt
                // recipients, creating user and sync flags are kept out of the mapped data.
                cfg.CreateMap<EndpointRoute.OrderDto, RealmOrder>()
                .ForMember(x => x.SyncCancelledBecauseOfError, opt => opt.Ignore())
                .ForMember(x => x.Customer, opt => opt.Ignore())
                .ForMember(x => x.NeedToSendProvisionalCustomer, opt => opt.Ignore())
                .ForMember(x => x.UserCreated, opt => opt.Ignore())
                .ForMember(x => x.ReceiptRecipients, opt => opt.Ignore())
                .ForMember(x => x.ProvisionalCustomer, opt => opt.Ignore());

                // Order row from the backend without its Order and Cargo references and its sync
                // state.
                cfg.CreateMap<EndpointRoute.OrderRowDto, RealmOrderRow>()
                .ForMember(x => x.Order, opt => opt.Ignore())
                .ForMember(x => x.Cargo, opt => opt.Ignore())
                .ForMember(x => x.SyncCancelledBecauseOfError, opt => opt.Ignore())
                .ForMember(x => x.SynchronizedWithBackend, opt => opt.Ignore());

                // Amounts from the backend: Unit and the local ID are excluded, leaving the amount
                // values and any unit id fields to match by name.
                cfg.CreateMap<EndpointRoute.AmountsDto, RealmAmounts>()
                .ForMember(x => x.Unit, opt => opt.Ignore())
                .ForMember(x => x.ID, opt => opt.Ignore());

                // Exception type from route data leaves Title out.
                cfg.CreateMap<EndpointRoute.ExceptionTypeDto, RealmExceptionType>()
                .ForMember(x => x.Title, opt => opt.Ignore());

                // Cargo from route data; the hazardous material link, billing name, default unit
                // and the two open-order fields are left out.
                cfg.CreateMap<EndpointRoute.CargoDto, RealmCargo>()
                .ForMember(x => x.HazardousMaterial, opt => opt.Ignore())
                .ForMember(x => x.BillingName, opt => opt.Ignore())
                .ForMember(x => x.DefaultUnitId, opt => opt.Ignore())
                .ForMember(x => x.ForOpenOrder, opt => opt.Ignore())
                .ForMember(x => x.ForOrderRow, opt => opt.Ignore());

                // Unit from route data without the two open-order fields.
                cfg.CreateMap<EndpointRoute.UnitDto, RealmUnit>()
                .ForMember(x => x.ForOpenOrderOrdered, opt => opt.Ignore())
                .ForMember(x => x.ForOpenOrderPlanned, opt => opt.Ignore());

                /// <summary>
                /// Mapping for UnitDto from EndpointCargos.
                /// </summary>
                cfg.CreateMap<EndpointCargos.UnitDto, RealmUnit>()
                .ForMember(x => x.ForOpenOrderOrdered, opt => opt.Ignore())
                .ForMember(x => x.ForOpenOrderPlanned, opt => opt.Ignore());

                // Additional info from the backend; ID and SynchronizedWithBackend stay local.
                cfg.CreateMap<EndpointRoute.AdditionalInfoDto, RealmAdditionalInfo>()
                .ForMember(x => x.ID, opt => opt.Ignore())
                .ForMember(x => x.SynchronizedWithBackend, opt => opt.Ignore());

                // Package from route data; PackageTypeIdent is not mapped from the DTO.
                cfg.CreateMap<EndpointRoute.PackageDto, RealmPackage>()
                .ForMember(x => x.PackageTypeIdent, opt => opt.Ignore());

                // Same exclusion for packages coming back from the existing-visits endpoint.
                cfg.CreateMap<EndpointRouteVisitsForExistingVisits.PackageDto, RealmPackage>()
                .ForMember(x => x.PackageTypeIdent, opt => opt.Ignore());

                #region EndpointRouteVisitsForNewVisits
                // Mapping functions on page EndpointRouteVisitsForNewVisits.cs
                cfg.CreateMap<RealmRoute, EndpointRouteVisitsForNewVisits.RouteDto>()
                    .ForMember(x => x.Visits, opt => opt.Ignore())
                    .ForMember(x => x.TaskPairs, opt => opt.Ignore());

                // Outbound visit for the new-visits request: Arrived, Departed and Tasks are left
                // at their defaults by this map.
                cfg.CreateMap<RealmVisit, EndpointRouteVisitsForNewVisits.VisitDto>()
                    .ForMember(x => x.Arrived, opt => opt.Ignore())
                    .ForMember(x => x.Tasks, opt => opt.Ignore())
                    .ForMember(x => x.Departed, opt => opt.Ignore());

                // Outbound task without its additional infos and loader, which this map leaves
                // unset.
                cfg.CreateMap<RealmTask, EndpointRouteVisitsForNewVisits.TaskDto>()
                    .ForMember(x => x.TaskAdditionalInfos, opt => opt.Ignore())
                    .ForMember(x => x.Loader, opt => opt.Ignore());

                // Task pair sent as it is, member by member.
                cfg.CreateMap<RealmTaskPair, EndpointRouteVisitsForNewVisits.TaskPairDto>();

                // Outbound order without rows or provisional customer.
                cfg.CreateMap<RealmOrder, EndpointRouteVisitsForNewVisits.OrderDto>()
                    .ForMember(x => x.ProvisionalCustomer, opt => opt.Ignore())
                    .ForMember(x => x.OrderRows, opt => opt.Ignore());

                // The hazardous material is sent only when it exists and its SyncWithBackend is
                // true; otherwise the DTO gets null. For example a row whose material has
                // SyncWithBackend false is sent with HazardousMaterial null.
                cfg.CreateMap<RealmOrderRow, EndpointRouteVisitsForNewVisits.OrderRowDto>()
                    .ForMember(x => x.HazardousMaterial, opt =>
                    opt.MapFrom(or => or.HazardousMaterial != null && or.HazardousMaterial.SyncWithBackend ? or.HazardousMaterial : null));

                // Outbound amounts, matched by name.
                cfg.CreateMap<RealmAmounts, EndpointRouteVisitsForNewVisits.AmountsDto>();
                // Outbound exception type, matched by name.
                cfg.CreateMap<RealmExceptionType, EndpointRouteVisitsForNewVisits.ExceptionTypeDto>();
                // PreStoredAttachments is left unset by this map.
                cfg.CreateMap<RealmAdditionalInfo, AdditionalInfoDto>()
                    .ForMember(x => x.PreStoredAttachments, opt => opt.Ignore());
                // Attachments are sent member by member.
                cfg.CreateMap<RealmAttachment, AttachmentDto>();

                // Mapping functions on page EndpointRouteVisitsForExistingVisits.cs
                cfg.CreateMap<RealmRoute, EndpointRouteVisitsForExistingVisits.RouteDto>()
                    .ForMember(x => x.Visits, opt => opt.Ignore());

                // Outbound visit for the existing-visits request: arrival, departure, tasks and
                // reverse logistics are left unset by this map.
                cfg.CreateMap<RealmVisit, EndpointRouteVisitsForExistingVisits.VisitDto>()
                    .ForMember(x => x.Arrived, opt => opt.Ignore())
                    .ForMember(x => x.Tasks, opt => opt.Ignore())
                    .ForMember(x => x.Departed, opt => opt.Ignore())
                    .ForMember(x => x.ReverseLogistics, opt => opt.Ignore());

                // Outbound task without additional infos, read packages and loader.
                cfg.CreateMap<RealmTask, EndpointRouteVisitsForExistingVisits.TaskDto>()
                    .ForMember(x => x.TaskAdditionalInfos, opt => opt.Ignore())
                    .ForMember(x => x.ReadPackages, opt => opt.Ignore())
                    .ForMember(x => x.Loader, opt => opt.Ignore());

                // Amounts for existing visits, matched by name.
                cfg.CreateMap<RealmAmounts, EndpointRouteVisitsForExistingVisits.AmountsDto>();

                // Reclamation sent without PreStoredAttachments.
                cfg.CreateMap<RealmReclamation, EndpointRouteVisitsForExistingVisits.ReclamationDto>()
                    .ForMember(x => x.PreStoredAttachments, opt => opt.Ignore());

                // Same rule as for new visits: the material goes out only when SyncWithBackend is
                // true, otherwise null.
                cfg.CreateMap<RealmOrderRow, EndpointRouteVisitsForExistingVisits.OrderRowDto>()
                .ForMember(x => x.HazardousMaterial, opt =>
                opt.MapFrom(rorr => rorr.HazardousMaterial != null && rorr.HazardousMaterial.SyncWithBackend ? rorr.HazardousMaterial : null));

                /// <summary>
                /// For loading unread packages and reporting status for unloaded packages
                /// </summary>
                cfg.CreateMap<RealmPackage, EndpointRouteVisitsForExistingVisits.PackageDto>()
                    .ForMember(x => x.PackageType, opt => opt.Ignore());

                /// <summary>
                /// For sending acknowledgement, i.e. customer name and signature image
                /// </summary>
                cfg.CreateMap<RealmCustomerAcknowledgement, CustomerAcknowledgementDto>();
                #endregion

                #region EndpointCargos
                /// <summary>
                /// For loading cargo from backend
                /// </summary>
                cfg.CreateMap<EndpointCargos.CargoDto, RealmCargo>()
                    .ForMember(x => x.UsualUnitIds, opt => opt.MapFrom(ecc => ecc.UsualUnits.Select(u => u.Id)))
                    .ForMember(x => x.DefaultUnitId, MappingCallbacks.Instance.MapCargoDefaultUnitId);

                /// <summary>
                /// For loading unit from backend
                /// </summary>
                cfg.CreateMap<EndpointUnits.UnitDto, RealmUnit>();
                #endregion

                #region EndpointPlacesNew
                /// <summary>
                /// For loading place from backend
                /// </summary>
                cfg.CreateMap<JsonPlace, RealmPlace>()
                    .ForMember(x => x.CodeNumbers, opt => opt.MapFrom(rp => rp.CodeNumbers))
                    .ForMember(x => x.Latitude, opt => opt.Ignore())
                    .ForMember(x => x.Longitude, opt => opt.Ignore());

                /// <summary>
                /// For loading loader data from backend
                /// </summary>
                cfg.CreateMap<EndpointLoaders.LoaderDto, RealmLoader>();
                /// <summary>
                /// For loading customer data from backend
                /// </summary>
                cfg.CreateMap<CustomerDto, RealmCustomer>();
                #endregion

                /// <summary>
                /// For loading exception types from backend
                /// </summary>
                cfg.CreateMap<EndpointExceptionTypes.ExceptionTypeDto, RealmExceptionType>().ForMember(x => x.Info, opt => opt.Ignore()).ForMember(x => x.TaskId, opt => opt.Ignore());

                /// <summary>
                /// For loading package types from backend
                /// </summary>
                cfg.CreateMap<EndpointPackageTypes.PackageTypeDto, RealmPackageType>();

                #region Package counts for Reverse Logistics
                /// <summary>
                /// Endpoint for getting backend defined package types to be set to Reverse Logistics.
                /// </summary>
                cfg.CreateMap<EndpointRoute.ReverseLogisticsDto, RealmPackageCount>();
                /// <summary>
                /// Endpoint for sending package counts for Reverse Logistics
                /// </summary>
                cfg.CreateMap<RealmPackageCount, EndpointRouteVisitsForExistingVisits.ReverseLogisticsDto>()
                    .ForMember(x => x.Customer, opt => opt.Ignore())
                    .ForMember(x => x.PackageType, opt => opt.Ignore());
                #endregion

                #region EndpointRouteNew
                /// <summary>
                /// Mapping from local data to endpoint version for NewRouteDto.
                /// </summary>
                cfg.CreateMap<RealmRoute, EndpointRouteNew.RouteDto>()
                    .ForMember(x => x.Visits, opt => opt.Ignore())
                    .ForMember(x => x.TaskPairs, opt => opt.Ignore())
                    .ForMember(x => x.Name, opt => opt.Ignore());

                /// <summary>
                /// Mapping from local data to endpoint version for new visit. The data to map has already been refreshed with the id for visit, so local visit data has
                /// those values updated which are updated in the remote DB too.
                /// </summary>
                cfg.CreateMap<RealmVisit, EndpointRouteNew.VisitDto>()
                    .ForMember(x => x.Tasks, opt => opt.Ignore());

                /// <summary>
                /// Mapping from local data to endpoint version for new task. The data to map has already been refreshed with ids for task. so local task data has
                /// those values updated which are updated in the remote DB too.
                /// </summary>
                cfg.CreateMap<RealmTask, EndpointRouteNew.TaskDto>()
                    .ForMember(x => x.Loader, opt => opt.Ignore());

                /// <summary>
                /// Mapping from local to output data for new task pair.
                /// </summary>
                cfg.CreateMap<RealmTaskPair, EndpointRouteNew.TaskPairDto>();

                /// <summary>
                /// Mapping from local to output data for new order.
                /// </summary>
                cfg.CreateMap<RealmOrder, EndpointRouteNew.OrderDto>()
                    .ForMember(x => x.OrderRows, opt => opt.Ignore());

                /// <summary>
                /// Mapping from local to output data for new order row.
                /// </summary>
                cfg.CreateMap<RealmOrderRow, EndpointRouteNew.OrderRowDto>();

                // Amounts for a new route, matched by name.
                cfg.CreateMap<RealmAmounts, EndpointRouteNew.AmountsDto>();
                // Provisional customer inside a new route, matched by name.
                cfg.CreateMap<RealmProvisionalCustomer, EndpointRouteNew.ProvisionalCustomerDto>();
                #endregion

                #region ProvisionalCustomers
                /// <summary>
                /// For provisional customers
                /// </summary>
                cfg.CreateMap<RealmProvisionalCustomer, ProvisionalCustomerDto>();
                #endregion

                /// <summary>
                /// For sending working times to backend
                /// </summary>
                cfg.CreateMap<RealmWorkingTime, EndpointWorkingTime.WorkingTimeDto>();

                #region Periodic Info
                /// <summary>
                /// For loading periodic data from backend
                /// </summary>
                cfg.CreateMap<RealmPeriodicInfo, EndpointRoute.PeriodicInfoDto>();
                // ID is not taken from the DTO, so the local key stays as it is.
                cfg.CreateMap<EndpointRoute.PeriodicInfoDto, RealmPeriodicInfo>()
                    .ForMember(x => x.ID, opt => opt.Ignore());
                // Copy that keeps the destination's ID: mapping a row with ID 7 onto one with ID 3
                // copies its data, and the destination keeps ID 3.
                cfg.CreateMap<RealmPeriodicInfo, RealmPeriodicInfo>()
                    .ForMember(x => x.ID, opt => opt.Ignore());
                #endregion

                #region Receipts signed by recipients when order is tied to a receipt.
                // Recipient from the backend; NotSynchronizedWithBackend is a local flag and is
                // not set from the DTO.
                cfg.CreateMap<EndpointOrderReceipts.RecipientDto, RealmReceiptRecipient>()
                    .ForMember(x => x.NotSynchronizedWithBackend, opt => opt.Ignore());
                // Recipient sent back to the backend, matched by name.
                cfg.CreateMap<RealmReceiptRecipient, EndpointOrderReceipts.RecipientDto>();
                #endregion

                /// <summary>
                /// ResponseDto for RouteVisitsForNewVisits is IdMap for EndpointRouteVisitsForNewVisits.IdMapItemDto to EndPointIdMap.
                /// </summary>
                cfg.CreateMap<EndpointRouteVisitsForNewVisits.IdMapItemDto, EndPointIdMap>();

                /// <summary>
                /// ResponseDto for RouteNew is IdMap for EndpointRouteNew.IdMapItemDto to EndPointIdMap.
                /// </summary>
                cfg.CreateMap<EndpointRouteNew.IdMapItemDto, EndPointIdMap>();

                #region Location data
                // Location copy, binding members excluded, nulls copied.
                cfg.CreateMap<RealmVehicleLocation, RealmVehicleLocation>()
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore());

                // Location sent to the backend, matched by name.
                cfg.CreateMap<RealmVehicleLocation, EndpointVehicleLocations.LocationDto>();
                #endregion

                #region Loading requests
                /// <summary>
                /// For sending loading request data from realmloadingrequest to backend
                /// </summary>
                cfg.CreateMap<RealmLoadingRequest, DriverLoadingRequestDto>()
                    .ForMember(x => x.TaskId, opt => opt.MapFrom(lr => lr.Task.Id))
                    .ForMember(x => x.Amount1, opt => opt.Ignore())
                    .ForMember(x => x.Amount2, opt => opt.Ignore())
                    .ForMember(x => x.LoadedAmount1, opt => opt.Ignore())
                    .ForMember(x => x.LoadedAmount2, opt => opt.Ignore())
                    .ForMember(x => x.Loader, MappingCallbacks.Instance.MapDriverRequestLoader);

                /// <summary>
                /// For sending loading request data from realmloadingrequest to backend
                /// </summary>
                cfg.CreateMap<RealmLoadingRequest, LoaderLoadingRequestDto>()
                    .ForMember(x => x.Amount1, opt => opt.Ignore())
                    .ForMember(x => x.Amount2, opt => opt.Ignore())
                    .ForMember(x => x.LoadedAmount1, opt => opt.MapFrom(lr => lr.LoadedAmount1 != null ? new AmountDto { UnitId = lr.LoadedUnit1Id, Amount = (decimal?)lr.LoadedAmount1 } : null))
                    .ForMember(x => x.LoadedAmount2, opt => opt.Ignore())
                    .ForMember(x => x.Loader, MappingCallbacks.Instance.MapLoaderRequestLoader)
                    .ForMember(x => x.Vehicle, MappingCallbacks.Instance.MapLoaderRequestVehicle);

                // Loading request copy; only the binding members are excluded.
                cfg.CreateMap<RealmLoadingRequest, RealmLoadingRequest>()
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore());

                // Nested AmountDto values are flattened into separate amount and unit id members.
                // AutoMapper checks the path for null, so a missing Amount2 gives Amount2 and
                // Unit2Id their default values instead of throwing. For example Amount1 with
                // UnitId 3 and Amount 2.5 yields Unit1Id 3 and Amount1 2.5. TaskId is matched by
                // name.
                cfg.CreateMap<DriverLoadingRequestDto, RealmLoadingRequest>()
                    .ForMember(x => x.SynchronizedWithBackend, opt => opt.Ignore())
                    .ForMember(x => x.Task, opt => opt.Ignore())
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.ID, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore())
                    .ForMember(x => x.Amount1, opt => opt.MapFrom(lr => lr.Amount1.Amount))
                    .ForMember(x => x.Amount2, opt => opt.MapFrom(lr => lr.Amount2.Amount))
                    .ForMember(x => x.Unit1Id, opt => opt.MapFrom(lr => lr.Amount1.UnitId))
                    .ForMember(x => x.Unit2Id, opt => opt.MapFrom(lr => lr.Amount2.UnitId))
                    .ForMember(x => x.LoadedUnit1Id, opt => opt.MapFrom(lr => lr.LoadedAmount1.UnitId))
                    .ForMember(x => x.LoadedUnit2Id, opt => opt.MapFrom(lr => lr.LoadedAmount2.UnitId))
                    .ForMember(x => x.Unit1Name, opt => opt.Ignore())
                    .ForMember(x => x.Unit2Name, opt => opt.Ignore())
                    .ForMember(x => x.LoadedUnit1Name, opt => opt.Ignore())
                    .ForMember(x => x.LoadedUnit2Name, opt => opt.Ignore())
                    .ForMember(x => x.LoadedAmount1, opt => opt.MapFrom(lr => lr.LoadedAmount1.Amount))
                    .ForMember(x => x.LoadedAmount2, opt => opt.MapFrom(lr => lr.LoadedAmount2.Amount))
                    .ForMember(x => x.LoaderIdent, opt => opt.MapFrom(lr => lr.Loader.Ident))
                    .ForMember(x => x.VehicleContractor, opt => opt.Ignore())
                    .ForMember(x => x.VehiclePhone, opt => opt.Ignore())
                    .ForMember(x => x.VehicleRegNo, opt => opt.Ignore());

                // Like the driver map above, but TaskId is excluded and the vehicle data is
                // flattened: contractor name from Vehicle.Cotractor.Name, and ident, phone and
                // RegNr from Vehicle, each null-guarded along its path.
                cfg.CreateMap<LoaderLoadingRequestDto, RealmLoadingRequest>()
                    .ForMember(x => x.SynchronizedWithBackend, opt => opt.Ignore())
                    .ForMember(x => x.Task, opt => opt.Ignore())
                    .ForMember(x => x.TaskId, opt => opt.Ignore())
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.ID, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore())
                    .ForMember(x => x.Amount1, opt => opt.MapFrom(lr => lr.Amount1.Amount))
                    .ForMember(x => x.Amount2, opt => opt.MapFrom(lr => lr.Amount2.Amount))
                    .ForMember(x => x.Unit1Id, opt => opt.MapFrom(lr => lr.Amount1.UnitId))
                    .ForMember(x => x.Unit2Id, opt => opt.MapFrom(lr => lr.Amount2.UnitId))
                    .ForMember(x => x.LoadedUnit1Id, opt => opt.MapFrom(lr => lr.LoadedAmount1.UnitId))
                    .ForMember(x => x.LoadedUnit2Id, opt => opt.MapFrom(lr => lr.LoadedAmount2.UnitId))
                    .ForMember(x => x.Unit1Name, opt => opt.Ignore())
                    .ForMember(x => x.Unit2Name, opt => opt.Ignore())
                    .ForMember(x => x.LoadedUnit1Name, opt => opt.Ignore())
                    .ForMember(x => x.LoadedUnit2Name, opt => opt.Ignore())
                    .ForMember(x => x.LoadedAmount1, opt => opt.MapFrom(lr => lr.LoadedAmount1.Amount))
                    .ForMember(x => x.LoadedAmount2, opt => opt.MapFrom(lr => lr.LoadedAmount2.Amount))
                    .ForMember(x => x.LoaderIdent, opt => opt.MapFrom(lr => lr.Loader.Ident))
                    .ForMember(x => x.VehicleContractor, opt => opt.MapFrom(lr => lr.Vehicle.Cotractor.Name))
                    .ForMember(x => x.VehicleIdent, opt => opt.MapFrom(lr => lr.Vehicle.Ident))
                    .ForMember(x => x.VehiclePhone, opt => opt.MapFrom(lr => lr.Vehicle.Telephone))
                    .ForMember(x => x.VehicleRegNo, opt => opt.MapFrom(lr => lr.Vehicle.RegNr));
                #endregion

                #region Abnormal event data
                // Hazard class copy with the plain self-map pattern.
                cfg.CreateMap<RealmHazMatHazardClass, RealmHazMatHazardClass>()
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore());
                // Hazard class from JSON, matched by name.
                cfg.CreateMap<JsonHazMatHazardClass, RealmHazMatHazardClass>();

                // Packing group copy with the plain self-map pattern.
                cfg.CreateMap<RealmHazMatPackingGroup, RealmHazMatPackingGroup>()
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore());
                // Packing group from JSON, matched by name.
                cfg.CreateMap<JsonHazMatPackingGroup, RealmHazMatPackingGroup>();

                // Packing type copy with the plain self-map pattern.
                cfg.CreateMap<RealmHazMatPackingType, RealmHazMatPackingType>()
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore());
                // Packing type from JSON, matched by name.
                cfg.CreateMap<JsonHazMatPackingType, RealmHazMatPackingType>();

                // Transport type copy with the plain self-map pattern.
                cfg.CreateMap<RealmHazMatTransportType, RealmHazMatTransportType>()
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore());
                // Transport type from JSON, matched by name.
                cfg.CreateMap<JsonHazMatTransportType, RealmHazMatTransportType>();

                // Subrisk copy with the plain self-map pattern.
                cfg.CreateMap<RealmHazMatSubrisk, RealmHazMatSubrisk>()
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore());
                // Subrisk from JSON, matched by name.
                cfg.CreateMap<JsonHazMatSubrisk, RealmHazMatSubrisk>();

                // Waste identifier copy with the plain self-map pattern.
                cfg.CreateMap<RealmWasteIdentifier, RealmWasteIdentifier>()
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore());
                // Waste identifier from JSON, matched by name.
                cfg.CreateMap<JsonWasteIdentifier, RealmWasteIdentifier>();

                // Matter state copy with the plain self-map pattern.
                cfg.CreateMap<RealmWasteMatterState, RealmWasteMatterState>()
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore());
                // Matter state from JSON, matched by name.
                cfg.CreateMap<JsonWasteMatterState, RealmWasteMatterState>();

                // Waste quality copy with the plain self-map pattern.
                cfg.CreateMap<RealmWasteQuality, RealmWasteQuality>()
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore());
                // Waste quality from JSON, matched by name.
                cfg.CreateMap<JsonWasteQuality, RealmWasteQuality>();

                // Once the members are copied, AfterMapRealmHazardousMaterialClone is called with
                // the source and the new or existing destination to finish the copy.
                cfg.CreateMap<RealmHazardousMaterial, RealmHazardousMaterial>()
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore())
                    .AfterMap(AfterMapRealmHazardousMaterialClone);

                // IsSigned and SyncWithBackend are not taken from JSON. SyncWithBackend is the
                // flag the outbound order row maps check before they send the material.
                // AfterMapJsonHazardousMaterial2Realm runs after the member copy.
                cfg.CreateMap<JsonHazardousMaterial, RealmHazardousMaterial>()
                    .ForMember(x => x.IsSigned, opt => opt.Ignore())
                    .ForMember(x => x.SyncWithBackend, opt => opt.Ignore())
                    .AfterMap(AfterMapJsonHazardousMaterial2Realm);

                // Reverse map back to JSON, matched by name, with no after-map step.
                cfg.CreateMap<RealmHazardousMaterial, JsonHazardousMaterial>();

                // Party copy with the plain self-map pattern.
                cfg.CreateMap<RealmParty, RealmParty>()
                    .ForMember(x => x.IsValid, opt => opt.Ignore())
                    .ForMember(x => x.IsManaged, opt => opt.Ignore())
                    .ForMember(x => x.ObjectSchema, opt => opt.Ignore())
                    .ForMember(x => x.Realm, opt => opt.Ignore());
                // Party from JSON, matched by name.
                cfg.CreateMap<JsonParty, RealmParty>();

                // Party back to JSON, matched by name.
                cfg.CreateMap<RealmParty, JsonParty>();
                #endregion

            });
            // From here on, asking the mapper for a pair of types not registered above fails at
            // run time with a missing type map error.
            autoMapper = config.CreateMapper();
        }
    }
}
