/*
 * Keeps the app's Realm database behind one lazily created manager and offers reads, writes and
 * sync flag changes on routes, visits, tasks, orders, order rows and their related records.
 * Readers get either live managed records or detached memory clones made through ObjectMapper and
 * AutoObjectMapper, which can be kept and changed without a write. Many writes go through
 * RunLogged, StoreRoute or ChangeStored, which wrap a Realm write transaction and turn an
 * exception into a logged false. Records created on the device carry negative, temporary ids.
 * After the backend answers with id maps, the StorePermanentIds methods replace each temporary
 * record with a copy under its permanent id and re-point the records that refer to it by id. Sync
 * flags are set when records are stored locally and cleared by the
 * SetAll...SynchronizedWithBackend methods after sending.
 */
using Realms;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using ZXing.OneD.RSS.Expanded;
using static VallaNix.R2MSApp;
using VallaNix;
using VallaNix.NLog;
using VallaNix.Utilities;
using System.Linq.Expressions;
using System.Reflection;
using Android.OS;

namespace VallaNix
{
    public partial class DatabaseManager : LoggerClass, IDisposable, IDatabaseManager, IHandlerAccess
    {
        /// <summary>
        /// Returns the stored record with the given key in place of an unmanaged obj. obj itself
        /// comes back when it is already managed, when the key is null, or when no record has that
        /// key. Unlike the long? overload further down, obj is read before any null check, so it
        /// must not be null here.
        /// </summary>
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
        /// Adds a pickup visit and a delivery visit, each with one task, to the stored route, joins
        /// the tasks by the task pair and, when an order row is given, files the row under its
        /// order; all of this runs in one write transaction. On success updatedRoute is a memory
        /// clone of the route after the write and the result is true. Any exception is logged and
        /// gives false with updatedRoute null, for example a route id that is not stored, which
        /// makes the first use of routeFromDb inside the write throw.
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
                // Cargo and unit are swapped for their stored records when detached, so the ids
                // copied onto the order row and the unit linked to the route come from stored
                // records.
                cargo = ReloadIfUnManaged(cargo, cargo?.Id);
                unit = ReloadIfUnManaged(unit, unit?.Id);
                // The callers hand the tasks inside their visits; they are taken out, so the write
                // below stores and links each task once.
                pickupTask = pickupTask ?? departureVisit.Tasks.Single();
                // As with the pickup task, a null delivery task is taken as the destination
                // visit's single task. Single throws into the catch, giving false, when that visit
                // holds none or more than one.
                deliveryTask = deliveryTask ?? destinationVisit.Tasks.Single();
                departureVisit.Tasks.Remove(pickupTask);
                destinationVisit.Tasks.Remove(deliveryTask);
                _realm.Write(() =>
                {
                    // Add dummy parent to avoid illegal state exception with orphaned tasks.
                    departureVisit.Unknown = 1L;
                    // Unknown stays non-zero from here until both tasks are linked back into their
                    // visits, where both are set back to zero.
                    destinationVisit.Unknown = 2L;
                    // Both visits take the route's id before they are added, so the stored visits
                    // carry it from the start.
                    departureVisit.RouteId = routeId;
                    destinationVisit.RouteId = routeId;
                    // The managed visits returned by Add replace the local variables, so the
                    // route's visit list, the task VisitIds and the task links further down all
                    // refer to the stored visits.
                    departureVisit = _realm.Add(departureVisit);
                    destinationVisit = _realm.Add(destinationVisit);
                    routeFromDb.Visits.Add(departureVisit);
                    routeFromDb.Visits.Add(destinationVisit);

                    // Tasks point at their visits by id, read from the stored visits.
                    pickupTask.VisitId = departureVisit.Id;
                    deliveryTask.VisitId = destinationVisit.Id;

                    // Set ids after visits ids are set
                    taskPair.PickupTaskId = pickupTask.Id;
                    taskPair.DeliveryTaskId = deliveryTask.Id;

                    // The pair is stored before the tasks because each task keeps the stored
                    // pair's id in TaskPairId.
                    var newTaskPair = _realm.Add(taskPair);

                    pickupTask.TaskPairId = newTaskPair.Id;
                    deliveryTask.TaskPairId = newTaskPair.Id;

                    // The tasks are added only now, with their visit and pair ids set; the stored
                    // tasks returned by Add are what the visits and the pair link to.
                    var dbPickupTask = _realm.Add(pickupTask);
                    var dbDeliveryTask = _realm.Add(deliveryTask);

                    departureVisit.Tasks.Add(dbPickupTask);
                    destinationVisit.Tasks.Add(dbDeliveryTask);

                    departureVisit.Unknown = 0L;
                    destinationVisit.Unknown = 0L;

                    // The route lists the new pair next to its two visits; the pair's direct task
                    // links are set near the end of the write.
                    routeFromDb.TaskPairs.Add(newTaskPair);
                    // The route's units give the names of the new amounts' unit.
                    if (unit != null && !routeFromDb.Units.Any(u => u.Id == unit.Id)) routeFromDb.Units.Add(unit);

                    // A new task pair for an existing row comes without an order row.
                    if (orderRow != null)
                    {
                        // The location is picked by comparing each route location's string id with
                        // the row's LocationId as text; with no match the row's Location becomes
                        // null.
                        orderRow.Location = routeFromDb.Locations.FirstOrDefault(l => l.Id == orderRow.LocationId.ToString());
                        if (cargo != null) orderRow.CargoId = cargo.Id;
                        if (unit != null) orderRow.UnitId = unit.Id;
                        // The stored row returned by Add is the one flagged with SyncOnServer = 1
                        // and linked to the order, so later changes through dbOrderRow reach the
                        // database.
                        var dbOrderRow = _realm.Add(orderRow);
                        dbOrderRow.SyncOnServer = 1;

                        var orders = routeFromDb.Orders.Where(o => o.Id == orderRow.OrderId);
                        RealmOrder order = orders.FirstOrDefault();
                        // When the route has no order with the row's OrderId, a new order is made.
                        // Random.Next(1, 999999999) yields 1 to 999999998, so the negated id lies
                        // between -999999998 and -1, a negative id like the other temporary ids
                        // here; for example a draw of 4711 gives -4711.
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

                        // The stored row joins the rows of the found or newly created order.
                        order.OrderRows.Add(dbOrderRow);
                    }
                    
                    // Set after the tasks are stored, so the pair links to the task records
                    // returned by Add.
                    taskPair.PickupTask = dbPickupTask;
                    taskPair.DeliveryTask = dbDeliveryTask;

                    // Both route timestamps are refreshed: DownloadedTimestamp in local time,
                    // SyncTimestamp as UTC ticks.
                    routeFromDb.DownloadedTimestamp = DateTime.Now;
                    routeFromDb.SyncTimestamp = DateTime.UtcNow.Ticks;
                });
                // The clone is made after the write has committed, so it carries everything added
                // above and is detached from the database.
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

        /// <summary>
        /// Replaces the route's tasks, orders and order rows that still have negative, temporary
        /// ids with copies under the permanent ids in idMap, all in one write transaction. The
        /// result is false when the route is not stored; when any step throws, the exception is
        /// logged, the write is rolled back and the result is false.
        /// </summary>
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

                // Maps a temporary id to the PermanentId of the first idMap entry with that
                // TemporaryId; a null id gives null.
                Func<long?, long?> GetNewId = (long? oldId) =>
                {
                    if (oldId == null)
                    {
                        return null;
                    }

                    return idMap.FirstOrDefault(t => t.TemporaryId == oldId).PermanentId;
                };

                // Finds the route visit whose Tasks hold a task with the id; a null id gives null.
                Func<RealmRoute, long?, RealmVisit> GetVisitByTaskId = (RealmRoute r, long? tId) =>
                {
                    if (tId == null)
                    {
                        return null;
                    }
                    
                    var ret = r.Visits.FirstOrDefault(v => v.Tasks.Any(t => t.Id == tId));
                    return ret;
                };

                // Finds the route order whose OrderRows hold a row with the id.
                Func<RealmRoute, long?, RealmOrder> GetOrderByOrderRowId = (RealmRoute r, long? orderRowId) =>
                {
                    return r.Orders.FirstOrDefault(o => o.OrderRows.Any(or => or.Id == orderRowId));
                };

                // These queries are lazy: the records and their new ids are read only when the
                // loops inside the write enumerate them.
                var tempTasks = routeFromDb.Visits.SelectMany(v => v.Tasks.Where(t => t.Id < 0));
                var tempTasksAndIds = tempTasks.Select(tt => new {Task = tt, tt.Id, NewId = GetNewId(tt.Id)});
                var tempOrders = routeFromDb.Orders.Where(o => o.Id < 0);
                var tempOrdersAndIds = tempOrders.Select(to => new {order = to, to.Id, NewId = GetNewId(to.Id)});
                var tempOrderrows = routeFromDb.Orders.SelectMany(o => o.OrderRows).Where(or => or.Id < 0);
                var tempOrderrowsAndIds = tempOrderrows.Select(or => new {orderRow = or, or.Id, NewId = GetNewId(or.Id)});

