/*
 * Models one pickup/delivery pairing of route tasks with their visits and order row, and groups
 * those pairings per order row. RealmTaskPairsToTaskPairList builds entries from the route's
 * non-replaced PICKUP tasks and from DELIV tasks that no pickup entry already covers. It links
 * each entry to its counterpart through route.TaskPairs, then groups the entries by order row.
 * Each resulting group copies its first member's fields and keeps all members in SubTaskPairInfos.
 * The loading checks look at a group and then its members. SaveInstanceState writes ids to a
 * Bundle, and LoadInstanceState rebuilds the groups from the route to find the one those ids
 * match.
 */
using VallaNix;
using VallaNix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;


namespace VallaNix
{
    public class TaskPairGroup
    {
        /// <summary>
        /// For groups built by RealmTaskPairsToTaskPairList this holds every entry of the order
        /// row, including the one whose fields the group copied; the entries themselves keep empty
        /// lists.
        /// </summary>
        public List<TaskPairGroup> SubTaskPairInfos { get; set; } = new List<TaskPairGroup>();

        public RealmTask PickupTask { get; set; }
        public RealmTask DeliveryTask { get; set; }

        public RealmVisit DepartureVisit { get; set; }
        public RealmVisit DestinationVisit { get; set; }

        public RealmOrderRow OrderRow { get; set; }

        public bool IsExpanded { get; set; }
        public bool Checked { get; set; }

        /// <summary>
        /// Only pickups are checked, so a delivery-only member with a null PickupTask is skipped
        /// here.
        /// </summary>
        public bool HasActiveLoadingRequest()
        {
            if (PickupTask != null && PickupTask.HasActiveLoadingRequest())
            {
                return true;
            }

            return SubTaskPairInfos.Any(tp => tp.PickupTask != null && tp.PickupTask.HasActiveLoadingRequest());
        }

        public bool HasUnfinishedLoading()
        {
            return GetUnfinishedLoading() != null;
        }

