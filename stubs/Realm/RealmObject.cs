// Stand-in for Realm .NET's RealmObject (Realms): the base of every model class. An unmanaged
// object keeps its own values; Realm.Add makes it managed. A woven class then reads and writes its
// row through the accessors below, a plain class keeps using its auto-properties, which the store
// reads and compares at each commit.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Realms.Schema;

namespace Realms
{
    public class RealmObject : INotifyPropertyChanged
    {
        private Realms.Realm _realm;
        private RealmRow _row;

        protected RealmObject()
        {
            Metadata.InitUnmanaged(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsManaged => _realm != null;

        /// <summary>
        /// False once the object has been removed from its Realm.
        /// </summary>
        public bool IsValid => _realm == null || !_row.Removed;

        public Realms.Realm Realm => _realm;

        public ObjectSchema ObjectSchema => _realm == null ? null : Metadata.Schema;

        internal ObjectMetadata Metadata => ObjectMetadata.For(GetType());

        internal RealmRow ManagedRow => _realm == null ? null : _row;

        /// <summary>
        /// The row of a managed object; an unmanaged object gets a row of its own for accessor
        /// calls, which Add keeps.
        /// </summary>
        internal RealmRow StandaloneOrManagedRow => _row ??= new RealmRow(Metadata, this);

        internal void Bind(Realms.Realm realm, RealmRow row)
        {
            _realm = realm;
            _row = row;
        }

        /// <summary>
        /// Two managed objects are equal when they stand for the same stored object.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj) || (_realm != null && obj is RealmObject other && other._realm != null && other._row == _row);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(ManagedRow?.Owner ?? this);
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Accessors of woven properties

        private object GetValue(string propertyName)
        {
            if (Metadata.Helper == null)
            {
                return Metadata.Property(propertyName).GetValue(this);
            }
            var row = StandaloneOrManagedRow;
            lock (row.Values)
            {
                return row.Values.TryGetValue(propertyName, out var value) ? value : null;
            }
        }

        private void SetValue(string propertyName, object value, bool unique = false)
        {
            _realm?.Store.RequireWrite();
            if (unique && _realm != null)
            {
                _realm.Store.RequireUnique(this, Metadata.Property(propertyName), value);
            }
            if (Metadata.Helper == null)
            {
                Metadata.Property(propertyName).Info.SetValue(this, value);
                return;
            }
            var row = StandaloneOrManagedRow;
            lock (row.Values)
            {
                row.Values[propertyName] = value;
            }
        }

        protected string GetStringValue(string propertyName) => (string)GetValue(propertyName);

        /// <summary>
        /// Public: the data code also sets a string property by name on any Realm object.
        /// </summary>
        public void SetStringValue(string propertyName, string value) => SetValue(propertyName, value);

        protected void SetStringValueUnique(string propertyName, string value) => SetValue(propertyName, value, true);

        protected bool GetBooleanValue(string propertyName) => (bool?)GetValue(propertyName) ?? false;

        protected void SetBooleanValue(string propertyName, bool value) => SetValue(propertyName, value);

        protected bool? GetNullableBooleanValue(string propertyName) => (bool?)GetValue(propertyName);

        protected void SetNullableBooleanValue(string propertyName, bool? value) => SetValue(propertyName, value);

        protected double? GetNullableDoubleValue(string propertyName) => (double?)GetValue(propertyName);

        protected void SetNullableDoubleValue(string propertyName, double? value) => SetValue(propertyName, value);

        protected DateTimeOffset GetDateTimeOffsetValue(string propertyName) => (DateTimeOffset?)GetValue(propertyName) ?? default;

        protected void SetDateTimeOffsetValue(string propertyName, DateTimeOffset value) => SetValue(propertyName, value);

        protected RealmInteger<T> GetRealmIntegerValue<T>(string propertyName) where T : struct
        {
            return new RealmInteger<T>((T?)GetValue(propertyName) ?? default(T));
        }

        protected void SetRealmIntegerValue<T>(string propertyName, RealmInteger<T> value) where T : struct
        {
            SetValue(propertyName, value.Value);
        }

        protected RealmInteger<T>? GetNullableRealmIntegerValue<T>(string propertyName) where T : struct
        {
            var value = (T?)GetValue(propertyName);
            return value == null ? (RealmInteger<T>?)null : new RealmInteger<T>(value.Value);
        }

        protected void SetNullableRealmIntegerValue<T>(string propertyName, RealmInteger<T>? value) where T : struct
        {
            SetValue(propertyName, value?.Value);
        }

        protected void SetNullableRealmIntegerValueUnique<T>(string propertyName, RealmInteger<T>? value) where T : struct
        {
            SetValue(propertyName, value?.Value, true);
        }

        protected T GetObjectValue<T>(string propertyName) where T : RealmObject => (T)GetValue(propertyName);

        /// <summary>
        /// An unmanaged object set here is added to the Realm, as Realm does.
        /// </summary>
        protected void SetObjectValue<T>(string propertyName, T value) where T : RealmObject
        {
            if (value != null && _realm != null && !value.IsManaged)
            {
                _realm.Store.RequireWrite();
                _realm.Add(value);
            }
            SetValue(propertyName, value?.ManagedRow?.Owner ?? value);
        }

        /// <summary>
        /// The object's list; adding an unmanaged object to it adds the object to the Realm.
        /// </summary>
        protected IList<T> GetListValue<T>(string propertyName)
        {
            var row = StandaloneOrManagedRow;
            lock (row.Values)
            {
                if (!row.Values.TryGetValue(propertyName, out var list))
                {
                    row.Values[propertyName] = list = new RealmList<T>(this);
                }
                return (IList<T>)list;
            }
        }

        /// <summary>
        /// A live query of the objects whose property named in this property's Backlink attribute
        /// links to this object.
        /// </summary>
        protected IQueryable<T> GetBacklinks<T>(string propertyName) where T : RealmObject
        {
            var info = GetType().GetProperty(propertyName);
            var source = info.GetCustomAttributes(typeof(BacklinkAttribute), true).Cast<BacklinkAttribute>().First().Property;
            return _realm.Backlinks<T>(this, source);
        }

        #endregion
    }
}
