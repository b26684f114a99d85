using Realms;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using VallaNix.Http;
using ZXing.OneD.RSS.Expanded;
using R2MSApp;
using R2MSApp.Models.Endpoint;
using VallaNix;
using VallaNix.NLog;
using VallaNix.Utilities;

namespace VallaNix
{
    public partial class DatabaseManager : LoggerClass, IDisposable, IDatabaseManager, IHandlerAccess
    {
        public T ReloadIfUnManaged<T>(T obj, string primaryKey) where T : RealmObject
        {
            // We need to check that cargo is managed or attachment of cargo will fail
            if (!obj.IsManaged && primaryKey != null)
            {
                var freshDbCargo = _realm.Find<T>(primaryKey);
                if (freshDbCargo != null)
                {
                    return freshDbCargo;
                }
            }

            return obj;
        }

        /// <summary>
        /// Saves a new pickup and delivery for a route in one write: two visits, two tasks, their
        /// pair, an order row and the order that owns the row. It returns false and sets
        /// updatedRoute to null on any exception.
        /// </summary>
        public bool StoreNewTasks(long routeId, out RealmRoute updatedRoute,
            RealmVisit departureVisit, RealmVisit destinationVisit, RealmTask pickupTask, RealmTask deliveryTask,
            RealmTaskPair taskPair, RealmOrderRow orderRow,
            RealmCargo cargo = null, RealmUnit unit = null)
        {
            Log(Level.TRACE, "DataBaseManager - StoreEvent()");
            try
            {
                RealmRoute routeFromDb = _realm.Find<RealmRoute>(routeId);
                // Cargo and unit are swapped for their stored copies when they are not managed, so
                // the order row links to existing records.
                cargo = ReloadIfUnManaged(cargo, cargo?.Id);
                unit = ReloadIfUnManaged(unit, unit?.Id);
                _realm.Write(() =>
                {
                    // Add dummy parent to avoid illegal state exception with orphaned tasks.
                    departureVisit.Unknown = 1L;
                    destinationVisit.Unknown = 2L;
                    departureVisit.RouteId = routeId;
                    destinationVisit.RouteId = routeId;
                    // The visits are added first because the tasks take their VisitId from the ids
                    // the visits have once they are stored.
                    departureVisit = _realm.Add(departureVisit);
                    destinationVisit = _realm.Add(destinationVisit);

                    pickupTask.VisitId = departureVisit.Id;
                    deliveryTask.VisitId = destinationVisit.Id;

                    // Set ids after visits ids are set
                    taskPair.PickupTaskId = pickupTask.Id;
                    taskPair.DeliveryTaskId = deliveryTask.Id;

                    var newTaskPair = _realm.Add(taskPair);

                    pickupTask.TaskPairId = newTaskPair.Id;
                    deliveryTask.TaskPairId = newTaskPair.Id;

                    var dbPickupTask = _realm.Add(pickupTask);
                    var dbDeliveryTask = _realm.Add(deliveryTask);

                    departureVisit.Tasks.Add(dbPickupTask);
                    destinationVisit.Tasks.Add(dbDeliveryTask);

                    // The markers are cleared once each visit has its task.
                    departureVisit.Unknown = 0L;
                    destinationVisit.Unknown = 0L;

                    routeFromDb.TaskPairs.Add(newTaskPair);

                    // The location is matched by comparing its string id with the row's numeric
                    // LocationId turned into a string; if none matches, Location is null.
                    orderRow.Location = routeFromDb.Locations.FirstOrDefault(l => l.Id == orderRow.LocationId.ToString());
                    if (cargo != null) orderRow.CargoId = cargo.Id;
                    if (unit != null) orderRow.UnitId = unit.Id;
                    var dbOrderRow = _realm.Add(orderRow);
                    dbOrderRow.SyncOnServer = 1;

                    // The row joins the existing route order with its OrderId; if there is none, a
                    // new order with a random negative id from -1 to -999999998 is made, so it
                    // counts as temporary.
                    var orders = routeFromDb.Orders.Where(o => o.Id == orderRow.OrderId);
                    RealmOrder order = orders.FirstOrDefault();
                    if (order == null)
                    {
                        order = new RealmOrder
                        {
                            Id = new Random().Next(1, 999999999) * -1,
                            OrderNumber = "New Loose Unit Order",
                            OrderRows = new List<RealmOrderRow>()
                        };
                        _realm.Add(order);
                        routeFromDb.Orders.Add(order);
                    }

                    order.OrderRows.Add(dbOrderRow);
                    
                    taskPair.PickupTask = dbPickupTask;
                    taskPair.DeliveryTask = dbDeliveryTask;

                    routeFromDb.DownloadedTimestamp = DateTime.Now;
                    routeFromDb.SyncTimestamp = DateTime.UtcNow.Ticks;
                });
                // The route is cloned after the write so the caller receives a copy of the updated
                // route.
                updatedRoute = ObjectMapper.RouteToCloneRoute(routeFromDb);

                return true;
            }
            catch (Exception e)
            {
                Log(Level.ERROR, "StoreEvent() - Exception: {0}", e.ToString());
            }

            updatedRoute = null;
            
            return false;
        }

