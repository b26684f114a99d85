/*
 * Converts route data between the local Realm model and the endpoint DTOs, and deep-copies visits.
 * Incoming route responses are flattened into a RealmRoute with its visits, tasks, orders and
 * lookup lists. Outgoing requests are built from a RealmRoute in one of two ways: wholesale for a
 * new route, or, for new visits, by sending mostly records with negative ids that are not
 * cancelled, replaced or already synchronized. Attachments received from the backend are marked
 * pre-stored and synchronized, which keeps the new-visits request from sending them back. Each
 * child object is mapped one by one through AutoObjectMapper and then attached to its mapped
 * parent.
 */
using System.Collections.Generic;
using System.Linq;
using static VallaNix.R2MSApp;
using VallaNix.CommonManagers;

namespace VallaNix
{
    public static partial class ObjectMapper
    {
        /// <summary>
        /// Act as a normal clone operation with the following additional actions:
        /// <list type="number">
        /// <item><description>References to route child objects are set appropriately</description></item>
        /// </list>
        /// </summary>
        public static RealmVisit VisitToCloneVisit(RealmVisit v, RealmRoute route)
        {
            // The visit itself is mapped first. Each child collection below is then filled with a
            // separately mapped copy of every source child.
            var cloneVisit = AutoObjectMapper.Map<RealmVisit, RealmVisit>(v);

            foreach (var ack in v.CustomerAcknowledgements)
            {
                var cloneAck = AutoObjectMapper.Map<RealmCustomerAcknowledgement, RealmCustomerAcknowledgement>(ack);
                cloneVisit.CustomerAcknowledgements.Add(cloneAck);
            }

            foreach (var r in v.Reclamations)
            {
                var cloneReclamation = AutoObjectMapper.Map<RealmReclamation, RealmReclamation>(r);
                // The attachments of each reclamation are copied into the cloned reclamation
                // before it is added to the visit. ToList iterates a snapshot of the source list.
                r.Attachments.ToList().ForEach(a =>
                    {
                        var cloneAttachment = AutoObjectMapper.Map<RealmAttachment, RealmAttachment>(a);
                        cloneReclamation.Attachments.Add(cloneAttachment);
                    }
                );
                
                cloneVisit.Reclamations.Add(cloneReclamation);
            }
            
            
            foreach (var t in v.Tasks)
            {
                // Each task is cloned along with its amounts, delivery place, additional infos and
                // packages. When the source has a null AmountsOrdered, AmountsPlanned or
                // DeliveryPlace, the clone keeps whatever the task mapping produced for it.
                var cloneTask = AutoObjectMapper.Map<RealmTask, RealmTask>(t);

                if (t.AmountsOrdered != null)
                {
                    cloneTask.AmountsOrdered = AutoObjectMapper.Map<RealmAmounts, RealmAmounts>(t.AmountsOrdered);
                    // The unit is looked up in the route's own unit list first. If route.Units is
                    // null or holds no match, DataSource.GetUnit is asked instead. Example: UnitId
                    // 7 on a route whose units are 3 and 5 falls through to DataSource.GetUnit(7).
                    cloneTask.AmountsOrdered.Unit = route.Units?.FirstOrDefault(u => u.Id == cloneTask.AmountsOrdered.UnitId) ?? DataSource.GetUnit(cloneTask.AmountsOrdered.UnitId);
                }

                if (t.AmountsPlanned != null)
                {
                    cloneTask.AmountsPlanned = AutoObjectMapper.Map<RealmAmounts, RealmAmounts>(t.AmountsPlanned);
                    cloneTask.AmountsPlanned.Unit = route.Units?.FirstOrDefault(u => u.Id == cloneTask.AmountsPlanned.UnitId) ?? DataSource.GetUnit(cloneTask.AmountsPlanned.UnitId);
                }

                if (t.DeliveryPlace != null)
                {
                    cloneTask.DeliveryPlace = AutoObjectMapper.Map<RealmDeliveryPlace, RealmDeliveryPlace>(t.DeliveryPlace);
                }

                // Pointing the task at the cloned visit keeps the copy's back-reference inside the
                // copy instead of leading to the source visit.
                cloneTask.Visit = cloneVisit;
                // The order row is found by flattening the rows of every order on the route and
                // matching OrderRowId. It is null when route.Orders is null or no row matches.
                cloneTask.OrderRow = route.Orders?.SelectMany(o => o.OrderRows)
                    .FirstOrDefault(orow => orow.Id == cloneTask.OrderRowId);

                // Both kinds of additional info get the same deep copy as CloneAdditionalInfo: the
                // info is mapped, then each of its attachments is mapped and added to the copy.
                foreach (var ai in t.AdditionalInfos)
                {
                    var cloneAi = AutoObjectMapper.Map<RealmAdditionalInfo, RealmAdditionalInfo>(ai);
                    foreach (var attachment in ai.Attachments)
                    {
                        var cloneAttachment = AutoObjectMapper.Map<RealmAttachment, RealmAttachment>(attachment);
                        cloneAi.Attachments.Add(cloneAttachment);
                    }
                    cloneTask.AdditionalInfos.Add(cloneAi);
                }
                foreach (var ai in t.TaskAdditionalInfos)
                {
                    var cloneAi = AutoObjectMapper.Map<RealmAdditionalInfo, RealmAdditionalInfo>(ai);
                    foreach (var attachment in ai.Attachments)
                    {
                        var cloneAttachment = AutoObjectMapper.Map<RealmAttachment, RealmAttachment>(attachment);
                        cloneAi.Attachments.Add(cloneAttachment);
                    }
                    cloneTask.TaskAdditionalInfos.Add(cloneAi);
                }
                

                // Planned and read packages use the single-type Map overload, so each package
                // becomes its own copy in the matching list.
                foreach (var package in t.PlannedPackages)
                {
                    var clonePackage = AutoObjectMapper.Map<RealmPackage>(package);
                    cloneTask.PlannedPackages.Add(clonePackage);
                }

                foreach (var package in t.ReadPackages)
                {
                    var clonePackage = AutoObjectMapper.Map<RealmPackage>(package);
                    cloneTask.ReadPackages.Add(clonePackage);
                }

                cloneVisit.Tasks.Add(cloneTask);
            }

            foreach (var rl in v.ReverseLogistics)
            {
                var cloneReverseLogistics = AutoObjectMapper.Map<RealmPackageCount, RealmPackageCount>(rl);
                cloneVisit.ReverseLogistics.Add(cloneReverseLogistics);
            }

            // The route is assigned to the clone before SetObjectReferences is called with both
            // the clone and the route.
            cloneVisit.Route = route;
            SetObjectReferences(cloneVisit, route);
            return cloneVisit;
        }

