// Stand-in for Xamarin.Android's services, notifications (recorded for the host to print),
// pending intents and the in-process delivery of broadcasts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public abstract class Service : ContextWrapper
    {
        protected Service()
        {
        }

        public virtual void OnCreate()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification) => AndroidDevice.RecordNotification(id, notification);
    }

    /// <summary>The services running in the process, one instance a type, as Android keeps them.</summary>
    internal static class ServiceHost
    {
        static readonly Dictionary<Type, Service> _running = new Dictionary<Type, Service>();

        static Type TypeOf(Intent intent)
        {
            var type = intent?.Component?.Type;
            if (type != null || intent?.Action == null || AndroidDevice.AppAssembly == null)
                return type;
            return AndroidDevice.AppAssembly.GetTypes().FirstOrDefault(t => typeof(Service).IsAssignableFrom(t)
                && t.GetCustomAttributes(typeof(IntentFilterAttribute), false).OfType<IntentFilterAttribute>().Any(f => f.Actions?.Contains(intent.Action) == true));
        }

        static Service Running(Type type)
        {
            lock (_running)
            {
                if (_running.TryGetValue(type, out var service))
                    return service;
                service = (Service)Activator.CreateInstance(type, true);
                _running[type] = service;
                service.OnCreate();
                return service;
            }
        }

        internal static ComponentName StartService(Context context, Intent intent)
        {
            var type = TypeOf(intent);
            if (type == null)
                return null;
            Looper.MainLooper.Post(() => Running(type));
            return new ComponentName(context, type);
        }

        internal static bool StopService(Intent intent)
        {
            var type = TypeOf(intent);
            Service service;
            lock (_running)
            {
                if (type == null || !_running.TryGetValue(type, out service))
                    return false;
                _running.Remove(type);
            }
            Looper.MainLooper.Post(service.OnDestroy);
            return true;
        }

        internal static bool BindService(Context context, Intent intent, IServiceConnection connection)
        {
            var type = TypeOf(intent);
            if (type == null)
                return false;
            Looper.MainLooper.Post(() =>
            {
                // OnBind runs on every bind in this stub; on Android, onBind is called only for
                // the first client, and later clients of the same intent get the same binder.
                var binder = Running(type).OnBind(intent);
                connection.OnServiceConnected(new ComponentName(context, type), binder);
            });
            return true;
        }
    }

    /// <summary>Receivers registered in code, and the delivery of broadcasts to them.</summary>
    internal static class BroadcastHub
    {
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _registered = new List<(BroadcastReceiver, IntentFilter)>();

        internal static Intent Register(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_registered)
                _registered.Add((receiver, filter));
            // Always null here; on Android, registerReceiver returns the first sticky broadcast
            // that matches the filter, if any.
            return null;
        }

        /// <summary>Delivers the intent on the UI thread: to its receiver class, or to the registered receivers whose filter matches.</summary>
        internal static void Send(Context context, Intent intent)
        {
            var type = intent.Component?.Type;
            List<BroadcastReceiver> receivers;
            if (type != null)
                receivers = new List<BroadcastReceiver> { (BroadcastReceiver)Activator.CreateInstance(type, true) };
            else
            {
                lock (_registered)
                    receivers = _registered.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).Distinct().ToList();
            }
            foreach (var receiver in receivers)
                Looper.MainLooper.Post(() => receiver.OnReceive(AndroidDevice.Application, intent));
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 268435456,
        UpdateCurrent = 134217728,
    }

    /// <summary>An intent to send later (a notification's tap or action button).</summary>
    public sealed class PendingIntent : Java.Lang.Object, IParcelable
    {
        readonly bool _broadcast;
        readonly Context _context;
        readonly Intent _intent;

        PendingIntent(bool broadcast, Context context, Intent intent)
        {
            _broadcast = broadcast;
            _context = context;
            _intent = intent;
        }

        /// <summary>
        /// requestCode and flags are ignored, so each call makes a new PendingIntent; on Android,
        /// an equal intent with the same request code gives back the existing one, which
        /// UpdateCurrent or CancelCurrent then updates or replaces.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(false, context, intent);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(true, context, intent);

        public void Send()
        {
            if (_broadcast)
                _context.SendBroadcast(_intent);
            else
                _context.StartActivity(_intent);
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    public enum NotificationVisibility
    {
        Private = 0,
        Public = 1,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The id and name are dropped in this stub, and vibration, lights and sound settings below
        /// have no effect.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Importance = importance;
        }

        public NotificationImportance Importance { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public void EnableVibration(bool vibration) { }
        public void EnableLights(bool lights) { }
        public void SetSound(Android.Net.Uri sound, Java.Lang.Object audioAttributes) { }
    }

    /// <summary>A notification as built; the host prints its title and text.</summary>
    public class Notification : Java.Lang.Object, IParcelable
    {
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public IList<Action> Actions { get; } = new List<Action>();
        public override string ToString() => ContentTitle + (ContentText == null ? "" : ": " + ContentText) + (Actions.Count == 0 ? "" : " [" + string.Join("] [", Actions.Select(a => a.Title)) + "]");

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent)
            {
                Title = title;
                ActionIntent = intent;
            }

            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title) { _notification.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { _notification.ContentText = text; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetOngoing(bool ongoing) => this;
            /// <summary>
            /// These setters ignore their argument here; on Android, for example, auto-cancel
            /// removes the notification when the user taps it.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetColor(int argb) => this;
            public Builder SetDefaults(NotificationDefaults defaults) => this;
            public Builder AddAction(Action action) { _notification.Actions.Add(action); return this; }
            public Notification Build() => _notification;
        }
    }

    /// <summary>Posts notifications; the host prints the ones posted since it last looked.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        public void Notify(int id, Notification notification) => AndroidDevice.RecordNotification(id, notification);
        public void Cancel(int id) => AndroidDevice.CancelNotification(id);
        public void CreateNotificationChannel(NotificationChannel channel) { }
    }
}
