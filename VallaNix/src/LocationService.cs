/*
 * An Android foreground service that keeps an ongoing notification showing whether location is
 * disabled, paused or working. StartService runs only when a user is logged in: it sets the flags,
 * starts itself, creates the channel, goes foreground and publishes Instance. The notification's
 * button sends a broadcast to the nested receiver, which calls Pause or Continue on Instance. Both
 * methods flip IsPaused and rebuild the notification. Bound clients reach the service through
 * LocationServiceBinder.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Android.Locations;
using R2MSApp = VallaNix.R2MSApp;
using System;
using VallaNix;
using VallaNix.Configuration;
using System.Timers;

namespace VallaNix
{
	[Service(Exported = true, Label = "LocationService", Enabled = true)]
	[IntentFilter(new[] { "fi.zaldazo.R2MSApp.LocationService" })]
	class LocationService : Service
	{
		private const string LOCATION_CHANNEL = "location_channel";
		private const string NOTIF_LOCATION = "Paikannus";
		// The same ID is used by StartForeground, Notify and Cancel, so each update replaces the
		// one notification instead of adding another.
		private const int NotificationID = 1;

		private Handler serviceHandler;
		private IBinder binder;
		private Intent serviceIntent;
		// This is assigned only after a successful StartService; the broadcast receiver
		// dereferences it.
		public static LocationService Instance { get; private set; }
		public bool IsStarted { get; set; }
		public bool IsPaused { get; set; }

		public string Tag = "LocationService";

		public LocationService()
		{
			binder = new LocationServiceBinder(this);
		}

		public void StartService()
		{
			// if no user is logged in, do not start location service
			if (R2MSApp.User?.UserIdentification != null)
			{
				Utils.Log(VallaNix.NLog.Level.TRACE, "LocationService starting");
				IsStarted = true;
				IsPaused = false;
				serviceIntent = new Intent(ApplicationContext, typeof(LocationService));
				// This resolves to Context.StartService(Intent), not to this parameterless method.
				StartService(serviceIntent);
				// The channel must exist before StartForeground, because on API 26+ the builder
				// refers to it by LOCATION_CHANNEL.
				InitNotificationChannel();
				StartForeground(NotificationID, CreateNotification());
				Instance = this;
			}
			else
				Utils.Log(VallaNix.NLog.Level.WARN, "LocationService was not started, because no user is logged in");
		}

		public void StopService()
		{
			// serviceIntent is null if StartService never passed the user check; then only the
			// flag is cleared.
			if (serviceIntent != null)
				StopService(serviceIntent);
			IsStarted = false;
		}

		public void Pause()
		{
			IsPaused = true;
			// The title and button reflect the new IsPaused only after the notification is rebuilt
			// here.
			UpdateNotification();
		}

		public void Continue()
		{
			IsPaused = false;
			UpdateNotification();
		}

		public override void OnCreate()
		{
			base.OnCreate();

			HandlerThread thread = new HandlerThread(Tag);
			thread.Start();
			// Handlers posted to serviceHandler run on this background looper, not on the main
			// thread.
			serviceHandler = new Handler(thread.Looper);
		}

		public override IBinder OnBind(Intent intent)
		{
			return binder;
		}

		public override void OnDestroy()
		{
			// A null token removes every pending callback and message from the handler queue.
			serviceHandler.RemoveCallbacksAndMessages(null);
			base.OnDestroy();
		}

		protected void UpdateNotification()
		{
			var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
			// If the service is started, the notification is re-posted under the same ID;
			// otherwise it is removed.
			if (IsStarted)
				notificationManager.Notify(NotificationID, CreateNotification());
			else
				notificationManager.Cancel(NotificationID);
		}

		public void ProviderStateChanged()
		{
			UpdateNotification();
		}

		private void InitNotificationChannel()
		{
			// Notification channels do not exist below API 26, so nothing is registered there.
			if ((int)global::Android.OS.Build.VERSION.SdkInt < 26)
				return;

			var channel = new NotificationChannel(LOCATION_CHANNEL, NOTIF_LOCATION, NotificationImportance.Default);
			channel.LockscreenVisibility = NotificationVisibility.Private;
			channel.LockscreenVisibility = NotificationVisibility.Public;

			channel.EnableVibration(false);
			channel.EnableLights(false);
			channel.SetSound(null, null);
			channel.Importance = NotificationImportance.Default;

			var nm = (NotificationManager)GetSystemService(Context.NotificationService);
			nm.CreateNotificationChannel(channel);
			
		}

		private Notification CreateNotification()
		{
			var notificationIntent = new Intent(this, typeof(MainActivity));
			// SingleTop with ClearTop makes a tap return to an existing MainActivity instead of
			// stacking a new one.
			notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
			var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.UpdateCurrent);

			int titleId;
			// A disabled provider takes precedence over pause. For example, paused with the
			// provider off shows gpsDisabled.
			if (!R2MSApp.Instance.LocationProviderEnabled)
				titleId = Resource.String.gpsDisabled;
			else if (IsPaused)
				titleId = Resource.String.gpsTemporaryPaused;
			else
				titleId = Resource.String.gpsWorking;

			Notification.Builder builder;
			
			if ((int)global::Android.OS.Build.VERSION.SdkInt >= 26)
				builder = new Notification.Builder(ApplicationContext, LOCATION_CHANNEL);
			else 
				builder = new Notification.Builder(ApplicationContext);

			builder
			.SetContentTitle(Resources.GetString(titleId))
			.SetSmallIcon(ContainerConfig.NotificationResourceIdWhite)
			.SetOngoing(true)
				.SetContentIntent(pendingIntent)
			.SetColor(ContextCompat.GetColor(this, Resource.Color.notification_color));

			var action = GetAction();
			if (action != null)
				builder.AddAction(action);

			return builder.Build();
		}

		// Returns null when the provider is disabled, so the notification then has no button.
		// Otherwise the button offers continue while paused and pause while running.
		public Notification.Action GetAction()
		{
			if (!R2MSApp.Instance.LocationProviderEnabled)
				return null;

			int actionTitle;
			string actionEvent;
			if (IsPaused)
			{
				actionTitle = Resource.String.gpsContinue;
				actionEvent = LocationBroadcastReceiver.ActionContinue;
			}
			else
			{
				actionTitle = Resource.String.gpsPause;
				actionEvent = LocationBroadcastReceiver.ActionPause;
			}
			var buttonTitle = Android.App.Application.Context.GetString(actionTitle);
			var pauseIntent = new Intent(Android.App.Application.Context, typeof(LocationBroadcastReceiver));
			pauseIntent.SetAction(actionEvent);
			// Request code 0 with CancelCurrent replaces the previous pending broadcast, so only
			// the latest action stays valid.
			var piPauseIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, 0, pauseIntent, PendingIntentFlags.CancelCurrent);

			var action = new Notification.Action(Resource.Mipmap.ic_pause, buttonTitle, piPauseIntent);
			return action;
		}

		private void GnssStatusUpdated(GnssStatus status)
		{
		}


		// This receiver is not exported. It maps the two action strings to Pause or Continue on
		// the published Instance.
		[BroadcastReceiver(Enabled = true, Exported = false)]
		[IntentFilter(new string[] { ActionPause, ActionContinue })]
		private class LocationBroadcastReceiver : BroadcastReceiver
		{
			public const string ActionPause = "fi.zaldazo.r2ms.ACTION_PAUSE_LOCATION_RECORDING";
			public const string ActionContinue = "fi.zaldazo.r2ms.ACTION_CONTINUE_LOCATION_RECORDING";

			public override void OnReceive(Context context, Intent intent)
			{
				if (intent.Action == ActionPause)
					VallaNix.LocationService.Instance.Pause();
				else if (intent.Action == ActionContinue)
					VallaNix.LocationService.Instance.Continue();
			}
		}

		// Forwards each satellite-status report to the owning service's GnssStatusUpdated.
		private class GnssStatusCallback : GnssStatus.Callback
		{
			private LocationService service;
			private GnssStatus lastStatus;

			public GnssStatusCallback(LocationService service)
			{
				this.service = service;
			}

			/** Whenever the status changes, the radio will report a list of GnssSatellites corresponding to the current status. */
			public override void OnSatelliteStatusChanged(GnssStatus status)
			{
				base.OnSatelliteStatusChanged(status);
				service.GnssStatusUpdated(status);
			}

			/** Called when the GNSS system has received its first fix since starting. */
			public override void OnFirstFix(int ttffMillis)
			{
				base.OnFirstFix(ttffMillis);
			}

		}
	}
}