        /// <summary>
        /// Copies an additional info and adds a separately mapped copy of each of its attachments
        /// to the result.
        /// </summary>
        public static RealmAdditionalInfo CloneAdditionalInfo(RealmAdditionalInfo ai)
        {
            var result = AutoObjectMapper.Map<RealmAdditionalInfo>(ai);
            foreach (var attachment in ai.Attachments)
            {
                var cloneAttachment = AutoObjectMapper.Map<RealmAttachment>(attachment);
                result.Attachments.Add(cloneAttachment);
            }
            return result;
        }
        
        /// <summary>
        /// Builds a RealmRoute from a route response. Nested started, finished, arrived and
        /// departed events and their coordinates are flattened into scalar fields, and visits get
        /// their tasks and packages. Orders, cargos, units, loaders and customers from the response
        /// are attached to the same route.
        /// </summary>
        public static RealmRoute EndpointRouteResponseDtoToRoute(EndpointRoute.ResponseDto responseDto)
        {
            var route = AutoObjectMapper.Map<EndpointRoute.RouteDto, RealmRoute>(responseDto.Route);
            // The null-conditional chains leave these fields null when the route has no Started or
            // Finished event or when the event lacks coordinates.
            route.StartedDT = responseDto.Route.Started?.DT;
            route.StartedWgs84Latitude = responseDto.Route.Started?.Wgs84?.Latitude;
            route.StartedWgs84Longitude = responseDto.Route.Started?.Wgs84?.Longitude;
            route.FinishedDT = responseDto.Route.Finished?.DT;
            route.FinishedWgs84Latitude = responseDto.Route.Finished?.Wgs84?.Latitude;
            route.FinishedWgs84Longitude = responseDto.Route.Finished?.Wgs84?.Longitude;
            
            foreach (var v in responseDto.Route.Visits)
            {
                // The visit position and its arrival and departure events are flattened the same
                // way; each field is null when its part of the DTO is absent.
                var visitRealm = AutoObjectMapper.Map<EndpointRoute.VisitDto, RealmVisit>(v);
                visitRealm.Latitude = v.Wgs84?.Latitude;
                visitRealm.Longitude = v.Wgs84?.Longitude;
                visitRealm.ArrivedDT = v.Arrived?.DT;
                visitRealm.ArrivedWgs84Latitude = v.Arrived?.Wgs84?.Latitude;
                visitRealm.ArrivedWgs84Longitude = v.Arrived?.Wgs84?.Longitude;
                visitRealm.DepartedDT = v.Departed?.DT;
                visitRealm.DepartedWgs84Latitude = v.Departed?.Wgs84?.Latitude;
                visitRealm.DepartedWgs84Longitude = v.Departed?.Wgs84?.Longitude;

                foreach (var t in v.Tasks)
                {
                    var taskRealm = AutoObjectMapper.Map<EndpointRoute.TaskDto, RealmTask>(t);
                    // Only the loader's Ident is stored on the task; a task without a loader gets
                    // a null LoaderIdent. Both request builders below read LoaderIdent back to
                    // decide whether to build a LoaderDto.
                    taskRealm.LoaderIdent = t.Loader?.Ident;
                    foreach (var ai in t.TaskAdditionalInfos)
                    {
                        var aiRealm = AutoObjectMapper.Map<RealmAdditionalInfo>(ai);
                        foreach (var attachment in ai.PreStoredAttachments)
                        {
                            // Attachments the backend already holds arrive as file references
                            // only. Each becomes a RealmAttachment carrying just the URI, flagged
                            // both pre-stored and synchronized. The new-visits request skips any
                            // attachment whose SynchronizedWithBackend is true, so these are not
                            // sent back.
                            aiRealm.Attachments.Add(new RealmAttachment
                            {
                                PrestoredAttachmentUriFromBackend = attachment.FileUri,
                                PreStoredToBackend = true,
                                SynchronizedWithBackend = true
                            });
                        }
                        taskRealm.TaskAdditionalInfos.Add(aiRealm);
                    }

                    foreach (var p in t.PlannedPackages)
                    {
                        var plannedPackageRealm = AutoObjectMapper.Map<RealmPackage>(p);
                        // The package type object is reduced to its Ident, which is null when the
                        // DTO has no PackageType.
                        plannedPackageRealm.PackageTypeIdent = p.PackageType?.Ident;
                        taskRealm.PlannedPackages.Add(plannedPackageRealm);
                    }

                    foreach (var p in t.ReadPackages)
                    {
                        var readPackageRealm = AutoObjectMapper.Map<RealmPackage>(p);
                        readPackageRealm.PackageTypeIdent = p.PackageType?.Ident;
                        taskRealm.ReadPackages.Add(readPackageRealm);
                    }

                    visitRealm.Tasks.Add(taskRealm);
                }
                route.Visits.Add(visitRealm);
            }

            foreach (var tp in responseDto.Route.TaskPairs)
            {
                var taskPairRealm = AutoObjectMapper.Map<EndpointRoute.TaskPairDto, RealmTaskPair>(tp);
                route.TaskPairs.Add(taskPairRealm);
            }

            // Orders are taken from the response level rather than from the route DTO. Each is
            // rebuilt with its rows and with the additional infos of both rows and order.
            foreach (var o in responseDto.Orders)
            {
                var orderRealm = AutoObjectMapper.Map<EndpointRoute.OrderDto, RealmOrder>(o);
                foreach (var orow in o.OrderRows)
                {
                    var orderRowRealm = AutoObjectMapper.Map<EndpointRoute.OrderRowDto,RealmOrderRow>(orow);
                    foreach (var ai in orow.AdditionalInfos)
                    {
                        var aiRealm = AutoObjectMapper.Map<EndpointRoute.AdditionalInfoDto, RealmAdditionalInfo>(ai);

                        foreach (var attachment in ai.PreStoredAttachments)
                        {
                            // Row attachments use the same pre-stored, synchronized marking as
                            // task additional infos.
                            aiRealm.Attachments.Add(new RealmAttachment{PrestoredAttachmentUriFromBackend = attachment.FileUri,PreStoredToBackend = true,SynchronizedWithBackend = true});
                        }

                        orderRowRealm.AdditionalInfos.Add(aiRealm);
                    }
                    orderRealm.OrderRows.Add(orderRowRealm);
                }

                foreach (var ai in o.AdditionalInfos)
                {
                    var aiRealm = AutoObjectMapper.Map<EndpointRoute.AdditionalInfoDto, RealmAdditionalInfo>(ai);
                    
                    foreach (var attachment in ai.PreStoredAttachments)
                    {
                        aiRealm.Attachments.Add(new RealmAttachment{PrestoredAttachmentUriFromBackend = attachment.FileUri,PreStoredToBackend = true,SynchronizedWithBackend = true});
                    }

                    orderRealm.AdditionalInfos.Add(aiRealm);
                }
                
                route.Orders.Add(orderRealm);
            }
            
            // The lookup lists are copied onto the route as they are. VisitToCloneVisit later
            // resolves units through route.Units before falling back to DataSource.
            foreach (var cargo in responseDto.Cargos)
            {
                var cargoRealm = AutoObjectMapper.Map<EndpointRoute.CargoDto, RealmCargo>(cargo);
                route.Cargos.Add(cargoRealm);
            }
            
            foreach (var unit in responseDto.Units)
            {
                var unitRealm = AutoObjectMapper.Map<EndpointRoute.UnitDto, RealmUnit>(unit);
                route.Units.Add(unitRealm);
            }
            
            foreach (var loader in responseDto.Loaders)
            {
                var loaderRealm = AutoObjectMapper.Map<EndpointRoute.LoaderDto, RealmLoader>(loader);
                route.Loaders.Add(loaderRealm);
            }
            
            foreach (var customer in responseDto.Customers)
            {
                var customerRealm = AutoObjectMapper.Map<CustomerDto, RealmCustomer>(customer);
                route.Customers.Add(customerRealm);
            }
            

            return route;
        }