                _realm.Write(() =>
                {
                    // Each temporary task is copied under its new id, together with fresh copies
                    // of its ordered amounts, planned amounts and delivery place. The copy is
                    // appended to the visit's task list in place of the old task, the old task and
                    // its three child records are removed, and task pairs holding the old id are
                    // given the new one.
                    foreach (var t in tempTasksAndIds)
                    {
                        RealmVisit ts = GetVisitByTaskId(routeFromDb, t.Task.Id);
                        RealmTask destTask = UtilsReflection.GetAutoFilledRealmDBRec<RealmTask>(t.Task);
                        destTask.Id = t.NewId;
                        destTask.AmountsOrdered = UtilsReflection.GetAutoFilledRealmDBRec<RealmAmounts>(t.Task.AmountsOrdered);
                        destTask.AmountsPlanned = UtilsReflection.GetAutoFilledRealmDBRec<RealmAmounts>(t.Task.AmountsPlanned);
                        destTask.DeliveryPlace = UtilsReflection.GetAutoFilledRealmDBRec<RealmDeliveryPlace>(t.Task.DeliveryPlace);
                        bool removed = ts.Tasks.Remove(t.Task);
                        // The copy is appended only when the old task was actually in that visit's
                        // list.
                        if (removed)
                        {
                            ts.Tasks.Add(destTask);
                        }

                        // The child records are removed before the task itself, while t.Task can
                        // still be read to reach them.
                        _realm.Remove(t.Task.AmountsOrdered);
                        _realm.Remove(t.Task.AmountsPlanned);
                        _realm.Remove(t.Task.DeliveryPlace);
                        _realm.Remove(t.Task);
                        // t.Id was captured in the anonymous object before the removal, so it
                        // still holds the old temporary id for matching the pairs.
                        var pickupPair =
                            routeFromDb.TaskPairs.FirstOrDefault(tp => tp.PickupTaskId == t.Id);
                        var deliveryPair =
                            routeFromDb.TaskPairs.FirstOrDefault(tp => tp.DeliveryTaskId == t.Id);

                        if (pickupPair != null)
                        {
                            // Each pair takes the new id on the end that matched.
                            pickupPair.PickupTaskId = t.NewId;
                        }

                        if (deliveryPair != null)
                        {
                            deliveryPair.DeliveryTaskId = t.NewId;
                        }
                    }

                    // Each temporary order is copied under its new id; its rows and additional
                    // infos are moved onto the copy, which is appended to the route's order list
                    // before the old order is removed.
                    foreach (var o in tempOrdersAndIds)
                    {
                        RealmOrder orderToBeReplaced = o.order;
                        var destOder = UtilsReflection.GetAutoFilledRealmDBRec<RealmOrder>(orderToBeReplaced);
                        destOder.Id = o.NewId;
                        var orderRows = orderToBeReplaced.OrderRows;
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
                    
                    // Order rows come after the orders, so GetOrderByOrderRowId finds the
                    // replacement order that now holds the row.
                    foreach (var t in tempOrderrowsAndIds)
                    {
                        RealmOrderRow orToReplace = t.orderRow;
                        RealmOrder ts = GetOrderByOrderRowId(routeFromDb, t.orderRow.Id);
                        RealmOrderRow destOrderRow = UtilsReflection.GetAutoFilledRealmDBRec<RealmOrderRow>(orToReplace);
                        destOrderRow.Id = t.NewId;
                        destOrderRow.CargoId = orToReplace.CargoId;
                        foreach (var ai in orToReplace.AdditionalInfos)
                        {
                            destOrderRow.AdditionalInfos.Add(ai);
                        }

                        // As with tasks, the copy is appended to the order's rows only when the
                        // old row was in that list.
                        bool removed = ts.OrderRows.Remove(orToReplace);
                        if (removed)
                        {
                            ts.OrderRows.Add(destOrderRow);
                        }

                        _realm.Remove(orToReplace);
                        // Every task of the route with the old row id is given the new one, since
                        // tasks point at their row by id.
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
        /// Applies each entry of idMap to the object of the route whose id is the entry's
        /// OriginalEndPointId, searching orders, order rows and tasks, and has
        /// UtilsReflection.ChangeRealmId change it together with the parent found with it. Each
        /// change runs in its own write, so changes made before a failure stay stored; any
        /// exception is logged and returns false.
        /// </summary>
        public bool StorePermanentIds(List<EndPointIdMap> idMap, long routeId)
        {
            Utils.AutoLog(Level.TRACE, $"start");
            RealmRoute routeFromDb = null;
            try
            {
                routeFromDb = _realm.Find<RealmRoute>(routeId);

                var objectsWithMapping = idMap.Select(t =>
                    (UtilsReflection.FindObjectByIdFromRoute(routeFromDb, t.OriginalEndPointId,
                        new List<Type> {typeof(RealmOrder), typeof(RealmOrderRow), typeof(RealmTask)}), t));

                // Order rows are handled before the other objects
                var sortedObjects = objectsWithMapping.Where(r => r.Item1.Item1 is RealmOrderRow).ToList();
                // Item1.Item1 is the found object in the tuple the search returns. An entry whose
                // search found nothing has a null there, so it lands in this second group and is
                // skipped by the loop.
                var otherObjects = objectsWithMapping.Where(r => !(r.Item1.Item1 is RealmOrderRow)).ToList();
                sortedObjects.AddRange(otherObjects);

                // The tuple is taken apart into the object, its parent and the map entry; its
                // other three parts are not used here.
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

        /// <summary>
        /// Swaps temporary ids for permanent ones in stages: orders with their rows first, then
        /// visits with their tasks, then the ids held by task pairs and the ReplacedWith values of
        /// tasks. Failures of single orders, rows or visits are logged by the helpers and skipped,
        /// so the result is true unless the route is missing or an exception reaches the catch
        /// here.
        /// </summary>
        public bool StorePermanentIds(List<EndpointRouteVisitsForNewVisits.IdMapItemDto> idMap, long routeId)
        {
            // Entries without either id are left out of the dictionary. It is built before the
            // try, so two entries with the same TemporaryId make ToDictionary throw to the caller
            // instead of being logged here.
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

                // Orders handled first since their Ids can be copied to orderrows. The list is
                // materialized because an order with a temporary id is replaced in the route's
                // orders while they are being read.
                foreach (var order in routeFromDb.Orders.Where(o => o.OrderRows.Any(or => or.Id < 0)).ToList())
                {
                    // Orders whose rows all have permanent ids are not visited here, even when the
                    // order's own id is temporary.
                    StorePermanentIdsForOrder(idDict, routeFromDb, order);
                }

                // Materialized as well, since each visit is replaced in the route's visit list
                // while the loop runs.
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
                    // Example: a pair with PickupTaskId -3 and DeliveryTaskId 812, with -3 mapped
                    // to 905, ends with 905 and 812; ids without a mapping keep their value.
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
                    // ReplacedWith holds the id of another task. A negative one is looked up in
                    // the original idMap list rather than the dictionary, and stays as it is when
                    // no entry gives it a permanent id.
                    foreach (var replacedTask in routeFromDb.Visits.SelectMany(v => v.Tasks)
                                 .Where(t => t.ReplacedWith < 0))
                    {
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
        /// Replaces an order that has a temporary id with a copy under its permanent id, then
        /// passes each of its temporary rows to StorePermanentIdForOrderRow. An order with a null
        /// id is skipped with a warning. An order with a non-negative id, or one without a mapping,
        /// keeps its record, and only its rows are renumbered.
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

            // Kept so that the rows, infos and recipients can still be read from the old order,
            // and the old order can be taken out of the route, after orderInDb has been switched
            // to the copy.
            RealmOrder originalOrder = orderInDb;
            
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
                            // The mapping copies no lists, so the rows, infos and recipients are
                            // moved to the copy; adding it with update keeps its linked customer.
                            foreach (var orderRow in originalOrder.OrderRows)
                            {
                                newOrder.OrderRows.Add(orderRow);
                            }
                            foreach (var info in originalOrder.AdditionalInfos)
                            {
                                newOrder.AdditionalInfos.Add(info);
                            }
                            foreach (var recipient in originalOrder.ReceiptRecipients)
                            {
                                newOrder.ReceiptRecipients.Add(recipient);
                            }
                            // The stored copy is added to the route before the old order is taken
                            // out of the route's list; the old record is unlinked from the route
                            // here, not removed from the database.
                            routeFromDb.Orders.Add(_realm.Add(newOrder, update: true));
                            // From here on, the rows loop below works on the copy, which now holds
                            // the rows.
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
                // Rows that CancelOrderSyncing marked after a failed write are left out by the
                // filter, and so are rows with null or permanent ids, since null < 0 is false.
                StorePermanentIdForOrderRow(idMap, routeFromDb, orderInDb, orderRow);
            }
        }

        /// <summary>
        /// Swaps a temporary order row id for its permanent one as the order is swapped: a mapped
        /// copy takes the row's place in the order, with its infos and acknowledgements, and the
        /// route's tasks are pointed at the new id.
        /// </summary>
        private void StorePermanentIdForOrderRow(Dictionary<long, long> idMap, RealmRoute routeFromDb, RealmOrder order, RealmOrderRow orderRow)
        {
            // Callers pass only rows with negative ids, so Id.Value has a value here. A row
            // without a mapping keeps its temporary id.
            if (!idMap.TryGetValue(orderRow.Id.Value, out var permanentId))
            {
                Utils.Log(Level.WARN, $"{nameof(StorePermanentIdForOrderRow)} - No permanent id for order row, id: {orderRow.Id}");
                return;
            }

            try
            {
                _realm.Write(() =>
                {
                    // The mapped copy takes the permanent id, and the old row's infos and
                    // acknowledgements are linked from the copy's lists.
                    var newOrderRow = AutoObjectMapper.Map<RealmOrderRow>(orderRow);
                    newOrderRow.Id = permanentId;
                    foreach (var info in orderRow.AdditionalInfos)
                    {
                        newOrderRow.AdditionalInfos.Add(info);
                    }
                    foreach (var acknowledgement in orderRow.Acknowledgements)
                    {
                        newOrderRow.Acknowledgements.Add(acknowledgement);
                    }
                    // Inserting at the old row's index keeps the rows in order. With row -7 at
                    // index 2, the copy goes to index 2, the old row moves to 3, and removing it
                    // at the end leaves the copy at 2.
                    order.OrderRows.Insert(order.OrderRows.IndexOf(orderRow), _realm.Add(newOrderRow, update: true));

                    // Tasks refer to the row only by id.
                    foreach (var task in routeFromDb.Visits.SelectMany(v => v.Tasks).Where(t => t.OrderRowId == orderRow.Id))
                    {
                        task.OrderRowId = permanentId;
                    }
                    // Removed last, because the task query above reads the old row's id.
                    _realm.Remove(orderRow);
                });
            }
            catch (Exception e)
            {
                Utils.Log(Level.ERROR,
                    $"{nameof(StorePermanentIdForOrderRow)} - Exception when saving permanent id cancelling order syncing temp id: {orderRow.Id}, permanent id:{permanentId}");
                Utils.AutoLog(e);
                // The failed write is rolled back, and the whole order and its rows are marked, so
                // that the row loop above and later passes skip them.
                CancelOrderSyncing(order.Id);
            }
        }

        /// <summary>
        /// Swaps a temporary visit id, and the temporary ids of its tasks, for the permanent ones:
        /// a clone under the new ids takes the visit's place in the route. Ids missing from the map
        /// stay as they are.
        /// </summary>
        private void StorePermanentIdsForVisit(Dictionary<long, long> idMap, RealmRoute routeFromDb, RealmVisit visitInDb)
        {
            // Returns the mapped id, or the given id unchanged when it is null or unmapped; for
            // example -12 mapped to 340 gives 340, and 77 with no entry gives 77.
            long? GetPermanentId(long? temporaryId)
            {
                return temporaryId != null && idMap.TryGetValue(temporaryId.Value, out var permanentId) ? permanentId : temporaryId;
            }

            // An unchanged id means the map has no permanent id for this visit, so nothing is
            // replaced.
            if (GetPermanentId(visitInDb.Id) == visitInDb.Id)
            {
                Utils.Log(Level.WARN, $"{nameof(StorePermanentIdsForVisit)} - No permanent id for visit, id: {visitInDb.Id}");
                return;
            }

            try
            {
                // The clone's child records keep their keys, so adding it with update writes onto
                // them; only the visit and its renumbered tasks are new records.
                var newVisit = ObjectMapper.VisitToCloneVisit(visitInDb, routeFromDb);
                // Only the clone's ids change here, outside the write; tasks without a mapping
                // keep their ids.
                newVisit.Id = GetPermanentId(visitInDb.Id);
                foreach (var task in newVisit.Tasks)
                {
                    task.Id = GetPermanentId(task.Id);
                }

                _realm.Write(() =>
                {
                    // The stored clone is inserted at the old visit's index, so the route keeps
                    // its visit order once the old visit is removed.
                    routeFromDb.Visits.Insert(routeFromDb.Visits.IndexOf(visitInDb), _realm.Add(newVisit, update: true));
                    // Only tasks whose ids changed are removed; a task that kept its id is the
                    // record the clone was written onto.
                    foreach (var task in visitInDb.Tasks.Where(t => GetPermanentId(t.Id) != t.Id))
                    {
                        _realm.Remove(task);
                    }
                    _realm.Remove(visitInDb);
                });
            }
            catch (Exception e)
            {
                // A failure leaves the visit under its temporary id; unlike an order failure,
                // nothing is marked as cancelled.
                Utils.Log(Level.ERROR, $"{nameof(StorePermanentIdsForVisit)} - Exception when saving permanent ids of visit {visitInDb.Id}");
                Utils.AutoLog(e);
            }
        }

        /// <summary>
        /// Marks the order and its rows as cancelled because of an error, so they are not sent
        /// again.
        /// </summary>
        private void CancelOrderSyncing(long? orderId)
        {
            // With no stored order for the id, nothing changes.
            var order = _realm.Find<RealmOrder>(orderId);
            if (order == null)
            {
                return;
            }

            _realm.Write(() =>
            {
                order.SyncCancelledBecauseOfError = true;
                foreach (var orderRow in order.OrderRows)
                {
                    orderRow.SyncCancelledBecauseOfError = true;
                }
            });
        }

        public bool StorePermanentIdsOpenOrder(List<EndpointRouteVisitsForNewVisits.IdMapItemDto> idMap, long routeId)
        {
            // Open orders take the same path as new visits.
            return StorePermanentIds(idMap, routeId);
        }

        /// <summary>
        /// The single instance handed out by GetDatabaseManager, created under
        /// _databaseManagerLock.
        /// </summary>
        private static DatabaseManager _databaseManager;

        private static readonly object _databaseManagerLock = new object();

        /// <summary>
        /// The Realm opened by the constructor and used for all database access here; a Realm
        /// instance belongs to the thread that opened it, which is the thread HandlerThread
        /// records.
        /// </summary>
        private readonly Realm _realm;

        /// <summary>
        /// The one manager of the app's database, opened on first use.
        /// </summary>
        public static IDatabaseManager GetDatabaseManager()
        {
            // The lock makes concurrent first calls create a single instance; the constructor runs
            // on the thread of the first call, which then owns the Realm.
            lock (_databaseManagerLock)
            {
                if (_databaseManager == null)
                {
                    _databaseManager = new DatabaseManager();
                }
                return _databaseManager;
            }
        }

        private DatabaseManager()
        {
            // When the stored database has an older schema version than Constants.DBSchemaVersion,
            // Realm calls Migrate while opening it.
            RealmConfiguration = new RealmConfiguration
            {
                SchemaVersion = Constants.DBSchemaVersion,
                MigrationCallback = Migrate
            };
            _realm = Realm.GetInstance(RealmConfiguration);
            // The database is used from the thread that opened it; the handler posts to it.
            Handler = new Handler();
            // HandlerThread falls back to the current thread when the handler's looper gives no
            // thread.
            HandlerThread = Handler.Looper?.Thread ?? System.Threading.Thread.CurrentThread;
        }

        public Handler Handler { get; }

        public System.Threading.Thread HandlerThread { get; }

        public RealmConfiguration RealmConfiguration { get; set; }

        /// <summary>
        /// Only logs the old and new versions; it changes no records.
        /// </summary>
        public void Migrate(Migration m, ulong oldVersion)
        {
            Log(Level.INFO, "Database migrated from schema version {0} to {1}", oldVersion, Constants.DBSchemaVersion);
        }

        public bool IsSameRealm(Realm r)
        {
            // True only for this manager's own instance, compared by reference, not for another
            // Realm opened on the same file.
            return ReferenceEquals(r, _realm);
        }

        public void Refresh()
        {
            // Moves this instance's view to the latest committed state, for example after writes
            // through another Realm instance.
            _realm.Refresh();
        }

        public void ClearDatabase()
        {
            // Deletes every record of every type in one write.
            _realm.Write(() => _realm.RemoveAll());
        }

        /// <summary>
        /// A detached copy of the stored settings, or null before any are stored.
        /// </summary>
        public RealmSettings GetSettings()
        {
            // Only the first settings record is read; the mapped copy keeps the caller's changes
            // out of the database until StoreSettings.
            var settings = _realm.All<RealmSettings>().FirstOrDefault();
            return settings == null ? null : AutoObjectMapper.Map<RealmSettings>(settings);
        }

        /// <summary>
        /// The settings are kept in one record, which takes the given values.
        /// </summary>
        public bool StoreSettings(RealmSettings settings)
        {
            // The first call stores a mapped copy, so the caller's object stays unmanaged; later
            // calls copy its fields onto the stored record.
            return RunLogged(nameof(StoreSettings), () => _realm.Write(() =>
            {
                var settingsInDb = _realm.All<RealmSettings>().FirstOrDefault();
                if (settingsInDb == null)
                {
                    _realm.Add(AutoObjectMapper.Map<RealmSettings>(settings));
                }
                else
                {
                    UtilsReflection.UpdateFields(settings, settingsInDb);
                }
            }));
        }

        public IQueryable<RealmFailedVisit> GetAllFailedVisits()
        {
            // A live query: its results follow later writes and are read on the Realm's thread.
            return _realm.All<RealmFailedVisit>();
        }

        public IQueryable<RealmRoute> GetAllRoutes()
        {
            return _realm.All<RealmRoute>();
        }

        public List<RealmRoute> AllRoutes()
        {
            // Managed records, unlike the memory clones further down; they stay bound to this
            // Realm and its thread.
            return _realm.All<RealmRoute>().ToList();
        }

        public List<RealmVisit> AllVisits()
        {
            return _realm.All<RealmVisit>().ToList();
        }

        public List<RealmCustomerAcknowledgement> AllCustomerAcknowledgements()
        {
            return _realm.All<RealmCustomerAcknowledgement>().ToList();
        }

        /// <summary>
        /// The stored routes of the driver (all drivers' without filterByDriverIdent; a route
        /// without a driver belongs to all), and with onlyStartedByMe only those that are not
        /// started or were started with this device's token.
        /// </summary>
        private IEnumerable<RealmRoute> FilterRoutes(bool filterByDriverIdent, string driverIdent, bool onlyStartedByMe, string startedByMeDeviceToken)
        {
            // Loads every route and filters in memory. Example: with filterByDriverIdent and
            // driver "ab", routes of "AB" and routes with no driver pass; with onlyStartedByMe, a
            // route started with another device token is left out.
            return _realm.All<RealmRoute>().ToList()
                .Where(r => !filterByDriverIdent || string.IsNullOrEmpty(r.DriverIdentification)
                    || string.Equals(r.DriverIdentification, driverIdent, StringComparison.OrdinalIgnoreCase))
                .Where(r => !onlyStartedByMe || string.IsNullOrEmpty(r.StartedBy_VehicleToken)
                    || r.StartedBy_VehicleToken == startedByMeDeviceToken);
        }

        public List<RealmRoute> AllRoutesAsMemoryClones(bool filterByDriverIdent, string driverIdent = null, bool onlyStartedByMe = true, string startedByMeDeviceToken = null)
        {
            // Each filtered route is cloned, so callers can keep and change the result without a
            // write.
            return FilterRoutes(filterByDriverIdent, driverIdent, onlyStartedByMe, startedByMeDeviceToken)
                .Select(ObjectMapper.RouteToCloneRoute)
                .ToList();
        }

        public int GetRouteCount(bool filterByDriverIdent, string driverIdent = null, bool onlyStartedByMe = true, string startedByMeDeviceToken = null)
        {
            // Counts with the same filter as the clones above, without cloning.
            return FilterRoutes(filterByDriverIdent, driverIdent, onlyStartedByMe, startedByMeDeviceToken).Count();
        }

        public void GetRoutesFromDatabase(Action<List<RealmRoute>> resultHandler)
        {
            // Calls resultHandler synchronously, on this thread, with clones of all routes,
            // filtered neither by driver nor by starting device.
            resultHandler(AllRoutesAsMemoryClones(false, null, false));
        }

        public RealmRoute GetRoute(long pkId)
        {
            return _realm.Find<RealmRoute>(pkId);
        }

        public RealmRoute GetRouteByVisit(long? visitId)
        {
            // The first route in the stored visit's Routes; null when the visit is not stored.
            return _realm.Find<RealmVisit>(visitId)?.Routes.FirstOrDefault();
        }

        public RealmRoute GetRouteAsMemoryClone(long pkId)
        {
            var route = _realm.Find<RealmRoute>(pkId);
            // Null when the route is not stored; otherwise a detached clone.
            return route == null ? null : ObjectMapper.RouteToCloneRoute(route);
        }

        public RealmVisit GetVisit(long pkId)
        {
            return _realm.Find<RealmVisit>(pkId);
        }

        /// <summary>
        /// The visit within a clone of its route, so its route and task links are clones too.
        /// </summary>
        public RealmVisit GetVisitAsMemoryClone(long visitId, long routeId)
        {
            // Null when the route is not stored or has no visit with that id.
            return GetRouteAsMemoryClone(routeId)?.Visits.FirstOrDefault(v => v.Id == visitId);
        }

        public TValue GetRouteProp<TValue>(long? routeId, Expression<Func<RealmRoute, TValue>> selector)
        {
            var route = _realm.Find<RealmRoute>(routeId);
            // The selector is compiled on each call; a missing route gives default(TValue), such
            // as false, zero or null.
            return route == null ? default(TValue) : selector.Compile()(route);
        }

        public T ReloadIfUnManaged<T>(T obj, long? primaryKey) where T : RealmObject
        {
            // A null obj, a null key, an already managed obj or a key with no record all return
            // obj as given.
            if (obj != null && !obj.IsManaged && primaryKey != null)
            {
                var objFromDb = _realm.Find<T>(primaryKey);
                if (objFromDb != null)
                {
                    return objFromDb;
                }
            }

            return obj;
        }

        /// <summary>
        /// A residence holds no data, so it takes no part in the reload.
        /// </summary>
        public T ReloadIfUnManaged<T>(T obj, long? primaryKey, RealmResidence residence) where T : RealmObject
        {
            return ReloadIfUnManaged(obj, primaryKey);
        }

        /// <summary>
        /// Nothing stores a residence (RealmResidence holds no data), so there is none to find.
        /// </summary>
        public RealmResidence GetResidenceByCustomer(RealmCustomer customer, int monthsToLookBack, bool byCustomerId)
        {
            return null;
        }

        public T GetObject<T>(string id) where T : RealmObject, new()
        {
            return _realm.Find<T>(id);
        }

        public T GetObject<T>(long id) where T : RealmObject, new()
        {
            return _realm.Find<T>(id);
        }

        public List<T> GetObjects<T>() where T : RealmObject
        {
            return _realm.All<T>().ToList();
        }

        /// <summary>
        /// A stored object with the same primary key takes the object's values.
        /// </summary>
        public bool StoreObject<T>(T realmObject) where T : RealmObject
        {
            // Stores the object through StoreObjects, with its result and logging.
            return StoreObjects(new List<T> { realmObject });
        }

        public bool StoreObjects<T>(IList<T> objects) where T : RealmObject
        {
            // All objects are upserted by primary key in one write, so a throw for any of them
            // leaves none stored and returns false.
            return RunLogged(nameof(StoreObjects), () => _realm.Write(() =>
            {
                foreach (var realmObject in objects)
                {
                    _realm.Add(realmObject, update: true);
                }
            }));
        }

        public bool StorePlaces(List<RealmPlace> places)
        {
            return StoreObjects(places);
        }

        public List<RealmPlace> GetPlaces()
        {
            return _realm.All<RealmPlace>().ToList();
        }

        /// <summary>
        /// A copy of the cargo with its unit ids and subtypes, which the mapping leaves out.
        /// </summary>
        public RealmCargo CloneCargo(RealmCargo cargo)
        {
            // Subtypes are cloned recursively, so the copy's subtype list holds clones down the
            // whole subtype tree.
            var clone = AutoObjectMapper.Map<RealmCargo>(cargo);
            foreach (var unitId in cargo.UsualUnitIds)
            {
                clone.UsualUnitIds.Add(unitId);
            }
            foreach (var subtype in cargo.Subtypes)
            {
                clone.Subtypes.Add(CloneCargo(subtype));
            }
            return clone;
        }

        /// <summary>
        /// Runs the store; false, and logged under the caller's name, when it throws.
        /// </summary>
        private bool RunLogged(string caller, Action store)
        {
            try
            {
                store();
                return true;
            }
            catch (Exception e)
            {
                Log(Level.ERROR, "{0}() - Exception: {1}", caller, e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Runs the store of the route and tells whether it updated a stored route with the
        /// route's id or inserted a new one.
        /// </summary>
        private bool StoreRoute(RealmRoute realmRoute, out bool routeUpdated, out bool routeInserted, string caller, Action store)
        {
            // Example: storing route 5 while route 5 is stored gives routeUpdated true and
            // routeInserted false; when store throws, both are false whatever the lookup found.
            bool routeExists = false;
            bool stored = RunLogged(caller, () =>
            {
                routeExists = _realm.Find<RealmRoute>(realmRoute.Id) != null;
                store();
            });
            routeUpdated = stored && routeExists;
            routeInserted = stored && !routeExists;
            return stored;
        }

        /// <summary>
        /// Runs the change on the stored object in a write transaction; false, and logged, when
        /// the object is not stored or the change fails.
        /// </summary>
        private bool ChangeStored<T>(T objFromDb, string description, Action<T> change) where T : RealmObject
        {
            if (objFromDb == null)
            {
                Log(Level.WARN, "{0} is not in the database", description);
                return false;
            }

            try
            {
                // The change runs in one write, so a throw part way rolls all of it back.
                _realm.Write(() => change(objFromDb));
                return true;
            }
            catch (Exception e)
            {
                Log(Level.ERROR, "Changing {0} failed: {1}", description, e.ToString());
            }
            return false;
        }

        private bool ChangeRoute(long? routeId, Action<RealmRoute> change)
        {
            return ChangeStored(_realm.Find<RealmRoute>(routeId), $"route {routeId}", change);
        }

        private bool ChangeVisit(long? visitId, Action<RealmVisit> change)
        {
            return ChangeStored(_realm.Find<RealmVisit>(visitId), $"visit {visitId}", change);
        }

        private bool ChangeOrder(long? routeId, long? orderId, Action<RealmOrder> change)
        {
            // The order is searched within the route's orders, so an order with a matching id that
            // belongs to another route is not changed.
            var order = _realm.Find<RealmRoute>(routeId)?.Orders.FirstOrDefault(o => o.Id == orderId);
            return ChangeStored(order, $"order {orderId} of route {routeId}", change);
        }

        /// <summary>
        /// The route is stored as given, over a stored route with the same id.
        /// </summary>
        public bool WriteRouteToDatabase(RealmRoute realmRoute, out bool routeUpdated, out bool routeInserted)
        {
            // The route is upserted with what it links to; StoreRoute looks for the id first to
            // tell an update from an insert.
            return StoreRoute(realmRoute, out routeUpdated, out routeInserted, nameof(WriteRouteToDatabase), () => _realm.Write(() => _realm.Add(realmRoute, update: true)));
        }

        /// <summary>
        /// Removes the route with its visits, tasks, orders, order rows, task pairs and drops; the
        /// cargos, units and customers stay, as other routes may use them.
        /// </summary>
        public bool RemoveRouteFromDatabase(long? id)
        {
            var route = _realm.Find<RealmRoute>(id);
            return ChangeStored(route, $"route {id}", r =>
            {
                // Tasks and order rows are removed first, while the visits and orders still lead
                // to them. Each list is copied with ToList before removal, so the loops do not
                // read lists that shrink as records go.
                foreach (var task in r.Visits.SelectMany(v => v.Tasks).ToList())
                {
                    _realm.Remove(task);
                }
                foreach (var orderRow in r.Orders.SelectMany(o => o.OrderRows).ToList())
                {
                    _realm.Remove(orderRow);
                }
                // Then the route's direct children, gathered into one list, and the route itself
                // last.
                foreach (var child in r.Visits.Cast<RealmObject>().Concat(r.Orders).Concat(r.TaskPairs).Concat(r.Drops).ToList())
                {
                    _realm.Remove(child);
                }
                _realm.Remove(r);
            });
        }

        public void RemoveRouteFromDatabase(string ident)
        {
            // Matches RouteIdentity exactly. Each match goes through the id overload, so each
            // removal is its own write, and a failed removal does not stop the rest.
            foreach (var route in _realm.All<RealmRoute>().ToList().Where(r => r.RouteIdentity == ident))
            {
                RemoveRouteFromDatabase(route.Id);
            }
        }

        /// <summary>
        /// A detached copy of the visit to store, so that the caller's visit, a memory clone the
        /// screens go on using, stays unmanaged. The copy's records keep their keys, so storing
        /// it with update writes onto the stored records.
        /// </summary>
        private RealmVisit CopyForStore(RealmVisit visit)
        {
            // A visit that is not stored gets an empty route to clone against.
            var routeFromDb = _realm.Find<RealmVisit>(visit.Id)?.Routes.FirstOrDefault() ?? new RealmRoute();
            return ObjectMapper.VisitToCloneVisit(visit, routeFromDb);
        }

        public bool StoreVisit(RealmVisit visit)
        {
            // Upserts the detached copy by its keys inside one write.
            return RunLogged(nameof(StoreVisit), () => _realm.Write(() => _realm.Add(CopyForStore(visit), update: true)));
        }

        /// <summary>
        /// Stores a visit changed on the device, for the synchronization to send: it is marked as
        /// not synchronized with the backend, and the stored tasks, acknowledgements,
        /// reclamations and additional infos it lacks are kept.
        /// </summary>
        public bool StoreVisitAndMergeWithExisting(RealmVisit visit)
        {
            return RunLogged(nameof(StoreVisitAndMergeWithExisting), () => _realm.Write(() =>
            {
                // Set on the caller's visit before the copy is made, so the stored copy carries
                // the flag too.
                visit.NotSynchronizedWithBackend = true;
                var visitToStore = CopyForStore(visit);
                var visitInDb = _realm.Find<RealmVisit>(visit.Id);
                if (visitInDb != null)
                {
                    // Merging by id: with stored tasks 10 and 11 and a visit holding only 10, the
                    // stored task 11 is added to the copy and stays linked. Acknowledgements,
                    // reclamations and infos are merged the same way by ID.
                    foreach (var task in visitInDb.Tasks.Where(t => !visitToStore.Tasks.Any(vt => vt.Id == t.Id)))
                    {
                        visitToStore.Tasks.Add(task);
                    }
                    foreach (var ack in visitInDb.CustomerAcknowledgements.Where(a => !visitToStore.CustomerAcknowledgements.Any(va => va.ID == a.ID)))
                    {
                        visitToStore.CustomerAcknowledgements.Add(ack);
                    }
                    foreach (var reclamation in visitInDb.Reclamations.Where(r => !visitToStore.Reclamations.Any(vr => vr.ID == r.ID)))
                    {
                        visitToStore.Reclamations.Add(reclamation);
                    }
                    foreach (var info in visitInDb.AdditionalInfos.Where(i => !visitToStore.AdditionalInfos.Any(vi => vi.ID == i.ID)))
                    {
                        visitToStore.AdditionalInfos.Add(info);
                    }
                }
                // An attachment already uploaded keeps the backend's file reference, though the
                // visit to store may be a copy made before the upload.
                foreach (var attachment in visitToStore.GetAllAttachments())
                {
                    // Looked up by the attachment's ID; an attachment that is not stored yet is
                    // kept as given.
                    var stored = _realm.Find<RealmAttachment>(attachment.ID);
                    if (stored?.PreStoredToBackend == true)
                    {
                        attachment.PreStoredToBackend = true;
                        attachment.PrestoredAttachmentUriFromBackend = stored.PrestoredAttachmentUriFromBackend;
                        attachment.SynchronizedWithBackend = stored.SynchronizedWithBackend;
                    }
                }
                // A single upsert inside the write, so the merged lists and the flags are stored
                // together or not at all.
                _realm.Add(visitToStore, update: true);
            }));
        }

        /// <summary>
        /// Stores the changed visits and order row (null when no row changed) in one write.
        /// </summary>
        public bool StoreVisitsAndOrderRow(IEnumerable<RealmVisit> visits, RealmOrderRow orderRow)
        {
            return RunLogged(nameof(StoreVisitsAndOrderRow), () => _realm.Write(() =>
            {
                // Each visit is stored from its own detached copy, as in StoreVisit, and the row
                // in the same write, so a failure stores none of them.
                foreach (var visit in visits)
                {
                    _realm.Add(CopyForStore(visit), update: true);
                }
                if (orderRow != null)
                {
                    // A detached copy, with its lists, as for the visits.
                    var orderRowToStore = AutoObjectMapper.Map<RealmOrderRow>(orderRow);
                    foreach (var info in orderRow.AdditionalInfos)
                    {
                        orderRowToStore.AdditionalInfos.Add(ObjectMapper.CloneAdditionalInfo(info));
                    }
                    foreach (var ack in orderRow.Acknowledgements)
                    {
                        orderRowToStore.Acknowledgements.Add(AutoObjectMapper.Map<RealmCustomerAcknowledgement>(ack));
                    }
                    _realm.Add(orderRowToStore, update: true);
                }
            }));
        }

        public void RemoveVisits(long routeId)
        {
            // The result of ChangeRoute is dropped; a missing route is only logged. Each visit's
            // tasks are removed before the visit, and the route's visit list empties as the visits
            // go.
            ChangeRoute(routeId, route =>
            {
                foreach (var visit in route.Visits.ToList())
                {
                    foreach (var task in visit.Tasks.ToList())
                    {
                        _realm.Remove(task);
                    }
                    _realm.Remove(visit);
                }
            });
        }

        /// <summary>
        /// Removes the route's tasks whose order row the route no longer has, with the task pairs
        /// that refer to them; true when something was removed.
        /// </summary>
        public bool RemoveTasksWithUnexistingOrderRows(long routeId)
        {
            var route = _realm.Find<RealmRoute>(routeId);
            var orderRowIds = route?.Orders.SelectMany(o => o.OrderRows).Select(or => or.Id).ToList();
            // Example: rows with ids 1 and 2 make a task with OrderRowId 3 removable. A task with
            // a null OrderRowId counts as lacking a row too, unless some row has a null id. A
            // missing route gives a null list and false.
            var tasks = route?.Visits.SelectMany(v => v.Tasks).Where(t => !orderRowIds.Contains(t.OrderRowId)).ToList();
            if (tasks == null || tasks.Count == 0)
            {
                return false;
            }

            // Pairs that name a removed task as pickup or as delivery are removed before the
            // tasks.
            var taskIds = tasks.Select(t => t.Id).ToList();
            return ChangeStored(route, $"route {routeId}", r =>
            {
                foreach (var taskPair in r.TaskPairs.Where(tp => taskIds.Contains(tp.PickupTaskId) || taskIds.Contains(tp.DeliveryTaskId)).ToList())
                {
                    _realm.Remove(taskPair);
                }
                foreach (var task in tasks)
                {
                    _realm.Remove(task);
                }
            });
        }

        public void SetRouteStarted(long routeId, string dateTime, double? lat, double? lon, string startedByDeviceToken,
            string startedByVehicle)
        {
            // The result of ChangeRoute is dropped, so a missing route is logged and otherwise
            // ignored.
            ChangeRoute(routeId, route =>
            {
                route.StartedDT = dateTime;
                route.StartedWgs84Latitude = lat;
                route.StartedWgs84Longitude = lon;
                route.StartedBy_VehicleToken = startedByDeviceToken;
                route.StartedBy_Vehicle = startedByVehicle;
            });
        }

        public void SetRouteFinished(long routeId, string dateTime, double? lat, double? lon)
        {
            ChangeRoute(routeId, route =>
            {
                route.FinishedDT = dateTime;
                route.FinishedWgs84Latitude = lat;
                route.FinishedWgs84Longitude = lon;
            });
        }

        public void SetRouteCheckedForDeleting(long routeId, string dateTime)
        {
            ChangeRoute(routeId, route => route.CheckedForRemovingDT = dateTime);
        }

        public bool IsRouteStarted(long? routeId)
        {
            // A route that is not stored counts as not started.
            return _realm.Find<RealmRoute>(routeId)?.IsStarted ?? false;
        }

        public bool IsRouteActive(long? routeId)
        {
            // A route that is not stored counts as not active.
            return _realm.Find<RealmRoute>(routeId)?.Active ?? false;
        }

        public void SetVisitArrived(long visitId, string dateTime, double? lat, double? lon)
        {
            ChangeVisit(visitId, visit =>
            {
                visit.ArrivedDT = dateTime;
                visit.ArrivedWgs84Latitude = lat;
                visit.ArrivedWgs84Longitude = lon;
            });
        }

        public void SetVisitDeparted(long visitId, string dateTime, double? lat, double? lon)
        {
            ChangeVisit(visitId, visit =>
            {
                visit.DepartedDT = dateTime;
                visit.DepartedWgs84Latitude = lat;
                visit.DepartedWgs84Longitude = lon;
            });
        }

        public bool SetVisitNOTSynchronizedWithBackend(long? visitId)
        {
            // The visit is marked for sending again; false when it is not stored or the write
            // fails.
            return ChangeVisit(visitId, visit => visit.NotSynchronizedWithBackend = true);
        }

        /// <summary>
        /// After the route's visits were sent: the visits and tasks the backend knows (permanent
        /// ids) are synchronized, with what went with them: acknowledgements, reclamations,
        /// additional infos and their attachments already stored on the backend.
        /// </summary>
        public bool SetAllVisitsAndTasksSynchronizedWithBackend(long? routeId)
        {
            // Visits and tasks with negative or null ids are skipped, as they still await
            // permanent ids. For example visit -4 keeps NotSynchronizedWithBackend, and so do all
            // its tasks, since they are reached only through their visit.
            return ChangeRoute(routeId, route =>
            {
                // Marks the infos, and their attachments already stored on the backend, as
                // synchronized.
                void SetSynchronized(IEnumerable<RealmAdditionalInfo> infos)
                {
                    foreach (var info in infos)
                    {
                        info.SynchronizedWithBackend = true;
                        SetAttachmentsSynchronized(info.Attachments);
                    }
                }

                foreach (var visit in route.Visits.Where(v => v.Id >= 0))
                {
                    visit.NotSynchronizedWithBackend = false;
                    foreach (var ack in visit.CustomerAcknowledgements)
                    {
                        ack.SynchronizedWithBackend = true;
                    }
                    foreach (var reclamation in visit.Reclamations)
                    {
                        reclamation.SynchronizedWithBackend = true;
                        SetAttachmentsSynchronized(reclamation.Attachments);
                    }
                    SetSynchronized(visit.AdditionalInfos);
                    foreach (var task in visit.Tasks.Where(t => t.Id >= 0))
                    {
                        task.NotSynchronizedWithBackend = false;
                        SetSynchronized(task.AdditionalInfos);
                        SetSynchronized(task.TaskAdditionalInfos);
                    }
                }
            });
        }

        /// <summary>
        /// Attachments are sent as references to files already stored on the backend; the others
        /// still wait for their upload.
        /// </summary>
        private static void SetAttachmentsSynchronized(IEnumerable<RealmAttachment> attachments)
        {
            // Attachments not yet pre-stored keep their flag, so they can still be picked up for
            // upload.
            foreach (var attachment in attachments.Where(a => a.PreStoredToBackend))
            {
                attachment.SynchronizedWithBackend = true;
            }
        }

        /// <summary>
        /// Nothing of the route's order rows is left to send: the rows and their additional infos
        /// are synchronized, and their places and hazardous material are no longer marked for
        /// sending.
        /// </summary>
        public bool SetAllOrderRowsSynchronizedWithBackend(long? routeId)
        {
            // Unlike the visit method, rows with temporary ids are marked as well; only the route
            // lookup can fail.
            return ChangeRoute(routeId, route =>
            {
                foreach (var orderRow in route.Orders.SelectMany(o => o.OrderRows))
                {
                    orderRow.SynchronizedWithBackend = true;
                    foreach (var info in orderRow.AdditionalInfos)
                    {
                        info.SynchronizedWithBackend = true;
                        SetAttachmentsSynchronized(info.Attachments);
                    }
                    if (orderRow.PickupPlace != null)
                    {
                        orderRow.PickupPlace.NotSynchronizedWithBackend = false;
                    }
                    if (orderRow.DeliveryPlace != null)
                    {
                        orderRow.DeliveryPlace.NotSynchronizedWithBackend = false;
                    }
                    if (orderRow.HazardousMaterial != null)
                    {
                        orderRow.HazardousMaterial.SyncWithBackend = false;
                    }
                }
            });
        }

        /// <summary>
        /// After the new visits were sent with the route's order rows: the rows are synchronized
        /// as SetAllOrderRowsSynchronizedWithBackend does. The tasks' loading requests keep their
        /// flag, as they are sent on their own afterwards.
        /// </summary>
        public bool SetAllOrderRowLoadingRequestsSynchronizedWithBackend(long? routeId)
        {
            return SetAllOrderRowsSynchronizedWithBackend(routeId);
        }

        /// <summary>
        /// After the orders' provisional customers were sent with the new visits.
        /// </summary>
        public bool SetAllCustomersSynchronizedWithBackend(long? routeId)
        {
            return ChangeRoute(routeId, route =>
            {
                // Every order of the route is cleared, whichever of them had a provisional
                // customer.
                foreach (var order in route.Orders)
                {
                    order.NeedToSendProvisionalCustomer = false;
                }
            });
        }

        public bool MarkHazardousMaterialSigned(long? orderRowId)
        {
            // A row that is not stored, or one without hazardous material, gives the warning from
            // ChangeStored and false.
            return ChangeStored(_realm.Find<RealmOrderRow>(orderRowId)?.HazardousMaterial, $"hazardous material of order row {orderRowId}", hazardousMaterial =>
            {
                hazardousMaterial.IsSigned = true;
                hazardousMaterial.SyncWithBackend = false;
            });
        }

        /// <summary>
        /// The same acknowledgement is linked to every order row of the route.
        /// </summary>
        public bool AddAcknowledgementToAllOrderRows(RealmRoute route, RealmCustomerAcknowledgement acknowledgement)
        {
            return ChangeRoute(route.Id, routeFromDb =>
            {
                // The acknowledgement is upserted once, and that stored record is what each row
                // links to.
                var acknowledgementInDb = _realm.Add(acknowledgement, update: true);
                foreach (var orderRow in routeFromDb.Orders.SelectMany(o => o.OrderRows))
                {
                    orderRow.Acknowledgements.Add(acknowledgementInDb);
                }
            });
        }

        public void SetCustomerAcknowledgementSynced(RealmCustomerAcknowledgement customerAcknowledgement, bool value)
        {
            // The caller's object only supplies the ID; the stored record takes the value.
            ChangeStored(_realm.Find<RealmCustomerAcknowledgement>(customerAcknowledgement.ID), $"acknowledgement {customerAcknowledgement.ID}",
                ack => ack.SynchronizedWithBackend = value);
        }

        public bool SetRObjProp<RObj, TValue>(object keyVal, PropertyInfo propertyInfo, object value)
            where RObj : RealmObject
        {
            // A string key finds a record with a string primary key; any other key is turned into
            // a long, so the int 42 finds key 42L, and null looks up a null key.
            var objFromDb = keyVal is string key ? _realm.Find<RObj>(key) : _realm.Find<RObj>(keyVal == null ? null : Convert.ToInt64(keyVal));
            // The property is set by reflection inside the write, so propertyInfo must belong to
            // RObj and value must fit its type, or the write throws and false is returned.
            return ChangeStored(objFromDb, $"{typeof(RObj).Name} {keyVal}", obj => propertyInfo.SetValue(obj, value));
        }

        public bool SetAttachmentPreStoredToBackend(string attachmentId, string uriFromBackend, bool isAttachmentSynchronizedWithBackend = false)
        {
            return ChangeStored(_realm.Find<RealmAttachment>(attachmentId), $"attachment {attachmentId}", attachment =>
            {
                // The sync flag is false unless the caller passes true.
                attachment.PreStoredToBackend = true;
                attachment.PrestoredAttachmentUriFromBackend = uriFromBackend;
                attachment.SynchronizedWithBackend = isAttachmentSynchronizedWithBackend;
            });
        }

        public bool SetAttachmentUri(string attachmentId, string uri)
        {
            return ChangeStored(_realm.Find<RealmAttachment>(attachmentId), $"attachment {attachmentId}", attachment => attachment.Uri = uri);
        }

        public void SetNeedToSendRouteStarted(long routeId, bool value)
        {
            ChangeRoute(routeId, route => route.NeedToSendRouteStarted = value);
        }

        public void SetNeedToSendRouteEnd(long routeId, bool value)
        {
            ChangeRoute(routeId, route => route.NeedToSendRouteEnd = value);
        }

        public void SetNeedToSendRouteCancel(long routeId, bool value)
        {
            ChangeRoute(routeId, route => route.NeedToSendRouteCancel = value);
        }

        public void SetNeedToRouteForget(long routeId, bool value)
        {
            ChangeRoute(routeId, route => route.NeedToRouteForget = value);
        }

        public void SetRouteCanBeDeleted(long routeId, bool value)
        {
            ChangeRoute(routeId, route => route.RouteCanBeDeleted = value);
        }

        /// <summary>
        /// The cancel has been sent; the backend is still to forget the route.
        /// </summary>
        public bool SetRouteCanceledAndNeedToSendRouteForget(long? routeId)
        {
            return ChangeRoute(routeId, route =>
            {
                route.Cancel = true;
                route.NeedToSendRouteCancel = false;
                route.NeedToRouteForget = true;
            });
        }

        /// <summary>
        /// The cancel has been sent, and the route has nothing left to send.
        /// </summary>
        public bool SetRouteCanceledAndCanBeDeleted(long? routeId)
        {
            return ChangeRoute(routeId, route =>
            {
                route.Cancel = true;
                route.NeedToSendRouteCancel = false;
                route.RouteCanBeDeleted = true;
            });
        }

        /// <summary>
        /// Records that sending the route as a new route failed; returns the stored route as a
        /// memory clone, or the given route when it is not stored.
        /// </summary>
        public RealmRoute SetRouteConversionFailed(RealmRoute route, bool value)
        {
            // A false from ChangeRoute (the route is not stored or the write failed) returns the
            // given route unchanged; otherwise a fresh clone carrying the new flag is returned.
            if (!ChangeRoute(route.Id, routeFromDb => routeFromDb.BadRequestEncountered = value))
            {
                return route;
            }
            return GetRouteAsMemoryClone(route.Id.Value);
        }

        /// <summary>
        /// The order takes the customer or the provisional customer (the other one is cleared),
        /// which is then to be sent to the backend.
        /// </summary>
        public void UpdateCustomer(long routeId, RealmOrder order, RealmCustomer customer,
            RealmProvisionalCustomer provisionalCustomer)
        {
            ChangeOrder(routeId, order.Id, orderFromDb =>
            {
                // The customer is swapped for its stored record when detached; a null customer
                // clears both the link and CustomerId.
                orderFromDb.Customer = ReloadIfUnManaged(customer, customer?.Id);
                orderFromDb.CustomerId = customer?.Id;
                // The provisional customer is stored as a mapped copy, not as the caller's object.
                orderFromDb.ProvisionalCustomer = AutoObjectMapper.Map<RealmProvisionalCustomer>(provisionalCustomer);
                // Set on every update, whichever of the two customers was given.
                orderFromDb.NeedToSendProvisionalCustomer = true;
            });
        }

        public void SetNeedToSendProvisionalCustomer(long orderId, bool value)
        {
            ChangeStored(_realm.Find<RealmOrder>(orderId), $"order {orderId}", order => order.NeedToSendProvisionalCustomer = value);
        }

        /// <summary>
        /// The recipients are added to the order as not yet sent to the backend.
        /// </summary>
        public void AddReceiptRecipients(long routeId, long orderId, IList<RealmReceiptRecipient> recipients)
        {
            ChangeOrder(routeId, orderId, order =>
            {
                foreach (var recipient in recipients)
                {
                    // The flag is set on the caller's objects inside the write, before they join
                    // the stored order's list.
                    recipient.NotSynchronizedWithBackend = true;
                    order.ReceiptRecipients.Add(recipient);
                }
            });
        }

        public void SetReceiptRecipientsNotSyncedWithBackend(long routeId, long orderId, bool value)
        {
            ChangeOrder(routeId, orderId, order =>
            {
                foreach (var recipient in order.ReceiptRecipients)
                {
                    recipient.NotSynchronizedWithBackend = value;
                }
            });
        }

        /// <summary>
        /// Stores a drop of the task pairs at the place on the route, until it is sent.
        /// </summary>
        public RealmDrop AddDrop(long routeId, long dropPlaceId, IList<RealmTaskPair> taskPairs)
        {
            // Made before the write so it can be returned; when the route is not stored, the
            // returned drop was never stored.
            var drop = new RealmDrop { DropPlaceID = dropPlaceId };
            ChangeRoute(routeId, route =>
            {
                foreach (var taskPair in taskPairs)
                {
                    // Stored pairs are linked by ID; a pair with no stored record is linked as
                    // given.
                    drop.TaskPairs.Add(_realm.Find<RealmTaskPair>(taskPair.ID) ?? taskPair);
                }
                route.Drops.Add(drop);
            });
            return drop;
        }

        /// <summary>
        /// A drop has no key, so a copy is matched to the stored drop by its place and task pairs.
        /// </summary>
        public void RemoveDrop(long routeId, RealmDrop drop)
        {
            var route = _realm.Find<RealmRoute>(routeId);
            // An unmanaged copy matches a stored drop with the same place and the same pair ids in
            // the same order: pairs 3,5 match 3,5 but not 5,3. With no match, ChangeStored logs a
            // warning and nothing is removed.
            var dropInDb = drop.IsManaged ? drop : route?.Drops.FirstOrDefault(d => d.DropPlaceID == drop.DropPlaceID
                && d.TaskPairs.Select(tp => tp.ID).SequenceEqual(drop.TaskPairs.Select(tp => tp.ID)));
            ChangeStored(dropInDb, $"drop at place {drop.DropPlaceID} of route {routeId}", d => _realm.Remove(d));
        }

        private IList<RealmWorkingTime> WorkingTimesAsMemoryClones(Func<RealmWorkingTime, bool> predicate)
        {
            // Loads every working time, filters in memory and returns mapped copies, so changes to
            // them are not stored.
            return _realm.All<RealmWorkingTime>().ToList()
                .Where(predicate)
                .Select(wt => AutoObjectMapper.Map<RealmWorkingTime>(wt))
                .ToList();
        }

        /// <summary>
        /// The user's working times that have not ended.
        /// </summary>
        public IList<RealmWorkingTime> GetActiveWorkingTimesAsMemoryClones(string userIdent)
        {
            // A null or empty EndDt counts as not ended.
            return WorkingTimesAsMemoryClones(wt => wt.UserIdent == userIdent && string.IsNullOrEmpty(wt.EndDt));
        }

        public IList<RealmWorkingTime> GetUnsyncedWorkingTimesAsMemoryClones(string userIdent)
        {
            // Matches on the NeetToSynchronizeWithBackend flag as it is named on the record.
            return WorkingTimesAsMemoryClones(wt => wt.UserIdent == userIdent && wt.NeetToSynchronizeWithBackend);
        }

        public void SetNeedToSynchronizeWorkingTime(string workingTimeGuid, bool value)
        {
            ChangeStored(_realm.Find<RealmWorkingTime>(workingTimeGuid), $"working time {workingTimeGuid}",
                workingTime => workingTime.NeetToSynchronizeWithBackend = value);
        }

        public void SetEndTime(RealmWorkingTime workingTime, string endTime)
        {
            // The stored record is found by the given object's Guid.
            ChangeStored(_realm.Find<RealmWorkingTime>(workingTime.Guid), $"working time {workingTime.Guid}",
                workingTimeInDb => workingTimeInDb.EndDt = endTime);
        }

        public void RemoveRouteWorkingTimes(long routeId)
        {
            // Runs without the logging helpers: an exception from the write reaches the caller.
            var workingTimes = _realm.All<RealmWorkingTime>().ToList().Where(wt => wt.RouteId == routeId).ToList();
            _realm.Write(() => workingTimes.ForEach(wt => _realm.Remove(wt)));
        }

        public IList<RealmVehicleLocation> GetVehicleLoactionsAsMemoryClones()
        {
            // Mapped copies of all stored locations, matched later by value in
            // RemoveVehicleLocations.
            return _realm.All<RealmVehicleLocation>().ToList()
                .Select(l => AutoObjectMapper.Map<RealmVehicleLocation>(l))
                .ToList();
        }

        /// <summary>
        /// A location has no key, so copies are matched to the stored locations by vehicle, time
        /// and position.
        /// </summary>
        public void RemoveVehicleLocations(IEnumerable<RealmVehicleLocation> locations)
        {
            var locationList = locations.ToList();
            // Exact equality of all four fields; every stored location equal to one of the copies
            // is removed, duplicates included.
            var locationsInDb = _realm.All<RealmVehicleLocation>().ToList()
                .Where(l => locationList.Any(c => c.VehicleIdent == l.VehicleIdent && c.Dto == l.Dto && c.Lat == l.Lat && c.Lon == l.Lon))
                .ToList();
            _realm.Write(() => locationsInDb.ForEach(l => _realm.Remove(l)));
        }

        /// <summary>
        /// The stored request with the request's key, else the one with its backend guid.
        /// </summary>
        private RealmLoadingRequest FindLoadingRequest(RealmLoadingRequest request)
        {
            // The Guid lookup scans all requests in memory and takes the first match; a null Guid
            // skips it.
            return _realm.Find<RealmLoadingRequest>(request.ID)
                ?? (request.Guid == null ? null : _realm.All<RealmLoadingRequest>().ToList().FirstOrDefault(r => r.Guid == request.Guid));
        }

        public void UpdateLoadingRequest(RealmLoadingRequest originalRequest, RealmLoadingRequest newRequest, bool? updateChildren = null)
        {
            ChangeStored(FindLoadingRequest(originalRequest), $"loading request {originalRequest.Guid}", requestInDb =>
            {
                // Example: a stored request synchronized true and updateChildren null: the fields
                // are copied from newRequest and the flag is set back to true; with updateChildren
                // false it ends false.
                bool synchronized = updateChildren ?? requestInDb.SynchronizedWithBackend;
                UtilsReflection.UpdateFields(newRequest, requestInDb);
                requestInDb.SynchronizedWithBackend = synchronized;
            });
        }

        /// <summary>
        /// The request's values are stored over the stored request, or as a new one.
        /// </summary>
        public bool UpdateLoadingRequest(RealmLoadingRequest request)
        {
            // A request with no stored match by ID or Guid is upserted as given; otherwise its
            // fields are copied onto the stored record.
            var requestInDb = FindLoadingRequest(request);
            if (requestInDb == null)
            {
                return StoreObject(request);
            }
            return ChangeStored(requestInDb, $"loading request {request.Guid}", r => UtilsReflection.UpdateFields(request, r));
        }

        public bool UpdateLoadingRequestState(RealmLoadingRequest request, string newState, bool? isSynchronized = null)
        {
            return ChangeStored(FindLoadingRequest(request), $"loading request {request.Guid}", requestInDb =>
            {
                requestInDb.State = newState;
                // A null isSynchronized leaves the stored flag as it was.
                if (isSynchronized != null)
                {
                    requestInDb.SynchronizedWithBackend = isSynchronized.Value;
                }
            });
        }

        public void SetLoadingRequestSynchronizedWithBackend(string requestId, bool val)
        {
            ChangeStored(_realm.Find<RealmLoadingRequest>(requestId), $"loading request {requestId}",
                request => request.SynchronizedWithBackend = val);
        }

        public IList<RealmLoadingRequest> GetLoadingRequestsAsMeMoryClones(long placeId)
        {
            // Mapped copies of the place's requests, filtered in memory.
            return _realm.All<RealmLoadingRequest>().ToList()
                .Where(r => r.PlaceId == placeId)
                .Select(r => AutoObjectMapper.Map<RealmLoadingRequest>(r))
                .ToList();
        }

        /// <summary>
        /// The place's request list from the backend replaces the stored one: the requests, as
        /// the backend has them, are synchronized with it; copies of them are stored, over stored
        /// ones with the same guid, and the place's other requests that belong to no task are
        /// removed.
        /// </summary>
        public bool UpdateLoadingRequests(long placeId, IList<RealmLoadingRequest> requests)
        {
            return RunLogged(nameof(UpdateLoadingRequests), () => _realm.Write(() =>
            {
                // Only the place's requests without a task are compared, so requests linked to a
                // task are neither updated nor removed. Example: stored A and B, incoming A and C:
                // A is updated, C is added as a mapped copy and B is removed.
                var requestsInDb = _realm.All<RealmLoadingRequest>().ToList().Where(r => r.PlaceId == placeId && r.Task == null).ToList();
                foreach (var request in requests)
                {
                    // Set on the caller's objects, so both the added copies and the copied fields
                    // carry the flag.
                    request.SynchronizedWithBackend = true;
                    var requestInDb = requestsInDb.FirstOrDefault(r => r.Guid == request.Guid);
                    if (requestInDb == null)
                    {
                        _realm.Add(AutoObjectMapper.Map<RealmLoadingRequest>(request));
                    }
                    else
                    {
                        UtilsReflection.UpdateFields(request, requestInDb);
                    }
                }
                foreach (var requestInDb in requestsInDb.Where(r => !requests.Any(request => request.Guid == r.Guid)))
                {
                    _realm.Remove(requestInDb);
                }
            }));
        }

        public void DebugPrintRoute(long? routeId)
        {
            // Logs the route, then each visit with its tasks, at DEBUG level; a missing route is
            // logged as such.
            var route = _realm.Find<RealmRoute>(routeId);
            if (route == null)
            {
                Log(Level.DEBUG, "Route {0} is not in the database", routeId);
                return;
            }

            Log(Level.DEBUG, "Route {0} {1}: started {2}, finished {3}", route.Id, route.RouteIdentity, route.StartedDT, route.FinishedDT);
            foreach (var visit in route.Visits)
            {
                Log(Level.DEBUG, "  Visit {0} {1}: not synchronized {2}", visit.Id, visit.PlaceName, visit.NotSynchronizedWithBackend);
                foreach (var task in visit.Tasks)
                {
                    Log(Level.DEBUG, "    Task {0} {1}: order row {2}, replaced with {3}, not synchronized {4}",
                        task.Id, task.Subtype, task.OrderRowId, task.ReplacedWith, task.NotSynchronizedWithBackend);
                }
            }
        }

        /// <summary>
        /// The route as DebugPrintRoute gives it, with its orders, order rows and task pairs.
        /// </summary>
        public void DebugPrintRouteWithOrders(long? routeId)
        {
            // A missing route is already logged by DebugPrintRoute, so the check below only
            // returns.
            DebugPrintRoute(routeId);
            var route = _realm.Find<RealmRoute>(routeId);
            if (route == null)
            {
                return;
            }

            foreach (var order in route.Orders)
            {
                Log(Level.DEBUG, "  Order {0}: customer {1}, provisional customer {2}", order.Id, order.CustomerId, order.ProvisionalCustomer?.Name);
                foreach (var orderRow in order.OrderRows)
                {
                    Log(Level.DEBUG, "    Order row {0}: cargo {1}, synchronized {2}", orderRow.Id, orderRow.CargoId, orderRow.SynchronizedWithBackend);
                }
            }
            foreach (var taskPair in route.TaskPairs)
            {
                Log(Level.DEBUG, "  Task pair {0}: pickup {1}, delivery {2}", taskPair.ID, taskPair.PickupTaskId, taskPair.DeliveryTaskId);
            }
        }

        /// <summary>
        /// Logs the temporary ids of each route, the records not yet sent to the backend.
        /// </summary>
        public void DebugShowUnsaveds()
        {
            foreach (var route in _realm.All<RealmRoute>().ToList())
            {
                // The negative ids that UtilsReflection finds within the route's records; routes
                // without any are not logged.
                var negativeIds = UtilsReflection.GetNegativeIds(route);
                if (negativeIds.Any())
                {
                    Log(Level.DEBUG, "Route {0} has unsent records: {1}", route.Id, string.Join(", ", negativeIds));
                }
            }
        }

        /// <summary>
        /// Logs the tasks with temporary ids that no visit holds.
        /// </summary>
        public void DebugOrphanUnsaveds()
        {
            // Reads each temporary task's Visits to find those no visit lists.
            foreach (var task in _realm.All<RealmTask>().ToList().Where(t => t.Id < 0 && !t.Visits.Any()))
            {
                Log(Level.DEBUG, "Task {0} is in no visit", task.Id);
            }
        }

        public void DebugRemoveTask(long? taskId)
        {
            // Removes the stored task record, which drops it from the lists that held it.
            ChangeStored(_realm.Find<RealmTask>(taskId), $"task {taskId}", task => _realm.Remove(task));
        }

        public void DebugRemoveOrder(long? routeId, long? orderId)
        {
            // The order is found within the route and removed; its rows are not removed with it.
            ChangeOrder(routeId, orderId, order => _realm.Remove(order));
        }

        /// <summary>
        /// Logs how many records of each kind are stored, then the unsent records.
        /// </summary>
        public void DebugDiagnose()
        {
            // Counts come from the live queries and are logged in one line before the list of
            // unsent records.
            Log(Level.DEBUG, "Database: {0} routes, {1} visits, {2} tasks, {3} orders, {4} order rows, {5} task pairs, {6} working times, {7} loading requests",
                _realm.All<RealmRoute>().Count(), _realm.All<RealmVisit>().Count(), _realm.All<RealmTask>().Count(),
                _realm.All<RealmOrder>().Count(), _realm.All<RealmOrderRow>().Count(), _realm.All<RealmTaskPair>().Count(),
                _realm.All<RealmWorkingTime>().Count(), _realm.All<RealmLoadingRequest>().Count());
            DebugShowUnsaveds();
        }
    }
}
