using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Realms;

namespace VallaNix
{
    /// <summary>
    /// Copies records property by property, matched by name, and walks a route's object graph to
    /// find records by id.
    /// </summary>
    public static class UtilsReflection
    {
        /// <summary>
        /// A new T with every property of src that T has under the same name and can hold;
        /// references are shared, and the items of a read-only list are added to T's list.
        /// </summary>
        public static T GetAutoFilled<T>(object src) where T : new()
        {
            if (src == null)
            {
                return default(T);
            }
            var dst = new T();
            foreach (var (srcProp, dstProp) in MatchingProperties(src.GetType(), typeof(T)))
            {
                if (dstProp.CanWrite)
                {
                    object value = srcProp.GetValue(src);
                    if (value == null || dstProp.PropertyType.IsInstanceOfType(value))
                    {
                        dstProp.SetValue(dst, value);
                    }
                }
                else if (IsList(dstProp.PropertyType) && srcProp.GetValue(src) is IEnumerable items && dstProp.GetValue(dst) is IList list)
                {
                    foreach (var item in items)
                    {
                        list.Add(item);
                    }
                }
            }
            return dst;
        }

        /// <summary>
        /// A copy of src as GetAutoFilled makes it.
        /// </summary>
        public static T GetAutoFilled<T>(this T src) where T : new()
        {
            return GetAutoFilled<T>((object)src);
        }

        /// <summary>
        /// A new, unmanaged record with the simple fields of src (numbers, texts, flags, times);
        /// related records, lists and ignored properties are left for the caller. A text primary
        /// key (a local key) is not copied: the new record keeps its own.
        /// </summary>
        public static T GetAutoFilledRealmDBRec<T>(this T src) where T : RealmObject, new()
        {
            if (src == null)
            {
                return null;
            }
            var dst = new T();
            foreach (var (srcProp, dstProp) in MatchingProperties(src.GetType(), typeof(T)))
            {
                if (dstProp.CanWrite && IsSimple(dstProp.PropertyType) && dstProp.PropertyType == srcProp.PropertyType && !IsIgnored(dstProp)
                    && !(dstProp.PropertyType == typeof(string) && dstProp.GetCustomAttribute<PrimaryKeyAttribute>(true) != null))
                {
                    dstProp.SetValue(dst, srcProp.GetValue(src));
                }
            }
            return dst;
        }

        /// <summary>
        /// A new T with the properties of src that have the same name and the same type.
        /// </summary>
        public static T GetAutoFilledMatchTypes<T>(object src) where T : new()
        {
            return GetAutoFilledOneLevelDeep<T>(src, true);
        }

        /// <summary>
        /// A new T filled from src by name. With matchTypes only properties of the same type are
        /// taken, as in GetAutoFilledMatchTypes; without it simple values are converted (a double
        /// amount to a decimal one) and a related object of another type is filled the same way,
        /// one level deep, e.g. a task's amounts into an amounts DTO.
        /// </summary>
        public static T GetAutoFilledOneLevelDeep<T>(object src, bool matchTypes) where T : new()
        {
            return (T)FillConverted(src, typeof(T), matchTypes ? 0 : 1, matchTypes);
        }

        private static object FillConverted(object src, Type dstType, int depth, bool matchTypes)
        {
            var dst = Activator.CreateInstance(dstType);
            foreach (var (srcProp, dstProp) in MatchingProperties(src.GetType(), dstType))
            {
                if (!dstProp.CanWrite)
                {
                    continue;
                }
                object value = srcProp.GetValue(src);
                if (dstProp.PropertyType == srcProp.PropertyType)
                {
                    dstProp.SetValue(dst, value);
                }
                else if (matchTypes || value == null)
                {
                    continue;
                }
                else if (IsSimple(dstProp.PropertyType) && IsSimple(srcProp.PropertyType))
                {
                    Type target = Nullable.GetUnderlyingType(dstProp.PropertyType) ?? dstProp.PropertyType;
                    dstProp.SetValue(dst, Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture));
                }
                else if (depth > 0 && dstProp.PropertyType.IsClass && !typeof(IEnumerable).IsAssignableFrom(dstProp.PropertyType)
                    && dstProp.PropertyType.GetConstructor(Type.EmptyTypes) != null)
                {
                    dstProp.SetValue(dst, FillConverted(value, dstProp.PropertyType, depth - 1, false));
                }
            }
            return dst;
        }

        /// <summary>
        /// Copies the simple fields of src, except the primary key, onto dst (a stored record, so
        /// inside a write transaction) and returns dst.
        /// </summary>
        public static T UpdateFields<T>(T src, T dst)
        {
            foreach (var (srcProp, dstProp) in MatchingProperties(src.GetType(), dst.GetType()))
            {
                if (dstProp.CanWrite && IsSimple(dstProp.PropertyType) && dstProp.PropertyType == srcProp.PropertyType
                    && !IsIgnored(dstProp) && dstProp.GetCustomAttribute<PrimaryKeyAttribute>(true) == null)
                {
                    dstProp.SetValue(dst, srcProp.GetValue(src));
                }
            }
            return dst;
        }