        /// <summary>
        /// Builds the request that sends locally created visits to the backend. A visit is
        /// considered only when its Id is negative and its sync was not cancelled. It is included
        /// only if at least one of its tasks qualifies. Task pairs and order rows follow the same
        /// rule of sending just what is new and not yet synchronized.
        /// </summary>
        public static EndpointRouteVisitsForNewVisits.RequestDto RouteToRouteVisitDtoForNewVisits(RealmRoute route)
        {
            var result = new EndpointRouteVisitsForNewVisits.RequestDto();
            var routeDto = AutoObjectMapper.Map<RealmRoute, EndpointRouteVisitsForNewVisits.RouteDto>(route);
            
            // Collects the Ids of tasks put into the request, so that a task pair is sent only
            // when both of its tasks are in this same request.
            var sentRouteRowGuids = new HashSet<long>();
            
            foreach (var v in route.Visits)
            {
                if (v.Id < 0 && !v.SyncCancelledBecauseOfError)
                {
                    var visitDto = AutoObjectMapper.Map<RealmVisit, EndpointRouteVisitsForNewVisits.VisitDto>(v);
                    // An Arrived event is built only when ArrivedDT is non-blank. If ArrivedDT
                    // fails Utils.DtIsValid, a valid DepartedDT is used instead; if neither is
                    // valid, DT is not set. Coordinates are added only when both latitude and
                    // longitude are present.
                    if (!string.IsNullOrWhiteSpace(v.ArrivedDT))
                    {
                        visitDto.Arrived = new JsonTimedEvent();
                        if (Utils.DtIsValid(v.ArrivedDT))
                            visitDto.Arrived.DT = v.ArrivedDT; 
                        else if (Utils.DtIsValid(v.DepartedDT))
                            visitDto.Arrived.DT = v.DepartedDT;

                        if (v.ArrivedWgs84Latitude.HasValue && v.ArrivedWgs84Longitude.HasValue)
                        {
                            visitDto.Arrived.Wgs84 = new JsonWgs84();
                            visitDto.Arrived.Wgs84.Latitude = v.ArrivedWgs84Latitude;
                            visitDto.Arrived.Wgs84.Longitude = v.ArrivedWgs84Longitude;
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(v.DepartedDT))
                    {
                        // Mirrors the arrival handling. A visit whose DepartedDT is non-blank but
                        // invalid sends its valid arrival time as the departure time.
                        visitDto.Departed = new JsonTimedEvent();
                        if (Utils.DtIsValid(v.DepartedDT))
                            visitDto.Departed.DT = v.DepartedDT;
                        else if (Utils.DtIsValid(v.ArrivedDT))
                            visitDto.Departed.DT = v.ArrivedDT;
                        
                        if (v.DepartedWgs84Latitude.HasValue && v.DepartedWgs84Longitude.HasValue)
                        {
                            visitDto.Departed.Wgs84 = new JsonWgs84();
                            visitDto.Departed.Wgs84.Latitude = v.DepartedWgs84Latitude;
                            visitDto.Departed.Wgs84.Longitude = v.DepartedWgs84Longitude;
                        }
                    }

                    // Whatever the mapper placed in this list is discarded. Only acknowledgements
                    // not yet synchronized with the backend are sent, each with its signature
                    // mapped separately.
                    visitDto.CustomerAcknowledgements.Clear();

                    foreach (var customerAcknowledgement in v.CustomerAcknowledgements)
                    {
                        if (!customerAcknowledgement.SynchronizedWithBackend)
                        {
                            var ackDto = AutoObjectMapper.Map<RealmCustomerAcknowledgement, CustomerAcknowledgementDto>(customerAcknowledgement);
                            var sign = AutoObjectMapper.Map<RealmAttachment, AttachmentDto>(customerAcknowledgement.Signature);
                            ackDto.Signature = sign;
                            visitDto.CustomerAcknowledgements.Add(ackDto);
                        }
                    }
                    
                    foreach (var t in v.Tasks)
                    {
                        // A task is sent only if its Id is negative, it has not been replaced by
                        // another task and its sync was not cancelled.
                        if (t.Id < 0 && !t.ReplacedWith.HasValue && !t.SyncCancelledBecauseOfError)
                        {
                            var taskDto = AutoObjectMapper.Map<RealmTask, EndpointRouteVisitsForNewVisits.TaskDto>(t);
                            
                            if (t.LoaderIdent != null)
                            {
                                taskDto.Loader = new EndpointRouteVisitsForNewVisits.LoaderDto();
                                taskDto.Loader.Ident = t.LoaderIdent;
                            }
                            
                            // A negative order row id is replaced by the value
                            // IDUpdateMngr.GetNewID returns for it; when that call returns null,
                            // the negative id stays.
                            if (t.OrderRowId < 0) 
                                taskDto.OrderRowId = IDUpdateMngr.GetIDUpdateMngr().GetNewID(taskDto.OrderRowId) ?? taskDto.OrderRowId;
                        
                            // An amount without a unit is not sent. AmountsOrdered is dropped when
                            // the source has none or its UnitId is null, and AmountsPlanned is
                            // handled the same way below.
                            if(t.AmountsOrdered?.UnitId == null)
                                taskDto.AmountsOrdered = null;
                        
                            if(t.AmountsPlanned?.UnitId == null)
                                taskDto.AmountsPlanned = null;
                        
                            foreach (var nextAi in t.TaskAdditionalInfos)
                            {
                                // Only unsynchronized infos that have a Guid are sent, built by
                                // hand from their text, Guid and target office. Of their
                                // attachments, only those already pre-stored but not yet
                                // synchronized go, and only as a FileUri reference.
                                if (!nextAi.SynchronizedWithBackend && nextAi.Guid != null)
                                {
                                    var ai = new AdditionalInfoDto
                                    {
                                        InfoText = nextAi.InfoText,
                                        Guid = nextAi.Guid,
                                        TargetOffice = nextAi.TargetOffice
                                    };
                            
                                    foreach (var attachment in nextAi.Attachments)
                                    {
                                        if (!attachment.SynchronizedWithBackend && attachment.PreStoredToBackend)
                                        {
                                            var uri = attachment.PrestoredAttachmentUriFromBackend;
                                            var attachmentDto = new FileReferenceDto
                                            {
                                                FileUri = uri
                                            };
                                            ai.PreStoredAttachments.Add(attachmentDto);
                                        }
                                    }
                            
                                    taskDto.TaskAdditionalInfos.Add(ai);
                                }
                            } 
                            
                            // The Id is recorded before the task is added, so the task-pair check
                            // below can match it.
                            sentRouteRowGuids.Add(taskDto.Id.Value);
                            visitDto.Tasks.Add(taskDto);
                        }
                    }

                    // A new visit none of whose tasks qualify is left out entirely, together with
                    // its acknowledgements and events.
                    if (visitDto.Tasks.Any())
                    {
                        routeDto.Visits.Add(visitDto);
                    }
                }
            }

            foreach (var tp in route.TaskPairs)
            {
                // Both ids must be negative, and both tasks must have been sent above. Example:
                // pickup -5 is sent but delivery -6 is skipped because its ReplacedWith is set, so
                // the pair is left out.
                if (tp.PickupTaskId < 0 && sentRouteRowGuids.Contains(tp.PickupTaskId.Value)
                    && tp.DeliveryTaskId < 0 && sentRouteRowGuids.Contains(tp.DeliveryTaskId.Value))
                {
                    var taskPairDto = AutoObjectMapper.Map<RealmTaskPair, EndpointRouteVisitsForNewVisits.TaskPairDto>(tp);
                    routeDto.TaskPairs.Add(taskPairDto);
                }
            }
            
            result.Route = routeDto;
            
            // Every order is scanned, but each contributes only its qualifying rows and is added
            // to the request only when at least one row qualifies.
            foreach (var o in route.Orders)
            {
                var orderDto = AutoObjectMapper.Map<RealmOrder, EndpointRouteVisitsForNewVisits.OrderDto>(o);
                
                if(o.ProvisionalCustomer != null)
                    orderDto.ProvisionalCustomer = AutoObjectMapper.Map<ProvisionalCustomerDto>(o.ProvisionalCustomer);

                foreach (var ori in o.OrderRows)
                {
                    // A row qualifies when it is new (negative Id) or its hazardous material asks
                    // to be synced, when its sync was not cancelled, and when BelongsToRoute
                    // accepts it for this route. A null HazardousMaterial counts as not asking.
                    if ((ori.Id < 0 || (ori.HazardousMaterial?.SyncWithBackend??false)) 
                        && !ori.SyncCancelledBecauseOfError && BelongsToRoute(ori, route))
                    {
                        var oriDto = AutoObjectMapper.Map<RealmOrderRow, EndpointRouteVisitsForNewVisits.OrderRowDto>(ori);
                        // Only the row's additional infos not yet synchronized are converted,
                        // through RealmAdditionalInfo2AdditionalInfoDto.
                        foreach (var nextAi in ori.AdditionalInfos.Where(ai => !ai.SynchronizedWithBackend))
                        {
                            oriDto.AdditionalInfos.Add(RealmAdditionalInfo2AdditionalInfoDto(nextAi));
                        }

                        orderDto.OrderRows.Add(oriDto);
                    }
                }

                if (orderDto.OrderRows.Any())
                {
                    result.Orders.Add(orderDto);
                }
            }
            return result;
        }
           
        /// <summary>
        /// Builds the request for a whole new route. Every visit and task is mapped without the id
        /// and sync filters that the new-visits request applies, and the name comes from RouteName.
        /// Each order is added with all its rows when it has any.
        /// </summary>
        internal static EndpointRouteNew.RequestDto RouteToNewRouteRequest(RealmRoute route)
        {
            var result = new EndpointRouteNew.RequestDto();
            var routeDto = AutoObjectMapper.Map<RealmRoute, EndpointRouteNew.RouteDto>(route);
            
            routeDto.Name = route.RouteName;
            
            foreach (var v in route.Visits)
            {
                var visitDto = AutoObjectMapper.Map<RealmVisit, EndpointRouteNew.VisitDto>(v);
                
                foreach (var t in v.Tasks)
                {
                    var taskDto = AutoObjectMapper.Map<RealmTask, EndpointRouteNew.TaskDto>(t);
                    
                    if (t.LoaderIdent != null)
                    {
                        taskDto.Loader = new EndpointRouteNew.LoaderDto();
                        taskDto.Loader.Ident = t.LoaderIdent;
                    }
                    
                    visitDto.Tasks.Add(taskDto);
                }
                routeDto.Visits.Add(visitDto);
            }

            foreach (var tp in route.TaskPairs)
            {
                // Only pairs whose pickup and delivery task ids are both negative are included.
                if (tp.PickupTaskId < 0 && tp.DeliveryTaskId < 0 )
                {
                    var taskPairDto = AutoObjectMapper.Map<RealmTaskPair, EndpointRouteNew.TaskPairDto>(tp);
                    routeDto.TaskPairs.Add(taskPairDto);
                }
            }
            
            result.Route = routeDto;
            foreach (var o in route.Orders)
            {
                var orderDto = AutoObjectMapper.Map<RealmOrder, EndpointRouteNew.OrderDto>(o);
                foreach (var ori in o.OrderRows)
                {
                    var oriDto = AutoObjectMapper.Map<RealmOrderRow, EndpointRouteNew.OrderRowDto>(ori);
                    orderDto.OrderRows.Add(oriDto);
                }

                // An order with no rows is omitted from the request.
                if (orderDto.OrderRows.Any())
                {
                    result.Orders.Add(orderDto);
                }
            }
            return result;
        }

        /// <summary>
        /// The route as a new-route request carries it, with its visits, tasks and task pairs.
        /// </summary>
        public static EndpointRouteNew.RouteDto RealmToDtoDefault(RealmRoute route)
        {
            // Builds the full new-route request and keeps only its Route, so the orders it
            // collects are discarded.
            return RouteToNewRouteRequest(route).Route;
        }

        /// <summary>
        /// The loading requests of a loader's place; their unit names come from the response's
        /// unit list.
        /// </summary>
        public static IList<RealmLoadingRequest> EndpointLoadingRequestsResponseToLoadingRequests(EndpointLoadingRequests.ReponseDto response)
        {
            // Each loading request is mapped, and its four unit names are filled by matching unit
            // ids against the response's Units; an id with no match leaves its name null. ToList
            // runs the mapping once and returns a materialized list.
            return response.LoadingRequests.Select(lr =>
            {
                var request = AutoObjectMapper.Map<LoaderLoadingRequestDto, RealmLoadingRequest>(lr);
                request.Unit1Name = response.Units.FirstOrDefault(u => u.Id == request.Unit1Id)?.Name;
                request.Unit2Name = response.Units.FirstOrDefault(u => u.Id == request.Unit2Id)?.Name;
                request.LoadedUnit1Name = response.Units.FirstOrDefault(u => u.Id == request.LoadedUnit1Id)?.Name;
                request.LoadedUnit2Name = response.Units.FirstOrDefault(u => u.Id == request.LoadedUnit2Id)?.Name;
                return request;
            }).ToList();
        }
    }
}