        public bool StorePermanentIdsNewOrder(List<EndPointIdMap> idMap, long routeId)
        {
            Utils.AutoLog(Level.TRACE, $"StorePermanentIdsNewOrder start");

            try
            {
                var routeFromDb = _realm.Find<RealmRoute>(routeId);
            
                if (routeFromDb == null)
                {
                    return false;
                }

                Func<long?, long?> GetNewId = (long? oldId) =>
                {
                    if (oldId == null)
                    {
                        return null;
                    }

                    // Each temporary id must appear in idMap; FirstOrDefault returns null for a
                    // missing id and reading PermanentId from it then throws, which aborts the
                    // whole write.
                    return idMap.FirstOrDefault(t => t.TemporaryId == oldId).PermanentId;
                };

                Func<RealmRoute, long?, RealmVisit> GetVisitByTaskId = (RealmRoute r, long? tId) =>
                {
                    if (tId == null)
                    {
                        return null;
                    }
                    
                    var ret = r.Visits.FirstOrDefault(v => v.Tasks.Any(t => t.Id == tId));
                    return ret;
                };

                Func<RealmRoute, long?, RealmOrder> GetOrderByOrderRowId = (RealmRoute r, long? orderRowId) =>
                {
                    return r.Orders.FirstOrDefault(o => o.OrderRows.Any(or => or.Id == orderRowId));
                };

                // These queries are lazy, so they are only evaluated inside the write below, while
                // the tasks, orders and rows they walk are being replaced.
                var tempTasks = routeFromDb.Visits.SelectMany(v => v.Tasks.Where(t => t.Id < 0));
                var tempTasksAndIds = tempTasks.Select(tt => new {Task = tt, tt.Id, NewId = GetNewId(tt.Id)});
                var tempOrders = routeFromDb.Orders.Where(o => o.Id < 0);
                var tempOrdersAndIds = tempOrders.Select(to => new {order = to, to.Id, NewId = GetNewId(to.Id)});
                var tempOrderrows = routeFromDb.Orders.SelectMany(o => o.OrderRows).Where(or => or.Id < 0);
                var tempOrderrowsAndIds = tempOrderrows.Select(or => new {orderRow = or, or.Id, NewId = GetNewId(or.Id)});

                _realm.Write(() =>
                {
                    foreach (var t in tempTasksAndIds)
                    {
                        RealmVisit ts = GetVisitByTaskId(routeFromDb, t.Task.Id);
                        RealmTask destTask = UtilsReflection.GetAutoFilledRealmDBRec<RealmTask>(t.Task);
                        // The copy gets the permanent id, so the copy and the temporary record
                        // exist side by side until the temporary one is removed below.
                        destTask.Id = t.NewId;
                        // The embedded amounts and delivery place are copied too, because the
                        // temporary records are deleted a few lines below and links to them would
                        // be lost.
                        destTask.AmountsOrdered = UtilsReflection.GetAutoFilledRealmDBRec<RealmAmounts>(t.Task.AmountsOrdered);
                        destTask.AmountsPlanned = UtilsReflection.GetAutoFilledRealmDBRec<RealmAmounts>(t.Task.AmountsPlanned);
                        destTask.DeliveryPlace = UtilsReflection.GetAutoFilledRealmDBRec<RealmDeliveryPlace>(t.Task.DeliveryPlace);
                        // The copy is put into the visit only when the temporary task was actually
                        // linked there, which keeps the visit's task list in its original form.
                        bool removed = ts.Tasks.Remove(t.Task);
                        if (removed)
                        {
                            ts.Tasks.Add(destTask);
                        }

                        // The child records are removed before the task, since they can no longer
                        // be reached through it once it is deleted.
                        _realm.Remove(t.Task.AmountsOrdered);
                        _realm.Remove(t.Task.AmountsPlanned);
                        _realm.Remove(t.Task.DeliveryPlace);
                        _realm.Remove(t.Task);
                        // The pairs are looked up by the old id, which t.Id still holds even
                        // though the task record has been deleted.
                        var pickupPair =
                            routeFromDb.TaskPairs.FirstOrDefault(tp => tp.PickupTaskId == t.Id);
                        var deliveryPair =
                            routeFromDb.TaskPairs.FirstOrDefault(tp => tp.DeliveryTaskId == t.Id);

                        if (pickupPair != null)
                        {
                            // A pair that matches on its pickup id gets its delivery id set, and
                            // one that matches on its delivery id gets its pickup id set.
                            pickupPair.DeliveryTaskId = t.NewId;
                        }

                        if (deliveryPair != null)
                        {
                            deliveryPair.PickupTaskId = t.NewId;
                        }
                    }

                    // Orders are swapped before order rows, so the rows move to the new order and
                    // the row loop below finds their owner through routeFromDb.Orders.
                    foreach (var o in tempOrdersAndIds)
                    {
                        RealmOrder orderToBeReplaced = o.order;
                        var destOder = UtilsReflection.GetAutoFilledRealmDBRec<RealmOrder>(orderToBeReplaced);
                        destOder.Id = o.NewId;
                        var orderRows = orderToBeReplaced.OrderRows;
                        // The rows and additional infos are relinked to the new order rather than
                        // copied, so the same records stay attached after the old order is
                        // deleted.
                        foreach (var or in orderRows)
                        {
                            destOder.OrderRows.Add(or);
                        }

                        foreach (var ai in orderToBeReplaced.AdditionalInfos)
                        {
                            destOder.AdditionalInfos.Add(ai);
                        }

                        routeFromDb.Orders.Remove(orderToBeReplaced);
                        routeFromDb.Orders.Add(destOder);

                        _realm.Remove(orderToBeReplaced);
                    }
                    
                    foreach (var t in tempOrderrowsAndIds)
                    {
                        RealmOrderRow orToReplace = t.orderRow;
                        RealmOrder ts = GetOrderByOrderRowId(routeFromDb, t.orderRow.Id);
                        // CargoId and the additional infos are set on the copy by hand, besides
                        // whatever the reflection copy fills in.
                        RealmOrderRow destOrderRow = UtilsReflection.GetAutoFilledRealmDBRec<RealmOrderRow>(orToReplace);
                        destOrderRow.Id = t.NewId;
                        destOrderRow.CargoId = orToReplace.CargoId;
                        foreach (var ai in orToReplace.AdditionalInfos)
                        {
                            destOrderRow.AdditionalInfos.Add(ai);
                        }

                        // The row is swapped inside its parent order only if it was found there;
                        // otherwise the copy is not linked to any order.
                        bool removed = ts.OrderRows.Remove(orToReplace);
                        if (removed)
                        {
                            ts.OrderRows.Add(destOrderRow);
                        }

                        _realm.Remove(orToReplace);
                        // Tasks refer to the row only through OrderRowId, so each one has to be
                        // moved to the new id by hand.
                        var tasksWithRightOrderRowId = routeFromDb.Visits.SelectMany(v => v.Tasks).Where(tk => tk.OrderRowId == t.Id);
                        foreach (var task in tasksWithRightOrderRowId)
                        {
                            task.OrderRowId = t.NewId;
                        }
                    }
                });
                
                return true;
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }

            return false;
        }

