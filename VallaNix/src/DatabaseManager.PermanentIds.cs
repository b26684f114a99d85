using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using VallaNix.NLog;
using VallaNix.Utilities;
using Realms;
using static VallaNix.EndpointRouteNew;

namespace VallaNix
{
    // class to do all Realm database related chores
    // now with AutoMapper to save us some time making and keeping up a custom mapper
    // just be aware most mapping is done at the DTO level so there are limitations
    public partial class DatabaseManager : LoggerClass, IDatabaseManager, IHandlerAccess
    {
        #region IDatabaseManager implementation

        // close things down
        public void Dispose() => _realm?.Dispose();

        // load route from database due to changes, like inserting an task trough scanning
        public RouteDto PeekRouteFromDB(long routeId)
        {
            // Find returns null when no route has this primary key; the caller then gets null
            // instead of a mapped route.
            var routeFromDB = _realm.Find<RealmRoute>(routeId);

            var mappedRoute = routeFromDB != null ? ObjectMapper.RealmToDtoDefault(routeFromDB) : null;

            return mappedRoute;
        }

        // update the changed records for every type with received id from the server
        public void UpdateCommonIdsAfterSave(EndPointIdMap epIdPair, RealmObject obj, RealmObject parent)
        {
            // The route that holds the object; its task pairs and tasks refer to the temporary id.
            var routeFromDb = _realm.All<RealmRoute>().ToList().FirstOrDefault(r =>
                UtilsReflection.FindObjectByIdFromRoute(r, epIdPair.TemporaryId, new List<Type> { obj.GetType() }).obj == obj);
            // Each matching branch sets this; an object of none of the three handled types ends in
            // the exception below.
            var handled = false;
            if (obj is RealmTask task)
            {
                // A task's parent must be a visit; any other parent makes this null and the Remove
                // call below throws.
                var visit = parent as RealmVisit;

                // create an object with the permanent id, the old one used the temporary id, we can't just replace the id field
                var newTask = task.GetAutoFilledRealmDBRec();
                // The copy carries the new key while the old task is still stored, so both exist
                // until the old one is removed.
                newTask.Id = epIdPair.PermanentId;
                // the nested objects need the treatment as well
                newTask.AmountsOrdered = task.AmountsOrdered.GetAutoFilledRealmDBRec();
                // The nested records are copied too, so the removals below don't leave the new
                // task pointing at deleted objects.
                newTask.AmountsPlanned = task.AmountsPlanned.GetAutoFilledRealmDBRec();
                newTask.DeliveryPlace = task.DeliveryPlace.GetAutoFilledRealmDBRec();

                // the visit object is still the route one, replace the task with the id 
                var replaced = visit.Tasks.Remove(task);
                // The new task is added only if the old one was in this visit's list, so a task
                // from another visit is dropped without replacement.
                if (replaced)
                {
                    visit.Tasks.Add(newTask);
                }

                // remove the nested orphaned objects, they have complicated keys that complicates the merge with the upstream object 
                _realm.Remove(task.AmountsOrdered);
                // These removals must come after the copies above; removing first would leave
                // nothing valid to copy from.
                _realm.Remove(task.AmountsPlanned);
                _realm.Remove(task.DeliveryPlace);

                // remove the old task
                _realm.Remove(task);

                // also the task pairs reference the temporary id's, replace them
                var deliveryTaskPair = routeFromDb.TaskPairs.FirstOrDefault(tp => tp.DeliveryTaskId == epIdPair.TemporaryId);
                // Task pairs store task ids as plain numbers, not links, so they only follow the
                // new key when rewritten here.
                var pickupTaskPair = routeFromDb.TaskPairs.FirstOrDefault(tp => tp.PickupTaskId == epIdPair.TemporaryId);

                if (deliveryTaskPair != null)
                {
                    deliveryTaskPair.DeliveryTaskId = epIdPair.PermanentId;
                }

                if (pickupTaskPair != null)
                {
                    pickupTaskPair.PickupTaskId = epIdPair.PermanentId;
                }

                handled = true;
            }

            // These checks are separate ifs, not else-ifs; a type matching more than one would run
            // every matching branch.
            if (obj is RealmOrderRow orderRow)
            {
                var order = parent as RealmOrder;

                // create an object with the permanent id
                var newOrderRow = orderRow.GetAutoFilledRealmDBRec();
                // For example, temporary id -5 returned with permanent id 1203 gives a new row
                // with Id 1203 and the same CargoId.
                newOrderRow.Id = epIdPair.PermanentId;
                // copy the cargo id from the existing received from the server, probably same as the temporary one
                newOrderRow.CargoId = orderRow.CargoId;
                // move the linked additional info's
                foreach (var addInfo in orderRow.AdditionalInfos)
                {
                    // The same additional info objects are linked to the new row, so removing the
                    // old row must not remove them.
                    newOrderRow.AdditionalInfos.Add(addInfo);
                }

                // replace existing propagated orderrow object with upstream 
                var replaced = order.OrderRows.Remove(orderRow);
                if (replaced)
                {
                    order.OrderRows.Add(newOrderRow);
                }

                // remove the old orderrow
                _realm.Remove(orderRow);

                // also the tasks are still references to the temporary id, replace them
                var whereOrderRow = routeFromDb.Visits.SelectMany(v => v.Tasks).Where(t => t.OrderRowId == epIdPair.TemporaryId);
                // Tasks point to order rows by id, so every task with the temporary id is moved to
                // the permanent one.
                foreach (var wor in whereOrderRow)
                {
                    wor.OrderRowId = epIdPair.PermanentId;
                }

                handled = true;

            }

            if (obj is RealmOrder tempOrder)
            {
                // An order's parent must be the route; any other parent makes this null and the
                // Remove call below throws.
                var temproute = parent as RealmRoute;

                var newOrder = tempOrder.GetAutoFilledRealmDBRec();
                newOrder.Id = epIdPair.PermanentId;

                var addTempOrderRows = tempOrder.OrderRows;
                foreach (var tempOrderRow in addTempOrderRows)
                {
                    // The existing order rows are linked again rather than copied, so their ids
                    // are kept as they are.
                    newOrder.OrderRows.Add(tempOrderRow);
                }

                foreach (var addInfo in tempOrder.AdditionalInfos)
                {
                    newOrder.AdditionalInfos.Add(addInfo);
                }

                temproute.Orders.Remove(tempOrder);
                // The new order is added even if the old one was not in the route's list.
                temproute.Orders.Add(newOrder);

                // remove the old order
                _realm.Remove(tempOrder);

                handled = true;
            }

            if (!handled)
            {
                throw new Exception("Not handled");
            }
        }

