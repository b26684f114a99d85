using System;
using System.Linq;
using System.Threading.Tasks;
using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Removes from the local database the routes that were finished longer ago than the kept
    /// period (TaskSchedulerSetting_ClearDatabaseTask_RemoveFinishedRoutesOlderThanInDays). The
    /// route lists drop them through RoutesChangedHandler.
    /// </summary>
    public class ClearDatabaseTask : ITask
    {
        public ClearDatabaseTask(TaskScheduler scheduler, int schedulingIntervalInSeconds)
        {
            this.SchedulingIntervalInSeconds = schedulingIntervalInSeconds;
            this.TaskScheduler = scheduler;
        }

        public override void BeforeExecution()
        {
            this.Log(Level.TRACE, "Task scheduler - ClearDatabase task: task started.");
        }

        public override Task ExecuteAsync()
        {
            var finishedBefore = DateTime.Now.AddDays(-Constants.TaskSchedulerSetting_ClearDatabaseTask_RemoveFinishedRoutesOlderThanInDays);

            // Every stored route counts, also those started on another vehicle.
            var oldRoutes = R2MSApp.Db.AllRoutesAsMemoryClones(false, null, false)
                .Where(r => r.Finished != null && r.Finished < finishedBefore)
                .ToList();

            foreach (var route in oldRoutes)
            {
                if (R2MSApp.Db.RemoveRouteFromDatabase(route.Id))
                {
                    this.Log(Level.TRACE, "Task scheduler - ClearDatabase task: removed route {0} finished {1}.", route.Id, route.FinishedDT);
                }
            }
            return Task.CompletedTask;
        }

        public override void AfterExecution()
        {
            this.Log(Level.TRACE, "Task scheduler - ClearDatabase task: task finished.");
        }
    }
}
