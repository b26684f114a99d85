// Stand-in for Xamarin.Android's Android.OS: bundles, the UI thread's looper and handlers, build
// information, the environment's folders and file descriptors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
    public interface IParcelable : IJavaObject
    {
    }

    public interface IBinder : IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    /// <summary>Key-value state kept in memory, as activities, fragments and intents pass it.</summary>
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => key != null && _values.ContainsKey(key);

        public object Get(string key) => key != null && _values.TryGetValue(key, out var value) ? value : null;

        T Get<T>(string key, T defaultValue) => key != null && _values.TryGetValue(key, out var value) && value is T t ? t : defaultValue;

        internal void Put(string key, object value) => _values[key] = value;

        public void PutBoolean(string key, bool value) => Put(key, value);
        public void PutBooleanArray(string key, bool[] value) => Put(key, value);
        public void PutInt(string key, int value) => Put(key, value);
        public void PutLong(string key, long value) => Put(key, value);
        public void PutDouble(string key, double value) => Put(key, value);
        public void PutString(string key, string value) => Put(key, value);
        public void PutStringArray(string key, string[] value) => Put(key, value);
        public void PutParcelable(string key, IParcelable value) => Put(key, value);
        public void PutParcelableArray(string key, IParcelable[] value) => Put(key, value);

        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public bool[] GetBooleanArray(string key) => Get<bool[]>(key, null);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public long GetLong(string key) => Get(key, 0L);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
        public string GetString(string key) => Get<string>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Java.Lang.Object.FromObject(Get(key));
        public IParcelable[] GetParcelableArray(string key) => Get<IParcelable[]>(key, null);

        public override string ToString() => "Bundle[" + string.Join(", ", _values.Select(v => v.Key + "=" + v.Value)) + "]";
    }

    /// <summary>
    /// A thread's message queue. The main looper is the UI thread that the device stand-in
    /// (<see cref="AndroidDevice"/>) runs; a <see cref="HandlerThread"/> runs one of its own.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        static Looper _current;
        static Looper _main;

        sealed class Message
        {
            public long Due;
            public Action Action;
        }

        readonly List<Message> _queue = new List<Message>();
        bool _busy;

        Looper()
        {
        }

        public static Looper MainLooper => _main;

        public static Looper MyLooper() => _current;

        public Thread Thread { get; private set; }

        public bool IsCurrentThread => Thread == System.Threading.Thread.CurrentThread;

        /// <summary>Makes a looper for the calling thread; the main one when <paramref name="main"/>.</summary>
        internal static Looper Prepare(bool main)
        {
            var looper = new Looper { Thread = System.Threading.Thread.CurrentThread };
            _current = looper;
            if (main)
                _main = looper;
            return looper;
        }

        static long Now => System.Environment.TickCount64;

        internal void Post(Action action, long delayMillis = 0)
        {
            lock (_queue)
            {
                var message = new Message { Due = Now + Math.Max(0, delayMillis), Action = action };
                int index = _queue.FindIndex(m => m.Due > message.Due);
                _queue.Insert(index < 0 ? _queue.Count : index, message);
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>True while a message is due now or one is running.</summary>
        internal bool IsBusy
        {
            get
            {
                lock (_queue)
                    return _busy || (_queue.Count > 0 && _queue[0].Due <= Now);
            }
        }

        /// <summary>Runs the queue on the calling thread, for the life of the process.</summary>
        public static void Loop()
        {
            var looper = _current ?? throw new InvalidOperationException("No Looper; Looper.Prepare() wasn't called on this thread.");
            while (true)
            {
                Message next;
                lock (looper._queue)
                {
                    while (looper._queue.Count == 0 || looper._queue[0].Due > Now)
                    {
                        int wait = looper._queue.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, looper._queue[0].Due - Now);
                        Monitor.Wait(looper._queue, wait);
                    }
                    next = looper._queue[0];
                    looper._queue.RemoveAt(0);
                    looper._busy = true;
                }
                try
                {
                    next.Action();
                }
                catch (Exception ex)
                {
                    AndroidDevice.ReportUncaught(ex);
                }
                finally
                {
                    lock (looper._queue)
                        looper._busy = false;
                }
            }
        }
    }

    /// <summary>A handler of a looper's queue: the UI thread's unless another looper is given.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            Looper = looper ?? Looper.MainLooper;
        }

        public Looper Looper { get; }

        /// <summary>Removes this handler's queued work; the app queues none through a handler.</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token)
        {
        }
    }

    /// <summary>A thread with a looper of its own.</summary>
    public class HandlerThread : Java.Lang.Thread
    {
        readonly ManualResetEventSlim _ready = new ManualResetEventSlim();
        Looper _looper;

        public HandlerThread(string name) : base(name)
        {
        }

        public Looper Looper
        {
            get
            {
                _ready.Wait();
                return _looper;
            }
        }

        public override void Run()
        {
            _looper = Looper.Prepare(false);
            _ready.Set();
            Looper.Loop();
        }
    }

    public enum BuildVersionCodes
    {
        M = 23,
        P = 28,
    }

    /// <summary>
    /// The stand-in device is a Zebra handheld, the kind the app is made for: its built-in scanner
    /// and serial port are the EMDK stand-in's (stubs/Symbol.XamarinEMDK).
    /// </summary>
    public static class Build
    {
        public static string Manufacturer => "Zebra Technologies";
        public static string Model => "AndroidHost";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
            public static string Release => "9";
        }
    }

    /// <summary>The shared storage folders, under the app's data folder.</summary>
    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryDownloads = "Download";
    }

    /// <summary>An open file, as the content resolver hands it out.</summary>
    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(string path)
        {
            FileDescriptor = new Java.IO.FileDescriptor(path);
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public void Close()
        {
        }
    }

}
