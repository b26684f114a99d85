/*
 * Runs as a scheduled task that, while the network is on, pushes locally changed route data to the
 * backend. ExecuteAsync walks each route clone started by this vehicle or by no vehicle and runs a
 * fixed chain of send steps. Each step returns a SyncResult whose UpdatedRoute is re-read from the
 * database and feeds the next step's check. A failed step blocks the later ones for that route,
 * and a busy backend ends work on that route until the next run. Afterwards come queued route
 * forgets, vehicle locations, cache refreshes and driving rotation state, while the static checks
 * also back HasUnsyncedData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using VallaNix.CommonManagers;
using VallaNix.NLog;
using Newtonsoft.Json.Linq;
using Exception = System.Exception;
using Android.App;
#pragma warning disable 1591

namespace VallaNix
{
    /// <summary>
    /// Holds only the scheduler and the interval it was given; all route state is read from and
    /// written to R2MSApp.Db, so each run starts from whatever the database holds at that moment.
    /// </summary>
    public class SynchronizationWithBackendTask : ITask
    {
        #region [[ INITIALIZATION ]]
        /// <summary>
        /// The interval is only echoed in the no-network log message here, while the scheduler
        /// supplies the main activity whose network state gates each run.
        /// </summary>
        public SynchronizationWithBackendTask(TaskScheduler scheduler, int schedulingIntervalInSeconds)
        {
            this.SchedulingIntervalInSeconds = schedulingIntervalInSeconds;
            this.TaskScheduler = scheduler;
        }
        #endregion

        #region [[ BeforeExecution ]]
        public override void BeforeExecution()
        {
            // Both hooks refresh the main activity's sync status, so the indicator is updated as a
            // run begins and again after it ends.
            this.Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: task started.");
            R2MSApp.MainActivity.UpdateSyncStatus();
        }
        #endregion

        #region [[ Execute ]]
        public override async Task ExecuteAsync()
        {
            // Only CONNECTION_ON triggers work; any other state just logs and waits for the next
            // scheduled run.
            var networkState = TaskScheduler.MainActivity.CurrentNetWorkState;
            if (networkState == NetWorkState.CONNECTION_ON)
            {
                this.Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: the network connection is on. Checking need for synchronization.");

                var dbManager = R2MSApp.Db;

                var deviceTokenFromDriverApi = R2MSApp.DeviceTokenFromDriverAPI();
                // The loop works on in-memory clones, so every step that changes the database
                // re-reads a fresh clone through GetRouteAsMemoryClone rather than seeing its own
                // writes.
                var routes = dbManager.AllRoutesAsMemoryClones(false, string.Empty, true, deviceTokenFromDriverApi);
                var routesToBeForgot = new List<RealmRoute>();

                if (routes != null && routes.Count > 0)
                {
                    foreach (var r in routes)
                    {
                        // Starting with Success true lets the first applicable step run for a
                        // route that already has a permanent id and so skips SendNewRouteAsync.
                        SyncResult syncResult = new SyncResult(r, true);

                        // Routes with no starting vehicle, or started by this user's vehicle, are
                        // processed; the match ignores case, so "abc123" and "ABC123" count as the
                        // same vehicle.
                        if (r.StartedBy_Vehicle == null || string.Equals(r.StartedBy_Vehicle, R2MSApp.User.VehicleIdentification, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Routes that may already be deleted are skipped unless they still
                            // wait for a forget request, which the last step of the chain queues.
                            if (r.RouteCanBeDeleted == false || r.NeedToRouteForget == true)
                            {
                                // A route that is both cancelled and has hit a bad request is left
                                // out entirely, so none of its steps, including the forget, run in
                                // this pass.
                                if (r.Cancel == true && r.BadRequestEncountered == true)
                                {
                                    continue;
                                }

                                if (IsRouteUnsynced(r))
                                {
                                    // Every busy check uses continue, which drops the rest of this
                                    // route's steps and its forget queuing; the route is picked up
                                    // again on a later run with its database flags unchanged.
                                    if (Backend.IsBusy)
                                    {
                                        continue;
                                    }

                                    // A negative id marks a route created on the device; once it
                                    // is sent, UpdatedRoute carries the permanent id that the
                                    // later steps use.
                                    syncResult = await SendNewRouteAsync(r);
                                }

                                if (syncResult.Success == true && syncResult.UpdatedRoute.NeedToSendRouteStarted == true)
                                {
                                    if (Backend.IsBusy)
                                    {
                                        continue;
                                    }

                                    syncResult = await SendRouteStartAsync(syncResult.UpdatedRoute);
                                }

                                if (syncResult.Success == true && NewOrderSendOperation.IsRouteNewOrderDataOutOfSynch(syncResult.UpdatedRoute))
                                {
                                    if (Backend.IsBusy)
                                    {
                                        continue;
                                    }

                                    // The operation is built from the loop route's id and does its
                                    // own sending; its SyncResult replaces the chain's result like
                                    // the other steps.
                                    NewOrderSendOperation newOrderSendOperation = new NewOrderSendOperation(r.Id);
                                    syncResult = await newOrderSendOperation.CheckAndTrySendIfNeeded();
                                }

                                if (syncResult.Success == true && DoesRouteHaveNewVisits(syncResult.UpdatedRoute))
                                {
                                    if (Backend.IsBusy)
                                    {
                                        continue;
                                    }

                                    // New tasks must reach the backend and get permanent ids
                                    // before the changed-visit, loading request and
                                    // acknowledgement steps, several of which only look at visits
                                    // with non-negative ids.
                                    syncResult = await SendNewTasksTaskPairsOrderRowsAndVisitsAsync(syncResult.UpdatedRoute);
                                }

                                if (syncResult.Success == true && DoesRouteHaveChangedVisits(syncResult.UpdatedRoute))
                                {
                                    if (Backend.IsBusy)
                                    {
                                        continue;
                                    }

                                    syncResult = await SendChangedVisitsAndTasksAsync(syncResult.UpdatedRoute);
                                }

                                if (syncResult.Success == true && DoesRouteHaveNOTSyncronizedLoadingRequests(syncResult.UpdatedRoute))
                                {
                                    if (Backend.IsBusy)
                                    {
                                        continue;
                                    }

                                    // The result is not assigned to syncResult, so later steps
                                    // keep the route clone from the previous step and run whether
                                    // or not loading requests went through.
                                    await SyncLoadingRequestsAsync(syncResult.UpdatedRoute);
                                }

                                if (syncResult.Success == true && DoesRouteHaveNotSynchronizedCustomers(syncResult.UpdatedRoute))
                                {
                                    if (Backend.IsBusy)
                                    {
                                        continue;
                                    }

                                    syncResult = await SendNotSynchronizedProvisionalCustomersAsync(syncResult.UpdatedRoute);
                                }

                                if (syncResult.Success == true && DoesRouteHaveNotSynchronizedOrderRowAcknowledgements(syncResult.UpdatedRoute))
                                {
                                    if (Backend.IsBusy)
                                    {
                                        continue;
                                    }

                                    syncResult = await SendOrderRowAcknowledgementsAsync(syncResult.UpdatedRoute);
                                }

                                if (syncResult.Success == true && NeedToSynchronizeWorkingTimes(syncResult.UpdatedRoute))
                                {
                                    if (Backend.IsBusy)
                                    {
                                        continue;
                                    }

                                    syncResult = await SynchronizeWorkingTimes(syncResult.UpdatedRoute);
                                }

                                if (syncResult.Success == true && NeedToSendReceiptRecipients(syncResult.UpdatedRoute))
                                {

                                    if (Backend.IsBusy)
                                    {
                                        continue;
                                    }

                                    syncResult = await SendReceiptRecipients(syncResult.UpdatedRoute);
                                }

                                if (syncResult.Success == true && DoesRouteHaveNotSynchronizedDrops(syncResult.UpdatedRoute))
                                {
                                    if (Backend.IsBusy)
                                    {
                                        continue;
                                    }

                                    syncResult = await SendDrops(syncResult.UpdatedRoute);
                                }

                                // A route end is only sent once CheckUnsendRealizations finds
                                // nothing else pending, so the backend sees every earlier change
                                // before the route is closed; otherwise the end waits for a later
                                // run.
                                if (syncResult.UpdatedRoute.NeedToSendRouteEnd == true && syncResult.Success == true)
                                {
                                    if (Backend.IsBusy)
                                    {
                                        continue;
                                    }
  
                                    if (!CheckUnsendRealizations(syncResult.UpdatedRoute))
                                    {
                                        syncResult = await SendRouteEndAsync(syncResult.UpdatedRoute);
                                    }
                                }

                                // Here the busy check sits in the condition instead of using
                                // continue, so when the backend is busy the cancel is skipped but
                                // the forget check below still runs.
                                if (syncResult.UpdatedRoute.NeedToSendRouteCancel == true && syncResult.Success == true && Backend.IsBusy == false)
                                {
                                    syncResult = await SendRouteCancel(r);
                                }

                                // Routes are only collected here; the forget requests go out as
                                // one batch after all routes are processed.
                                if (syncResult.UpdatedRoute.NeedToRouteForget == true && syncResult.Success == true)
                                {
                                    routesToBeForgot.Add(syncResult.UpdatedRoute);
                                }
                            }
                        }
                    }
                }

                // Routes whose id is null are sent as 0 by the projection below.
                if (routesToBeForgot.Count > 0 && Backend.IsBusy == false)
                {
                    await SendForgetRoutesAsync(routesToBeForgot.Select(r => r.Id ?? 0).ToArray());
                }

                if (Backend.IsBusy == false)
                {
                    // Vehicle locations are not tied to a route, so they are sent once per run
                    // after the route loop.
                    await SendVehicleLocationsAsync();
                }

                // Cache refresh and driving rotation sync run on every connected run, even when
                // the backend was busy above.
                await DataSource.RefreshOutdatedCachesAsync();
                await DrivingRotationsManager.Instance.SyncState();
            }
            else
            {
                this.Log(Level.TRACE, string.Format("Task scheduler - SynchronizationWithBackend task: No network connection. Trying again after {0} seconds.",
                                           this.SchedulingIntervalInSeconds));
            }
            return;
        }
        #endregion


        #region [[ HasUnsyncedData ]]
        /// <summary>
        /// Reports pending work when a driving rotation is being joined or left, or when any route
        /// passes RouteHasUnsyncedData; it loads every route from the database on each call.
        /// </summary>
        public static bool HasUnsyncedData()
        {
            return  DrivingRotationsManager.Instance.State == DrivingRotationState.Joining 
                 || DrivingRotationsManager.Instance.State == DrivingRotationState.Leaving
                 || R2MSApp.Db.AllRoutesAsMemoryClones(false, string.Empty, true, R2MSApp.DeviceTokenFromDriverAPI())
                            .Any(RouteHasUnsyncedData);
        }
        #endregion

        #region [[ CheckUnsendRealizations ]]
        /// <summary>
        /// True when any send step other than loading requests, route end, cancel and forget still
        /// has work; ExecuteAsync uses it to hold back a route end, so unsynchronized loading
        /// requests alone do not delay the end.
        /// </summary>
        public static bool CheckUnsendRealizations(RealmRoute routeToForget)
        {
            var needSent = IsRouteUnsynced(routeToForget) == true
                        || routeToForget.NeedToSendRouteStarted == true
                        || NewOrderSendOperation.IsRouteNewOrderDataOutOfSynch(routeToForget) == true
                        || DoesRouteHaveNewVisits(routeToForget) == true
                        || DoesRouteHaveChangedVisits(routeToForget) == true
                        || DoesRouteHaveNotSynchronizedCustomers(routeToForget) == true
                        || NeedToSendReceiptRecipients(routeToForget) == true
                        || DoesRouteHaveNotSynchronizedDrops(routeToForget) == true
                        || DoesRouteHaveNotSynchronizedOrderRowAcknowledgements(routeToForget) == true
                        || NeedToSynchronizeWorkingTimes(routeToForget) == true;
            return  needSent;
        }
        #endregion
        #region [[ AfterExecution ]]
        public override void AfterExecution()
        {
            this.Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: task finished.");
            R2MSApp.MainActivity.UpdateSyncStatus();
        }
        #endregion

        #region [[ RouteHasUnsyncedData ]]
        private static bool RouteHasUnsyncedData(RealmRoute route)
        {
            // Uses the same filters as ExecuteAsync. Because User is read with ?., a null user
            // makes the vehicle comparison false, so only routes with no starting vehicle can then
            // count as unsynced.
            if (route.RouteCanBeDeleted == false || route.NeedToRouteForget == true)
            {
                if (route.StartedBy_Vehicle == null ||
                    string.Equals(route.StartedBy_Vehicle, R2MSApp.User?.VehicleIdentification, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Unlike CheckUnsendRealizations, this list also counts unsent loading
                    // requests, a pending route end and a pending forget, so a route stays
                    // unsynced until it has been forgotten.
                    if (IsRouteUnsynced(route)
                        || route.NeedToSendRouteStarted
                        || NewOrderSendOperation.IsRouteNewOrderDataOutOfSynch(route)
                        || DoesRouteHaveNewVisits(route)
                        || DoesRouteHaveChangedVisits(route)
                        || DoesRouteHaveNotSynchronizedCustomers(route)
                        || DoesRouteHaveNotSynchronizedDrops(route)
                        || DoesRouteHaveNotSynchronizedOrderRowAcknowledgements(route)
                        || DoesRouteHaveUnsentLoadingRequests(route)
                        || NeedToSendReceiptRecipients(route)
                        || NeedToSynchronizeWorkingTimes(route)
                        || route.NeedToSendRouteEnd
                        || route.NeedToRouteForget)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region [[ SynchronizeWorkingTimes ]]
        /// <summary>
        /// Only working times tied to this route are sent, one by one; Success is overwritten by
        /// each send, so it reports the outcome of the last one, and with no matching times it
        /// stays false from construction.
        /// </summary>
        private static async Task<SyncResult> SynchronizeWorkingTimes(RealmRoute r)
        {
            SyncResult syncResult = new SyncResult(r, false);
            try
            {
                var unsynchonized = R2MSApp.Db.GetUnsyncedWorkingTimesAsMemoryClones(R2MSApp.User.UserIdentification).Where(wt => wt.RouteId == r.Id);
                foreach (var workingTime in unsynchonized)
                {
                    syncResult.Success = await Backend.TrySendWorkingTimeAsync(workingTime);
                }
            }
            catch (Exception ex)
            {
                Utils.Log(Level.ERROR, $"Failed to sync working time: {ex}");
                syncResult.Success = false;
            }
            return syncResult;
        }

        /// <summary>
        /// Sends every unsynced working time of the current user regardless of route and only logs
        /// failures, without returning a result.
        /// </summary>
        private async Task SynchronizeWorkingTimes()
        {
            try
            {
                var unsyncedTimes = R2MSApp.Db.GetUnsyncedWorkingTimesAsMemoryClones(R2MSApp.User.UserIdentification);
                foreach (var workingTime in unsyncedTimes)
                {
                    await Backend.SendWorkingTimeAsync(workingTime);
                }
            }
            catch (Exception ex)
            {
                Log(Level.ERROR, $"Failed to sync working time: {ex}");
            }
        }
        #endregion
        #region [[ SendRouteStartAsync ]]
        /// <summary>
        /// The started flag is cleared only after the backend call returns without throwing, so a
        /// failed send leaves it set and the step repeats on the next run.
        /// </summary>
        private async Task<SyncResult> SendRouteStartAsync(RealmRoute r)
        {
            this.Log(Level.TRACE, string.Format("Task scheduler - SynchronizationWithBackend task: Sending route status 'route started' to the backend. Route: {0} - {1}", r.Id, r.RouteIdentity));
            var dbManager = R2MSApp.Db;
            SyncResult syncResult = new SyncResult(r, false);
            try
            {
                await Backend.SendRouteStatusAsync(r, true);

                dbManager.SetNeedToSendRouteStarted(r.Id.Value, false);

                syncResult.Success = true;
                // The fresh clone has NeedToSendRouteStarted false, which the chain's later checks
                // and CheckUnsendRealizations rely on.
                syncResult.UpdatedRoute = dbManager.GetRouteAsMemoryClone(r.Id.Value);
            }
            catch (Exception e)
            {
                // BackendDictionaryException messages are logged without the stack trace; other
                // exceptions include it.
                if (e is BackendDictionaryException)
                {
                    this.Log(Level.ERROR, "Task scheduler - SynchronizationWithBackend task: Sending route status 'route started' to the backend thrown BackendDictionaryException. " + e.Message);
                }
                else
                {
                    this.Log(Level.ERROR, "Task scheduler - SynchronizationWithBackend task: Sending route status 'route started' to the backend thrown an exception. " + e.Message + " " + e.StackTrace);
                }

                syncResult.Success = false;
            }

            return syncResult;
        }
        #endregion
        #region [[ SendForgetRoutesAsync ]]
        private async Task<bool> SendForgetRoutesAsync(long[] routeIds)
        {
            Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: Sending the forget route request to the backend. Routes: " + string.Join(",", routeIds));

            // An empty batch returns false without calling the backend.
            if (routeIds == null || routeIds.Length == 0)
            {
                return false;
            }

            var dbManager = R2MSApp.Db;

            var returnValue = false;
            try
            {
                await Backend.SendForgetRoutesAsync(routeIds);

                // After a successful batch, each route is marked as no longer needing a forget and
                // as deletable, so the filter at the top of ExecuteAsync skips it from then on.
                foreach (var routeId in routeIds)
                {
                    dbManager.SetNeedToRouteForget(routeId, false);
                    dbManager.SetRouteCanBeDeleted(routeId, true);
                }

                returnValue = true;
            }
            catch (Exception e)
            {
                Log(Level.ERROR, "Task scheduler - SynchronizationWithBackend task: Sending the forget route request to the backend thrown an exception. " + e.Message + " " + e.StackTrace);
                returnValue = false;
            }

            return returnValue;
        }
        #endregion
        #region [[ SendRouteEndAsync ]]
        private async Task<SyncResult> SendRouteEndAsync(RealmRoute r)
        {
            this.Log(Level.TRACE, string.Format("Task scheduler - SynchronizationWithBackend task: Sending route status 'route finished' to the backend. Route: {0} - {1}", r.Id, r.RouteIdentity));
            var dbManager = R2MSApp.Db;
            SyncResult syncResult = new SyncResult(r, false);
            try
            {
                // The false argument selects the route finished status, as opposed to true in
                // SendRouteStartAsync.
                await Backend.SendRouteStatusAsync(r, false);
                dbManager.SetNeedToSendRouteEnd(r.Id.Value, false);
                syncResult.UpdatedRoute = dbManager.GetRouteAsMemoryClone(r.Id.Value);
                syncResult.Success = true;
            }
            catch (Exception e)
            {
                if (e is BackendDictionaryException)
                {                   
                    this.Log(Level.ERROR, "Task scheduler - SynchronizationWithBackend task: Sending route status 'route finished' to the backend thrown BackendDictionaryException. " + e.Message);
                }
                else
                {
                    this.Log(Level.ERROR, "Task scheduler - SynchronizationWithBackend task: Sending route status 'route finished' to the backend thrown an exception. " + e.Message + " " + e.StackTrace);
                }

                syncResult.Success = false;
            }
            return syncResult;
        }
        #endregion

        #region [[ IsRouteUnsynced ]]
        public static bool IsRouteUnsynced(RealmRoute route)
        {
            // A negative id means the route has no permanent backend id yet; for example -5 gives
            // true and 12 gives false, and a null id compares as false.
            return route.Id < 0;
        }
        #endregion

        #region [[ DoesRouteHaveChangedVisits ]]
        private static bool DoesRouteHaveChangedVisits(RealmRoute route)
        {
            var returnValue = Utils.IsNeedForSynchronization(route);
            if (!returnValue)
            {
                Utils.Log(Level.TRACE, string.Format("Task scheduler - SynchronizationWithBackend task: Not need for synchronizing modified visits. Route: {0} - {1}", route.Id, route.RouteIdentity));
            }
            return returnValue;
        }
        #endregion


        #region [[ IsRouteNewOrderDataOutOfSynch ]]
        /// <summary>
        /// True only when some task has a temporary negative id while every visit already has a
        /// non-negative one. For example, visits 10 and 11 with tasks -3 and 20 give true, while
        /// any visit -1 makes it false.
        /// </summary>
        public static bool IsRouteNewOrderDataOutOfSynch(RealmRoute route)
        {
            var returnValue = false;

            var taskIds = route.Visits.SelectMany(v => v.Tasks).Select(t => t.Id);
            var visitIds = route.Visits.Select(v => v.Id);

            if (taskIds.Any(id => id < 0))
            {
                if (!visitIds.Any(id => id < 0))
                {
                    returnValue = true;
                }
            }

            if (!returnValue)
            {
                Utils.Log(Level.TRACE, $"Task scheduler - IsRouteNewOrderDataOutOfSynch SynchronizationWithBackend task: Not need for synchronization. Route: {route.Id} - {route.RouteIdentity}");
                return returnValue;
            }

            return returnValue;
        }
        #endregion
        #region [[ DoesRouteHaveNewVisits ]]
        private static bool DoesRouteHaveNewVisits(RealmRoute route)
        {
            // Counts tasks with negative ids unless they have been replaced or were given up after
            // a sync error, so a task flagged SyncCancelledBecauseOfError no longer triggers the
            // send.
            bool returnValue = route.Visits.SelectMany((v) => v.Tasks).Any((t) => t.Id < 0 && t.ReplacedWith == null && !t.SyncCancelledBecauseOfError);

            if (!returnValue)
            {
                Utils.Log(Level.TRACE, string.Format("Task scheduler - SynchronizationWithBackend task: Not need for synchronizing new visits. Route: {0} - {1}", route.Id, route.RouteIdentity));
                return false;
            }

            return returnValue;
        }
        #endregion

        #region [[ DoesRouteHaveNOTSyncronizedLoadingRequests ]]
        private static bool DoesRouteHaveNOTSyncronizedLoadingRequests(RealmRoute route)
        {
            // Only visits with non-negative ids are looked at, so loading requests under visits
            // not yet sent wait for their permanent ids. Requests in state REQUEST or STARTED
            // count even when synchronized, so they keep being updated while in progress.
            bool returnValue =
                route.Visits.
                Where(v => v.Id >= 0).
                SelectMany((r) => r.Tasks).
                Any((t) =>
                      t.LoadingRequest != null && (
                      t.LoadingRequest.SynchronizedWithBackend == false
                      || t.LoadingRequest.State == "REQUEST"
                      || t.LoadingRequest.State == "STARTED"
                      ));

            return returnValue;
        }
        #endregion

        #region [[ DoesRouteHaveUnsentLoadingRequests ]]
        private static bool DoesRouteHaveUnsentLoadingRequests(RealmRoute route)
        {
            // Narrower than the check above: only requests not yet synchronized count, so an
            // in-progress but synchronized request does not make the route unsynced.
            bool returnValue =
                route.Visits.
                Where(v => v.Id >= 0).
                SelectMany((r) => r.Tasks).
                Any((t) => t.LoadingRequest != null && t.LoadingRequest.SynchronizedWithBackend == false);

            return returnValue;
        }
        #endregion

        #region [[ SendNewRouteAsync(); ]]
        /// <summary>
        /// Posts the new order visits, stores the returned temporary-to-permanent id map and caches
        /// it in IDUpdateMngr; unlike the open order variant it does not mark visits, tasks or
        /// customers as synchronized.
        /// </summary>
        public static async Task<SyncResult> SendNotSyncNewOrderAsync(RealmRoute route)
        {
            SyncResult syncResult = new SyncResult(route, false);
            try
            {
                Utils.Log(Level.TRACE, "Task scheduler - SendNotSyncNewOrderAsync.");

                var dbManager = R2MSApp.Db;

                Backend.EndpointRouteVisitsForNewOrderResult idmaps = await Backend.PostVisitsNewOrderAsync(route.Id, route);

                // If storing the ids fails, it returns with the original route and Success false,
                // and the ids are not cached.
                syncResult.Success = dbManager.StorePermanentIdsNewOrder(idmaps.ResponseIdMap, route.Id.Value);
                if (!syncResult.Success)
                {
                    Utils.Log(Level.FATAL, "Storing permanent ids to the database failed.");
                    return syncResult;
                }

                IDUpdateMngr idmngr = IDUpdateMngr.GetIDUpdateMngr();
                idmngr.CacheNewIds(idmaps.ResponseIdMap);

                syncResult.UpdatedRoute = dbManager.GetRouteAsMemoryClone(route.Id.Value);
            }
            catch (Exception e)
            {
                Utils.Log(Level.ERROR, "Task scheduler - NewOrder fails. " + e.Message + " " + e.StackTrace);
                syncResult.Success = false;
            }

            return syncResult;
        }

        private async Task<SyncResult> SendNewRouteAsync(RealmRoute route)
        {
            SyncResult syncResult = new SyncResult(route, false);

            try
            {
                this.Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: Sending not synchronized new route to the backend.");

                // The backend returns the route with its permanent id, which replaces the
                // temporary one for the rest of the chain.
                syncResult.UpdatedRoute = await Backend.SendNewRouteAsync(route);
                syncResult.Success = true;

                // The event carries both the old temporary id and the new id so listeners can
                // switch to the permanent route.
                EventDispatcher.FireEvent(null, new RouteUpdatedEventInfo() {
                    OldRouteId = route.Id,
                    RouteId = syncResult.UpdatedRoute.Id
                });
            }
            catch (Exception ex)
            {
                this.Log(Level.ERROR, "Task scheduler - SynchronizationWithBackend task: the synchronization of new route thrown an exception. " + ex.Message + " " + ex.StackTrace);
                syncResult.Success = false;
            }

            return syncResult;
        }
        #endregion

        #region [[ SendNewTasksTaskPairsOrderRowsAndVisitsAsync ]]     
        public static async Task<SyncResult> SendNewTasksTaskPairsOrderRowsAndVisitsAsync(RealmRoute route)
        {
            var syncResult = new SyncResult(route, false);

            try
            {
                var dbManager = R2MSApp.Db;

                Backend.EndpointRouteVisitsForOpenOrderResult idmaps = await Backend.PostNewRouteVisitsAsync(route.Id.Value, route, true);

                // Permanent ids must be stored before the synchronized flags below are set; on
                // failure the method returns early and every flag stays unsynchronized for a
                // retry.
                syncResult.Success = dbManager.StorePermanentIdsOpenOrder(idmaps.ResponseIdMap, route.Id.Value);

                if(!syncResult.Success)
                {
                    Utils.Log(Level.FATAL, "Storing permanent ids to the database failed.");
                    return syncResult;
                }

                IDUpdateMngr idmngr = IDUpdateMngr.GetIDUpdateMngr();
                // The id map is converted to EndPointIdMap entries before caching, so IDUpdateMngr
                // receives the same shape as in the new order path.
                idmngr.CacheNewIds(idmaps.ResponseIdMap.Select(m => new EndPointIdMap { TemporaryId = m.TemporaryId, PermanentId = m.PermanentId }).ToList());

                // All visits, tasks, order row loading requests and customers of the route are
                // marked synchronized, since this one post carried them.
                dbManager.SetAllVisitsAndTasksSynchronizedWithBackend(route.Id.Value);
                dbManager.SetAllOrderRowLoadingRequestsSynchronizedWithBackend(route.Id.Value);
                dbManager.SetAllCustomersSynchronizedWithBackend(route.Id.Value);

                syncResult.UpdatedRoute = dbManager.GetRouteAsMemoryClone(route.Id.Value);

            }
            catch(Exception e)
            {
                Utils.Log(Level.ERROR, "Task scheduler - NewTasksTaskPairsOrderRowsAndVisitsSync fails. " + e.Message + " " + e.StackTrace);
                syncResult.Success = false;
            }

           return syncResult;
        }
        #endregion

        #region [[ SyncLoadingRequestsAsync ]]
        public static async Task<bool> SyncLoadingRequestsAsync(RealmRoute route)
        {
            var returnValue = false;
            try
            {
                Utils.Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: Sending not synchronized loading requests to the backend.");

                var loadingRequests =
                     route.Visits.
                     Where(v => v.Id >= 0).
                     SelectMany((r) => r.Tasks).
                     Where((t) => t.LoadingRequest != null).
                     Select(t=>t.LoadingRequest);

                foreach (var loadingRequest in loadingRequests)
                {
                    // Unsynchronized requests with no state or state CANCELED are posted as new;
                    // anything else that is not FINISHED or CANCELED is sent as an update. For
                    // example, synchronized and STARTED gives an update, while FINISHED gives
                    // nothing.
                    if (loadingRequest.SynchronizedWithBackend == false && (loadingRequest.State == null || loadingRequest.State == "CANCELED"))
                    {
                        await SendLoadingRequest(route, loadingRequest);
                    }
                    else if (loadingRequest.State != "FINISHED" && loadingRequest.State != "CANCELED")
                    {
                        await LoadingRequestUpdateManager.UpdateAsync(route, loadingRequest);
                    }
                }

                // SendLoadingRequest catches its own exceptions, so true here only means the loop
                // and any updates finished without throwing.
                returnValue = true;
            }
            catch (BackendDictionaryException e)
            {
                Backend.HandleBackendDictionaryException(route, e);
                Utils.AutoLog(e);
            }
            catch (Exception e)
            {
                Utils.Log(Level.ERROR, "Task scheduler - SynchronizationWithBackend task: the synchronization of loading requests thrown an exception. " + e.Message + " " + e.StackTrace);
                returnValue = false;
            }

            return returnValue;
        }

        private static async Task SendLoadingRequest(RealmRoute route, RealmLoadingRequest loadingRequest)
        {
            try
            {
                Utils.Log(Level.TRACE, $"Sending loading request  Route: {route.Id}, Guid: {loadingRequest.Guid}");
                var dbManager = R2MSApp.Db;
                var driverResponse = await Backend.PostRouteLoadingRequestAsync((long)route.Id, loadingRequest);
                // Only 201 or 200 replaces the local request with the server's version marked
                // synchronized; any other status changes nothing, so the request is posted again
                // on a later run.
                if (driverResponse.HttpError == HttpStatusCode.Created || driverResponse.HttpError == HttpStatusCode.OK)
                {
                    var loadingRequestFromServer = R2MSApp.AutoObjectMapper.Map<RealmLoadingRequest>(driverResponse.LoadingRequest);
                    dbManager.UpdateLoadingRequest(loadingRequest, loadingRequestFromServer, true);
                }
            }
            catch (BackendDictionaryException e)
            {
                if (!Backend.HandleBackendDictionaryException(route, e))
                {
                    // When the handler does not take the exception, a 4xx status such as 409 is
                    // treated as permanent: the request is cancelled locally, the user sees the
                    // message and the route is refreshed. A 5xx status such as 503 changes
                    // nothing, so it is retried.
                    if (e.StatusCode >= HttpStatusCode.BadRequest && e.StatusCode < HttpStatusCode.InternalServerError) // Permanent error
                    {
                        Utils.Log(Level.WARN, "Cancelling loading request because of a permanent error");
                        R2MSApp.Db.UpdateLoadingRequestState(loadingRequest, "CANCELED", true);
                        var text = Application.Context.GetString(Resource.String.updateloadingrequestfailed);
                        if (!string.IsNullOrEmpty(e.ProblemDetail)) text += "\n" + e.ProblemDetail;
                        MessageDialog.ShowOnUiThread(text);
                        EventDispatcher.FireEvent(null, new RouteUpdatedEventInfo { RouteId = route.Id});
                    }
                }
                Utils.AutoLog(e);
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }
        }
        #endregion
        #region [[ SendChangedVisitsAndTasksAsync ]]
        private async Task<SyncResult> SendChangedVisitsAndTasksAsync(RealmRoute route)
        {
            SyncResult syncResult = new SyncResult(route, false);
            var dbManager = R2MSApp.Db;
            try
            {
                this.Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: Sending not synchronized data to the backend.");

                await Backend.PostRouteVisitsForExistingVisitsAsync(route.Id, route, true);

                // The flags are set only after the post succeeds, and a failed database write is
                // reported as a failed step.
                syncResult.Success = dbManager.SetAllVisitsAndTasksSynchronizedWithBackend(route.Id);
                if (!syncResult.Success)
                {
                    this.Log(Level.FATAL, "Setting visits and tasks to synchronized to the database failed.");
                    return syncResult;
                }

                syncResult.UpdatedRoute = dbManager.GetRouteAsMemoryClone(route.Id.Value);
            }

            catch (BackendDictionaryException e)
            {
                Backend.HandleBackendDictionaryException(route, e);
                Utils.AutoLog(e);
            }

            catch (Exception e)
            {
                this.Log(Level.ERROR, "Task scheduler - SynchronizationWithBackend task: the synchronization thrown an exception. " + e.Message + " " + e.StackTrace);
                syncResult.Success = false;
            }

            return syncResult;
        }
        #endregion
        #region [[ SendNotSynchronizedProvisionalCustomersAsync ]]
        private async Task<SyncResult> SendNotSynchronizedProvisionalCustomersAsync(RealmRoute r)
        {
            SyncResult syncResult = new SyncResult(r, false);

            try
            {
                this.Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: Sending not synchronized ProvisionalCustomers to the backend.");

                var dbManager = R2MSApp.Db;

                // One post covers the whole route; afterwards only the orders flagged on this
                // clone are cleared, so orders flagged after the clone was taken stay pending.
                await Backend.PostRouteVisitForProvisionalCustomerAsync(r);

                foreach (var tmp in r.Orders.Where(o => o.NeedToSendProvisionalCustomer))
                {
                    dbManager.SetNeedToSendProvisionalCustomer((long)tmp.Id, false);
                }
                    
                syncResult.UpdatedRoute = dbManager.GetRouteAsMemoryClone(r.Id.Value);
                syncResult.Success = true;
            }
            catch (Exception ex)
            {
                this.Log(Level.ERROR, "Task scheduler - SynchronizationWithBackend task: the synchronization thrown an exception. " + ex.Message + " " + ex.StackTrace);
                syncResult.Success = false;
            }

            return syncResult;
        }
        #endregion
        #region [[ SendOrderRowAcknowledgementsAsync ]]
        private async Task<SyncResult> SendOrderRowAcknowledgementsAsync(RealmRoute r)
        {
            SyncResult syncResult = new SyncResult(r, false);

            try
            {
                this.Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: Sending not synchronized OrderRow.Acknowledgements to the backend.");

                var dbManager = R2MSApp.Db;

                await Backend.PostRouteVisitForOrderRowAcknowledgementsAsync(r);

                // The acknowledgements come from the clone taken before the post, so only those
                // are marked synced; any added to the database since then remain pending.
                var acknowledgements = r.Orders.SelectMany(o => o.OrderRows).SelectMany(or => or.Acknowledgements).Where(a => a.SynchronizedWithBackend == false);
               
                foreach (var ack in acknowledgements)
                {
                    dbManager.SetCustomerAcknowledgementSynced(ack, true);
                }
                    

                syncResult.UpdatedRoute = dbManager.GetRouteAsMemoryClone(r.Id.Value);
                syncResult.Success = true;
            }
            catch (BackendDictionaryException e)
            {
                Backend.HandleBackendDictionaryException(r, e);
                Utils.AutoLog(e);
            }
            catch (Exception ex)
            {
                this.Log(Level.ERROR, "Task scheduler - SynchronizationWithBackend task: the synchronization thrown an exception. " + ex.Message + " " + ex.StackTrace);
                syncResult.Success = false;
            }

            return syncResult;
        }
        #endregion
        #region [[ NeedToSynchronizeWorkingTimes ]]
        private static bool NeedToSynchronizeWorkingTimes(RealmRoute r)
        {
            var dbManager = R2MSApp.Db;
            var unsynched = dbManager.GetUnsyncedWorkingTimesAsMemoryClones(R2MSApp.User.UserIdentification);
            // Reads all of the user's unsynced working times from the database on each call and
            // keeps those whose RouteId matches this route.
            return unsynched.Where(wt => wt.RouteId == r.Id).ToList().Count > 0;
        }
        #endregion
        #region [[ DoesRouteHaveNotSynchronizedCustomers ]]
        private static bool DoesRouteHaveNotSynchronizedCustomers(RealmRoute r)
        {
            // An order still flagged NeedToSendProvisionalCustomer means its provisional customer
            // has not been posted.
            return r.Orders.Any(o => o.NeedToSendProvisionalCustomer);
        }
        #endregion
        #region [[ NeedToSendReceiptRecipients ]]
        private static bool NeedToSendReceiptRecipients(RealmRoute route)
        {
            // Pending when any recipient of any order is flagged NotSynchronizedWithBackend.
            return route.Orders.Any(o => o.ReceiptRecipients.Any(r => r.NotSynchronizedWithBackend));            
        }
        #endregion
        #region [[ DoesRouteHaveNotSynchronizedOrderRowAcknowledgements ]]
        private static bool DoesRouteHaveNotSynchronizedOrderRowAcknowledgements(RealmRoute r)
        {
            return r.Orders.SelectMany(o => o.OrderRows).SelectMany(or => or.Acknowledgements).Any(a => a.SynchronizedWithBackend == false);
        }
        #endregion

        #region [[ SendReceiptRecipients ]]
        private async Task<SyncResult> SendReceiptRecipients(RealmRoute route)
        {
            SyncResult syncResult = new SyncResult(route, false);

            try
            {
                this.Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: Sending not synchronized ReceiptRecipients to the backend.");

                var dbManager = R2MSApp.Db;
                var unsynchedOrders = route.Orders.Where(o => o.ReceiptRecipients.Any(r => r.NotSynchronizedWithBackend));

                // Each order is posted and then cleared before the next one, so a failure partway
                // leaves earlier orders synchronized and later ones pending for the next run.
                foreach (var order in unsynchedOrders)
                {
                    await Backend.PostReceiptRecipients((long)route.Id, order.Id.Value, order.ReceiptRecipients.Where(r=>r.NotSynchronizedWithBackend));
                    dbManager.SetReceiptRecipientsNotSyncedWithBackend((long)route.Id, order.Id.Value, false);
                }

                syncResult.UpdatedRoute = dbManager.GetRouteAsMemoryClone(route.Id.Value);
                syncResult.Success = true;
            }
            catch (Exception ex)
            {
                this.Log(Level.ERROR, "Task scheduler - SynchronizationWithBackend task: the synchronization thrown an exception. " + ex.Message + " " + ex.StackTrace);
                syncResult.Success = false;
            }

            return syncResult;
        }
        #endregion
        #region [[ DoesRouteHaveNotSynchronizedDrops ]]
        private static bool DoesRouteHaveNotSynchronizedDrops(RealmRoute r)
        {
            // Any drop on the route counts as pending, so whether this step runs again depends
            // only on the drops in the refreshed clone.
            return r.Drops.Any();
        }
        #endregion
        #region [[ SendDrops ]]
        private async Task<SyncResult> SendDrops(RealmRoute r)
        {
            SyncResult syncResult = new SyncResult(r, false);

            try
            {
                this.Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: Sending not synchronized Drops to the backend.");

                var dbManager = R2MSApp.Db;

                // Drops are sent in order, and the first exception ends the loop for the rest.
                foreach (RealmDrop drop in r.Drops)
                {
                    await R2MSApp.SendDrop(r.Id, drop);
                }

                syncResult.UpdatedRoute = dbManager.GetRouteAsMemoryClone(r.Id.Value);
                syncResult.Success = true;
            }
            catch (BackendDictionaryException e)
            {
                Backend.HandleBackendDictionaryException(r, e);
                Utils.AutoLog(e);
                syncResult.Success = false;
            }
            catch (Exception e)
            {
                this.Log(Level.ERROR, $"Task scheduler - SynchronizationWithBackend task: the synchronization thrown an exception. {e}");
                syncResult.Success = false;
            }

            return syncResult;
        }
        #endregion       

        #region [[ SendRouteCancel ]]
        private async Task<SyncResult> SendRouteCancel(RealmRoute r)
        {
            SyncResult syncResult = new SyncResult(r, false);

            try
            {
                this.Log(Level.TRACE, $"Task scheduler - SynchronizationWithBackend task: Sending route cancel for route {r.Id}.");

                var dbManager = R2MSApp.Db;

                await Backend.SendRouteCancelAsync(r.Id.Value);

                // The route is marked cancelled and deletable in one call; the clone read next
                // reflects this.
                dbManager.SetRouteCanceledAndCanBeDeleted(r.Id.Value);

                syncResult.UpdatedRoute = dbManager.GetRouteAsMemoryClone(r.Id.Value);
                syncResult.Success = true;
            }
            catch (BackendDictionaryException e)
            {
                Backend.HandleBackendDictionaryException(r, e);
                Utils.AutoLog(e);
            }

            catch (Exception e)
            {
                this.Log(Level.ERROR, $"Task scheduler - SynchronizationWithBackend task: the synchronization thrown an exception. {e}");
                syncResult.Success = false;
            }

            return syncResult;
        }
        #endregion
        #region [[ SendVehicleLocationsAsync ]]
        private async Task<bool> SendVehicleLocationsAsync()
        {
            var returnValue = true;

            try
            {
                this.Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: Sending not synchronized VehicleLocations to the backend.");

                var dbManager = R2MSApp.Db;

                var locationsList = dbManager.GetVehicleLoactionsAsMemoryClones();
                if (locationsList != null && locationsList.Any())
                {
                    // Locations are grouped by vehicle because each post is made for one vehicle
                    // identifier.
                    var locsByVehicle = locationsList.GroupBy(l => l.VehicleIdent);
                    foreach (var locs in locsByVehicle)
                    {
                        // Each vehicle gets its own try, so a backend error for one vehicle does
                        // not stop the others; an exception of any other type reaches the outer
                        // catch and ends the rest of the loop.
                        try
                        {
                            var statusCode = await Backend.PostVehicleLocationsAsync(locs.Key, locs);
                            // Stored locations are removed only after a 200 or 204 response; any
                            // other status keeps them for a retry.
                            if (statusCode == HttpStatusCode.OK || statusCode == HttpStatusCode.NoContent)
                            {
                                dbManager.RemoveVehicleLocations(locs);
                            }
                            else
                            {
                                Utils.Log(Level.ERROR, $"VehicleLocation synchronization failed with statusCode: {statusCode}");
                            }
                        }
                        catch (BackendDictionaryException bcException)
                        {
                            // For this specific problem type the vehicle's stored locations are
                            // discarded instead of being kept for a retry, while other backend
                            // errors only log and keep them.
                            if (bcException.ProblemType == "tag:zaldazo.fi,2019:r2ms/problem/vehicle-not-authorized")
                            {
                                Utils.Log(Level.TRACE, $"Vehicle {locs.Key} is not authorized any more. Removing recorded locations."); // No need to send anymore
                                dbManager.RemoveVehicleLocations(locs);
                            }
                            else
                            {
                                Utils.AutoLog(bcException);
                            }
                        }
                    }
                }
                else
                {
                    Log(Level.TRACE, "Task scheduler - SynchronizationWithBackend task: No locations to sync.");
                }
            }
            catch (Exception e)
            {
                this.Log(Level.ERROR, "Task scheduler - SynchronizationWithBackend task: synchronization of VehicleLocations thrown an exception. " + e);
                // A false return marks only an unexpected failure outside the per-vehicle
                // handling; ExecuteAsync does not use the value.
                returnValue = false;
            }
            return returnValue;
        }
        #endregion
    }
}
