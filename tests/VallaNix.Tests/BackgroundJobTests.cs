using System;
using System.Linq;
using System.Threading;
using Android.Locations;

namespace VallaNix.Tests
{
    /// <summary>
    /// Background jobs: the task scheduler's 30-second synchronisation running on its own and the
    /// foreground location service. The loader's request sync and the reference-data caches are
    /// seen in LoaderJobTests.J39, the loading-request status polling in OpenOrderJobTests.J30.
    /// </summary>
    public class BackgroundJobTests
    {
        [Fact]
        public void B0_B1_B5_TheSchedulersSyncSendsWhatWaitsOnItsOwn()
        {
            using var app = new AppSession();
            // The amount typed at the visit is stored after the arrival was sent; only the 30-second run sends it.
            var screens = app.Run(AppSession.DriverWithRoutes.Concat(new[]
            {
                "tap change_state", "wait 1", "menu home", "menu navigation_activeRoutes", "tap visit_item_action",
                "type actualAmount 23", "type waybillNum WB-77", "wait 30",
            }).ToArray());

            Assert.Contains("notification: Location recording is on [Pause]", string.Concat(screens));
            lock (app.State.Sync)
            {
                var visit = app.State.List("routes").Select(e => e["route"]).Single(r => r["started"] != null)["visits"][0];
                Assert.NotNull(visit["arrived"]);
                Assert.Equal(23, (double)visit["tasks"][0]["amountsOrdered"]["amount"]);
            }
        }
    }

    /// <summary>The rules of the timed tasks that a host run does not reach in a short wait.</summary>
    [Collection(nameof(InProcessApp))]
    public class BackgroundTaskRuleTests
    {
        static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !InProcessApp.Run(condition); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(InProcessApp.Run(condition));
        }

        [Fact]
        public void ClearDatabaseTaskRemovesLongFinishedRoutesAndTheRouteCacheFollows()
        {
            InProcessApp.Run(() =>
            {
                RoutesChangedHandler.GetNotificationHandler();
                foreach (var (id, finished) in new[] { (91401L, DateTime.Now.AddDays(-100)), (91402L, DateTime.Now.AddDays(-1)), (91403L, (DateTime?)null) })
                {
                    R2MSApp.Db.WriteRouteToDatabase(new RealmRoute { Id = id, FinishedDT = Utils.DateTimeToString(finished) }, out _, out _);
                }
            });
            WaitUntil(() => R2MSApp.RouteStillExists(91401) && R2MSApp.RouteStillExists(91403));

            InProcessApp.Run(() => new ClearDatabaseTask(null, 7200).ExecuteBaseAsync()).Wait();

            Assert.Equal(new[] { false, true, true }, InProcessApp.Run(() => new[] { 91401L, 91402L, 91403L }.Select(id => R2MSApp.Db.GetRoute(id) != null).ToArray()));
            WaitUntil(() => !R2MSApp.RouteStillExists(91401));
            Assert.True(InProcessApp.Run(() => R2MSApp.RouteStillExists(91402) && R2MSApp.RouteStillExists(91403)));
            InProcessApp.Run(() => R2MSApp.Db.RemoveRouteFromDatabase(91402) && R2MSApp.Db.RemoveRouteFromDatabase(91403));
        }

        [Fact]
        public void LocationRecorderTaskRecordsAccurateFixesOnceTheVehicleMoves()
        {
            var task = new LocationRecorderTask(null, 60);
            int Recorded(double latitude, float accuracy) => InProcessApp.Run(() =>
            {
                R2MSApp.SetLocation(new Location("gps") { Latitude = latitude, Longitude = 25.9, Accuracy = accuracy });
                task.ExecuteBaseAsync().Wait();
                return R2MSApp.Db.GetVehicleLoactionsAsMemoryClones().Count(l => l.Lon == 25.9);
            });
            Assert.Equal(1, Recorded(62.25, 5));
            Assert.Equal(1, Recorded(62.25001, 5));
            Assert.Equal(1, Recorded(62.26, 50));
            Assert.Equal(2, Recorded(62.26, 5));
            InProcessApp.Run(() => R2MSApp.Db.RemoveVehicleLocations(R2MSApp.Db.GetVehicleLoactionsAsMemoryClones().Where(l => l.Lon == 25.9)));
        }
    }
}