        /// <summary>
        /// Gives obj, found under parent, the permanent id of the mapping: the database manager
        /// replaces the record with a copy under the new key.
        /// </summary>
        public static void ChangeRealmId(RealmObject obj, RealmObject parent, EndPointIdMap map)
        {
            ((DatabaseManager)DatabaseManager.GetDatabaseManager()).UpdateCommonIdsAfterSave(map, obj, parent);
        }

        /// <summary>
        /// Finds the record of one of the given types (any type when none are given) with the id
        /// among the route and the records under it: the record, its parent, the parent's
        /// property holding it, its index in that list (-1 outside a list) and whether it is in a
        /// list. All are empty when there is no such record.
        /// </summary>
        public static (RealmObject obj, RealmObject parent, PropertyInfo property, int index, bool isList) FindObjectByIdFromRoute(RealmRoute route, long? id, List<Type> types)
        {
            if (route == null || id == null)
            {
                return (null, null, null, -1, false);
            }
            return Traverse(route).FirstOrDefault(found =>
                (types == null || types.Count == 0 || types.Any(t => t.IsInstanceOfType(found.obj)))
                && GetIdValOfRealmObject(found.obj) == id);
        }

        /// <summary>
        /// The temporary (negative) ids of the route and of the records under it.
        /// </summary>
        public static List<long> GetNegativeIds(RealmRoute route)
        {
            return Traverse(route)
                .Select(found => GetIdValOfRealmObject(found.obj))
                .Where(id => id < 0)
                .Select(id => id.Value)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The value of the record's primary key when it is a number, else null.
        /// </summary>
        public static long? GetIdValOfRealmObject(object realmObject)
        {
            var keyProperty = realmObject != null ? GetPrimaryKeyPropInfoOfRealmObject(realmObject, true) : null;
            object value = keyProperty?.GetValue(realmObject);
            return value is long || value is int ? Convert.ToInt64(value) : (long?)null;
        }

        /// <summary>
        /// The property marked as the primary key; inherit also looks at attributes inherited
        /// from base classes.
        /// </summary>
        public static PropertyInfo GetPrimaryKeyPropInfoOfRealmObject(object realmObject, bool inherit)
        {
            return realmObject.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.GetCustomAttributes(typeof(PrimaryKeyAttribute), inherit).Any());
        }

        /// <summary>
        /// Every record reachable from root through its stored properties (related records and
        /// lists of them), root first, each once.
        /// </summary>
        private static IEnumerable<(RealmObject obj, RealmObject parent, PropertyInfo property, int index, bool isList)> Traverse(RealmObject root)
        {
            var seen = new HashSet<RealmObject>(ReferenceEqualityComparer.Instance);
            var pending = new Queue<(RealmObject obj, RealmObject parent, PropertyInfo property, int index, bool isList)>();
            pending.Enqueue((root, null, null, -1, false));
            seen.Add(root);
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                yield return current;

                foreach (var property in current.obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (IsIgnored(property) || property.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    if (typeof(RealmObject).IsAssignableFrom(property.PropertyType))
                    {
                        if (GetValueOrNull(property, current.obj) is RealmObject child && seen.Add(child))
                        {
                            pending.Enqueue((child, current.obj, property, -1, false));
                        }
                    }
                    else if (IsList(property.PropertyType) && typeof(RealmObject).IsAssignableFrom(property.PropertyType.GetGenericArguments()[0])
                        && GetValueOrNull(property, current.obj) is IList children)
                    {
                        for (int i = 0; i < children.Count; i++)
                        {
                            if (children[i] is RealmObject child && seen.Add(child))
                            {
                                pending.Enqueue((child, current.obj, property, i, true));
                            }
                        }
                    }
                }
            }
        }

        private static IEnumerable<(PropertyInfo src, PropertyInfo dst)> MatchingProperties(Type srcType, Type dstType)
        {
            foreach (var dstProp in dstType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var srcProp = srcType.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == dstProp.Name);
                if (srcProp != null && srcProp.CanRead && srcProp.GetIndexParameters().Length == 0 && dstProp.GetIndexParameters().Length == 0
                    && !dstProp.DeclaringType.IsAssignableFrom(typeof(RealmObject)))
                {
                    yield return (srcProp, dstProp);
                }
            }
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(DateTimeOffset);
        }

        private static bool IsIgnored(PropertyInfo property)
        {
            return property.GetCustomAttribute<IgnoredAttribute>(true) != null;
        }

        /// <summary>
        /// IList&lt;X&gt;, the type of the records' to-many properties.
        /// </summary>
        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>);
        }

        /// <summary>
        /// Computed properties can fail on a record that is not fully linked; those count as
        /// empty.
        /// </summary>
        private static object GetValueOrNull(PropertyInfo property, object obj)
        {
            try
            {
                return property.GetValue(obj);
            }
            catch (TargetInvocationException)
            {
                return null;
            }
        }
    }
}
