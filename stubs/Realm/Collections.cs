// Stand-in for Realm .NET's collections (Realms): IRealmCollection, the query results of All and
// of backlinks (live LINQ queries over the store), the lists of managed objects, and the change
// notifications of SubscribeForNotifications with their ChangeSet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace Realms
{
    /// <summary>
    /// Realm's ChangeSet also reports moved objects and the modified positions after the commit
    /// (NewModifiedIndices). This stub carries only the inserted, deleted and modified indices.
    /// </summary>
    public delegate void NotificationCallbackDelegate<in T>(IRealmCollection<T> sender, ChangeSet changes, Exception error);

    public interface IRealmCollection<out T>
    {
        /// <summary>
        /// Calls back after each commit that inserts, deletes or modifies objects of the
        /// collection (or objects they link to), on the subscribing thread's synchronization
        /// context when it has one. Dispose the token to stop.
        /// </summary>
        IDisposable SubscribeForNotifications(NotificationCallbackDelegate<T> callback);
    }

    /// <summary>
    /// What a commit changed in a collection. Deleted and modified indices are positions before the
    /// commit, inserted ones after it.
    /// </summary>
    public class ChangeSet
    {
        internal ChangeSet(int[] insertedIndices, int[] deletedIndices, int[] modifiedIndices)
        {
            InsertedIndices = insertedIndices;
            DeletedIndices = deletedIndices;
            ModifiedIndices = modifiedIndices;
        }

        public int[] InsertedIndices { get; }

        public int[] DeletedIndices { get; }

        public int[] ModifiedIndices { get; }
    }

    public static class CollectionExtensions
    {
        public static IDisposable SubscribeForNotifications<T>(this IQueryable<T> results, NotificationCallbackDelegate<T> callback) where T : RealmObject
        {
            var collection = results as IRealmCollection<T>
                ?? throw new ArgumentException("The query is not a Realm collection; subscribe on the result of All.", nameof(results));
            return collection.SubscribeForNotifications(callback);
        }
    }

    /// <summary>
    /// A live query: each enumeration (and each LINQ query built on it) reads the store anew.
    /// </summary>
    internal sealed class RealmResults<T> : IOrderedQueryable<T>, IRealmCollection<T> where T : RealmObject
    {
        private readonly Realm _realm;
        private readonly Func<IEnumerable<RealmRow>> _rows;
        private readonly IQueryable<T> _query;

        public RealmResults(Realm realm, Func<IEnumerable<RealmRow>> rows)
        {
            _realm = realm;
            _rows = rows;
            // Any LINQ operator works here, because queries run as LINQ to Objects over a fresh
            // snapshot of the rows. Realm instead translates queries for its own engine and throws
            // NotSupportedException for operators it cannot translate.
            _query = new EnumerableQuery<T>(new LiveSource(this));
        }

        public Type ElementType => typeof(T);

        public Expression Expression => _query.Expression;

        public IQueryProvider Provider => _query.Provider;

        public IEnumerator<T> GetEnumerator() => Snapshot().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private List<T> Snapshot()
        {
            lock (_realm.Store.Sync)
            {
                return _rows().Select(row => (T)row.Owner).ToList();
            }
        }

        public IDisposable SubscribeForNotifications(NotificationCallbackDelegate<T> callback)
        {
            lock (_realm.Store.Sync)
            {
                return _realm.Store.Subscribe(new Subscription(this, callback));
            }
        }

        private sealed class LiveSource : IEnumerable<T>
        {
            private readonly RealmResults<T> _results;

            public LiveSource(RealmResults<T> results)
            {
                _results = results;
            }

            public IEnumerator<T> GetEnumerator() => _results.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        private sealed class Subscription : ISubscription
        {
            private readonly RealmResults<T> _results;
            private readonly NotificationCallbackDelegate<T> _callback;
            private readonly SynchronizationContext _context = SynchronizationContext.Current;
            private List<RealmRow> _last;
            private bool _disposed;

            public Subscription(RealmResults<T> results, NotificationCallbackDelegate<T> callback)
            {
                _results = results;
                _callback = callback;
                // This only records the current rows as the baseline. Realm calls back once soon
                // after subscribing, with null changes. This stub calls back only after a later
                // commit changes the collection.
                _last = results._rows().ToList();
            }

            public Action Changes(HashSet<RealmRow> touched)
            {
                var current = _results._rows().ToList();
                var currentSet = new HashSet<RealmRow>(current);
                var lastSet = new HashSet<RealmRow>(_last);
                var deleted = Enumerable.Range(0, _last.Count).Where(i => !currentSet.Contains(_last[i])).ToArray();
                var inserted = Enumerable.Range(0, current.Count).Where(i => !lastSet.Contains(current[i])).ToArray();
                var modified = Enumerable.Range(0, _last.Count)
                    .Where(i => currentSet.Contains(_last[i]) && RealmStore.Reaches(_last[i], touched, new HashSet<RealmRow>())).ToArray();
                _last = current;
                if (deleted.Length == 0 && inserted.Length == 0 && modified.Length == 0)
                {
                    return null;
                }
                var changes = new ChangeSet(inserted, deleted, modified);
                return () =>
                {
                    if (_context != null)
                    {
                        _context.Post(_ => Invoke(changes), null);
                    }
                    else
                    {
                        Invoke(changes);
                    }
                };
            }

            private void Invoke(ChangeSet changes)
            {
                if (!_disposed)
                {
                    _callback(_results, changes, null);
                }
            }

            public void Dispose()
            {
                _disposed = true;
                _results._realm.Store.Unsubscribe(this);
            }
        }
    }

    internal interface IRealmList : IEnumerable
    {
        void AddInternal(object item);

        void ClearInternal();

        void RemoveRow(RealmRow row);

        void Reset(IEnumerable<object> items);
    }

    /// <summary>
    /// The list of a managed object. Changes need a write transaction; an unmanaged object added
    /// to it is added to the Realm, and a managed one is kept as the stored object it stands for.
    /// </summary>
    internal sealed class RealmList<T> : IList<T>, IRealmList
    {
        private readonly List<T> _items = new List<T>();
        private readonly RealmObject _owner;

        internal RealmList(RealmObject owner)
        {
            _owner = owner;
        }

        private object Sync => _owner.Realm?.Store.Sync ?? _items;

        public T this[int index]
        {
            get
            {
                lock (Sync)
                {
                    return _items[index];
                }
            }
            set
            {
                var item = Manage(value);
                lock (Sync)
                {
                    _items[index] = item;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (Sync)
                {
                    return _items.Count;
                }
            }
        }

        public bool IsReadOnly => false;

        public void Add(T item)
        {
            var managed = Manage(item);
            lock (Sync)
            {
                _items.Add(managed);
            }
        }

        public void Insert(int index, T item)
        {
            var managed = Manage(item);
            lock (Sync)
            {
                _items.Insert(index, managed);
            }
        }

        public void Clear()
        {
            _owner.Realm?.Store.RequireWrite();
            lock (Sync)
            {
                _items.Clear();
            }
        }

        public bool Remove(T item)
        {
            _owner.Realm?.Store.RequireWrite();
            lock (Sync)
            {
                return _items.Remove(Stored(item));
            }
        }

        public void RemoveAt(int index)
        {
            _owner.Realm?.Store.RequireWrite();
            lock (Sync)
            {
                _items.RemoveAt(index);
            }
        }

        public int IndexOf(T item)
        {
            lock (Sync)
            {
                return _items.IndexOf(Stored(item));
            }
        }

        public bool Contains(T item) => IndexOf(item) >= 0;

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (Sync)
            {
                _items.CopyTo(array, arrayIndex);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (Sync)
            {
                return ((IEnumerable<T>)_items.ToArray()).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private T Manage(T item)
        {
            _owner.Realm?.Store.RequireWrite();
            if (item is RealmObject obj && !obj.IsManaged && _owner.Realm != null)
            {
                _owner.Realm.Add(obj);
            }
            return Stored(item);
        }

        private static T Stored(T item) => item is RealmObject obj && obj.ManagedRow != null ? (T)(object)obj.ManagedRow.Owner : item;

        void IRealmList.AddInternal(object item) => _items.Add(Stored((T)item));

        void IRealmList.ClearInternal() => _items.Clear();

        void IRealmList.RemoveRow(RealmRow row) => _items.RemoveAll(item => item is RealmObject obj && obj.ManagedRow == row);

        void IRealmList.Reset(IEnumerable<object> items)
        {
            _items.Clear();
            _items.AddRange(items.Cast<T>());
        }
    }
}
