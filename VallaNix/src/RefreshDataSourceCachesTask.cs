/*
 * Scheduled job that, while the main activity reports the network as on, asks DataSource to
 * refetch its outdated caches, and otherwise only logs that it will try again after its scheduling
 * interval. The before and after hooks just write trace lines around that check.
 */
using System.Threading.Tasks;
using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Refetches the reference lists (places, units, cargos...) whose cache is older than its
    /// refresh interval. Runs only while the network is on.
    /// </summary>
    public class RefreshDataSourceCachesTask : ITask
    {
        public RefreshDataSourceCachesTask(TaskScheduler scheduler, int schedulingIntervalInSeconds)
        {
            this.SchedulingIntervalInSeconds = schedulingIntervalInSeconds;
            this.TaskScheduler = scheduler;
        }

        public override void BeforeExecution()
        {
            this.Log(Level.TRACE, "Task scheduler - RefreshDataSourceCaches task: task started.");
        }

        public override async Task ExecuteAsync()
        {
            // The network state is read again on each run; when it is off, nothing is fetched and
            // only the interval is logged.
            if (TaskScheduler.MainActivity.CurrentNetWorkState == NetWorkState.CONNECTION_ON)
            {
                await DataSource.RefreshOutdatedCachesAsync();
            }
            else
            {
                this.Log(Level.TRACE, string.Format("Task scheduler - RefreshDataSourceCaches task: No network connection. Trying again after {0} seconds.",
                                           this.SchedulingIntervalInSeconds));
            }
        }

        public override void AfterExecution()
        {
            this.Log(Level.TRACE, "Task scheduler - RefreshDataSourceCaches task: task finished.");
        }
    }
}
