// Stand-in for Realm .NET's Realm (Realms): an instance opened on the in-memory store of a Realm
// path (Realm.GetInstance), with Add (update by primary key), All, Find, Remove, RemoveAll and
// write transactions (Write).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Realms
{
    public class Realm : IDisposable
    {
        private Realm(RealmConfiguration config)
        {
            Store = RealmStore.Get(config.DatabasePath);
        }

        internal RealmStore Store { get; }

        public static Realm GetInstance(RealmConfiguration config)
        {
            return new Realm(config);
        }

        /// <summary>
        /// Runs the action in a write transaction and commits it; if the action throws, its
        /// changes are rolled back. Another thread's write waits until this one ends.
        /// </summary>
        public void Write(Action action)
        {
            Store.BeginWrite(this);
            try
            {
                action();
            }
            catch
            {
                Store.Rollback();
                throw;
            }
            Store.Commit();
        }

        public bool Refresh()
        {
            return false;
        }

        /// <summary>
        /// Makes the object managed, with the objects its links and lists reach. An object whose
        /// primary key is already stored fails, unless update is set: then its values are written
        /// onto the stored object.
        /// </summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            lock (Store.Sync)
            {
                Store.RequireWrite();
                AddObject(obj, update);
            }
            return obj;
        }

        private void AddObject(RealmObject obj, bool update)
        {
            if (obj.IsManaged)
            {
                if (obj.Realm.Store != Store)
                {
                    throw new InvalidOperationException("The object is managed by another Realm.");
                }
                if (!obj.IsValid)
                {
                    throw new InvalidOperationException("The object has been removed from the Realm.");
                }
                return;
            }
            var metadata = obj.Metadata;
            object primaryKey = null;
            var hasKey = false;
            if (metadata.PrimaryKey != null)
            {
                if (metadata.Helper != null)
                {
                    hasKey = metadata.Helper.TryGetPrimaryKeyValue(obj, out primaryKey);
                }
                else
                {
                    primaryKey = metadata.PrimaryKey.GetValue(obj);
                    hasKey = true;
                }
            }
            var existing = hasKey ? Store.FindRow(metadata, primaryKey) : null;
            if (existing != null && !update)
            {
                throw new InvalidOperationException($"A {metadata.Type.Name} with the primary key {primaryKey} already exists.");
            }
            var row = existing;
            if (row == null)
            {
                row = obj.StandaloneOrManagedRow;
                if (hasKey && metadata.Helper != null)
                {
                    row.Values[metadata.PrimaryKey.Name] = primaryKey;
                }
                Store.Table(metadata.Type).Add(row);
            }
            obj.Bind(this, row);
            if (metadata.Helper != null)
            {
                metadata.Helper.CopyToRealm(obj, update, existing == null);
            }
            else
            {
                CopyPlain(obj, existing?.Owner, update);
                existing?.AddAlias(obj);
            }
            SetBacklinks(obj);
        }

        /// <summary>
        /// Adds what a plain object links to, turns its lists into Realm lists and, for an update,
        /// writes its values onto the stored object, whose lists it then shares.
        /// </summary>
        private void CopyPlain(RealmObject obj, RealmObject stored, bool update)
        {
            foreach (var property in obj.Metadata.Properties)
            {
                var value = property.GetValue(obj);
                switch (property.Kind)
                {
                    case PropertyKind.Object:
                        if (value is RealmObject linked)
                        {
                            AddObject(linked, update);
                            value = linked.ManagedRow.Owner;
                        }
                        property.SetStored(obj, value);
                        break;
                    case PropertyKind.List:
                        var items = value == null ? new List<object>() : ((IEnumerable)value).Cast<object>().ToList();
                        var list = stored != null ? (IRealmList)property.GetValue(stored) : property.CreateList(obj);
                        if (stored != null)
                        {
                            list.ClearInternal();
                        }
                        foreach (var item in items)
                        {
                            if (item is RealmObject linkedItem)
                            {
                                AddObject(linkedItem, update);
                            }
                            list.AddInternal(item);
                        }
                        value = list;
                        property.SetStored(obj, value);
                        break;
                }
                if (stored != null)
                {
                    property.SetStored(stored, value);
                }
            }
        }

        private void SetBacklinks(RealmObject obj)
        {
            foreach (var backlink in obj.Metadata.Backlinks)
            {
                var method = typeof(Realm).GetMethod(nameof(Backlinks), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .MakeGenericMethod(backlink.SourceType);
                backlink.BackingField.SetValue(obj, method.Invoke(this, new object[] { obj, backlink.SourceProperty }));
            }
        }

        internal IQueryable<T> Backlinks<T>(RealmObject target, string sourceProperty) where T : RealmObject
        {
            var property = ObjectMetadata.For(typeof(T)).Property(sourceProperty);
            return new RealmResults<T>(this, () => Store.Table(typeof(T)).Where(row => Store.Links(row, property, target.ManagedRow)));
        }

        /// <summary>
        /// All stored objects of the class, as a live query: each enumeration reads the store anew.
        /// </summary>
        public IQueryable<T> All<T>() where T : RealmObject
        {
            return new RealmResults<T>(this, () => Store.Table(typeof(T)));
        }

        public T Find<T>(long? primaryKey) where T : RealmObject
        {
            return (T)FindByKey(typeof(T), primaryKey);
        }

        public T Find<T>(string primaryKey) where T : RealmObject
        {
            return (T)FindByKey(typeof(T), primaryKey);
        }

        private RealmObject FindByKey(Type type, object primaryKey)
        {
            var metadata = ObjectMetadata.For(type);
            if (metadata.PrimaryKey == null)
            {
                throw new InvalidOperationException($"{type.Name} has no primary key.");
            }
            lock (Store.Sync)
            {
                return Store.FindRow(metadata, primaryKey)?.Owner;
            }
        }

        /// <summary>
        /// Removes the object; links to it become null and lists drop it.
        /// </summary>
        public void Remove(RealmObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            if (!obj.IsManaged)
            {
                throw new ArgumentException("The object is not managed by a Realm, so it cannot be removed.", nameof(obj));
            }
            lock (Store.Sync)
            {
                Store.RequireWrite();
                Store.RemoveRow(obj.ManagedRow);
            }
        }

        public void RemoveAll()
        {
            lock (Store.Sync)
            {
                Store.RequireWrite();
                foreach (var row in Store.AllRows().ToList())
                {
                    Store.RemoveRow(row);
                }
            }
        }

        /// <summary>
        /// Closes this instance; the store and its objects stay for the other instances.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
