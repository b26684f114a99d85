/*
 * Builds the request DTOs that send a route's locally stored Realm data to the backend, and holds
 * the merge helpers used after hazardous material mapping. RouteToRequestDtoForExistingVisits
 * first walks the visits and their tasks and copies only what is not yet synchronized. On the way
 * it records, by order row id, which rows have pending order-row additional infos. A second pass
 * over the route's orders reads those keys, with BelongsToRoute, to pick the order rows to send,
 * so the visit pass must finish first. The other builders produce the provisional customer and
 * order row acknowledgement requests, and AddNonExisting merges string lists without adding
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Object = Java.Lang.Object;
using Realms;

namespace VallaNix
{
	public static partial class ObjectMapper
	{
	    /// <summary>
	    /// This method is used to build the Request DTO that will be sent to backend when synchronizing
	    /// As each entity is not mapped in a way that it suits backend immediately, then this method must map each entity (Realm)
	    /// to its relevant DTO which backend expects on their endpoints.
	    /// This needs to be a manual jorb.
	    /// </summary>
	    /// <param name="route"></param>
	    /// <returns></returns>
	    public static EndpointRouteVisitsForExistingVisits.RequestDto RouteToRequestDtoForExistingVisits(RealmRoute route)
	    {
            EndpointRouteVisitsForExistingVisits.RequestDto requestDto = new EndpointRouteVisitsForExistingVisits.RequestDto();
            // AutoMapper fills the route-level fields here. Visits are added one at a time by the
            // loop below, after manual fixes.
            EndpointRouteVisitsForExistingVisits.RouteDto routeDto = R2MSApp.AutoObjectMapper.Map<RealmRoute, EndpointRouteVisitsForExistingVisits.RouteDto>(route);

            //We will keep track of Order Rows info's by ordeRow.Id, as these might be being sent no matter wether the task has Any AddInfo to send
            var orderRowInfos = new Dictionary<long, AdditionalInfoDto>();

            // Only visits with a non-negative Id are sent: Id 0 is included, and Id -1 is skipped
            // along with all its tasks, acknowledgements and reclamations.
            foreach (var visit in route.Visits.Where(v=>v.Id >=0))
	        {
                EndpointRouteVisitsForExistingVisits.VisitDto visitDto = R2MSApp.AutoObjectMapper.Map<RealmVisit, EndpointRouteVisitsForExistingVisits.VisitDto>(visit);
                // The mapper may copy every acknowledgement and reclamation. Both lists are
                // emptied so that only the unsynchronized entries added further down reach the
                // request.
                visitDto.CustomerAcknowledgements.Clear();
	            visitDto.Reclamations.Clear();
                // Arrived is created only when an arrival string exists. Its DT falls back to
                // DepartedDT when ArrivedDT fails Utils.DtIsValid, so an invalid ArrivedDT with a
                // valid DepartedDT sends the departure time as the arrival time. If neither is
                // valid, Arrived is sent without a DT.
                if (!(String.IsNullOrWhiteSpace(visit.ArrivedDT)))
	            {
	                visitDto.Arrived = new JsonTimedEvent();
	                if (Utils.DtIsValid(visit.ArrivedDT))
	                {
	                    visitDto.Arrived.DT = visit.ArrivedDT;
	                }
	                else if (Utils.DtIsValid(visit.DepartedDT))
	                {
                        visitDto.Arrived.DT = visit.DepartedDT;
                    }
                    // Coordinates are attached only when both latitude and longitude have values.
                    // A latitude without a longitude is dropped, which keeps the
                    // nullable-to-double casts from ever seeing null.
                    if (visit.ArrivedWgs84Latitude != null)
                    {
                        if (visit.ArrivedWgs84Longitude != null)
                        {
                            visitDto.Arrived.Wgs84 = new JsonWgs84();
                            visitDto.Arrived.Wgs84.Latitude = (double)visit.ArrivedWgs84Latitude;
                            visitDto.Arrived.Wgs84.Longitude = (double)visit.ArrivedWgs84Longitude;
                        }
                    }
                }

	            // Mirrors the arrival block: Departed falls back to ArrivedDT when DepartedDT is
	            // not valid, and uses the same rule that both coordinates must be present.
	            if (!(String.IsNullOrWhiteSpace(visit.DepartedDT)))
	            {
	                visitDto.Departed = new JsonTimedEvent();
	                if (Utils.DtIsValid(visit.DepartedDT))
	                {
	                    visitDto.Departed.DT = visit.DepartedDT;
	                }
	                else if (Utils.DtIsValid(visit.ArrivedDT))
	                {
	                    visitDto.Departed.DT = visit.ArrivedDT;
	                }
	                if (visit.DepartedWgs84Latitude != null)
	                {
	                    if (visit.DepartedWgs84Longitude != null)
	                    {
	                        visitDto.Departed.Wgs84 = new JsonWgs84();
	                        visitDto.Departed.Wgs84.Latitude = (double)visit.DepartedWgs84Latitude;
	                        visitDto.Departed.Wgs84.Longitude = (double)visit.DepartedWgs84Longitude;
	                    }
	                }
                }

                // Tasks use the same non-negative Id filter as visits.
                foreach (var realmTask in visit.Tasks.Where(t => t.Id >= 0))
	            {
	                //Task Dtos require proper mapping for lots of their properties. 
	                EndpointRouteVisitsForExistingVisits.TaskDto taskDto = R2MSApp.AutoObjectMapper.Map<RealmTask, EndpointRouteVisitsForExistingVisits.TaskDto>(realmTask);

	                // The loader identity is wrapped in its own DTO only when an ident exists.
	                // Otherwise Loader keeps whatever the mapper produced.
	                if (realmTask.LoaderIdent != null)
	                {
	                    taskDto.Loader = new EndpointRouteVisitsForExistingVisits.LoaderDto();
	                    taskDto.Loader.Ident = realmTask.LoaderIdent;
	                }

	                //Adding AdditionalInfos of the OrderRow to taskDtos of current Task. (These are the ones added from the OrderRowDetails activity)
	                foreach (var realmAdditionalInfo in realmTask.AdditionalInfos)
	                {
	                    // Only unsynchronized infos that have a Guid are used. The entry is keyed
	                    // by the task's OrderRowId.Value, so the task must carry an order row id
	                    // here. Only the dictionary keys are read later, by the order row filter
	                    // below.
	                    if (!realmAdditionalInfo.SynchronizedWithBackend && realmAdditionalInfo.Guid != null)
	                    {
	                        AdditionalInfoDto additionalInfoDto = new AdditionalInfoDto();
                            additionalInfoDto.InfoText = realmAdditionalInfo.InfoText;
	                        additionalInfoDto.Guid = realmAdditionalInfo.Guid;
	                        additionalInfoDto.TargetOffice = realmAdditionalInfo.TargetOffice;
	                        // Attachments are sent as references to files already prestored on the
	                        // backend, by their backend URI. Synchronized attachments, and
	                        // attachments not yet prestored, are left out.
	                        foreach (var realmAttachment in realmAdditionalInfo.Attachments)
	                        {
	                            if (!realmAttachment.SynchronizedWithBackend && realmAttachment.PreStoredToBackend)
	                            {
	                                var filePathFromBackend = realmAttachment.PrestoredAttachmentUriFromBackend;
	                                FileReferenceDto fileReferenceDto = new FileReferenceDto()
	                                {
	                                    FileUri = filePathFromBackend
	                                };
                                    additionalInfoDto.PreStoredAttachments.Add(fileReferenceDto);
	                            }
	                        }
                            //Care: There may already be one of the AdditionalInfoRows while adding, even though list is syncronized beforehand. 
	                        //There can be more than one AdditionalInfos for the same orderRow, if they are from diferrent offices.
	                        orderRowInfos[realmTask.OrderRowId.Value] = additionalInfoDto;
	                    }

	                }

	                // Task-level infos need a Guid. An info that is already synchronized is sent
	                // again only while at least one of its attachments is unsynchronized. That
	                // check ignores PreStoredToBackend, so an info whose pending attachments are
	                // not prestored yet goes out with an empty PreStoredAttachments list.
	                foreach (var realmAdditionalInfo in realmTask.TaskAdditionalInfos)
	                {
	                    if (realmAdditionalInfo.Guid != null)
	                    {
	                        if (realmAdditionalInfo.SynchronizedWithBackend)
	                        {
	                            //If it has been synchronized with backend, then we will only send it if there is any attachment 
	                            //not synchronized with backend
	                            bool anyNotSynchronizedAttachment = realmAdditionalInfo.Attachments.Any(a=> !a.SynchronizedWithBackend);

	                            if (!anyNotSynchronizedAttachment)
	                            {
	                                continue;
	                            }
	                        }

	                        AdditionalInfoDto additionalInfoDto = new AdditionalInfoDto();
                            additionalInfoDto.InfoText = realmAdditionalInfo.InfoText;
	                        additionalInfoDto.Guid = realmAdditionalInfo.Guid;
	                        additionalInfoDto.TargetOffice = realmAdditionalInfo.TargetOffice;
	                        foreach (var realmAttachment in realmAdditionalInfo.Attachments)
	                        {
	                            if (!realmAttachment.SynchronizedWithBackend && realmAttachment.PreStoredToBackend)
	                            {
	                                var filePathFromBackend = realmAttachment.PrestoredAttachmentUriFromBackend;
	                                FileReferenceDto fileReferenceDto = new FileReferenceDto()
	                                {
	                                    FileUri = filePathFromBackend
	                                };
                                    additionalInfoDto.PreStoredAttachments.Add(fileReferenceDto);
	                            }
	                        }

	                        // Unlike order row infos, task infos go straight onto the task DTO.
	                        taskDto.TaskAdditionalInfos.Add(additionalInfoDto);
	                    }
	                }

	                // An amount without a UnitId is sent as null rather than as an amount with no
	                // unit.
	                if (realmTask?.AmountsOrdered?.UnitId == null)
	                {
	                    taskDto.AmountsOrdered = null;
	                }

	                if (realmTask?.AmountsPlanned?.UnitId == null)
	                {
	                    taskDto.AmountsPlanned = null;
	                }

	                // Every read package is sent, with no synchronization filter. A package type
	                // is attached only when its ident is present.
	                foreach (var readPackage in realmTask.ReadPackages)
	                {
	                    EndpointRouteVisitsForExistingVisits.PackageDto packageDto = R2MSApp.AutoObjectMapper.Map<EndpointRouteVisitsForExistingVisits.PackageDto>(readPackage);
	                    if (readPackage.PackageTypeIdent != null)
	                    {
	                        packageDto.PackageType = new EndpointRouteVisitsForExistingVisits.PackageTypeIdentityDto()
	                        {
	                            Ident = readPackage.PackageTypeIdent
	                        };
	                    }
                        taskDto.ReadPackages.Add(packageDto);
	                }

                    visitDto.Tasks.Add(taskDto);
	            }

                // Each unsynchronized acknowledgement is mapped, and its signature attachment is
                // mapped separately and set on the DTO.
                foreach (var realmCustomerAcknowledgement in visit.CustomerAcknowledgements)
	            {
	                if (!realmCustomerAcknowledgement.SynchronizedWithBackend)
	                {
	                    CustomerAcknowledgementDto customerAcknowledgementDto = R2MSApp.AutoObjectMapper.Map<RealmCustomerAcknowledgement, CustomerAcknowledgementDto>(realmCustomerAcknowledgement);
	                    AttachmentDto attachmentDto = R2MSApp.AutoObjectMapper.Map<RealmAttachment, AttachmentDto>(realmCustomerAcknowledgement.Signature);

	                    customerAcknowledgementDto.Signature = attachmentDto;

                        visitDto.CustomerAcknowledgements.Add(customerAcknowledgementDto);
	                }
	            }

                // Each unsynchronized reclamation is sent. The attachments the mapper copied are
                // cleared and replaced by prestored file references, using the same rule as for
                // additional infos.
                foreach (var realmReclamation in visit.Reclamations)
	            {
	                if (!realmReclamation.SynchronizedWithBackend)
	                {
	                    EndpointRouteVisitsForExistingVisits.ReclamationDto reclamationDto =
	                        R2MSApp.AutoObjectMapper.Map<RealmReclamation, EndpointRouteVisitsForExistingVisits.ReclamationDto>(realmReclamation);
	                    reclamationDto.Attachments.Clear();

                        foreach (var realmAttachment in realmReclamation.Attachments)
	                    {
	                        if (!realmAttachment.SynchronizedWithBackend && realmAttachment.PreStoredToBackend)
	                        {
	                            var filePathFromBackend = realmAttachment.PrestoredAttachmentUriFromBackend;
	                            FileReferenceDto fileReferenceDto = new FileReferenceDto()
	                            {
	                                FileUri = filePathFromBackend
	                            };

	                            reclamationDto.PreStoredAttachments.Add(fileReferenceDto);
	                        }
                        }
	                    visitDto.Reclamations.Add(reclamationDto);
	                }
	            }

                // Entries with a null Count are skipped. Entries with the same customer id and
                // package type ident are merged by summing: two entries for customer 5, type "X",
                // with counts 2 and 3 become one DTO with Count 5.
                foreach (var packageCout in visit.ReverseLogistics.Where(pc=>pc.Count != null))
	            {
	                // Entries without a customer leave Customer null, so Customer?.Id is null and
	                // matches a null CustomerId. Customer-less entries of the same package type
	                // therefore merge too.
	                EndpointRouteVisitsForExistingVisits.ReverseLogisticsDto rl = visitDto.ReverseLogistics.FirstOrDefault(pc => pc.Customer?.Id == packageCout.CustomerId && pc.PackageType?.Ident == packageCout.PackageTypeIdent);
	                if (rl != null)
	                {
	                    rl.Count += packageCout?.Count ?? 0;
	                }
	                else
	                {
	                    // The first entry for a customer and type pair becomes a new DTO. The
	                    // package type is always set, and the customer only when CustomerId has a
	                    // value.
	                    EndpointRouteVisitsForExistingVisits.ReverseLogisticsDto reverseLogisticsDto = R2MSApp.AutoObjectMapper.Map<EndpointRouteVisitsForExistingVisits.ReverseLogisticsDto>(packageCout);
	                    reverseLogisticsDto.PackageType = new EndpointRouteVisitsForExistingVisits.PackageTypeIdentityDto()
	                    {
	                        Ident = packageCout.PackageTypeIdent
	                    };

	                    if (packageCout.CustomerId != null)
	                    {
	                        reverseLogisticsDto.Customer = new EndpointRouteVisitsForExistingVisits.CustomerIdDto()
	                        {
	                            Id = (long) packageCout.CustomerId
	                        };
	                    }

                        visitDto.ReverseLogistics.Add(reverseLogisticsDto);
	                }
                }

	            routeDto.Visits.Add(visitDto);
	        }

	        // The route with its visits is complete here. Orders are added to the request
	        // separately, below.
	        requestDto.Route = routeDto;

            // The second pass needs orderRowInfos to be complete, so it has to stay after the
            // visit loop.
            foreach (var order in route.Orders)
	        {
	            // This is a lazy query. It runs once for Any() and again for the foreach, and
	            // orderRowInfos must not change between the two runs. A row qualifies when its Id
	            // is positive (0 is excluded here, unlike visits), a task on the route refers to
	            // it, and it has at least one pending item. A non-null CargoId counts as pending
	            // regardless of synchronization state.
	            var rowsFiltered = order.OrderRows.Where(or => 
	                                                            {
                                                                    if ((or.Id > 0) && BelongsToRoute(or,route) &&
                                                                        (orderRowInfos.ContainsKey((long) or.Id) ||
                                                                            (or.HazardousMaterial?.SyncWithBackend ?? false) ||
                                                                             or.CargoId != null ||
                                                                             (or.PickupPlace?.NotSynchronizedWithBackend ?? false) ||
                                                                             (or.DeliveryPlace?.NotSynchronizedWithBackend ?? false) ||
                                                                             or.AdditionalInfos.Any(ai => !ai.SynchronizedWithBackend)
                                                                        )
                                                                        )
                                                                        {
                                                                            //The order (Row) is taken into account only if there is something the server doesn't know about it
                                                                            //The information that server might not know is: 
                                                                            //AdditionalInfos if the key of the OrderRow is stored in orderRowInfos
                                                                            //Anything in HazardousMaterial
                                                                            //Anything about CargoLinking
                                                                            //Anything about PickupPlace
                                                                            //Anything about DeliveryPlace
                                                                            //The relevant AdditionalInfos that may be in the order row
                                                                            return true;
                                                                        }
                                                                        else
                                                                        {
                                                                            return false;
                                                                        }
                                                            });

	            // An order with no qualifying rows is left out of the request entirely.
	            if (rowsFiltered.Any())
	            {
	                // The order DTO carries only the Id and the filtered rows.
	                EndpointRouteVisitsForExistingVisits.OrderDto orderDto = new EndpointRouteVisitsForExistingVisits.OrderDto(){Id = order.Id};

	                foreach (var orderRow in rowsFiltered)
	                {
                        // The row's own unsynchronized additional infos are added through
                        // RealmAdditionalInfo2AdditionalInfoDto, which includes their prestored
                        // attachment references.
                        EndpointRouteVisitsForExistingVisits.OrderRowDto ord = R2MSApp.AutoObjectMapper.Map<EndpointRouteVisitsForExistingVisits.OrderRowDto>(orderRow);

                        //We add until here the AdditionalInfos from the OrderRowDetails activity
	                    foreach (var ai in orderRow.AdditionalInfos.Where(ai => !ai.SynchronizedWithBackend))
	                    {
                            ord.AdditionalInfos.Add(RealmAdditionalInfo2AdditionalInfoDto(ai));
                        }

	                    // Hazardous material is kept only when SyncWithBackend is true. A null or
	                    // false value clears whatever the mapper copied.
	                    if (orderRow.HazardousMaterial?.SyncWithBackend != true)
	                    {
                            ord.HazardousMaterial = null;
	                    }

	                    // The pickup and delivery places are sent only when flagged as not
	                    // synchronized, and are set to null otherwise. That way a row selected for
	                    // another reason does not resend places the server already has.
	                    if ((orderRow.PickupPlace?.NotSynchronizedWithBackend) ?? false)
	                    {
                            ord.PickupPlace = R2MSApp.AutoObjectMapper.Map<EndpointRouteVisitsForExistingVisits.OrderRowPlaceDto>(orderRow.PickupPlace);
	                    }
	                    else
	                    {
                            ord.PickupPlace = null;
	                    }

	                    if ((orderRow.DeliveryPlace?.NotSynchronizedWithBackend) ?? false)
	                    {
                            ord.DeliveryPlace = R2MSApp.AutoObjectMapper.Map<EndpointRouteVisitsForExistingVisits.OrderRowPlaceDto>(orderRow.DeliveryPlace);
                        }
	                    else
	                    {
                            ord.DeliveryPlace = null;
	                    }

	                    orderDto.OrderRows.Add(ord);
	                }
	                requestDto.Orders.Add(orderDto);
	            }
	        }



	        return requestDto;

	    }

        /// <summary>
        /// This method is used to build the Request DTO that will be sent to backend.
		/// This Request Dto will be used only for sending a provisional customer
        /// </summary>
        /// <param name="route"></param>
        /// <returns></returns>
        internal static EndpointRouteVisitForProvisionalCustomer.RequestDto OrderToRouteVisitDtoForProvisionalCustomer(RealmRoute route)
        {
            // Builds the provisional customer request from the route's orders alone. Visits and
            // tasks are not consulted.
            EndpointRouteVisitForProvisionalCustomer.RequestDto requestDto = new EndpointRouteVisitForProvisionalCustomer.RequestDto();

	        // Only orders flagged NeedToSendProvisionalCustomer are included, and each is sent
	        // with its Id and CustomerId.
	        foreach (var order in route.Orders.Where(o=>o.NeedToSendProvisionalCustomer))
	        {
	            EndpointRouteVisitForProvisionalCustomer.OrderDto orderDto = new EndpointRouteVisitForProvisionalCustomer.OrderDto()
	            {
	                Id = order.Id,
	                CustomerId = order.CustomerId
	            };

	            if (order.ProvisionalCustomer == null)
	            {
	                //This setting of it as non-null, is to indicate that it is being erased
	                orderDto.ProvisionalCustomer = new EmptyProvisionalCustomerDto();
	            }
	            else
	            {
                    // A present provisional customer is mapped in full, whereas a null one is sent
                    // as the empty marker above.
                    ProvisionalCustomerDto provisionalCustomer = R2MSApp.AutoObjectMapper.Map<ProvisionalCustomerDto>(order.ProvisionalCustomer);

                    orderDto.ProvisionalCustomer = provisionalCustomer;
	            }

                requestDto.Orders.Add(orderDto);
	        }

            return requestDto;
	    }

        /// <summary>
        /// The acknowledgements of the route's order rows that are not yet synchronized, with
        /// their signatures, by order and order row.
        /// </summary>
        internal static EndpointRouteVisitForOrderRowAcknowledgements.RequestDto RouteToRouteVisitDtoForOrderRowAcknowledgements(RealmRoute route)
        {
            // Order rows are not filtered by Id or by BelongsToRoute here. A row appears only if
            // it has pending acknowledgements, and an order only if it has such a row, so the
            // request can have no orders at all.
            var requestDto = new EndpointRouteVisitForOrderRowAcknowledgements.RequestDto();
            foreach (var order in route.Orders)
            {
                var orderDto = new EndpointRouteVisitForOrderRowAcknowledgements.OrderDto { Id = order.Id };
                foreach (var orderRow in order.OrderRows)
                {
                    var orderRowDto = new EndpointRouteVisitForOrderRowAcknowledgements.OrderRowDto { Id = orderRow.Id };
                    // Acknowledgements are selected with the
                    // MappingCallbacks.Instance.IsNotSynchronizedWithBackend predicate. Each one
                    // is mapped, and its signature is mapped and attached the same way as for
                    // visit acknowledgements.
                    foreach (var acknowledgement in orderRow.Acknowledgements.Where(MappingCallbacks.Instance.IsNotSynchronizedWithBackend))
                    {
                        var acknowledgementDto = R2MSApp.AutoObjectMapper.Map<RealmCustomerAcknowledgement, CustomerAcknowledgementDto>(acknowledgement);
                        acknowledgementDto.Signature = R2MSApp.AutoObjectMapper.Map<RealmAttachment, AttachmentDto>(acknowledgement.Signature);
                        orderRowDto.Acknowledgements.Add(acknowledgementDto);
                    }
                    if (orderRowDto.Acknowledgements.Any())
                    {
                        orderDto.OrderRows.Add(orderRowDto);
                    }
                }
                if (orderDto.OrderRows.Any())
                {
                    requestDto.Orders.Add(orderDto);
                }
            }
            return requestDto;
        }

	    //This method is to create AdditionalInfoDto with all of its Attachments
	    static AdditionalInfoDto RealmAdditionalInfo2AdditionalInfoDto(RealmAdditionalInfo ai)
	    {
	        // Copies the text, Guid and target office, then adds references only for attachments
	        // that are unsynchronized and already prestored on the backend. This is the same rule
	        // the visit builder applies inline.
	        AdditionalInfoDto additionalInfoDto = new AdditionalInfoDto();
	        additionalInfoDto.InfoText = ai.InfoText;
	        additionalInfoDto.Guid = ai.Guid;
	        additionalInfoDto.TargetOffice = ai.TargetOffice;
	        foreach (var realmAttachment in ai.Attachments)
	        {
	            if (!realmAttachment.SynchronizedWithBackend && realmAttachment.PreStoredToBackend)
	            {
	                var filePathFromBackend = realmAttachment.PrestoredAttachmentUriFromBackend;
	                FileReferenceDto fileReferenceDto = new FileReferenceDto()
	                {
	                    FileUri = filePathFromBackend
	                };
                    additionalInfoDto.PreStoredAttachments.Add(fileReferenceDto);
	            }
	        }

            return additionalInfoDto;
	    }

	    /// <summary>
        /// This is needed because the List<> fields that exist in the RealmHazardousMaterial like Subrisks, WasteQUalities
        /// are mapped too stupidly that clears wasteQualities and all subrisks, instead of joining them
        /// </summary>
        /// <param name="jsonHM"></param>
        /// <param name="realmHM"></param>
	    static void AfterMapJsonHazardousMaterial2Realm(JsonHazardousMaterial jsonHM, RealmHazardousMaterial realmHM)
	    {
	        // The Realm lists keep their existing entries and gain the JSON entries they lack. For
	        // example, a Realm list ["a"] merged with JSON ["a","b"] becomes ["a","b"], and
	        // Realm-only entries are never removed.
	        AddNonExisting(jsonHM.WasteQualities, realmHM.WasteQualities);
	        AddNonExisting(jsonHM.Subrisks, realmHM.Subrisks);
        }

	    /// <summary>
	    /// Used after cloning a hazardous material: entries of the original that are missing from
	    /// the clone's lists are added to the clone.
	    /// </summary>
	    static void AfterMapRealmHazardousMaterialClone(RealmHazardousMaterial originalHM, RealmHazardousMaterial cloneHM)
	    {
	        AddNonExisting(originalHM.WasteQualities, cloneHM.WasteQualities);
	        AddNonExisting(originalHM.Subrisks, cloneHM.Subrisks);
        }

	    static void AddNonExisting(IList<string> originalList, IList<string> cloneList)
	    {
	        // If either list is null, nothing is merged and the target list is left as it is.
	        if (originalList == null || cloneList == null)
	        {
	            return;
	        }

	        // The Where runs lazily, so Contains sees items added earlier in this loop. An
	        // original of ["a","b","a"] merged into ["b"] gives ["b","a"], with "a" added once.
	        foreach (var s in originalList.Where(x=> !cloneList.Contains(x)))
	        {
	            cloneList.Add(s);
	        }
	    }

	    private static bool BelongsToRoute(RealmOrderRow row, RealmRoute route)
	    {
	        // Scans every task of every visit on each call. Unlike the visit pass, it does not
	        // filter tasks or visits by Id, so a task with a negative Id can still tie a row to
	        // the route.
	        return route.Visits.SelectMany(v => v.Tasks).Any(t => t.OrderRowId == row.Id);
	    }
    }
}