        public static List<TaskPairGroup> RealmTaskPairsToTaskPairList(RealmRoute route, IList<RealmTaskPair> taskPairs)
        {
            // One entry per non-replaced PICKUP task (case-insensitive). Its departure is the
            // first visit holding the task, and its delivery is the DELIV task named by the first
            // route.TaskPairs link with this pickup id.
            List<TaskPairGroup> taskPairInfosPickups = route.Visits.SelectMany(v => v.Tasks)
                .Where(t => t.Subtype.Equals("PICKUP", StringComparison.OrdinalIgnoreCase) && t.ReplacedWith == null)
                .Select(t => new TaskPairGroup()
                {
                    PickupTask = t,
                    DepartureVisit = route.Visits.FirstOrDefault(v => v.Tasks.Any(t2 => t2.Id == t.Id)),
                    OrderRow = route.Orders.SelectMany(o => o.OrderRows).FirstOrDefault(or => or.Id == t.OrderRowId),
                    // Find the deliveries linked to this pickup
                    DeliveryTask = route.Visits.SelectMany(v => v.Tasks).Where(t3 => t3.Subtype.Equals("DELIV", StringComparison.OrdinalIgnoreCase) && t3.Id == route.TaskPairs.FirstOrDefault(tp => tp.PickupTaskId == t.Id)?.DeliveryTaskId)
                            .FirstOrDefault()
                })
                .ToList();

            // Find the destinations for each delivery
            foreach (TaskPairGroup pick in taskPairInfosPickups)
            {
                // The destination is the first visit that contains the linked delivery task.
                pick.DestinationVisit = route.Visits.FirstOrDefault(v => v.Tasks.Any(t2 => t2.Id == pick.DeliveryTask?.Id));
            }

            // Mirror of the pickup pass: one entry per non-replaced DELIV task, with the pickup
            // found through the first route.TaskPairs link naming this delivery.
            List<TaskPairGroup> taskPairInfosDeliveries = route.Visits.SelectMany(v => v.Tasks)
                        .Where(t => t.Subtype.Equals("DELIV", StringComparison.OrdinalIgnoreCase) && t.ReplacedWith == null)
                        .Select(t => new TaskPairGroup()
                        {
                            DeliveryTask = t,
                            DestinationVisit = route.Visits.FirstOrDefault(v => v.Tasks.Any(t2 => t2.Id == t.Id)),
                            OrderRow = route.Orders.SelectMany(o => o.OrderRows).FirstOrDefault(or => or.Id == t.OrderRowId),
                            //// Find the pickups linked to this delivery
                            PickupTask = route.Visits.SelectMany(v => v.Tasks).Where(t3 =>
                            {
                                return t3.Subtype.Equals("PICKUP", StringComparison.OrdinalIgnoreCase) && t3.Id == route.TaskPairs.FirstOrDefault(tp => tp.DeliveryTaskId == t.Id)?.PickupTaskId;
                            })
                            .FirstOrDefault()
                        })
                        .ToList();

            // Find the origin for each delivery
            foreach (TaskPairGroup delivery in taskPairInfosDeliveries)
            {
                // Find which visit has pickupTask
                delivery.DepartureVisit = route.Visits.FirstOrDefault(v => v.Tasks.Any(t2 => t2.Id == delivery.PickupTask?.Id));
            }

            //Remove DeliveryTasks that are the DestinationTask of a TaskPairInformation (PickupInfo)
            List<TaskPairGroup> ToRemove = new List<TaskPairGroup>();

            // Deliveries already linked from a pickup entry are dropped so each pairing appears
            // once; for example, with pickup P1 linked to D1 and an unlinked D2, only the P1 entry
            // and a D2 entry with a null PickupTask remain.
            foreach (TaskPairGroup pair in taskPairInfosDeliveries)
            {
                if (taskPairInfosPickups.Any(dt => dt.DeliveryTask?.Id == pair.DeliveryTask.Id))
                    ToRemove.Add(pair);
            }

            foreach (TaskPairGroup item in ToRemove)
            {
                taskPairInfosDeliveries.Remove(item);
            }

            List<TaskPairGroup> allTaskPairs = new List<TaskPairGroup>();

            // Pickup entries go first, so within an order row the group copies a pickup entry
            // whenever the row has one.
            allTaskPairs.AddRange(taskPairInfosPickups);
            allTaskPairs.AddRange(taskPairInfosDeliveries);

            Dictionary<long, List<TaskPairGroup>> OrderRowsTaskPairsList = new Dictionary<long, List<TaskPairGroup>>();

            foreach (TaskPairGroup tp in allTaskPairs)
            {
                // Entries without an OrderRow are not put into any group and are not returned.
                if (tp.OrderRow != null)
                {
                    if (!OrderRowsTaskPairsList.ContainsKey(tp.OrderRow.Id.Value))
                    {
                        OrderRowsTaskPairsList.Add(tp.OrderRow.Id.Value, new List<TaskPairGroup>() { tp });
                    }
                    else
                    {
                        // The new list is discarded: TryGetValue overwrites it with the stored
                        // list, so Add extends the dictionary's own entry.
                        List<TaskPairGroup> List = new List<TaskPairGroup>();
                        OrderRowsTaskPairsList.TryGetValue(tp.OrderRow.Id.Value, out List);
                        List.Add(tp);
                    }
                }
            }

            List<TaskPairGroup> listToReturn = new List<TaskPairGroup>();

            foreach (KeyValuePair<long, List<TaskPairGroup>> item in OrderRowsTaskPairsList)
            {
                List<TaskPairGroup> orderRowTaskPairs = item.Value;
                // The group takes the first member's tasks, visits and order row; that member is
                // also added to SubTaskPairInfos below.
                TaskPairGroup unifiedTaskPairs = new TaskPairGroup()
                {
                    PickupTask = orderRowTaskPairs.FirstOrDefault().PickupTask,
                    DepartureVisit = orderRowTaskPairs.FirstOrDefault().DepartureVisit,
                    DeliveryTask = orderRowTaskPairs.FirstOrDefault().DeliveryTask,
                    DestinationVisit = orderRowTaskPairs.FirstOrDefault().DestinationVisit,
                    OrderRow = orderRowTaskPairs.FirstOrDefault().OrderRow
                };

                unifiedTaskPairs.SubTaskPairInfos.AddRange(orderRowTaskPairs);
                listToReturn.Add(unifiedTaskPairs);
            }

            return listToReturn;
        }

