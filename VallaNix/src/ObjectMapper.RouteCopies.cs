/*
 * Merges a route read from the database into a route already held in memory, and builds deep
 * copies of a route whose child objects are mapped one by one. The merge walks each child
 * collection, matches items by key, adds unknown ones and overwrites selected fields on known
 * ones. Both the merge and the clone end by calling SetObjectReferences, which rebuilds
 * back-references and lookups such as order row to order, task to visit and amount to unit. Those
 * links are derived from ids, so they must be rebuilt after any change to the route's collections.
 */
using AutoMapper;
using VallaNix;
using Realms;
using System.Linq;

namespace VallaNix
{
    /**
     * Class that includes functions for mapping values between src and target classes
     * */
    public static partial class ObjectMapper
    {
        /// <summary>
        /// Updates routeInMemory in place from dbRoute and returns nothing. In-memory items that
        /// are missing from dbRoute are never removed. For example, if the database has visits A
        /// and B and memory has B and C, then A is added, B is updated and C is kept unchanged.
        /// </summary>
        public static void MergeDbRouteToRouteInMemory(RealmRoute dbRoute, RealmRoute routeInMemory)
        {

            foreach (var dbVisit in dbRoute.Visits)
            {
                // The match is by Id, and each lookup is a linear scan. With duplicate ids, only
                // the first match is updated.
                var visitInMemory = routeInMemory.Visits.FirstOrDefault(v => v.Id == dbVisit.Id);
                if (visitInMemory == null) // If this visit doesn't exist in memory
                {
                    // Add it
                    routeInMemory.Visits.Add(dbVisit);
                    // The database object itself is added, not a copy. The field copy below is
                    // skipped because that object already holds the database values.
                    continue;
                }
                else
                {
                    // Tasks found only in memory stay on the visit. Only tasks that also exist in
                    // the database get updated.
                    foreach (var dbTask in dbVisit.Tasks)
                    {
                        var taskInMemory = visitInMemory.Tasks.FirstOrDefault(t => t.Id == dbTask.Id);
                        if (taskInMemory == null) // If this task doesn't exist in memory
                        {
                            // Add it
                            visitInMemory.Tasks.Add(dbTask);
                            continue;
                        }
                        // Only these eight task fields are overwritten. Any other task property
                        // keeps its in-memory value.
                        taskInMemory.AmountsOrdered = dbTask.AmountsOrdered;
                        taskInMemory.AmountsPlanned = dbTask.AmountsPlanned;
                        taskInMemory.LoaderIdent = dbTask.LoaderIdent;
                        taskInMemory.NotSynchronizedWithBackend = dbTask.NotSynchronizedWithBackend;
                        taskInMemory.OrderRowId = dbTask.OrderRowId;
                        taskInMemory.Subtype = dbTask.Subtype;
                        taskInMemory.WaybillNumber = dbTask.WaybillNumber;
                        taskInMemory.HandlingOrder = dbTask.HandlingOrder;
                    }
                }
                // This is reached only for visits that already existed in memory, because new
                // visits hit the continue above. Visit fields are copied after the visit's tasks
                // have been merged.
                visitInMemory.Address = dbVisit.Address;
                visitInMemory.ArrivedDT = dbVisit.ArrivedDT;
                visitInMemory.ArrivedWgs84Latitude = dbVisit.ArrivedWgs84Latitude;
                visitInMemory.ArrivedWgs84Longitude = dbVisit.ArrivedWgs84Longitude;
                visitInMemory.CompletedDT = dbVisit.CompletedDT;
                visitInMemory.DepartedDT = dbVisit.DepartedDT;
                visitInMemory.DepartedWgs84Latitude = dbVisit.DepartedWgs84Latitude;
                visitInMemory.DepartedWgs84Longitude = dbVisit.DepartedWgs84Longitude;
                visitInMemory.Info = dbVisit.Info;
                visitInMemory.IsHazMat = dbVisit.IsHazMat;
                visitInMemory.Latitude = dbVisit.Latitude;
                visitInMemory.Longitude = dbVisit.Longitude;
                visitInMemory.NotSynchronizedWithBackend = dbVisit.NotSynchronizedWithBackend;
                visitInMemory.PlaceId = dbVisit.PlaceId;
                visitInMemory.PlaceName = dbVisit.PlaceName;
                visitInMemory.PlannedArrivalDT = dbVisit.PlannedArrivalDT;
                visitInMemory.PlannedDepartureDT = dbVisit.PlannedDepartureDT;
                visitInMemory.PostalCode = dbVisit.PostalCode;
                visitInMemory.StartedDT = dbVisit.StartedDT;
                visitInMemory.Town = dbVisit.Town;
            }
            // Orders follow the same rule as visits: add an unknown order whole, otherwise merge
            // its rows by Id and then overwrite the listed order fields.
            foreach (var dbOrder in dbRoute.Orders)
            {
                var orderInMemory = routeInMemory.Orders.FirstOrDefault(o => o.Id == dbOrder.Id);
                if (orderInMemory == null) // If this order doesn't exist in memory
                {
                    // Add it
                    routeInMemory.Orders.Add(dbOrder);
                    continue;
                }
                else
                {
                    foreach (var dbOrderRow in dbOrder.OrderRows)
                    {
                        var orderRowInMemory = orderInMemory.OrderRows.FirstOrDefault(row => row.Id == dbOrderRow.Id);
                        if (orderRowInMemory == null) // If this order row doesn't exist in memory
                        {
                            // Add it
                            orderInMemory.OrderRows.Add(dbOrderRow);
                            continue;
                        }
                        orderRowInMemory.CargoId = dbOrderRow.CargoId;
                        orderRowInMemory.RegNumber = dbOrderRow.RegNumber;
                        orderRowInMemory.PlatformNumber = dbOrderRow.PlatformNumber;
                        orderRowInMemory.ModelAndType = dbOrderRow.ModelAndType;
                        orderRowInMemory.Color = dbOrderRow.Color;
                        orderRowInMemory.Brand = dbOrderRow.Brand;
                        orderRowInMemory.SynchronizedWithBackend = dbOrderRow.SynchronizedWithBackend;
                    }
                }
                orderInMemory.CustomerId = dbOrder.CustomerId;
                orderInMemory.CustomerReference = dbOrder.CustomerReference;
                orderInMemory.Number = dbOrder.Number;
                orderInMemory.Open = dbOrder.Open;
                orderInMemory.Orderer = dbOrder.Orderer;
            }
            foreach (var dbTaskpair in dbRoute.TaskPairs)
            {
                // Task pairs have no Id match here. A pair counts as the same only when both
                // PickupTaskId and DeliveryTaskId are equal, so a pair whose pickup or delivery
                // task changed is added as a new pair.
                var taskpairInMemory = routeInMemory.TaskPairs.FirstOrDefault(c => c.PickupTaskId == dbTaskpair.PickupTaskId && c.DeliveryTaskId == dbTaskpair.DeliveryTaskId);
                if (taskpairInMemory == null) // If this taskpair doesn't exist in memory
                {
                    // Add it
                    routeInMemory.TaskPairs.Add(dbTaskpair);
                    continue;
                }
                taskpairInMemory.SynchronizedWithBackend = dbTaskpair.SynchronizedWithBackend;
            }
            // Cargos, units and customers are matched by Id, but loaders are matched by Ident. For
            // units, loaders and customers the if/else takes the place of continue.
            foreach (var dbCargo in dbRoute.Cargos)
            {
                var cargoInMemory = routeInMemory.Cargos.FirstOrDefault(c => c.Id == dbCargo.Id);
                if (cargoInMemory == null) // If this cargo doesn't exist in memory
                {
                    // Add it
                    routeInMemory.Cargos.Add(dbCargo);
                    continue;
                }
                else
                {
                    cargoInMemory.Name = dbCargo.Name;
                }
            }
            foreach (var dbUnit in dbRoute.Units)
            {
                var unitInMemory = routeInMemory.Units.FirstOrDefault(u => u.Id == dbUnit.Id);
                if (unitInMemory == null) // If this unit doesn't exist in memory
                {
                    // Add it
                    routeInMemory.Units.Add(dbUnit);
                }
                else
                {
                    unitInMemory.Name = dbUnit.Name;
                    unitInMemory.ForOpenOrderOrdered = dbUnit.ForOpenOrderOrdered;
                    unitInMemory.ForOpenOrderPlanned = dbUnit.ForOpenOrderPlanned;
                }
            }
            foreach (var dbLoader in dbRoute.Loaders)
            {
                var loaderInMemory = routeInMemory.Loaders.FirstOrDefault(u => u.Ident == dbLoader.Ident);
                if (loaderInMemory == null) // If this loader doesn't exist in memory
                {
                    // Add it
                    routeInMemory.Loaders.Add(dbLoader);
                }
                else
                {
                    loaderInMemory.Title = dbLoader.Title;
                }
            }
            foreach (var dbCustomer in dbRoute.Customers)
            {
                var customerInMemory = routeInMemory.Customers.FirstOrDefault(c => c.Id == dbCustomer.Id);
                if (customerInMemory == null) // If this customer doesn't exist in memory
                {
                    // Add it
                    routeInMemory.Customers.Add(dbCustomer);
                }
                else
                {
                    customerInMemory.Name = dbCustomer.Name;
                }
            }
            // Newly added objects still carry links into the database graph or have none. This
            // call points their references at objects in routeInMemory.
            SetObjectReferences(routeInMemory);
        }

