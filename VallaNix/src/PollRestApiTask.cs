using System.Threading.Tasks;
using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Polls the backend for the routes assigned to this driver and vehicle, and stores and
    /// acknowledges them (RoutesManager.PollRoutes). Runs only while the network is on.
    /// </summary>
    public class PollRestApiTask : ITask
    {
        public PollRestApiTask(TaskScheduler scheduler, int schedulingIntervalInSeconds)
        {
            this.SchedulingIntervalInSeconds = schedulingIntervalInSeconds;
            this.TaskScheduler = scheduler;
        }

        public override void BeforeExecution()
        {
            this.Log(Level.TRACE, "Task scheduler - PollRestApi task: task started.");
        }

        public override async Task ExecuteAsync()
        {
            if (TaskScheduler.MainActivity.CurrentNetWorkState == NetWorkState.CONNECTION_ON)
            {
                await TaskScheduler.RoutesManager.PollRoutes(true);
            }
            else
            {
                this.Log(Level.TRACE, string.Format("Task scheduler - PollRestApi task: No network connection. Trying again after {0} seconds.",
                                           this.SchedulingIntervalInSeconds));
            }
        }

        public override void AfterExecution()
        {
            this.Log(Level.TRACE, "Task scheduler - PollRestApi task: task finished.");
        }
    }
}