        /// <summary>
        /// The route sent as a new route takes the backend's permanent ids; returns the route's
        /// permanent id, or null when that failed.
        /// </summary>
        public long? StorePermanentIds(EndpointRouteNew.ResponseDto response, long routeId)
        {
            try
            {
                _realm.Write(() => RefreshRouteTasks(response));
                return response.IdMap.FirstOrDefault(item => item.TemporaryId == routeId)?.PermanentId ?? routeId;
            }
            catch (Exception e)
            {
                Log(Level.ERROR, "StorePermanentIds() - Exception: {0}", e.ToString());
            }
            return null;
        }

        // refresh the main route with changes that effect multiple objects of data, like reorder tasks/additional info's
        public void RefreshRouteTasks(EndpointRouteNew.ResponseDto response)
        {
            // Throws when the response route has no id; a route not found in the database is left
            // unchanged.
            var routeFromDb = _realm.Find<RealmRoute>(response.Route.Id.Value);

            if (routeFromDb != null)
            {
                // need to go at it the detached way...

                // be carefull here!
                // item belongs to route - id's while coming in from rest api, going out to rest api, realm autonumber while internal and db stored

                // copy from whatever was there
                var clonedRoute = ObjectMapper.RouteToCloneRoute(routeFromDb);

                // make sure certain fields are from upstream
                clonedRoute.RouteIdentity = response.Route?.RouteIdentity;

                // and merged ids
                long? newRouteId = response.IdMap.FirstOrDefault(item => item.TemporaryId == routeFromDb.Id)?.PermanentId ?? routeFromDb.Id;
                // When the map has no entry for the route id, the current route id is kept.
                clonedRoute.Id = newRouteId;

                long? GetPermanentId(long? temporaryId)
                {
                    var permanentId = response.IdMap.FirstOrDefault(item => item.TemporaryId == temporaryId)?.PermanentId;
                    if (permanentId == null)
                    {
                        // Ids missing from the map are kept, so records the server did not
                        // renumber keep their current key.
                        return temporaryId;
                    }

                    return permanentId;
                }

                // merge nested objects
                // besides the direct ids also the links id's like order rows and task pairs must get updated
                foreach (var visit in clonedRoute.Visits)
                {
                    // merge id
                    var permanentVisitId = GetPermanentId(visit.Id);
                    visit.Id = permanentVisitId;

                    foreach (var task in visit.Tasks)
                    {
                        // merge ids
                        task.Id = GetPermanentId(task.Id);
                        task.OrderRowId = GetPermanentId(task.OrderRowId);
                    }
                }

                foreach (var order in clonedRoute.Orders)
                {
                    var permanentOrderId = GetPermanentId(order.Id);
                    order.Id = permanentOrderId;

					// go get the random autonumber that can't be kept track of unless submitted to server!
					order.AutoNumber = response.Orders.FirstOrDefault(o => o.Id == order.Id)?.AutoNumber;

                    foreach (var orderRow in order.OrderRows)
                    {
                        // merge ids
                        orderRow.Id = GetPermanentId(orderRow.Id);
                    }
                }

                foreach (var task in clonedRoute.Visits.SelectMany(v => v.Tasks))
                {

                    // all objects retrieved from this kind of merge must be managed first - strangley the internal id's are correct though...
                    if (task.AmountsPlanned != null)
                    {
                        // The clone may hold unmanaged copies of these records; reloading by ID
                        // makes the task point at the stored ones.
                        task.AmountsPlanned = ReloadIfUnManaged(task.AmountsPlanned, task.AmountsPlanned.ID);
                    }

                    if (task.AmountsOrdered != null)
                    {
                        task.AmountsOrdered = ReloadIfUnManaged(task.AmountsOrdered, task.AmountsOrdered.ID);
                    }
                }

                // update the drops
                clonedRoute.TaskPairs.Clear();
                foreach (var lfromdb in routeFromDb.TaskPairs)
                {
                    // Pairs are rebuilt from the stored route, not the clone, and both sides are
                    // mapped through the id map.
                    clonedRoute.TaskPairs.Add(new RealmTaskPair() { DeliveryTaskId = GetPermanentId(lfromdb.DeliveryTaskId), PickupTaskId = GetPermanentId(lfromdb.PickupTaskId) });
                }

                // if someone changed cargo id's

                // remove old
                clonedRoute.Cargos.Clear();
                // copy from db
                foreach (var pfromdb in routeFromDb.Cargos)
                {
                    clonedRoute.Cargos.Add(pfromdb);
                }

                // remove old
                clonedRoute.Customers.Clear();
                // copy from db
                foreach (var kfromdb in routeFromDb.Customers)
                {
                    clonedRoute.Customers.Add(kfromdb);
                }

                // remove old
                clonedRoute.Units.Clear();
                // copy from db
                foreach (var ufromdb in routeFromDb.Units)
                {
                    clonedRoute.Units.Add(ufromdb);
                }

                // relink the working times to the merged route id
                foreach (var worktimefromdb in _realm.All<RealmWorkingTime>().Where(wt => wt.RouteId == routeFromDb.Id))
                {
                    // Working times point to the route by plain id, so they must be moved before
                    // the old route is removed.
                    worktimefromdb.RouteId = newRouteId.Value;
                }

                // finally remove the old
                _realm.Remove(routeFromDb);
                // and replace it with the new merged object
                _realm.Add(clonedRoute, update: true);
            }
        }

