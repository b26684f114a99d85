/*
 * Drives the app's DatabaseManager directly on the app's UI thread through InProcessApp.Run, and
 * each test keeps to route ids of its own. The database is shared by the whole collection, so each
 * test removes its route after its checks. Route builds a route as a poll brings it, and
 * AddOfflineStops adds a pickup and delivery made on the device under negative temporary ids. The
 * tests then check what a fresh clone reads back after writes, merges, id replacement and the
 * sync's flag changes. One test also posts to the backend replacement: it adds a session there,
 * puts that session's token in the app's preferences, and restores the old token at the end.
 */
using System.Linq;

namespace VallaNix.Tests
{
    /// <summary>
    /// The data layer the jobs rest on, through the app's own DatabaseManager: routes stored and
    /// read back, a polled route merged with the stored one, temporary ids replaced by the
    /// backend's permanent ones, and the need-to-send flags of the 30-second synchronisation.
    /// </summary>
    [Collection(nameof(InProcessApp))]
    public class DataLayerTests
    {
        /// <summary>A route as the poll brings it: one visit and one task for each (visit id, task id, subtype).</summary>
        static RealmRoute Route(long id, string name, params (long Visit, long Task, string Subtype)[] stops)
        {
            var route = new RealmRoute { Id = id, RouteIdentity = "R-" + id, RouteName = name };
            // Visits and tasks are added in the order given, and the tests compare the ids read
            // back in that order.
            foreach (var (visitId, taskId, subtype) in stops)
            {
                var visit = new RealmVisit { Id = visitId, PlaceName = "Place " + visitId };
                visit.Tasks.Add(new RealmTask { Id = taskId, Subtype = subtype, AmountsPlanned = new RealmAmounts { UnitId = 1, PlannedAmount = 24 } });
                route.Visits.Add(visit);
            }
            return route;
        }

        [Fact]
        public void StoredRouteIsReadAsTheCallersOwnCloneAndRemovedWithItsVisitsAndTasks()
        {
            InProcessApp.Run(() =>
            {
                var db = R2MSApp.Db;
                // A route id not stored before counts as inserted and not updated.
                Assert.True(db.WriteRouteToDatabase(Route(91001, "Stored", (92001, 94001, "PICKUP"), (92002, 94002, "DELIV")), out bool updated, out bool inserted));
                Assert.True(inserted && !updated);

                // The clone is detached from the database (IsManaged is false), so edits to it are
                // not stored unless they are written back.
                var clone = db.GetRouteAsMemoryClone(91001);
                Assert.False(clone.IsManaged);
                Assert.Equal(new long?[] { 94001, 94002 }, clone.Visits.SelectMany(v => v.Tasks).Select(t => t.Id));
                // Changing the clone leaves the stored route as it was.
                clone.Visits[0].PlaceName = "Changed";
                Assert.Equal("Place 92001", db.GetRouteAsMemoryClone(91001).Visits[0].PlaceName);

                // Removing the route also removes its visits and tasks, as the next three checks
                // show.
                Assert.True(db.RemoveRouteFromDatabase(91001));
                Assert.Null(db.GetRouteAsMemoryClone(91001));
                Assert.Null(db.GetVisit(92001));
                Assert.DoesNotContain(db.GetObjects<RealmTask>(), t => t.Id == 94001 || t.Id == 94002);
            });
        }

        /// <summary>Stores a new pickup and delivery made on the device (temporary ids) in the route's first order.</summary>
        static void AddOfflineStops(long routeId, long firstTemporaryId)
        {
            // With firstTemporaryId −91100, the ids are: departure visit −91100, pickup −91101,
            // destination visit −91102, delivery −91103, order row −91104.
            long pickup = firstTemporaryId - 1, delivery = firstTemporaryId - 3;
            var departure = new RealmVisit { Id = firstTemporaryId, PlaceName = "Offline A" };
            departure.Tasks.Add(new RealmTask { Id = pickup, Subtype = "PICKUP", OrderRowId = firstTemporaryId - 4 });
            var destination = new RealmVisit { Id = firstTemporaryId - 2, PlaceName = "Offline B" };
            destination.Tasks.Add(new RealmTask { Id = delivery, Subtype = "DELIV", OrderRowId = firstTemporaryId - 4 });
            // The route must already have an order, or First() throws; callers run this inside
            // InProcessApp.Run.
            Assert.True(R2MSApp.Db.StoreNewTasks(routeId, out _, departure, destination, null, null,
                new RealmTaskPair { PickupTaskId = pickup, DeliveryTaskId = delivery },
                new RealmOrderRow { Id = firstTemporaryId - 4, OrderId = R2MSApp.Db.GetRouteAsMemoryClone(routeId).Orders.First().Id }));
        }

