// Stand-in for the schema Realm .NET reads from the model classes: which properties are stored
// (the woven ones, or a plain class's auto-properties), the primary key, the backlinks and the
// weaver's helper, found once per class by reflection.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Realms.Schema;
using Realms.Weaving;

namespace Realms
{
    internal enum PropertyKind
    {
        Value,
        Object,
        List
    }

    /// <summary>
    /// One stored property. A woven class keeps its managed values in the object's row, a plain
    /// class in its auto-property's backing field.
    /// </summary>
    internal sealed class PersistedProperty
    {
        public PersistedProperty(PropertyInfo info, FieldInfo backingField, bool woven)
        {
            Info = info;
            BackingField = backingField;
            Woven = woven;
            var type = info.PropertyType;
            if (typeof(RealmObject).IsAssignableFrom(type))
            {
                Kind = PropertyKind.Object;
                ElementType = type;
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
            {
                Kind = PropertyKind.List;
                ElementType = type.GetGenericArguments()[0];
            }
        }

        public PropertyInfo Info { get; }

        public string Name => Info.Name;

        public FieldInfo BackingField { get; }

        public bool Woven { get; }

        public PropertyKind Kind { get; }

        /// <summary>
        /// The linked class, or the item type of a list.
        /// </summary>
        public Type ElementType { get; }

        public bool LinksTo(Type type) => Kind != PropertyKind.Value && ElementType.IsAssignableFrom(type);

        public object GetValue(RealmObject obj) => Info.GetValue(obj);

        /// <summary>
        /// Writes the stored value directly, without the checks and side effects of the setter.
        /// </summary>
        public void SetStored(RealmObject obj, object value)
        {
            if (Woven)
            {
                var values = obj.StandaloneOrManagedRow.Values;
                lock (values)
                {
                    values[Name] = value;
                }
            }
            else if (BackingField != null)
            {
                BackingField.SetValue(obj, value);
            }
            else
            {
                Info.SetValue(obj, value);
            }
        }

        public IRealmList CreateList(RealmObject owner)
        {
            return (IRealmList)Activator.CreateInstance(typeof(RealmList<>).MakeGenericType(ElementType),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { owner }, null);
        }
    }

    /// <summary>
    /// A backlink property of a plain class: an auto-property whose backing field is given the query.
    /// </summary>
    internal sealed class BacklinkProperty
    {
        public PropertyInfo Info { get; set; }

        public FieldInfo BackingField { get; set; }

        public Type SourceType { get; set; }

        public string SourceProperty { get; set; }
    }

    internal sealed class ObjectMetadata
    {
        private static readonly ConcurrentDictionary<Type, ObjectMetadata> _cache = new ConcurrentDictionary<Type, ObjectMetadata>();

        private readonly ConcurrentDictionary<Type, PersistedProperty[]> _linksTo = new ConcurrentDictionary<Type, PersistedProperty[]>();

