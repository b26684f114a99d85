using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VallaNix.Utilities;

namespace VallaNix
{
    using VallaNix.NLog;

    using Realms;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public partial class DatabaseManager : LoggerClass, IDisposable, IDatabaseManager, IHandlerAccess
    { 
        /// <summary>
        /// Id pairs (temporary id, permanent id) waiting to be handled for routes being merged.
        /// </summary>
        private List<EndPointIdMap> epIdMap = new List<EndPointIdMap>();

        /// <summary>
        /// Stores the route from the backend, merged with the stored route of the same id, so
        /// what was recorded on the device stays.
        /// </summary>
        public bool StoreRouteAndMergeWithExisting(RealmRoute realmRoute, out bool routeUpdated, out bool routeInserted)
        {
            return StoreRoute(realmRoute, out routeUpdated, out routeInserted, nameof(StoreRouteAndMergeWithExisting), () => MergeRoute(realmRoute));
        }

        /// <summary>
        /// Stores the items created on the device into the stored route; the temporary ids in
        /// oldTempIds are of items stored before.
        /// </summary>
        public bool StoreNewOrdersInRoute(RealmRoute realmRoute, out bool routeUpdated, out bool routeInserted,
            List<long> oldTempIds = null)
        {
            return StoreRoute(realmRoute, out routeUpdated, out routeInserted, nameof(StoreNewOrdersInRoute), () => MergeRouteTemporaryAdded(realmRoute, oldTempIds));
        }

        public void MergeRoute(RealmRoute routeFromRestApi)
        {
            // Checking if the route is in database
            IQueryable<RealmRoute> routesFromDb = _realm.All<RealmRoute>().Where(route => route.Id == routeFromRestApi.Id);
            // The Where query itself is never null, so only the count decides. A route with no
            // stored copy is inserted unchanged.
            if (routesFromDb != null && routesFromDb.Count() == 0)
            {
                // Database is empty or the route wasn't found. Adding the route to database.
                bool alreadyStored = false;
                _realm.Write(() =>
                {
                    // We still check if route wasn't inserted in database - async access to database.
                    RealmRoute routeFromDb = _realm.All<RealmRoute>().SingleOrDefault(r => r.Id == routeFromRestApi.Id);
                    // Checked again inside the write transaction: if another writer stored this
                    // route after the count above, the route is merged rather than inserted a
                    // second time.
                    if (routeFromDb != null)
                    {
                        // The route was already added
                        alreadyStored = true;
                        return;
                    }

                    // Standard insertion
                    _realm.Add(routeFromRestApi, update: true);
                });
                if (alreadyStored)
                {
                    MergeRoute(routeFromRestApi);
                }
            }
            else
            {
                // The route was found. Merging routes.
                _realm.Write(() =>
                {
                    // Single expects exactly one stored route with this id. That holds here
                    // because the count above was non-zero and the id is the route key.
                    var routeFromDb = _realm.All<RealmRoute>().Single(route => route.Id == routeFromRestApi.Id);
                    if (routeFromDb != null)
                    {
                        // Some properties of route from rest api is readonly - merging route is needed
                        routeFromRestApi.NeedToSendRouteStarted = routeFromDb.NeedToSendRouteStarted;
                        routeFromRestApi.NeedToSendRouteEnd = routeFromDb.NeedToSendRouteEnd;
                        routeFromRestApi.NeedToRouteForget = routeFromDb.NeedToRouteForget;
                        routeFromRestApi.StartedBy_VehicleToken = routeFromDb.StartedBy_VehicleToken;
                        // Start time and start position are copied together, and only when the
                        // device recorded a start. A null on the device leaves the server's values
                        // in place.
                        if (routeFromDb.StartedDT != null)
                        {
                            routeFromRestApi.StartedDT = routeFromDb.StartedDT;
                            routeFromRestApi.StartedWgs84Latitude = routeFromDb.StartedWgs84Latitude;
                            routeFromRestApi.StartedWgs84Longitude = routeFromDb.StartedWgs84Longitude;
                        }
                        // Finish time and position follow the same rule as the start: the set is
                        // taken from the device only when it holds a finish time.
                        if (routeFromDb.FinishedDT != null)
                        {
                            routeFromRestApi.FinishedDT = routeFromDb.FinishedDT;
                            routeFromRestApi.FinishedWgs84Latitude = routeFromDb.FinishedWgs84Latitude;
                            routeFromRestApi.FinishedWgs84Longitude = routeFromDb.FinishedWgs84Longitude;
                        }

                        // we modify the routeFromDb, so we can remove saved visits & tasks, which are not in the latest API result
                        RemoveSavedVisitsAndTasksNotInApi(routeFromDb, routeFromRestApi);

                        // The visits are readonly. We need to merge it, not to lose changes made by user offline.
                        foreach (var visitInDb in routeFromDb.Visits)
                        {
                            // Visits are matched by Id. A stored visit missing from the server
                            // result is appended, so visits created offline survive the refresh.
                            var restApiVisit = routeFromRestApi.Visits.FirstOrDefault(ri => ri.Id == visitInDb.Id);
                            if (restApiVisit == null)
                            {
                                routeFromRestApi.Visits.Add(visitInDb);
                            }
                            else
                            {
                                // We need to merge it, not to lose changes made by user offline.
                                if (visitInDb.NotSynchronizedWithBackend == true)
                                {
                                    restApiVisit.NotSynchronizedWithBackend = visitInDb.NotSynchronizedWithBackend;
                                }

                                // Each device timestamp overwrites the server value only when the
                                // device has one. Arrival and departure also carry their
                                // coordinates, while start and completion carry only the time.
                                if (visitInDb.ArrivedDT != null)
                                {
                                    restApiVisit.ArrivedDT = visitInDb.ArrivedDT;
                                    restApiVisit.ArrivedWgs84Latitude = visitInDb.ArrivedWgs84Latitude;
                                    restApiVisit.ArrivedWgs84Longitude = visitInDb.ArrivedWgs84Longitude;
                                }
                                if (visitInDb.StartedDT != null)
                                {
                                    restApiVisit.StartedDT = visitInDb.StartedDT;
                                }
                                if (visitInDb.CompletedDT != null)
                                {
                                    restApiVisit.CompletedDT = visitInDb.CompletedDT;
                                }
                                if (visitInDb.DepartedDT != null)
                                {
                                    restApiVisit.DepartedDT = visitInDb.DepartedDT;
                                    restApiVisit.DepartedWgs84Latitude = visitInDb.DepartedWgs84Latitude;
                                    restApiVisit.DepartedWgs84Longitude = visitInDb.DepartedWgs84Longitude;
                                }

                                // Adding acknowledgements, which might be already in there - we must merge it
                                foreach (var caInDb in visitInDb.CustomerAcknowledgements)
                                {
                                    // Acknowledgements are matched by ID and only added. One
                                    // already returned by the server keeps the server's content.
                                    var restApiCa = restApiVisit.CustomerAcknowledgements.FirstOrDefault(ca => ca.ID == caInDb.ID);
                                    if (restApiCa == null)
                                    {
                                        restApiVisit.CustomerAcknowledgements.Add(caInDb);
                                    }
                                }

                                // Merging customers reclamations    
                                foreach (var reclamationInDb in visitInDb.Reclamations)
                                {
                                    // Reclamations follow the same add-only rule, matched by ID.
                                    var restApiReclamation = restApiVisit.Reclamations.FirstOrDefault(reclv => reclv.ID == reclamationInDb.ID);
                                    if (restApiReclamation == null)
                                    {
                                        restApiVisit.Reclamations.Add(reclamationInDb);
                                    }                                    
                                }

                                // Merging task in visit
                                foreach (var taskInDb in visitInDb.Tasks)
                                {
                                    // Tasks are matched by Id within the same visit. Stored tasks
                                    // the server lacks are appended, and matched tasks get the
                                    // device's field values merged in.
                                    var restApiTask = restApiVisit.Tasks.FirstOrDefault(t => t.Id == taskInDb.Id);
                                    if (restApiTask == null)
                                    {
                                        restApiVisit.Tasks.Add(taskInDb);
                                    }
                                    else
                                    {
                                        // As for visits, only a true unsynchronised flag is
                                        // propagated.
                                        if (taskInDb.NotSynchronizedWithBackend == true)
                                        {
                                            restApiTask.NotSynchronizedWithBackend = taskInDb.NotSynchronizedWithBackend;
                                        }
                                        // A blank or whitespace waybill on the device never
                                        // overwrites the server's waybill.
                                        if (!String.IsNullOrWhiteSpace(taskInDb.WaybillNumber))
                                        {
                                            restApiTask.WaybillNumber = taskInDb.WaybillNumber;
                                        }
                                        // The ordered real amount is taken from the device only
                                        // when it has a value. The server task must then carry an
                                        // AmountsOrdered object to receive it.
                                        if (taskInDb.AmountsOrdered?.RealAmount.HasValue ?? false)
                                        {
                                            restApiTask.AmountsOrdered.RealAmount = taskInDb.AmountsOrdered.RealAmount;
                                        }
                                        if (taskInDb.AmountsPlanned?.RealAmount.HasValue ?? false)
                                        {
                                            // Planned amounts from the device are used only when
                                            // the server sent none. A server value always wins
                                            // here, even if the device has a real amount.
                                            if (restApiTask.AmountsPlanned == null)
                                            {
                                                restApiTask.AmountsPlanned = taskInDb.AmountsPlanned;
                                            }
                                        }
                                        // A handling order set on the device replaces the
                                        // server's, including any server value.
                                        if (taskInDb.HandlingOrder != null)
                                        {
                                            restApiTask.HandlingOrder = taskInDb.HandlingOrder;
                                        }
                                        // Additional infos reading
                                        foreach (var aiInDb in taskInDb.AdditionalInfos)
                                        {
                                            // Additional infos are add-only, matched by ID.
                                            if (restApiTask.AdditionalInfos.Any(ai => ai.ID == aiInDb.ID) == false)
                                            {
                                                restApiTask.AdditionalInfos.Add(aiInDb);
                                            }
                                        }
                                    }
                                }                                
                            }
                        }
                        // Marging task pairs
                        foreach (var tpDb in routeFromDb.TaskPairs)
                        {
                            // A task pair is identified by both its pickup and delivery task ids.
                            // A pair differing in either id counts as new and is appended.
                            var restApiTask = routeFromRestApi.TaskPairs.Any(tp => tp.PickupTaskId == tpDb.PickupTaskId && tp.DeliveryTaskId == tpDb.DeliveryTaskId);
                            if (restApiTask == false)
                            {
                                routeFromRestApi.TaskPairs.Add(tpDb);
                            }
                        }

                        // Merging of orders (new orders, new order rows, new additional infos, new attachments)
                        if (routeFromDb.Orders != null && routeFromDb.Orders.Count > 0)
                        {
                            foreach (var dbOrder in routeFromDb.Orders)
                            {
                                // Standard situation - order added by API => needs to be merged.
                                RealmOrder restApiOrder = routeFromRestApi.Orders.FirstOrDefault(o => o.Id == dbOrder.Id);
                                if (restApiOrder != null)
                                {
                                    // there are some order rows created offline => merge needed
                                    foreach (var dbRow in dbOrder.OrderRows)
                                    {
                                        // Order rows are matched by Id. Rows created offline are
                                        // appended to the server's order.
                                        RealmOrderRow restApiRow = restApiOrder.OrderRows.FirstOrDefault(rv => rv.Id == dbRow.Id);
                                        if (restApiRow == null)
                                        {
                                            restApiOrder.OrderRows.Add(dbRow);
                                        }
                                        else
                                        {
                                            foreach (var dbAi in dbRow.AdditionalInfos)
                                            {
                                                // Additional infos on order rows are matched by
                                                // Guid, not by ID, so items created offline can be
                                                // recognised before they have a server id.
                                                RealmAdditionalInfo restApiAi = restApiRow.AdditionalInfos.FirstOrDefault(ai => ai.Guid == dbAi.Guid);
                                                if (restApiAi == null)
                                                {
                                                    restApiRow.AdditionalInfos.Add(dbAi);
                                                }
                                                else
                                                {
                                                    // User probably added new attachment offline and needs to see it displayed.
                                                    foreach (var attachment in dbAi.Attachments)
                                                    {
                                                        // Attachments without a Guid cannot be matched and
                                                        // are skipped.
                                                        if (attachment.Guid != null)
                                                        {
                                                            // Only attachments already pre-stored on the
                                                            // backend, with a known URI, carry information worth
                                                            // copying into the server result.
                                                            if (attachment.PreStoredToBackend == true && attachment.PrestoredAttachmentUriFromBackend != null)
                                                            {
                                                                // Only prestored attachment has sense copying this info to api result
                                                                RealmAttachment restApiAttachment = restApiAi.Attachments.FirstOrDefault(a => a.Guid == attachment.Guid);
                                                                if (restApiAttachment != null)
                                                                {
                                                                    // The copy happens only when the server attachment
                                                                    // has neither the flag nor a URI. A server
                                                                    // attachment with just one of the two is left
                                                                    // unchanged.
                                                                    if (restApiAttachment.PreStoredToBackend == false && restApiAttachment.PrestoredAttachmentUriFromBackend == null)
                                                                    {
                                                                        // api attachment is not prestored, while database is...  => copy is needed
                                                                        restApiAttachment.PrestoredAttachmentUriFromBackend = attachment.PrestoredAttachmentUriFromBackend;
                                                                        restApiAttachment.PreStoredToBackend = true;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Order created offline and added to database => Just adding it to the route to not loose this order
                                    routeFromRestApi.Orders.Add(dbOrder);
                                }
                            }
                        }

                        // Merging of cargo
                        foreach (var c in routeFromDb.Cargos)
                        {
                            // Cargo is add-only, matched by Id. Server cargo entries are never
                            // changed by stored ones.
                            var restApiCargo = routeFromRestApi.Cargos.Any(rc => rc.Id == c.Id);
                            if (restApiCargo == false)
                            {
                                routeFromRestApi.Cargos.Add(c);
                            }
                        }

                        // Merging of units
                        foreach (var u in routeFromDb.Units)
                        {
                            // Units follow the same add-only rule as cargo.
                            var restApiUnit = routeFromRestApi.Units.Any(ru => ru.Id == u.Id);
                            if (restApiUnit == false)
                            {
                                routeFromRestApi.Units.Add(u);
                            }
                        }

                        // Using method Add with "update === true"" parameter. This maps the incoming state of the <routeFromRestApi> object into its corresponding managed instance.
                        _realm.Add(routeFromRestApi, update: true);
                    }
                    else
                    {
                        // The whole route was removed - merging has no meaning
                        // From orders it merges
                        foreach (var dbOrder in routeFromRestApi.Orders)
                        {
                            
                            // Each incoming order is passed through OrderMergeOnStoreAndMerge
                            // before the route is stored.
                            OrderMergeOnStoreAndMerge(dbOrder);
                        }

                        _realm.Add(routeFromRestApi, update: true);
                    }
                });
            }
        }

        /// <summary>
        /// Stores items created offline into an existing route. A null or negative id marks a
        /// temporary item. Ids listed in oldTempIds are left out of the task and order-row lists.
        /// </summary>
        public void MergeRouteTemporaryAdded(
            RealmRoute routeToStore, 
            List<long> oldTempIds=null)
        {
            // Checking if the route is in database
            RealmRoute routeFromDb = _realm.All<RealmRoute>().FirstOrDefault(r => r.Id == routeToStore.Id);

            // New visits need to be added. The old ones need to be replaced
            // => we need to separate newTasks so we can add it as a new lists -> them it handles 
            var newTaskVisits = routeToStore.Visits.Where(v => 
                    (v.Id == null) || (v.Id?.CompareTo(0) < 0) || 
                    (v.Tasks.Any(t => (t.Id == null) || (t.Id?.CompareTo(0) < 0)))
                );
            // New orders are those with a null or negative id, the same rule as visits.
            var newOrders = routeToStore.Orders.Where(o => (o.Id == null) || (o.Id?.CompareTo(0) < 0));
            // A pair is new when either task id is negative. A null id on its own does not make a
            // pair new.
            var newTaskPairs = routeToStore.TaskPairs.Where(tp => (tp.PickupTaskId?.CompareTo(0) < 0) || (tp.DeliveryTaskId?.CompareTo(0) < 0));

            // The three queries above are lazy, so they are evaluated inside this transaction,
            // against routeToStore as it is at this point.
            _realm.Write(() =>
            {
                if (routeFromDb != null)
                {
                    // List merging routine
                    IEnumerable<T> MergeLst<T>(IEnumerable<T> lst, Func<T, long?> GetId) 
                    { 
                        // Without oldTempIds, every item passes through. Example: with oldTempIds
                        // {-3}, tasks with ids -1 and -3 give only -1.
                        if (oldTempIds == null)
                        {
                            return lst;
                        }
                        else
                        {
                            foreach (var oldId in oldTempIds)
                            {
                                // The filters are chained lazily, one per old id, and are
                                // evaluated only when the result is enumerated.
                                lst = lst.Where(t => GetId(t) != oldId);
                            }
                        }
                        return lst;
                    }

                    // A visit counts as new when it, or any of its tasks, has a temporary id. An
                    // existing visit can therefore receive new tasks.
                    foreach (var ntv in newTaskVisits)
                    {
                        // Tasks can be new, but the visit can be old one. 
                        var v = routeFromDb.Visits.FirstOrDefault(dv => dv.Id == ntv.Id);
                        // A visit not yet in the stored route is copied into a fresh record, and
                        // the stored route becomes its parent.
                        if (v == null)
                        {
                            // route from db will become a parent, which means - adding to already stored items.
                            v = UtilsReflection.GetAutoFilledRealmDBRec<RealmVisit>(ntv);
                            routeFromDb.Visits.Add(v);
                        }

                        // Getting newTasks -> new tasks are those, which have lesser id, than zero (they were previously deleted, or new tasks)
                        IEnumerable<RealmTask> newTasks = ntv.Tasks.Where(t => t.Id < 0);

                        // Merging routine of new tasks (not the change one yet)... we must not provide tasks, which id was in the list oldTempIds
                        newTasks = MergeLst(newTasks, (nt) => nt.Id);
                        
                        // Only tasks with a negative id are added. A task with a null id is not
                        // added by this loop.
                        foreach (var t in newTasks)
                        {
                            // The reflection copy fills the simple fields. The amounts and
                            // delivery place are set explicitly below.
                            var taskdb = UtilsReflection.GetAutoFilledRealmDBRec<RealmTask>(t);
                            // Copying readonly property
                            taskdb.AmountsOrdered = t.AmountsOrdered;
                            taskdb.AmountsPlanned = t.AmountsPlanned;
                            // The delivery place is copied into its own record rather than shared
                            // with the unstored task.
                            taskdb.DeliveryPlace = UtilsReflection.GetAutoFilledRealmDBRec<RealmDeliveryPlace>(t.DeliveryPlace);
                            // parent routeFromDB => adding the items to children already stored
                            v.Tasks.Add(taskdb);
                        }
                    }

                    // handling of newly added orders
                    foreach (var dbOrder in newOrders)
                    {
                        // copying attributes from no persisted order to the persisted one
                        var dbOrderToSave = UtilsReflection.GetAutoFilledRealmDBRec<RealmOrder>(dbOrder);
                        // Order rows carrying an id from oldTempIds are dropped before being
                        // copied.
                        var orderRows = MergeLst(dbOrder.OrderRows, (or) => or.Id); 
                        foreach (var or in orderRows)
                        {
                            var dbOrderRowToSave = UtilsReflection.GetAutoFilledRealmDBRec<RealmOrderRow>(or);
                            foreach (var ai in or.AdditionalInfos)
                            {
                                // Each additional info is copied into its own record before being
                                // attached to the copied row.
                                dbOrderRowToSave.AdditionalInfos.Add(UtilsReflection.GetAutoFilledRealmDBRec<RealmAdditionalInfo>(ai));
                            }
                            dbOrderToSave.OrderRows.Add(dbOrderRowToSave);
                        }
                        routeFromDb.Orders.Add(dbOrderToSave);
                    }

                    // handling of added pairs
                    foreach (var taskPair in newTaskPairs)
                    {
                        // Each pair is copied into a fresh record before being added to the stored
                        // route.
                        RealmTaskPair rtp = UtilsReflection.GetAutoFilledRealmDBRec<RealmTaskPair>(taskPair);
                        routeFromDb.TaskPairs.Add(rtp);
                    }
                }
                else
                {
                    // With no stored route, the whole incoming route is added, temporary items
                    // included.
                    _realm.Add(routeToStore, update: true);
                }
            });
            // The database is logged after the transaction has been committed.
            SendDatabaseToLogImmediately();
        }

        /// <summary>
        /// Adds a departure visit, a destination visit, their task pair, and optionally an order
        /// row, cargo and unit to the stored route, or stores the whole route when none exists.
        /// </summary>
        public void HandleVisitWithDepartureAndDestination(
            RealmRoute routeToStore, 
            RealmVisit departureVisit, 
            RealmVisit destinationVisit, 
            RealmTaskPair taskPair,
            RealmOrderRow orderRow,
            RealmCargo cargo,
            RealmUnit unit)
        {
            RealmRoute routeFromDb = _realm.All<RealmRoute>().FirstOrDefault(r => r.Id == routeToStore.Id);
            if (routeFromDb == null)
            {
                // Runs the temporary-item merge, which stores the whole route when none is stored yet.
                MergeRouteTemporaryAdded(routeToStore);
                _realm.Write(() =>
                {
                    _realm.Add(routeToStore, update: true);
                });
            }
            else
            {
                _realm.Write(() =>
                {
                    // internal merging to route
                    if (routeFromDb != null)
                    {
                        // Both visits and the pair are appended without an id check, so each call
                        // adds them again.
                        routeFromDb.Visits.Add(departureVisit);
                        routeFromDb.Visits.Add(destinationVisit);
                        routeFromDb.TaskPairs.Add(taskPair);
                        // Merging the created order row to the existing order.
                        if (orderRow != null)
                        {
                            // The created row goes to the first stored order, so the route must
                            // already hold at least one order.
                            routeFromDb.Orders.FirstOrDefault().OrderRows.Add(orderRow);
                        }
                        // Cargo is added only when no stored cargo has the same Id.
                        if (cargo != null && routeFromDb.Cargos != null)
                        {
                            if (routeFromDb.Cargos.Any(dbCargo => dbCargo.Id == cargo.Id) == false)
                            {
                                routeFromDb.Cargos.Add(cargo);
                            }
                        }
                        // Units follow the same Id check as cargo.
                        if (unit != null && routeFromDb.Units != null)
                        {
                            if (routeFromDb.Units.Any(dbUnit => dbUnit.Id == unit.Id) == false)
                            {
                                routeFromDb.Units.Add(unit);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Works out, within one write transaction, the temporary-to-server id mappings that touch
        /// this route's task pairs.
        /// </summary>
        private void MergeAsSingleRealmTran(RealmRoute routeFromDb, RealmRoute routeFromRestApi)
        {
            _realm.Write(() =>
            { 
                // EndPointIdMap with ParentId etc matching the id mappings (temp.id => new id)
                var epIdParentIds = this.epIdMap
                    .Select(epIdPair => (ReflectionTraversal(epIdPair.TemporaryId.Value, routeFromDb), epIdPair))
                    .Where(t => t.Item1.Item1 != null)
                    .Select(t => t.Item2);

                // Tasks added intentionally to another visits, other tasks stored previously on serveras needs to be notified
                var lstTasksAdded = epIdParentIds.Where(ep => ep.ClassTypeNameAffected.Equals(nameof(RealmTask)))
                    .Where(ep => 
                        ep.ClassTypeParent.Equals(nameof(RealmVisit)) && 
                        ep.ClassTypeParentProperty.Equals(nameof(RealmVisit.Tasks)) &&
                        ep.ParentId.Equals((long)UtilsReflection.GetIdValOfRealmObject(routeFromDb))
                    );

                // Must not go recursive - to not remove new task pairs, visits, tasks previously saved...
                // handling the new inserts in an order
                // Tasks pairs => to handle arrived action
                foreach (var epIdParenIddPair in epIdParentIds.Where(ep => ep.ClassTypeNameAffected.Equals(nameof(RealmTaskPair))))
                {
                    // The item is looked up again by its temporary id to get the stored object for
                    // the pair.
                    var e = ReflectionTraversal(epIdParenIddPair.TemporaryId.Value, routeFromDb);
                    var n = e.Item1;

                    // Removing parent pairs in restApi (parent) collection and storing new ones...
                    var restapiTaskPairParent= routeFromRestApi.TaskPairs.Where(tp => tp.DeliveryTaskId == epIdParenIddPair.OldId);
                    // For every pair whose delivery task has the old id, all server pairs sharing
                    // its pickup task are collected.
                    var itpLst = restapiTaskPairParent.SelectMany(tp => routeFromRestApi.TaskPairs.Where(tpp => tpp.PickupTaskId == tp.PickupTaskId)).ToList();
                    foreach (var itp in itpLst)
                    {
                        RealmTaskPair rtp = UtilsReflection.GetAutoFilledRealmDBRec<RealmTaskPair>(n as RealmTaskPair);
                    }
                }
            });
        }

        /// <summary>
        /// Store the temporary id pairs to temporary table and handle it later...
        /// 
        /// This method handle just what the server doesnt... so id mapping
        /// </summary>
        /// <param name="realmRoute"></param>
        private void HandleEpIdParentIdsPairMapping(RealmRoute realmRoute)
        {
            // Stores a task mapping and points the task's additional infos at it. Mappings whose
            // DtStart has already passed are removed first.
            void HandleAdditionalInfos(
                RealmObject realmAddtInfoObj, 
                RealmObject realmObj, 
                EndPointIdMap epmTaskId,  
                EndPointIdMap existingMapping) 
            {
                // ToList materialises the expired mappings before removal, so the collection is
                // not changed while it is being enumerated.
                _realm.All<EndPointIdMap>().Where(ep => ep.DtStart < DateTime.UtcNow).ToList().ForEach(ep => _realm.Remove(ep));
                if (existingMapping == null)
                {
                    _realm.Add<EndPointIdMap>(epmTaskId);
                }
                foreach (var addtInfo in ((RealmTask)realmObj).AdditionalInfos)
                {
                    // SingleOrDefault expects at most one task mapping per temporary id. Adding
                    // duplicates breaks this.
                    addtInfo.TaskId = _realm.All<EndPointIdMap>().Where(
                        ep => 
                            ep.ClassTypeNameAffected.Equals(nameof(RealmTask)) && 
                            ep.TemporaryId.Equals(epmTaskId.TemporaryId)
                    ).SingleOrDefault().Id;
                }
            }

            // Each pair links a temporary id to a server id. Pairs whose temporary id is not found
            // in the route are skipped.
            foreach (var epIdPair in epIdMap)
            {
                var fromDbPair = ReflectionTraversal(epIdPair.TemporaryId.Value, realmRoute);
                var realmRouteObjFromDb = fromDbPair.Item1;
                if (realmRouteObjFromDb != null)
                {
                    // The stored object's primary key becomes the mapping's new id, so the key
                    // must hold a long.
                    var pkRouteObjFromDb = UtilsReflection.GetPrimaryKeyPropInfoOfRealmObject(realmRouteObjFromDb, true);
                    bool isListType = fromDbPair.Item5;

                    // The base type name is recorded as the affected class name.
                    EndPointIdMap epMapping =
                        new EndPointIdMap(epIdPair.OldId.Value,
                        (long)pkRouteObjFromDb.GetValue(realmRouteObjFromDb),
                        realmRouteObjFromDb.GetType().BaseType.Name,
                        nameof(realmRouteObjFromDb),
                        isListType
                    );
                    // Parent details are recorded only when the object was reached through a
                    // parent property.
                    if (fromDbPair.Item3 != null)
                    {
                        var fromDbParent = fromDbPair.Item2;
                        if (fromDbParent != null)
                        {
                            epMapping.ParentId = (long)UtilsReflection.GetIdValOfRealmObject(fromDbParent);
                            epMapping.ClassTypeParent = fromDbParent.GetType().BaseType.Name;
                            epMapping.ClassTypeParentProperty = fromDbPair.Item3.Name;

                            // handling additional info which are intended to be added to be related to newly created task and they are added before the task was saved
                            if (realmRouteObjFromDb.GetType().Equals(typeof(RealmAdditionalInfo)))
                            {
                                if (epMapping.ClassTypeParent.Equals(nameof(RealmTask)))
                                {
                                    HandleAdditionalInfos(realmRouteObjFromDb, fromDbParent, epMapping, null);
                                }
                            }
                        }
                    }
                    // handling additional info of all other types
                    else if (realmRouteObjFromDb.GetType().Equals(typeof(RealmAdditionalInfo)))
                    {
                        // An additional info without a parent is tied to the task mapped from the
                        // same old id, if there is one.
                        var temporaryIdTask = epIdMap.Find(ep => ep.ClassTypeNameAffected.Equals(nameof(RealmTask)) && ep.OldId == epIdPair.OldId);
                        if (temporaryIdTask != null)
                        {
                            ReflectionTraversal((long)temporaryIdTask.TemporaryId, realmRoute);

                            IQueryable<EndPointIdMap> existingTaskMapping = _realm.All<EndPointIdMap>().Where(
                                ep =>
                                    ep.ClassTypeNameAffected.Equals(nameof(RealmTask)) &&
                                    ep.TemporaryId.Equals(temporaryIdTask.TemporaryId)
                            );

                            HandleAdditionalInfos(realmRouteObjFromDb, fromDbPair.Item2 , temporaryIdTask, existingTaskMapping.FirstOrDefault());

                            // Task is stored temporarily, AI cannot be directly attached to it, so we do it this way
                            realmRouteObjFromDb.SetStringValue(nameof(epMapping.ParentId), temporaryIdTask.OldId.ToString());
                            epMapping.ClassTypeParent = nameof(RealmTask);
                            epMapping.ClassTypeParentProperty = nameof(RealmTask.AdditionalInfos);
                        }
                    }
                    // At most one mapping is kept per old id. A later pair with the same old id is
                    // not stored.
                    var existing = _realm.All<EndPointIdMap>().Where(ep => ep.OldId == epIdPair.OldId);
                    if (existing.Count().Equals(0))
                    {
                        _realm.Add(epMapping);
                    }
                }
            }

            SendDatabaseToLogImmediately();
        }

        /// <summary>
        /// Finds the object with the id anywhere in the route: the object, its parent, the
        /// parent's property that holds it, its index there and whether that property is a list.
        /// </summary>
        private (RealmObject, RealmObject, PropertyInfo, int, bool) ReflectionTraversal(long id, RealmRoute route)
        {
            return UtilsReflection.FindObjectByIdFromRoute(route, id, null);
        }

        /// <summary>
        /// Removes from the stored route the visits and tasks the backend has stored before
        /// (permanent ids) that its latest route no longer has. A visit still holding tasks made
        /// on the device stays.
        /// </summary>
        private void RemoveSavedVisitsAndTasksNotInApi(RealmRoute routeFromDb, RealmRoute routeFromRestApi)
        {
            foreach (var visitInDb in routeFromDb.Visits.Where(v => v.Id >= 0).ToList())
            {
                var restApiVisit = routeFromRestApi.Visits.FirstOrDefault(v => v.Id == visitInDb.Id);
                foreach (var taskInDb in visitInDb.Tasks.Where(t => t.Id >= 0 && (restApiVisit == null || !restApiVisit.Tasks.Any(rt => rt.Id == t.Id))).ToList())
                {
                    _realm.Remove(taskInDb);
                }
                if (restApiVisit == null && !visitInDb.Tasks.Any())
                {
                    _realm.Remove(visitInDb);
                }
            }
        }

        /// <summary>
        /// Keeps in the incoming order the stored order's rows that it lacks, the rows made on the
        /// device.
        /// </summary>
        private void OrderMergeOnStoreAndMerge(RealmOrder order)
        {
            var orderInDb = _realm.Find<RealmOrder>(order.Id);
            if (orderInDb == null)
            {
                return;
            }

            foreach (var orderRowInDb in orderInDb.OrderRows.Where(r => !order.OrderRows.Any(or => or.Id == r.Id)))
            {
                order.OrderRows.Add(orderRowInDb);
            }
        }

        /// <summary>
        /// Writes what the database holds to the log: each route with its temporary ids, and the
        /// stored id mappings.
        /// </summary>
        private void SendDatabaseToLogImmediately()
        {
            foreach (var route in _realm.All<RealmRoute>().ToList())
            {
                Log(Level.TRACE, "Database: route {0} with {1} visits, {2} orders, {3} task pairs; temporary ids: {4}",
                    route.Id, route.Visits.Count, route.Orders.Count, route.TaskPairs.Count, string.Join(", ", UtilsReflection.GetNegativeIds(route)));
            }
            foreach (var map in _realm.All<EndPointIdMap>().ToList())
            {
                Log(Level.TRACE, "Database: id map {0} -> {1} ({2})", map.TemporaryId, map.PermanentId, map.ClassTypeNameAffected);
            }
        }
          
        /// <summary>
        /// Yields the object with the value of each public property named exactly "Id". The value
        /// is cast to long?.
        /// </summary>
        public IEnumerable<Tuple<object, long?>> ObjectPropertyIterator(Type t, RealmObject obj)
        {
            foreach (var propinfo in t.GetProperties())
            {
                if(propinfo.Name.Equals("Id"))
                {
                    yield return new Tuple<object, long?>(obj, (long?)propinfo.GetValue(obj));
                }
            }
        }
        
        public IEnumerable<Tuple<RealmObject, long?>> ObjectIdSchemaTraversal(Type t, Dictionary<Type, Type> dictTreeTraversedTypes, Func<string, bool> cond = null)
        {
            foreach (var propInfo in t.GetProperties())
            {
                // With no traversed types given, every property of this manager is scanned with its
                // own type.
                if (dictTreeTraversedTypes == null || dictTreeTraversedTypes.Count == 0)
                {
                    foreach (var id in ObjectPropertyIterator(propInfo.PropertyType, propInfo.GetValue(this) as RealmObject))
                    {
                        yield return new Tuple<RealmObject, long?>(id?.Item1 as RealmObject, id?.Item2);
                    }
                }
                else if (dictTreeTraversedTypes.Keys.FirstOrDefault(k => k.Name.Equals(propInfo.PropertyType.Name)) != null)
                    {
                        // A property whose type name matches a traversed key is scanned with that
                        // key type.
                        var keyType = dictTreeTraversedTypes.Keys.FirstOrDefault(k => k.Name.Equals(propInfo.PropertyType.Name));
                        foreach (var id in ObjectPropertyIterator(keyType, propInfo.GetValue(this) as RealmObject))
                        {
                            yield return new Tuple<RealmObject, long?>(id?.Item1 as RealmObject, id?.Item2);
                        }
                    }
                else
                {
                    // do not search traversed tuples, check if its already traversed then continue
                    if (dictTreeTraversedTypes.Values.FirstOrDefault(k => k.FullName.Equals(propInfo.PropertyType.FullName)) == null)
                    { 
                        foreach (var id in ObjectPropertyIterator(propInfo.PropertyType, propInfo.GetValue(this) as RealmObject))
                        {
                            yield return new Tuple<RealmObject, long?>(id?.Item1 as RealmObject, id?.Item2);
                        }
                    }
                }
            }
        }
    }
}    