        /// <summary>
        /// Each mapping is handled in its own write, so a failure partway through leaves the
        /// earlier id changes in place.
        /// </summary>
        public bool StorePermanentIds(List<EndPointIdMap> idMap, long routeId)
        {
            Utils.AutoLog(Level.TRACE, $"start");
            RealmRoute routeFromDb = null;
            try
            {
                routeFromDb = _realm.Find<RealmRoute>(routeId);

                // This is lazy; it runs when the two ToList calls below are made, which walks the
                // route twice.
                var objectsWithMapping = idMap.Select(t =>
                    (UtilsReflection.FindObjectByIdFromRoute(routeFromDb, t.OriginalEndPointId,
                        new List<Type> {typeof(RealmOrder), typeof(RealmOrderRow), typeof(RealmTask)}), t));

                // Order rows are handled before the other objects
                var sortedObjects = objectsWithMapping.Where(r => r.Item1.Item1 is RealmOrderRow).ToList();
                var otherObjects = objectsWithMapping.Where(r => !(r.Item1.Item1 is RealmOrderRow)).ToList();
                sortedObjects.AddRange(otherObjects);

                // Mappings whose object is not found in the route are skipped.
                foreach (var ((obj, parent, _, _, _), epIdPair) in sortedObjects)
                {
                    if (obj != null)
                    {
                        _realm.Write(() =>
                        {
                            UtilsReflection.ChangeRealmId(obj, parent, epIdPair);
                        });
                    }
                }
                
                return true;
            }
            catch (Exception e)
            {
                Log(Level.ERROR, "StorePermanentIds() - Exception: {0}", e.ToString());
            }
            
            return false;
        }

