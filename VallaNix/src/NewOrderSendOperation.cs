/*
 * Decides whether a route's locally created order data can be sent to the backend.
 * CheckAndTrySendIfNeeded loads the route from the database and calls CheckValidity. CheckValidity
 * requires every task with a negative (temporary) id to point to an order row present in the
 * route's orders. If it passes, the route goes to SynchronizationWithBackendTask; otherwise an
 * unsent result is returned. CheckValidity records the failure in CurrentError, which TryFix reads
 * to choose what to repair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaNix.CommonManagers;

namespace VallaNix
{
    public class NewOrderSendOperation
    {
        public NewOrderSendOperation(long? routeId)
        {
            this.routeId = routeId;
        }


        private enum ValidityError
        {
            MissingTempOrderrow,
            None,
        }

        private long? routeId { get; }

        ValidityError CurrentError = ValidityError.None;

        public static bool IsRouteNewOrderDataOutOfSynch(RealmRoute r)
        {
            return SynchronizationWithBackendTask.IsRouteNewOrderDataOutOfSynch(r);

        }

        public async Task<SyncResult> CheckAndTrySendIfNeeded()
        {
            Utils.AutoLog(NLog.Level.INFO, $"Route {routeId}, check temporary ids");
            if (routeId == null)
            {
                throw new ArgumentNullException("Route ID may not be null.");
            }

            var route = R2MSApp.Db.GetRouteAsMemoryClone((long)routeId);

            if (CheckValidity(route))
            {
                Utils.AutoLog(NLog.Level.TRACE, "SendNotSyncNewOrderAsync.");
                var result = await SynchronizationWithBackendTask.SendNotSyncNewOrderAsync(route);
                return result;
            }
            else
            {
                Utils.AutoLog(NLog.Level.TRACE, "Not a valid request, checking ids.");
                return new SyncResult(route, false);
            }

        }


        private bool TryFix(RealmRoute route)
        {
            var idMgr = IDUpdateMngr.GetIDUpdateMngr();
            bool allFixed = true;

            if (CurrentError == ValidityError.MissingTempOrderrow)
            {
                // Pairs each temporary-id task with its visit, so that the task can be swapped
                // inside that visit's list.
                var visitsAndTasks = route.Visits.SelectMany(v => v.Tasks.Where(t => t.Id < 0).Select(t => (v, t)));
                foreach (var twoTuple in visitsAndTasks)
                {
                    var newTaskId = idMgr.GetNewID(twoTuple.t.Id);
                    var newOrderrowId = idMgr.GetNewID(twoTuple.t.OrderRowId);

                    // The task is replaced only when both permanent ids are known. Example: task
                    // -3 mapped to 120 and order row -4 mapped to 450 give a copy with Id 120 and
                    // OrderRowId 450; if either lookup is null the task stays and the result is
                    // false.
                    if (newTaskId != null && newOrderrowId != null)
                    {
                        //recreate task
                        var newTask = twoTuple.t.GetAutoFilled();
                        newTask.Id = newTaskId;
                        newTask.OrderRowId = newOrderrowId;
                        //swap
                        twoTuple.v.Tasks.Remove(twoTuple.t);
                        twoTuple.v.Tasks.Add(newTask);
                    }
                    else
                    {
                        allFixed = false;
                    }
                }
            }
            return allFixed;
        }

        bool CheckValidity(RealmRoute route)
        {
            // A null task id compares as false against 0, so only tasks with a negative id are
            // counted.
            var tasksWithTempId = route.Visits.SelectMany(v => v.Tasks.Where(t => t.Id < 0));
            var tempOrderrowIds = tasksWithTempId.Select(t => t.OrderRowId);

            foreach (var tori in tempOrderrowIds)
            {
                // Searches the order rows of every order. Example: a task with OrderRowId -7 and
                // no order row -7 sets MissingTempOrderrow and stops at that first miss.
                var orderRow = route.Orders.SelectMany(o => o.OrderRows).FirstOrDefault(or => or.Id == tori);
                if (orderRow == null)
                {
                    CurrentError = ValidityError.MissingTempOrderrow;
                    return false;
                }
            }
            return true;
        }

    }
}
