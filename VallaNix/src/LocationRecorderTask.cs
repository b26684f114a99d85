using System;
using System.Threading.Tasks;
using Android.Locations;
using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Records the vehicle's position as a RealmVehicleLocation, which the sync task sends. A fix
    /// less accurate than the accepted limit is skipped, and a vehicle that has moved less than the
    /// movement threshold is recorded again only after the longest interval. Nothing is recorded
    /// while location recording is paused from the location notification.
    /// </summary>
    public class LocationRecorderTask : ITask
    {
        private Location lastRecorded;
        private DateTime lastRecordedAt;

        public LocationRecorderTask(TaskScheduler scheduler, int schedulingIntervalInSeconds)
        {
            this.SchedulingIntervalInSeconds = schedulingIntervalInSeconds;
            this.TaskScheduler = scheduler;
        }

        public override void BeforeExecution()
        {
            this.Log(Level.TRACE, "Task scheduler - LocationRecorder task: task started.");
        }

        public override Task ExecuteAsync()
        {
            var location = R2MSApp.Instance.CurrentLocation;
            if (location == null || LocationService.Instance?.IsPaused == true)
            {
                return Task.CompletedTask;
            }

            if (location.HasAccuracy && location.Accuracy > Constants.TaskSchedulerSetting_LocationRecorderAcceptableAccuracyLimitInMeters)
            {
                return Task.CompletedTask;
            }

            if (lastRecorded != null
                && location.DistanceTo(lastRecorded) < Constants.TaskSchedulerSetting_LocationRecorderMovementTresholdInmeters
                && (DateTime.Now - lastRecordedAt).TotalSeconds < Constants.TaskSchedulerSetting_MaxLocationRecorderTaskIntervalInSeconds)
            {
                return Task.CompletedTask;
            }

            var vehicleLocation = new RealmVehicleLocation
            {
                VehicleIdent = R2MSApp.User.VehicleIdentification,
                Dto = Utils.GetDateNow(),
                Lat = location.Latitude,
                Lon = location.Longitude,
            };

            if (R2MSApp.Db.StoreObject(vehicleLocation))
            {
                lastRecorded = location;
                lastRecordedAt = DateTime.Now;
            }
            return Task.CompletedTask;
        }

        public override void AfterExecution()
        {
            this.Log(Level.TRACE, "Task scheduler - LocationRecorder task: task finished.");
        }
    }
}