        /// <summary>
        /// Orders are handled before visits. Cargo and customer references are looked up in the
        /// route first, and DataSource is queried only when the route has no match.
        /// </summary>
        public static void SetObjectReferences(RealmRoute route)
        {
            foreach (var order in route.Orders)
            {
                foreach (var _orderRow in order.OrderRows)
                {
                    // Each order row's Order back-reference is set to the order that holds it,
                    // whatever value it had before.
                    _orderRow.Order = order;
                    if (_orderRow.CargoId.HasValue)
                    {
                        // A route with a null Cargos collection skips the lookup. The result is
                        // null, which sends the code to the DataSource fallback.
                        _orderRow.Cargo = route.Cargos?.FirstOrDefault(c => c.Id == _orderRow.CargoId);
                        if (_orderRow.Cargo == null)
                        {
                            _orderRow.Cargo = DataSource.GetCargo(_orderRow.CargoId);
                        }
                    }
                }
                // Orders without a CustomerId keep whatever Customer they already hold, because no
                // lookup happens for them.
                if (order.CustomerId.HasValue)
                {
                    order.Customer = route.Customers?.FirstOrDefault(c => c.Id == order.CustomerId);
                    if (order.Customer == null)
                    {
                        order.Customer = DataSource.GetCustomer(order.CustomerId.Value);
                    }
                }
            }
            foreach (var visit in route.Visits)
            {
                SetObjectReferences(visit, route);
            }
        }