        [Fact]
        public void PolledRouteIsMergedWithWhatTheDeviceRecorded()
        {
            InProcessApp.Run(() =>
            {
                var db = R2MSApp.Db;
                var first = Route(91101, "Polled", (92101, 94101, "PICKUP"), (92102, 94102, "DELIV"));
                first.Orders.Add(new RealmOrder { Id = 96101 });
                // The first poll of an unknown route is an insert.
                Assert.True(db.StoreRouteAndMergeWithExisting(first, out bool updated, out bool inserted) && inserted && !updated);

                // What the driver recorded before the next poll.
                db.SetRouteStarted(91101, "2025-05-12T07:05:00+03:00", 62.25, 25.91, "device-1", "KVX-512");
                // The flag is set apart from the start itself; the merge below is checked to keep
                // both.
                db.SetNeedToSendRouteStarted(91101, true);
                db.SetVisitArrived(92101, "2025-05-12T07:31:00+03:00", 62.25, 25.91);
                var visit = db.GetVisitAsMemoryClone(92101, 91101);
                visit.Tasks[0].WaybillNumber = "RK-9";
                visit.Tasks[0].NotSynchronizedWithBackend = true;
                // The edited clone is merged back, and its task carries the waybill and the
                // not-synchronized flag.
                Assert.True(db.StoreVisitAndMergeWithExisting(visit));
                AddOfflineStops(91101, -91100);

                // The next poll: the backend renamed the route, dropped visit 92102 and knows nothing of the above.
                var second = Route(91101, "Renamed", (92101, 94101, "PICKUP"));
                second.Orders.Add(new RealmOrder { Id = 96101 });
                // The same id again is an update, not an insert.
                Assert.True(db.StoreRouteAndMergeWithExisting(second, out updated, out inserted) && updated && !inserted);

                var merged = db.GetRouteAsMemoryClone(91101);
                // The backend's name replaces the stored one.
                Assert.Equal("Renamed", merged.RouteName);
                // The start recorded on the device and its need-to-send flag stay, since the poll
                // has no start.
                Assert.Equal("2025-05-12T07:05:00+03:00", merged.StartedDT);
                Assert.True(merged.NeedToSendRouteStarted);
                // Visit 92102 is gone because the poll no longer lists it. The device-made visits
                // −91100 and −91102 stay after the backend's visit.
                Assert.Equal(new long?[] { 92101, -91100, -91102 }, merged.Visits.Select(v => v.Id));
                Assert.Equal("2025-05-12T07:31:00+03:00", merged.Visits[0].ArrivedDT);
                Assert.True(merged.Visits[0].NotSynchronizedWithBackend);
                Assert.Equal("RK-9", merged.Visits[0].Tasks[0].WaybillNumber);
                Assert.True(merged.Visits[0].Tasks[0].NotSynchronizedWithBackend);
                // The poll's order has no rows, so the merged order holds only the device-made row
                // −91104.
                Assert.Equal(new long?[] { -91104 }, merged.Orders.Single().OrderRows.Select(r => r.Id));
                Assert.Null(db.GetVisit(92102));
                db.RemoveRouteFromDatabase(91101);
            });
        }

