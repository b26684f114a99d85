using System.Threading.Tasks;
using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Loader mode: sends the loading requests changed on this device and fetches the loading
    /// place's current requests. Runs only while the network is on.
    /// </summary>
    public class LoadingRequestSyncTask : ITask
    {
        public LoadingRequestSyncTask(TaskScheduler scheduler, int schedulingIntervalInSeconds)
        {
            this.SchedulingIntervalInSeconds = schedulingIntervalInSeconds;
            this.TaskScheduler = scheduler;
        }

        public override void BeforeExecution()
        {
            this.Log(Level.TRACE, "Task scheduler - LoadingRequestSync task: task started.");
        }

        public override async Task ExecuteAsync()
        {
            if (TaskScheduler.MainActivity.CurrentNetWorkState == NetWorkState.CONNECTION_ON)
            {
                await LoadingRequestManager.Instance.SyncRequestsAsync();
            }
            else
            {
                this.Log(Level.TRACE, string.Format("Task scheduler - LoadingRequestSync task: No network connection. Trying again after {0} seconds.",
                                           this.SchedulingIntervalInSeconds));
            }
        }

        public override void AfterExecution()
        {
            this.Log(Level.TRACE, "Task scheduler - LoadingRequestSync task: task finished.");
        }
    }
}