        /// <summary>
        /// Check this pair and the subpairs for an unfinished loading. Unfinished means the departure visit has been arrived, but not departured,
        /// and the pickup has no LoadingRequest or its LoadingRequest is in FINISHED or CANCELED state.
        /// </summary>
        /// <returns>The TaskPairGroup containing the unfinished loading or null</returns>
        public TaskPairGroup GetUnfinishedLoading()
        {
            // The group itself is tested before its members, so a matching group is returned in
            // preference to a member.
            if (UnfinishedLoadingPredicate(this))
            {
                return this;
            }

            return SubTaskPairInfos.FirstOrDefault(UnfinishedLoadingPredicate);
        }

        /// <summary>
        /// Needs DepartureVisit and PickupTask. A delivery-only member without a pickup
        /// is skipped.
        /// </summary>
        private static bool UnfinishedLoadingPredicate(TaskPairGroup tp)
        {
            // For example, departure visit arrived but not departed with LoadingRequest state
            // FINISHED gives true; the same with any other non-null state gives false.
            return tp.DepartureVisit != null
                && tp.PickupTask != null
                && tp.DepartureVisit.ArrivedDT != null
                && tp.DepartureVisit.DepartedDT == null
                && (tp.PickupTask.LoadingRequest == null
                    || tp.PickupTask.LoadingRequest.State == "FINISHED"
                    || tp.PickupTask.LoadingRequest.State == "CANCELED");
        }

        public void SaveInstanceState(Android.OS.Bundle outState)
        {
            // Null ids are not written, so the matching key is absent from the Bundle.
            if (PickupTask?.Id != null)
            {
                outState.PutLong("TaskPairGroup.PickupTask.Id", PickupTask.Id.Value);
            }
            if (DeliveryTask?.Id != null)
            {
                outState.PutLong("TaskPairGroup.DeliveryTask.Id", DeliveryTask.Id.Value);
            }
            if (DepartureVisit?.Id != null)
            {
                outState.PutLong("TaskPairGroup.DepartureVisit.Id", DepartureVisit.Id.Value);
            }
            if (DestinationVisit?.Id != null)
            {
                outState.PutLong("TaskPairGroup.DestinationVisit.Id", DestinationVisit.Id.Value);
            }
            if (OrderRow?.Id != null)
            {
                outState.PutLong("TaskPairGroup.OrderRow.Id", OrderRow.Id.Value);
            }
            outState.PutBoolean("TaskPairGroup.IsExpanded", IsExpanded);
        }

        public static TaskPairGroup LoadInstanceState(Android.OS.Bundle instanceState, RealmRoute route)
        {
            long? pickupTaskId = Utils.GetLongOrNull(instanceState, "TaskPairGroup.PickupTask.Id");
            long? deliveryTaskId = Utils.GetLongOrNull(instanceState, "TaskPairGroup.DeliveryTask.Id");
            long? departureVisitId = Utils.GetLongOrNull(instanceState, "TaskPairGroup.DepartureVisit.Id");
            long? destinationVisitId = Utils.GetLongOrNull(instanceState, "TaskPairGroup.DestinationVisit.Id");
            long? orderRowId = Utils.GetLongOrNull(instanceState, "TaskPairGroup.OrderRow.Id");

            bool IsMatch(TaskPairGroup g)
            {
                // All five ids must be equal, with null matching null, so a group saved with no
                // delivery only matches groups that also have none.
                return
                    g.PickupTask?.Id == pickupTaskId
                    && g.DeliveryTask?.Id == deliveryTaskId
                    && g.DepartureVisit?.Id == departureVisitId
                    && g.DestinationVisit?.Id == destinationVisitId
                    && g.OrderRow?.Id == orderRowId;
            }

            // The groups are rebuilt from current route data, so restoring works only if a group
            // or member with the same ids still exists; otherwise null is returned.
            List<TaskPairGroup> taskPairGroups = RealmTaskPairsToTaskPairList(route, route.TaskPairs);
            // The top-level group is returned even when only one of its members matched.
            TaskPairGroup loaded = taskPairGroups.FirstOrDefault(g => IsMatch(g) || g.SubTaskPairInfos.Any(IsMatch));

            if (loaded != null)
            {
                // Defaults to collapsed when the key is absent.
                loaded.IsExpanded = instanceState.GetBoolean("TaskPairGroup.IsExpanded", false);
            }

            return loaded;
        }
    }
}