        [Fact]
        public void TemporaryIdsAreReplacedByTheBackendsIdsAfterTheSend()
        {
            InProcessApp.Run(() =>
            {
                var db = R2MSApp.Db;
                var stored = Route(91201, "Sent", (92201, 94201, "PICKUP"));
                stored.Orders.Add(new RealmOrder { Id = 96201 });
                db.WriteRouteToDatabase(stored, out _, out _);
                AddOfflineStops(91201, -91200);
                // The unsent temporary stops count as realizations still to send.
                Assert.True(SynchronizationWithBackendTask.CheckUnsendRealizations(db.GetRouteAsMemoryClone(91201)));

                // The backend's answer to the new visits: its id for each temporary one (the row -91204 too).
                var idMap = Enumerable.Range(0, 5).Select(i => new EndpointRouteVisitsForNewVisits.IdMapItemDto { TemporaryId = -91200 - i, PermanentId = 93200 + i }).ToList();
                // The map is applied to visits, tasks, task pairs and order rows, as the checks
                // below show.
                Assert.True(db.StorePermanentIdsOpenOrder(idMap, 91201));
                // This clears the not-synchronized flags that the new stops carried.
                db.SetAllVisitsAndTasksSynchronizedWithBackend(91201);

                var sent = db.GetRouteAsMemoryClone(91201);
                // The temporary visits −91200 and −91202 now read as 93200 and 93202.
                Assert.Equal(new long?[] { 92201, 93200, 93202 }, sent.Visits.Select(v => v.Id));
                Assert.Equal(new long?[] { 94201, 93201, 93203 }, sent.Visits.SelectMany(v => v.Tasks).Select(t => t.Id));
                // Both tasks pointed at row −91204, so both now point at 93204.
                Assert.Equal(new long?[] { 93204, 93204 }, sent.Visits.Skip(1).Select(v => v.Tasks.Single().OrderRowId));
                Assert.Equal((93201, 93203), (sent.TaskPairs.Single().PickupTaskId, sent.TaskPairs.Single().DeliveryTaskId));
                Assert.Equal(93204, sent.Orders.Single().OrderRows.Single().Id);
                // No visit remains under the old temporary id.
                Assert.Null(db.GetVisit(-91200));
                // With permanent ids and cleared flags, nothing is left waiting to be sent.
                Assert.False(SynchronizationWithBackendTask.CheckUnsendRealizations(sent));
                db.RemoveRouteFromDatabase(91201);
            });
        }

        [Fact]
        public void NewOrderOnStoredVisitsIsSentAndItsTaskPairTakesThePermanentIds()
        {
            // The driver's session and the route as the backend has them.
            lock (InProcessApp.Backend.Sync)
            {
                // The backend replacement accepts this token as the driver's session for vehicle
                // KVX-512.
                InProcessApp.Backend.Sessions["new-order-token"] = new BackendStub.Session { Token = "new-order-token", UserIdent = "sulo", VehicleIdent = "KVX-512" };
                // The backend holds the route with no visits or orders, so the whole new order is
                // unknown to it.
                InProcessApp.Backend.List("routes").Add(System.Text.Json.Nodes.JsonNode.Parse(
                    "{\"vehicleIdent\": \"KVX-512\", \"route\": {\"id\": 91401, \"visits\": []}, \"orders\": []}"));
            }
            // The preferences are read on the app's thread.
            var prefs = InProcessApp.Run(() => Android.App.Application.Context.GetSharedPreferences("R2MS", Android.Content.FileCreationMode.Private));
            // The previous token is kept so that the finally block can put it back for later tests
            // in the collection.
            string token = prefs.GetString("bearerToken", null);
            prefs.Edit().PutString("bearerToken", "new-order-token").Commit();
            try
            {
                var db = R2MSApp.Db;
                var route = Route(91401, "New order", (92401, 94401, "PICKUP"), (92402, 94402, "DELIV"));
                foreach (var (visit, id, subtype) in new[] { (route.Visits[0], -91401L, "PICKUP"), (route.Visits[1], -91402L, "DELIV") })
                {
                    // Each stored visit gets a second task with a temporary id, and both tasks
                    // share the temporary order row −91403.
                    visit.Tasks.Add(new RealmTask { Id = id, Subtype = subtype, OrderRowId = -91403, AmountsOrdered = new RealmAmounts { UnitId = 1, PlannedAmount = 12 },
                        AmountsPlanned = new RealmAmounts { UnitId = 1, PlannedAmount = 12 }, DeliveryPlace = new RealmDeliveryPlace() });
                }
                // The pair ties the two temporary tasks, which are the ids the backend's answer
                // must replace.
                route.TaskPairs.Add(new RealmTaskPair { PickupTaskId = -91401, DeliveryTaskId = -91402 });
                var order = new RealmOrder { Id = -91404 };
                order.OrderRows.Add(new RealmOrderRow { Id = -91403, CargoId = 8001 });
                route.Orders.Add(order);
                InProcessApp.Run(() => db.WriteRouteToDatabase(route, out _, out _));
                // The temporary order, row and tasks make the route's new-order data out of sync.
                Assert.True(SynchronizationWithBackendTask.IsRouteNewOrderDataOutOfSynch(db.GetRouteAsMemoryClone(91401)));

                // The sync's send of the new order, and the backend's ids stored as it stores them.
                var answer = InProcessApp.Run(() => Backend.PostVisitsNewOrderAsync(91401, db.GetRouteAsMemoryClone(91401))).GetAwaiter().GetResult();
                // The answer's id map is stored as the sync stores it.
                Assert.True(InProcessApp.Run(() => db.StorePermanentIdsNewOrder(answer.ResponseIdMap, 91401)));

                var sent = db.GetRouteAsMemoryClone(91401);
                // The new task was added after the stored one, so the last task of each visit is
                // the new one.
                var tasks = sent.Visits.Select(v => v.Tasks.Last()).ToList();
                // A positive id shows that the temporary one was replaced.
                Assert.All(tasks, t => Assert.True(t.Id > 0));
                // The pair now holds the same permanent ids as the tasks it ties.
                Assert.Equal((tasks[0].Id, tasks[1].Id), (sent.TaskPairs.Single().PickupTaskId, sent.TaskPairs.Single().DeliveryTaskId));
                InProcessApp.Run(() => db.RemoveRouteFromDatabase(91401));
            }
            finally
            {
                // This runs even when an assertion fails, so the shared preferences keep their
                // token.
                prefs.Edit().PutString("bearerToken", token).Commit();
            }
        }

