// Stand-in for the Realm database file of one path: its objects, kept in memory for the life of
// the process, the write lock, the commit and rollback of a write transaction, and the change sets
// handed to collection subscriptions after each commit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Realms
{
    internal sealed class RealmStore
    {
        private static readonly Dictionary<string, RealmStore> _stores = new Dictionary<string, RealmStore>();

        private readonly Dictionary<Type, List<RealmRow>> _tables = new Dictionary<Type, List<RealmRow>>();
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        private readonly List<(RealmRow Row, int Index)> _removed = new List<(RealmRow Row, int Index)>();
        private readonly List<ISubscription> _subscriptions = new List<ISubscription>();
        private int _writerThread;
        private Realm _writer;

        /// <summary>
        /// Guards the tables, the lists and the rows.
        /// </summary>
        public object Sync { get; } = new object();

        public static RealmStore Get(string path)
        {
            lock (_stores)
            {
                if (!_stores.TryGetValue(path, out var store))
                {
                    _stores[path] = store = new RealmStore();
                }
                return store;
            }
        }

        public bool IsInTransaction => Volatile.Read(ref _writerThread) == Environment.CurrentManagedThreadId;

        public void RequireWrite()
        {
            if (!IsInTransaction)
            {
                throw new InvalidOperationException("Cannot modify managed objects outside of a write transaction.");
            }
        }

        public List<RealmRow> Table(Type type)
        {
            if (!_tables.TryGetValue(type, out var table))
            {
                _tables[type] = table = new List<RealmRow>();
            }
            return table;
        }

        public IEnumerable<RealmRow> AllRows() => _tables.Values.SelectMany(table => table);

        public RealmRow FindRow(ObjectMetadata metadata, object primaryKey)
        {
            return Table(metadata.Type).FirstOrDefault(row => KeyEquals(metadata.PrimaryKey.GetValue(row.Owner), primaryKey));
        }

        public void RequireUnique(RealmObject obj, PersistedProperty property, object value)
        {
            lock (Sync)
            {
                if (Table(obj.Metadata.Type).Any(row => row != obj.ManagedRow && KeyEquals(property.GetValue(row.Owner), value)))
                {
                    throw new InvalidOperationException($"A {obj.Metadata.Type.Name} with {property.Name} {value} already exists.");
                }
            }
        }

        private static bool KeyEquals(object a, object b)
        {
            if (a == null || b == null)
            {
                return a == null && b == null;
            }
            if (a is string || b is string)
            {
                return Equals(a, b);
            }
            return Convert.ToInt64(a) == Convert.ToInt64(b);
        }

        /// <summary>
        /// True when the row's link or list property holds the target.
        /// </summary>
        public bool Links(RealmRow row, PersistedProperty property, RealmRow target)
        {
            var value = property.GetValue(row.Owner);
            return property.Kind == PropertyKind.Object
                ? (value as RealmObject)?.ManagedRow == target
                : value is IEnumerable items && items.Cast<object>().Any(item => (item as RealmObject)?.ManagedRow == target);
        }

        /// <summary>
        /// Takes the row out of its table and out of every link and list that holds it.
        /// </summary>
        public void RemoveRow(RealmRow row)
        {
            if (row.Removed)
            {
                return;
            }
            var table = Table(row.Metadata.Type);
            var index = table.IndexOf(row);
            table.RemoveAt(index);
            row.Removed = true;
            if (row.Committed != null)
            {
                _removed.Add((row, index));
            }
            foreach (var other in AllRows())
            {
                foreach (var property in other.Metadata.LinksTo(row.Metadata.Type))
                {
                    var value = property.GetValue(other.Owner);
                    if (property.Kind == PropertyKind.List)
                    {
                        (value as IRealmList)?.RemoveRow(row);
                    }
                    else if ((value as RealmObject)?.ManagedRow == row)
                    {
                        property.SetStored(other.Owner, null);
                    }
                }
            }
        }

        #region Transactions

        public void BeginWrite(Realm realm)
        {
            if (IsInTransaction)
            {
                throw new InvalidOperationException("The Realm is already in a write transaction.");
            }
            _writeLock.Wait();
            lock (Sync)
            {
                _writer = realm;
                Volatile.Write(ref _writerThread, Environment.CurrentManagedThreadId);
            }
        }

        private void EndWrite()
        {
            _removed.Clear();
            _writer = null;
            Volatile.Write(ref _writerThread, 0);
            _writeLock.Release();
        }

        /// <summary>
        /// Adds what managed plain objects now link to, brings the aliases of plain objects in
        /// line, records each row's state and tells the subscriptions what changed.
        /// </summary>
        public void Commit()
        {
            var deliveries = new List<Action>();
            lock (Sync)
            {
                try
                {
                    AddLinkedObjects();
                    SyncAliases();
                }
                catch
                {
                    RollbackLocked();
                    throw;
                }
                var touched = new HashSet<RealmRow>();
                foreach (var row in AllRows())
                {
                    var state = row.Metadata.Capture(row.Owner);
                    if (row.Committed == null || !ObjectMetadata.SameState(state, row.Committed))
                    {
                        touched.Add(row);
                    }
                    row.Committed = state;
                }
                foreach (var subscription in _subscriptions)
                {
                    var delivery = subscription.Changes(touched);
                    if (delivery != null)
                    {
                        deliveries.Add(delivery);
                    }
                }
                EndWrite();
            }
            // Subscriptions are run here on the committing thread, after the lock is released and
            // before Commit returns; Realm itself delivers change notifications asynchronously, on
            // the thread where each subscription was made, once the commit has been done.
            foreach (var delivery in deliveries)
            {
                delivery();
            }
        }

        public void Rollback()
        {
            lock (Sync)
            {
                RollbackLocked();
            }
        }

        /// <summary>
        /// Drops the rows added in the transaction, puts the removed ones back and restores every
        /// row's state at the last commit.
        /// </summary>
        private void RollbackLocked()
        {
            foreach (var table in _tables.Values)
            {
                foreach (var row in table.Where(row => row.Committed == null))
                {
                    row.Removed = true;
                }
                table.RemoveAll(row => row.Committed == null);
            }
            for (var i = _removed.Count - 1; i >= 0; i--)
            {
                var (row, index) = _removed[i];
                var table = Table(row.Metadata.Type);
                table.Insert(Math.Min(index, table.Count), row);
                row.Removed = false;
            }
            foreach (var row in AllRows())
            {
                row.Metadata.Restore(row.Owner, row.Committed);
                foreach (var alias in row.Aliases())
                {
                    row.Metadata.Restore(alias, row.Committed);
                }
            }
            EndWrite();
        }

        /// <summary>
        /// A plain object's properties are not seen as they are set, so an unmanaged object linked
        /// to, or a plain list given to, a managed plain object is added here.
        /// </summary>
        private void AddLinkedObjects()
        {
            foreach (var row in AllRows().Where(row => row.Metadata.Helper == null).ToList())
            {
                foreach (var property in row.Metadata.Properties)
                {
                    var value = property.GetValue(row.Owner);
                    if (property.Kind == PropertyKind.Object && value is RealmObject linked && !linked.IsManaged)
                    {
                        _writer.Add(linked, true);
                    }
                    else if (property.Kind == PropertyKind.List && value != null && !(value is IRealmList))
                    {
                        var list = property.CreateList(row.Owner);
                        foreach (var item in ((IEnumerable)value).Cast<object>().ToList())
                        {
                            if (item is RealmObject linkedItem && !linkedItem.IsManaged)
                            {
                                _writer.Add(linkedItem, true);
                            }
                            list.AddInternal(item);
                        }
                        property.SetStored(row.Owner, list);
                    }
                }
            }
        }

        /// <summary>
        /// A value changed on an alias of a plain object is written to the owner, then every alias
        /// gets the owner's values and links.
        /// </summary>
        private void SyncAliases()
        {
            foreach (var row in AllRows())
            {
                var aliases = row.Aliases();
                if (aliases.Count == 0)
                {
                    continue;
                }
                var properties = row.Metadata.Properties;
                var baseline = row.Committed ?? row.Metadata.Capture(row.Owner);
                foreach (var alias in aliases)
                {
                    for (var i = 0; i < properties.Length; i++)
                    {
                        var value = properties[i].GetValue(alias);
                        if (properties[i].Kind == PropertyKind.Value && !Equals(value, baseline[i]))
                        {
                            properties[i].SetStored(row.Owner, value);
                        }
                    }
                }
                foreach (var alias in aliases)
                {
                    foreach (var property in properties)
                    {
                        property.SetStored(alias, property.GetValue(row.Owner));
                    }
                }
            }
        }

        #endregion

        #region Notifications

        public IDisposable Subscribe(ISubscription subscription)
        {
            lock (Sync)
            {
                _subscriptions.Add(subscription);
            }
            return subscription;
        }

        public void Unsubscribe(ISubscription subscription)
        {
            lock (Sync)
            {
                _subscriptions.Remove(subscription);
            }
        }

        /// <summary>
        /// True when the row, or a row its links and lists reach, changed in the commit.
        /// </summary>
        public static bool Reaches(RealmRow row, HashSet<RealmRow> touched, HashSet<RealmRow> seen)
        {
            if (touched.Contains(row))
            {
                return true;
            }
            if (!seen.Add(row) || row.Committed == null)
            {
                return false;
            }
            foreach (var value in row.Committed)
            {
                if (value is RealmRow linked && Reaches(linked, touched, seen))
                {
                    return true;
                }
                if (value is object[] items && items.OfType<RealmRow>().Any(item => Reaches(item, touched, seen)))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }

    internal interface ISubscription : IDisposable
    {
        /// <summary>
        /// The change set since the last commit as a delivery to run, or null when nothing changed.
        /// </summary>
        Action Changes(HashSet<RealmRow> touched);
    }
}