        // update an order after saving with autoid sent from server
        public void UpdateLocalOrderWithRefreshData(EndpointRouteNew.OrderDto order)
        {
            // When no local order has this id nothing happens; the server order is not added.
            var localOrder = _realm.All<RealmOrder>().Where(o => o.Id == order.Id).FirstOrDefault();
            if (localOrder != null)
            {
                var dbRec = R2MSApp.AutoObjectMapper.Map<RealmOrder>(order);
                // seem to need to do a copy over by value...
                localOrder.OrderNumber = dbRec.OrderNumber;
                localOrder.TransportType = dbRec.TransportType;
                localOrder.AutoNumber = dbRec.AutoNumber;
                localOrder.CarrierName = dbRec.CarrierName;
                localOrder.CarrierNo = dbRec.CarrierNo;
                localOrder.ConsignorId = dbRec.ConsignorId;
                localOrder.CustomerId = dbRec.CustomerId;
                localOrder.Dropplace = dbRec.Dropplace;
                localOrder.Id = dbRec.Id;
                localOrder.LoadplaceId = dbRec.LoadplaceId;
                localOrder.NonWorkingLoad = dbRec.NonWorkingLoad;
                localOrder.RequestId = dbRec.RequestId;
                localOrder.RowHash = dbRec.RowHash;
                localOrder.Status = dbRec.Status;
                // TransportType was already set above; assigning it again changes nothing.
                localOrder.TransportType = dbRec.TransportType;
                localOrder.VehicleId = dbRec.VehicleId;

                // add new refreshed values
                var addOrderRows = dbRec.OrderRows;
                // Rows and infos are appended, not replaced, so items already on the local order
                // stay as well.
                foreach (var orderRow in addOrderRows)
                {
                    localOrder.OrderRows.Add(orderRow);
                }

                var addOrderAddinfos = dbRec.AdditionalInfos;
                foreach (var orderAdd in addOrderAddinfos)
                {
                    localOrder.AdditionalInfos.Add(orderAdd);
                }

            }
        }

        #endregion
    }
}