        [Fact]
        public void NeedToSendFlagsAreReadAndClearedAsTheSyncDoes()
        {
            InProcessApp.Run(() =>
            {
                var db = R2MSApp.Db;
                db.WriteRouteToDatabase(Route(91301, "Flags", (92301, 94301, "PICKUP")), out _, out _);
                // The helper reads a fresh clone on each call, so every check sees the stored
                // flags.
                bool Waiting() => SynchronizationWithBackendTask.CheckUnsendRealizations(db.GetRouteAsMemoryClone(91301));
                Assert.False(Waiting());

                db.SetNeedToSendRouteStarted(91301, true);
                Assert.True(Waiting());
                db.SetNeedToSendRouteStarted(91301, false);
                Assert.False(Waiting());

                // It returns true when the visit is found and marked.
                Assert.True(db.SetVisitNOTSynchronizedWithBackend(92301));
                Assert.True(Waiting());
                var visit = db.GetVisitAsMemoryClone(92301, 91301);
                visit.Tasks[0].NotSynchronizedWithBackend = true;
                db.StoreVisitAndMergeWithExisting(visit);
                // This clears the flags of the visit and of its tasks, as the check two lines down
                // shows.
                db.SetAllVisitsAndTasksSynchronizedWithBackend(91301);
                Assert.False(Waiting());
                Assert.False(db.GetRouteAsMemoryClone(91301).Visits[0].Tasks[0].NotSynchronizedWithBackend);

                // The route end waits for the rest but holds nothing back itself.
                db.SetNeedToSendRouteEnd(91301, true);
                // The route-end flag alone does not count as a realization waiting to be sent.
                Assert.False(Waiting());
                db.RemoveRouteFromDatabase(91301);

                // The loader's requests as the backend lists them are not sent back to it.
                var listed = new[] { new RealmLoadingRequest { PlaceId = 91399, State = "STARTED", LoaderIdent = "PK-1" } };
                // The requests listed by the backend are marked synchronized: the objects passed
                // in and the stored copies, as the next line checks.
                Assert.True(db.UpdateLoadingRequests(91399, listed));
                Assert.True(listed[0].SynchronizedWithBackend && db.GetLoadingRequestsAsMeMoryClones(91399).Single().SynchronizedWithBackend);
            });
        }
    }
}
