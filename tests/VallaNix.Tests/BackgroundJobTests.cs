using System;
using System.Linq;
using System.Threading;
using Android.Locations;

namespace VallaNix.Tests
{
    /// <summary>
    /// Background jobs: the foreground location service and pausing its recording from its
    /// notification. The task scheduler's 30-second synchronisation is seen in VisitJobTests (the
    /// reclamation that the sync sends), the loader's request sync and the reference-data caches
    /// in LoaderJobTests (the place's open requests), the loading-request status polling in
    /// OpenOrderJobTests (the loader having finished).
    /// </summary>
    public class BackgroundJobTests
    {
        [Fact]
        public void B5_J47_LocationRecordingIsPausedAndResumedFromTheNotification()
        {
            using var app = new AppSession();
            var screens = app.Run(AppSession.DriverLogin.Concat(new[] { "notification Pause", "notification Continue" }).ToArray());

            // The service started with the main screen shows its notification, whose action pauses
            // and resumes the recording.
            Assert.Contains("notification: Location recording is paused [Continue]", screens[^2]);
            Assert.Contains("notification: Location recording is on [Pause]", screens[^1]);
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