        /// <summary>
        /// Links each task of visit v to units, its visit and its order row, then links the visit
        /// to its route. It is also called per visit by the route-level overload.
        /// </summary>
        public static void SetObjectReferences(RealmVisit v, RealmRoute route)
        {
            foreach (var task in v.Tasks)
            {
                // If AmountsOrdered is null, the null-conditional gives null and the block is
                // skipped. The same holds for AmountsPlanned below.
                if (task.AmountsOrdered?.UnitId != null)
                {
                    task.AmountsOrdered.Unit = route.Units?.FirstOrDefault(u => u.Id == task.AmountsOrdered.UnitId);
                    if (task.AmountsOrdered.Unit == null)
                    {
                        task.AmountsOrdered.Unit = DataSource.GetUnit(task.AmountsOrdered.UnitId);
                    }
                }
                if (task.AmountsPlanned?.UnitId != null)
                {
                    task.AmountsPlanned.Unit = route.Units?.FirstOrDefault(u => u.Id == task.AmountsPlanned.UnitId);
                    if (task.AmountsPlanned.Unit == null)
                    {
                        task.AmountsPlanned.Unit = DataSource.GetUnit(task.AmountsPlanned.UnitId);
                    }
                }
                task.Visit = v;
                // Finds the order row across all orders of the route. It has no DataSource
                // fallback, so a task whose OrderRowId matches no row gets null. A null Orders
                // collection also gives null.
                task.OrderRow = route.Orders?.SelectMany(o => o.OrderRows).FirstOrDefault(orow => orow.Id == task.OrderRowId);

                if (task.LoadingRequest != null)
                {
                    // Keeps the loading request's back-reference pointing at the task that now
                    // owns it.
                    task.LoadingRequest.Task = task;
                }
            }
            v.Route = route;
        }
        /**
         * Map RealmRoute class route object so that sub objects like Visits and Orders are Mapped separately.
         * */
        public static RealmRoute RouteToCloneRoute(this RealmRoute r)
        {
            // The route itself is mapped first. Its child collections are then filled by the loops
            // below with separately mapped objects.
            RealmRoute cloneRoute = R2MSApp.AutoObjectMapper.Map<RealmRoute, RealmRoute>(r);

            // Cargos and customers are cloned before orders, so that order rows and orders can be
            // linked to the cloned instances instead of the source ones.
            foreach (var taskPair in r.TaskPairs)
            {
                var clonetaskPair = R2MSApp.AutoObjectMapper.Map<RealmTaskPair, RealmTaskPair>(taskPair);
                cloneRoute.TaskPairs.Add(clonetaskPair);
            }

            foreach (var unit in r.Units)
            {
                var cloneUnit = R2MSApp.AutoObjectMapper.Map<RealmUnit, RealmUnit>(unit);
                cloneRoute.Units.Add(cloneUnit);
            }

            foreach (var loader in r.Loaders)
            {
                var cloneLoader = R2MSApp.AutoObjectMapper.Map<RealmLoader, RealmLoader>(loader);
                cloneRoute.Loaders.Add(cloneLoader);
            }

            foreach (var customer in r.Customers)
            {
                var cloneCustomer = R2MSApp.AutoObjectMapper.Map<RealmCustomer, RealmCustomer>(customer);
                cloneRoute.Customers.Add(cloneCustomer);
            }

            foreach (var cargo in r.Cargos)
            {
                var cloneCargo = R2MSApp.AutoObjectMapper.Map<RealmCargo, RealmCargo>(cargo);
                cloneRoute.Cargos.Add(cloneCargo);
            }

            foreach (var order in r.Orders)
            {
                var cloneOrder = R2MSApp.AutoObjectMapper.Map<RealmOrder, RealmOrder>(order);
                foreach (var orderRow in order.OrderRows)
                {
                    var cloneOrderRow = R2MSApp.AutoObjectMapper.Map<RealmOrderRow, RealmOrderRow>(orderRow);
                    cloneOrderRow.Order = cloneOrder;
                    // The link is made against the clone's Cargos. SetObjectReferences at the end
                    // assigns it again, and falls back to DataSource when no cloned cargo matches.
                    cloneOrderRow.Cargo = cloneRoute.Cargos?.FirstOrDefault(c => c.Id == cloneOrderRow.CargoId);
                    foreach (var orderRowInfo in orderRow.AdditionalInfos)
                    {
                        var cloneOrderRowInfo = R2MSApp.AutoObjectMapper.Map<RealmAdditionalInfo, RealmAdditionalInfo>(orderRowInfo);
                        foreach (var attachment in orderRowInfo.Attachments)
                        {
                            // Attachments are mapped one by one into the cloned info.
                            // Acknowledgements below are handled the same way.
                            cloneOrderRowInfo.Attachments.Add(R2MSApp.AutoObjectMapper.Map<RealmAttachment>(attachment));
                        }
                        cloneOrderRow.AdditionalInfos.Add(cloneOrderRowInfo);
                    }
                    foreach (var ack in orderRow.Acknowledgements)
                    {
                        var cloneAck = R2MSApp.AutoObjectMapper.Map<RealmCustomerAcknowledgement>(ack);
                        cloneOrderRow.Acknowledgements.Add(cloneAck);
                    }
                    cloneOrder.OrderRows.Add(cloneOrderRow);
                }
                foreach (var info in order.AdditionalInfos)
                {
                    // Order-level infos go through CloneAdditionalInfo, while the order-row infos
                    // above are mapped inline.
                    var cloneInfo = CloneAdditionalInfo(info);
                    cloneOrder.AdditionalInfos.Add(cloneInfo);
                }
                foreach (var rr in order.ReceiptRecipients)
                {
                    cloneOrder.ReceiptRecipients.Add(R2MSApp.AutoObjectMapper.Map<RealmReceiptRecipient>(rr));
                }
                // Gives the cloned order its own mapped provisional customer object.
                var cloneProvCustomer = R2MSApp.AutoObjectMapper.Map<RealmProvisionalCustomer, RealmProvisionalCustomer>(order.ProvisionalCustomer);
                cloneOrder.ProvisionalCustomer = cloneProvCustomer;
                // Linked to a cloned customer by CustomerId. If no cloned customer matches, the
                // result is null until SetObjectReferences tries the DataSource fallback.
                cloneOrder.Customer = cloneRoute.Customers?.FirstOrDefault(c => c.Id == cloneOrder.CustomerId);
                cloneRoute.Orders.Add(cloneOrder);
            }

            // Visits are cloned only after every other route collection has been filled, and
            // cloneRoute is passed in with them.
            foreach (var visit in r.Visits)
            {
                var cloneVisit = VisitToCloneVisit(visit, cloneRoute);
                cloneRoute.Visits.Add(cloneVisit);
            }
            foreach (var drop in r.Drops)
            {
                var cloneDrop = R2MSApp.AutoObjectMapper.Map<RealmDrop>(drop);
                // The task pairs of a drop are mapped as new objects. They are separate instances
                // from the pairs added to cloneRoute.TaskPairs above, even when their values are
                // equal.
                foreach (var dropTaskPair in drop.TaskPairs)
                {
                    cloneDrop.TaskPairs.Add(R2MSApp.AutoObjectMapper.Map<RealmTaskPair>(dropTaskPair));
                }
                cloneRoute.Drops.Add(cloneDrop);
            }

            // Rebuilds the references on the finished clone: order row to order, cargos,
            // customers, task units, task to visit, task to order row and visit to route.
            SetObjectReferences(cloneRoute);

            return cloneRoute;
        }
    }
}
