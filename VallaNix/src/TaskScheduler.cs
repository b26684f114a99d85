/*
 * A singleton scheduler runs background tasks from a one-second System.Timers.Timer. Start creates
 * the instance once. Init registers a set of tasks that depends on whether the user is a driver or
 * a loader. On each tick, RunAsync adds one second to every enabled task's ElapsedTime, runs the
 * task when its interval is reached and it is not already executing, then resets the counter.
 * ITask.ExecuteBaseAsync wraps each run with the Executing flag and logs failures instead of
 * throwing them. RunTaskImmediatelyAsync lets callers trigger a registered task outside the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaNix.NLog;
using Timer = System.Timers.Timer;

namespace VallaNix
{
	/// <summary>
	/// Subclasses set TaskScheduler and SchedulingIntervalInSeconds through the protected setters.
	/// An interval of -1 excludes the task from timed runs.
	/// </summary>
	public abstract class ITask
	{
		public TaskScheduler TaskScheduler { get; protected set; }

		/// <summary>
		/// Seconds accumulated since the last timed run. It is advanced and reset only by RunAsync.
		/// </summary>
		public int ElapsedTime { get; set; }

		public int SchedulingIntervalInSeconds { get; protected set; } = 5;

		/// <summary>
		/// Set only by ExecuteBaseAsync. Both RunAsync and RunTaskImmediatelyAsync check it to
		/// avoid starting a run that is still in progress.
		/// </summary>
		public bool Executing { get; private set; }

		/// <summary>
		/// Runs BeforeExecution, ExecuteAsync and AfterExecution in that order. AfterExecution runs
		/// only if ExecuteAsync completes. Any exception is logged and swallowed, so the callers'
		/// catch blocks do not see task failures.
		/// </summary>
		public async Task ExecuteBaseAsync()
		{
			Executing = true;

			try
			{
				BeforeExecution();

				await ExecuteAsync();

				// Cleared before AfterExecution, so the flag is already false even if
				// AfterExecution throws.
				Executing = false;

				AfterExecution();
			}
			catch (Exception e)
			{
				Executing = false;

				Log(Level.FATAL, $"Cannot execute task {GetType().Name} : {e.Message} {e.StackTrace}");

			}
		}

		public void Log(Level level, string message, params object[] args)
		{
			Utils.Log(level, message, args);
		}

		public abstract void BeforeExecution();
		public abstract Task ExecuteAsync();
		public abstract void AfterExecution();
	}

	public class TaskScheduler
	{
		/// <summary>
		/// Both the timer period and the amount added to each task's ElapsedTime per tick.
		/// </summary>
		private const int SchedulerIntervalInSeconds = 1;

		private Timer Timer { get; set; }

		public MainActivity MainActivity { get; private set; }

		public RoutesManager RoutesManager { get; private set; }

		private Dictionary<TaskID, ITask> _tasks;

		/// <summary>
		/// The single instance shared by the static Start, GetTask, RunTaskImmediatelyAsync and
		/// Stop.
		/// </summary>
		private static TaskScheduler _scheduler;

		private TaskScheduler()
		{
		}

		private TaskScheduler(MainActivity mainActivity, RoutesManager routesManager)
		{
			MainActivity = mainActivity;
			RoutesManager = routesManager;

			Init();
		}

		private void Init()
		{
			if (Timer == null)
			{
				Timer = new Timer();
				Timer.Interval = SchedulerIntervalInSeconds * 1000;
				// With AutoReset and an async handler, a new tick can fire while an earlier
				// RunAsync is still awaiting a task. In that case the Executing check in RunAsync
				// skips the busy task.
				Timer.Elapsed += async (s, e) => { await RunAsync(); };
				Timer.AutoReset = true;
				Timer.Start();
			}

			// For any other mode, _tasks stays null and the count check in Start finds no tasks.
			if (R2MSApp.User.Mode == UserMode.Driver)
			{
				_tasks = new Dictionary<TaskID, ITask>();
				_tasks[TaskID.SynchronizationWithBackendTask] = new SynchronizationWithBackendTask(this, Constants.TaskSchedulerSetting_SynchronizationWithBackendTaskIntervalInSeconds);
				_tasks[TaskID.PollRestApiTask] = new PollRestApiTask(this, Constants.TaskSchedulerSetting_RestApiPollIntervalInSeconds);
				// 7200 seconds means the database clear runs at most once every two hours.
				_tasks[TaskID.ClearDatabaseTask] = new ClearDatabaseTask(this, 7200);
				_tasks[TaskID.LocationRecorderTask] = new LocationRecorderTask(this, Constants.TaskSchedulerSetting_LocationRecorderTaskIntervalInSeconds);
                _tasks[TaskID.RefreshDatasourceCachesTask] = new RefreshDataSourceCachesTask(this, Constants.TaskSchedulerSetting_RefreshDatasourceCachesTaskIntervalInSeconds);
            }
			else if (R2MSApp.User.Mode == UserMode.Loader)
			{
				// Loader mode registers only the loading-request sync and the cache refresh.
				_tasks = new Dictionary<TaskID, ITask>
						 {
							 { TaskID.LoadingRequestSyncTask,new LoadingRequestSyncTask(this,Constants.TaskSchedulerSetting_LoadingRequestSyncTaskIntervalInSeconds) },
                             { TaskID.RefreshDatasourceCachesTask,new RefreshDataSourceCachesTask(this, Constants.TaskSchedulerSetting_RefreshDatasourceCachesTaskIntervalInSeconds)}
                         };
			}
		}

		/// <summary>
		/// Only the first call builds the task set. Later calls only swap in the new activity and
		/// routes manager, so the tasks registered for the first user mode stay in place.
		/// </summary>
		public static void Start(MainActivity mainActivity, RoutesManager routesManager)
		{
			if (_scheduler == null)
			{
				_scheduler = new TaskScheduler(mainActivity, routesManager);
			}
			else
			{
				// Because the values may have changed since previous invocation of Start.
				_scheduler.MainActivity = mainActivity;
				_scheduler.RoutesManager = routesManager;
			}

			// With a null _tasks the null-conditional yields null, the comparison is false, and
			// the timer is not started here.
			if (_scheduler._tasks?.Count > 0)
				_scheduler.Timer.Start();

			Utils.Log(Level.TRACE, "Task scheduler started.");
		}

		public enum TaskID
		{

			/// <summary>
			/// Synchronization local data with Backend
			/// </summary>
			SynchronizationWithBackendTask,
			/// <summary>
			/// Polls backend to update set of new routes
			/// </summary>
			PollRestApiTask,
			/// <summary>
			/// Clean database in the device
			/// </summary>
			ClearDatabaseTask,
			/// <summary>
			/// Collect location data and save to DB for the displaying
			/// </summary>
			LocationRecorderTask,

			/// <summary>
			/// Loader get  all routes for the loader
			/// </summary>
			LoadingRequestSyncTask,
            /// <summary>
            /// Refresh data in caches from rest api.
            /// </summary>
            RefreshDatasourceCachesTask

        }

        private async Task RunAsync()
		{
			try
			{
				// Run all tasks whose scheduling interval is not -1.
				foreach (var t in _tasks.Values.Where(t => t.SchedulingIntervalInSeconds != -1))
				{
					// Example: with a 5-second interval, ElapsedTime goes 1, 2, 3, 4, 5. On the
					// fifth tick 5 >= 5, so the task runs and the counter drops back to 0.
					t.ElapsedTime += SchedulerIntervalInSeconds;
					if (t.ElapsedTime >= t.SchedulingIntervalInSeconds)
					{
						try
						{
							if (!t.Executing)
							{
								// Tasks are awaited one after another within a tick, so a long
								// task delays the later tasks in the same pass.
								await t.ExecuteBaseAsync();
							}
							else
							{
								Utils.Log(Level.TRACE, $"Task scheduler - task {t.GetType().Name} was still executing. Skipping and and trying again after {t.SchedulingIntervalInSeconds} seconds.");
							}
						}
						catch (Exception e)
						{
							Utils.Log(Level.FATAL, "An exception occurred in task scheduler when executing task " + t.GetType().Name + ". Details: " + e.Message + " " + e.StackTrace);
						}

						// The counter also resets when the task was skipped as busy, so it waits a
						// full interval again, as the log message says.
						t.ElapsedTime = 0;
					}
				}
			}
			catch (Exception e)
			{
				Utils.Log(Level.FATAL, "An exception occurred in task scheduler. Details: " + e.Message + " " + e.StackTrace);
			}
		}

		/// <summary>
		/// Returns null before Start. A TaskID not registered for the current mode makes the
		/// dictionary indexer throw KeyNotFoundException.
		/// </summary>
		public static ITask GetTask(TaskID taskID)
		{
			return _scheduler?._tasks[taskID];
		}

		/// <summary>
		/// Runs outside the timer and leaves ElapsedTime untouched, so the regular schedule is
		/// unchanged. Any exception, including a scheduler that was never started or an
		/// unregistered id, is logged rather than thrown.
		/// </summary>
		public static async Task RunTaskImmediatelyAsync(TaskID task)
		{
			try
			{
				var t = _scheduler._tasks[task];

				if (!t.Executing)
				{
					await t.ExecuteBaseAsync();
				}
				else
				{
					Utils.Log(Level.ERROR, $"Task scheduler - task {t.GetType().Name} was still executing when requested to run immediately!");
				}
			}
			catch (Exception e)
			{
				Utils.Log(Level.FATAL, "An exception occurred in task scheduler (RunTaskImmediatelyAsync) when executing task " + task.ToString() + ". Details: " + e.Message + " " + e.StackTrace);
			}
		}

		/// <summary>
		/// Only the timer stops. The singleton and its tasks remain, so a later Start reuses them.
		/// </summary>
		public static void Stop()
		{
			_scheduler?.Timer?.Stop();
			Utils.Log(Level.TRACE, "Task scheduler stopped.");
		}
	}
}