        private ObjectMetadata(Type type)
        {
            Type = type;
            Schema = new ObjectSchema();
            var woven = type.GetCustomAttribute<WovenAttribute>();
            if (woven != null)
            {
                Helper = (IRealmObjectHelper)Activator.CreateInstance(woven.HelperType, true);
            }

            var properties = new List<PersistedProperty>();
            var backlinks = new List<BacklinkProperty>();
            for (var t = type; t != typeof(RealmObject) && t != null; t = t.BaseType)
            {
                foreach (var info in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    var field = t.GetField("<" + info.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
                    var backlink = info.GetCustomAttribute<BacklinkAttribute>();
                    if (backlink != null)
                    {
                        if (field != null)
                        {
                            backlinks.Add(new BacklinkProperty
                            {
                                Info = info,
                                BackingField = field,
                                SourceType = info.PropertyType.GetGenericArguments()[0],
                                SourceProperty = backlink.Property
                            });
                        }
                        continue;
                    }
                    if (info.GetCustomAttribute<IgnoredAttribute>() != null || info.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    if (Helper != null ? info.GetCustomAttribute<WovenPropertyAttribute>() != null : field != null)
                    {
                        var property = new PersistedProperty(info, Helper != null ? null : field, Helper != null);
                        properties.Add(property);
                        if (info.GetCustomAttribute<PrimaryKeyAttribute>() != null)
                        {
                            // Realm rejects a class with more than one [PrimaryKey] property. This
                            // stub does no check and keeps the last one it meets while walking the
                            // class and its base types.
                            PrimaryKey = property;
                        }
                    }
                }
            }
            Properties = properties.ToArray();
            Backlinks = backlinks.ToArray();
        }

        public static ObjectMetadata For(Type type) => _cache.GetOrAdd(type, t => new ObjectMetadata(t));

        public Type Type { get; }

        public ObjectSchema Schema { get; }

        /// <summary>
        /// The weaver's helper; null for a plain class.
        /// </summary>
        public IRealmObjectHelper Helper { get; }

        public PersistedProperty PrimaryKey { get; }

        public PersistedProperty[] Properties { get; }

        public BacklinkProperty[] Backlinks { get; }

        /// <summary>
        /// The link and list properties that can hold an object of the given class.
        /// </summary>
        public PersistedProperty[] LinksTo(Type type) => _linksTo.GetOrAdd(type, t => Properties.Where(p => p.LinksTo(t)).ToArray());

        public PersistedProperty Property(string name) => Properties.FirstOrDefault(p => p.Name == name)
            ?? throw new MissingMemberException(Type.Name, name);

        /// <summary>
        /// Gives a new unmanaged plain object its empty lists and backlinks, which the weaver
        /// would have initialised.
        /// </summary>
        public void InitUnmanaged(RealmObject obj)
        {
            if (Helper != null)
            {
                return;
            }
            foreach (var property in Properties)
            {
                if (property.Kind == PropertyKind.List && property.BackingField != null && property.BackingField.GetValue(obj) == null)
                {
                    property.BackingField.SetValue(obj, Activator.CreateInstance(typeof(List<>).MakeGenericType(property.ElementType)));
                }
            }
            foreach (var backlink in Backlinks)
            {
                var empty = Array.CreateInstance(backlink.SourceType, 0);
                backlink.BackingField.SetValue(obj, Queryable.AsQueryable(empty));
            }
        }

        /// <summary>
        /// The value state of an object: values, linked rows and list items (rows for objects).
        /// </summary>
        public object[] Capture(RealmObject obj)
        {
            var state = new object[Properties.Length];
            for (var i = 0; i < Properties.Length; i++)
            {
                var property = Properties[i];
                var value = property.GetValue(obj);
                switch (property.Kind)
                {
                    case PropertyKind.Object:
                        state[i] = RowOf(value);
                        break;
                    case PropertyKind.List:
                        state[i] = value == null ? Array.Empty<object>() : ((IEnumerable)value).Cast<object>().Select(RowOf).ToArray();
                        break;
                    default:
                        state[i] = value;
                        break;
                }
            }
            return state;
        }

        public static bool SameState(object[] a, object[] b)
        {
            for (var i = 0; i < a.Length; i++)
            {
                if (a[i] is object[] listA && b[i] is object[] listB ? !listA.SequenceEqual(listB) : !Equals(a[i], b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a captured state back (rolling a transaction back).
        /// </summary>
        public void Restore(RealmObject obj, object[] state)
        {
            for (var i = 0; i < Properties.Length; i++)
            {
                var property = Properties[i];
                switch (property.Kind)
                {
                    case PropertyKind.Object:
                        property.SetStored(obj, (state[i] as RealmRow)?.Owner ?? state[i]);
                        break;
                    case PropertyKind.List:
                        (property.GetValue(obj) as IRealmList)?.Reset(((object[])state[i]).Select(item => (item as RealmRow)?.Owner ?? item));
                        break;
                    default:
                        property.SetStored(obj, state[i]);
                        break;
                }
            }
        }

        private static object RowOf(object value) => (value as RealmObject)?.ManagedRow ?? value;
    }
}
