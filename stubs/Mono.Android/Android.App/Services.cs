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
    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3,
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0,
        Redelivery = 1,
        Retry = 2,
    }

    public abstract class Service : ContextWrapper
    {
        protected Service()
        {
        }

        protected Service(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public Application Application => AndroidDevice.Application;

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual bool OnUnbind(Intent intent) => false;

        public virtual void OnDestroy()
        {
        }

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public void StartForeground(int id, Notification notification) => NotificationManager.Post(null, id, notification);

        public void StopForeground(bool removeNotification)
        {
        }

        public void StopSelf() => ServiceHost.Stop(GetType());
    }

    /// <summary>The services running in the process, one instance a type, as Android keeps them.</summary>
    internal static class ServiceHost
    {
        static readonly Dictionary<Type, Service> _running = new Dictionary<Type, Service>();
        static readonly Dictionary<IServiceConnection, (Type Type, Intent Intent)> _bound = new Dictionary<IServiceConnection, (Type, Intent)>();
        static int _startId;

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
                service.Attach(AndroidDevice.Application);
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
            Looper.MainLooper.Post(() => Running(type).OnStartCommand(intent, StartCommandFlags.None, ++_startId), 0, null);
            return new ComponentName(context, type);
        }

        internal static bool StopService(Intent intent)
        {
            var type = TypeOf(intent);
            return type != null && Stop(type);
        }

        internal static bool Stop(Type type)
        {
            Service service;
            lock (_running)
            {
                if (!_running.TryGetValue(type, out service))
                    return false;
                _running.Remove(type);
            }
            Looper.MainLooper.Post(service.OnDestroy, 0, null);
            return true;
        }

        internal static bool BindService(Context context, Intent intent, IServiceConnection connection)
        {
            var type = TypeOf(intent);
            if (type == null)
                return false;
            _bound[connection] = (type, intent);
            Looper.MainLooper.Post(() =>
            {
                var binder = Running(type).OnBind(intent);
                connection.OnServiceConnected(new ComponentName(context, type), binder);
            }, 0, null);
            return true;
        }

        internal static void UnbindService(IServiceConnection connection)
        {
            if (!_bound.TryGetValue(connection, out var bound))
                return;
            _bound.Remove(connection);
            Service service;
            lock (_running)
                _running.TryGetValue(bound.Type, out service);
            service?.OnUnbind(bound.Intent);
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
            return null;
        }

        internal static void Unregister(BroadcastReceiver receiver)
        {
            lock (_registered)
            {
                if (_registered.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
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
                Looper.MainLooper.Post(() => receiver.OnReceive(AndroidDevice.Application, intent), 0, null);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        NoCreate = 536870912,
        CancelCurrent = 268435456,
        UpdateCurrent = 134217728,
        Immutable = 67108864,
    }

    /// <summary>An intent to send later (a notification's tap or action button).</summary>
    public sealed class PendingIntent : Java.Lang.Object, IParcelable
    {
        enum Kind
        {
            Activity,
            Broadcast,
            Service,
        }

        readonly Kind _kind;
        readonly Context _context;

        PendingIntent(Kind kind, Context context, Intent intent)
        {
            _kind = kind;
            _context = context;
            Intent = intent;
        }

        internal Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Activity, context, intent);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Broadcast, context, intent);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Service, context, intent);

        public void Send()
        {
            switch (_kind)
            {
                case Kind.Activity: _context.StartActivity(Intent); break;
                case Kind.Broadcast: _context.SendBroadcast(Intent); break;
                default: _context.StartService(Intent); break;
            }
        }

        public void Cancel()
        {
        }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
        All = -1,
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public string Description { get; set; }
        public void EnableVibration(bool vibration) { }
        public void EnableLights(bool lights) { }
        public void SetSound(Android.Net.Uri sound, Java.Lang.Object audioAttributes) { }
        public void SetShowBadge(bool showBadge) { }
    }

    /// <summary>A notification as built; the host prints its title and text.</summary>
    public class Notification : Java.Lang.Object, IParcelable
    {
        public string ChannelId { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public int SmallIcon { get; internal set; }
        public bool Ongoing { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public IList<Action> Actions { get; } = new List<Action>();
        public override string ToString() => ContentTitle + (ContentText == null ? "" : ": " + ContentText) + (Actions.Count == 0 ? "" : " [" + string.Join("] [", Actions.Select(a => a.Title)) + "]");

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent)
            {
                Icon = icon;
                Title = title;
                ActionIntent = intent;
            }

            public Action(int icon, Java.Lang.ICharSequence title, PendingIntent intent) : this(icon, title?.ToString(), intent)
            {
            }

            public int Icon { get; }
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
                _notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title) { _notification.ContentTitle = title; return this; }
            public Builder SetContentTitle(Java.Lang.ICharSequence title) => SetContentTitle(title?.ToString());
            public Builder SetContentText(string text) { _notification.ContentText = text; return this; }
            public Builder SetContentText(Java.Lang.ICharSequence text) => SetContentText(text?.ToString());
            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetOngoing(bool ongoing) { _notification.Ongoing = ongoing; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetColor(int argb) => this;
            public Builder SetDefaults(NotificationDefaults defaults) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetVisibility(NotificationVisibility visibility) => this;
            public Builder SetChannelId(string channelId) { _notification.ChannelId = channelId; return this; }
            public Builder SetWhen(long when) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
            public Builder SetStyle(Java.Lang.Object style) => this;
            public Builder AddAction(Action action) { _notification.Actions.Add(action); return this; }
            public Builder AddAction(int icon, string title, PendingIntent intent) => AddAction(new Action(icon, title, intent));
            public Notification Build() => _notification;
        }
    }

    /// <summary>Posts notifications; the host prints the ones posted since it last looked.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        static readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

        internal static void Post(string tag, int id, Notification notification) => AndroidDevice.RecordNotification(tag, id, notification);

        public void Notify(int id, Notification notification) => Post(null, id, notification);
        public void Notify(string tag, int id, Notification notification) => Post(tag, id, notification);
        public void Cancel(int id) => AndroidDevice.CancelNotification(null, id);
        public void Cancel(string tag, int id) => AndroidDevice.CancelNotification(tag, id);
        public void CancelAll() => AndroidDevice.CancelNotification(null, null);
        public void CreateNotificationChannel(NotificationChannel channel) => _channels[channel.Id] = channel;
        public NotificationChannel GetNotificationChannel(string channelId) => _channels.TryGetValue(channelId, out var channel) ? channel : null;
        public void DeleteNotificationChannel(string channelId) => _channels.Remove(channelId);
        public bool AreNotificationsEnabled() => true;
    }
}