        public bool StorePermanentIds(List<EndpointRouteVisitsForNewVisits.IdMapItemDto> idMap, long routeId)
        {
            // Entries missing either id are left out. ToDictionary throws on a duplicate temporary
            // id, and that happens before the try block, so the exception reaches the caller.
            var idDict = idMap.Where(i => i.PermanentId != null && i.TemporaryId != null)
                .ToDictionary(i => i.TemporaryId.Value, i => i.PermanentId.Value);
            Log(Level.TRACE, $"DataBaseManager - StorePermanentIds() - routeID:{routeId}");
            try
            {
                RealmRoute routeFromDb = _realm.Find<RealmRoute>(routeId);

                if (routeFromDb == null)
                {
                    Utils.Log(Level.ERROR, "StorePermanentIds - Route not found");
                    return false;
                }

                // Orders handled first since their Ids can be copied to orderrows
                foreach (var order in routeFromDb.Orders.Where(o => o.OrderRows.Any(or => or.Id < 0)))
                {
                    StorePermanentIdsForOrder(idDict, routeFromDb, order);
                }

                // The list is materialized because handling a visit changes its id, which would
                // change the result of this query while it is being read.
                var visits = routeFromDb.Visits.Where(v => v.Id < 0).ToList();
                
                foreach (var visit in visits)
                {
                    StorePermanentIdsForVisit(idDict, routeFromDb, visit);
                }

                // Save replaced task reference
                _realm.Write(() =>
                {
                    // After new id recognition, we can update idMap for task pairs
                    // Also check if some tasks were replaced
                    var taskPairs = routeFromDb.TaskPairs.Where(tp => tp.PickupTaskId < 0 || tp.DeliveryTaskId < 0);
                    foreach (var tp in taskPairs)
                    {
                        if (tp.PickupTaskId != null && idDict.TryGetValue(tp.PickupTaskId.Value, out long newId))
                        {
                            tp.PickupTaskId = newId;
                        }

                        if (tp.DeliveryTaskId != null && idDict.TryGetValue(tp.DeliveryTaskId.Value, out newId))
                        {
                            tp.DeliveryTaskId = newId;
                        }
                    }
                    foreach (var replacedTask in routeFromDb.Visits.SelectMany(v => v.Tasks)
                                 .Where(t => t.ReplacedWith < 0))
                    {
                        // The list is read here instead of the dictionary, so an entry with a null
                        // temporary id is still looked at; an entry with a null permanent id
                        // leaves ReplacedWith as it is.
                        long? newId =
                            idMap.FirstOrDefault(item => item.TemporaryId == replacedTask.ReplacedWith)?.PermanentId;
                        if (newId != null)
                        {
                            replacedTask.ReplacedWith = newId;
                        }
                    }
                });
                
                return true;
            }
            catch (Exception e)
            {
                Log(Level.ERROR,
                    $"Error storing permanent ids for new visits, route:{routeId}, Exception:\n{e}");
            }
            
            return false;
        }

        /// <summary>
        /// Swaps a temporary order id for its permanent one by adding a mapped copy and dropping
        /// the original, then handles the order's temporary rows.
        /// </summary>
        private void StorePermanentIdsForOrder(Dictionary<long, long> idMap, RealmRoute routeFromDb, RealmOrder orderInDb)
        {
            // If order has temporary id we need to store it separately
            // because mutating the ids of whole route causes problems when mutating other objects

            if (orderInDb.Id == null)
            {
                Utils.Log(Level.WARN, "StorePermanentIdsForOrder - Order has no id");
                return;
            }

            RealmOrder originalOrder = orderInDb;
            
            // Orders that already have a permanent id skip the swap but still have their rows
            // handled below.
            if (orderInDb.Id < 0)
            {
                if (idMap.TryGetValue(orderInDb.Id.Value, out var permanentId))
                {
                    try
                    {
                        _realm.Write(() =>
                        {
                            var newOrder = AutoObjectMapper.Map<RealmOrder>(orderInDb);
                            newOrder.Id = permanentId;
                            routeFromDb.Orders.Add(newOrder);
                            // From here orderInDb points to the new order, so the row loop below
                            // works on the copy; if the write fails, it stays on the original.
                            orderInDb = newOrder;
                            routeFromDb.Orders.Remove(originalOrder);
                        });
                    }
                    catch (Exception e)
                    {
                        Utils.Log(Level.ERROR,
                            $"{nameof(StorePermanentIdsForVisit)} - Exception when saving permanent id cancelling order syncing temp id: {originalOrder.Id}, permanent id:{permanentId}");
                        Utils.AutoLog(e);
                        // Cancel syncing if error in mutating ids
                        CancelOrderSyncing(originalOrder.Id);
                    }
                }
                else
                {
                    Utils.Log(Level.WARN, $"{nameof(StorePermanentIdsForVisit)} - No permanent id for order, id: {originalOrder.Id}");
                }
            }

            // Mutate ordrrow ids
            foreach (var orderRow in orderInDb.OrderRows.Where(or => or.Id < 0 && !or.SyncCancelledBecauseOfError))
            {
                StorePermanentIdForOrderRow(idMap, routeFromDb, orderInDb, orderRow);
            }
        }
    }
}
