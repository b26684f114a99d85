// Stand-in for Xamarin.Android's Android.Runtime.TypeManager: the table through which the runtime
// finds the .NET type that wraps a Java class of a binding library.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    public static class TypeManager
    {
        static readonly Dictionary<string, Converter<string, Type>> packageLookups = new Dictionary<string, Converter<string, Type>>();

        /// <summary>
        /// Registers the lookup function that owns each Java package prefix; the prefix at index i
        /// is served by the lookup at index i.
        /// </summary>
        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            if (packages.Length != lookups.Length)
                throw new ArgumentException("Each package needs exactly one lookup.", nameof(lookups));
            lock (packageLookups)
            {
                for (int i = 0; i < packages.Length; i++)
                    packageLookups[packages[i]] = lookups[i];
            }
        }

        /// <summary>
        /// Finds the entry "java/name:Managed.Name" whose Java name is <paramref name="javaType"/>
        /// and returns its managed name in the form Type.GetType takes (nested types joined by +),
        /// or null when the table has no such entry.
        /// </summary>
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            foreach (var entry in mappings)
            {
                int colon = entry.IndexOf(':');
                if (colon == javaType.Length && string.CompareOrdinal(entry, 0, javaType, 0, colon) == 0)
                    return entry.Substring(colon + 1).Replace('/', '+');
            }
            return null;
        }

        /// <summary>
        /// Resolves a Java class name (com/example/Outer$Inner) through the lookup registered for
        /// its package; null when no lookup owns the package or the lookup knows no such class.
        /// </summary>
        public static Type GetJavaToManagedType(string javaClass)
        {
            int slash = javaClass.LastIndexOf('/');
            Converter<string, Type> lookup;
            lock (packageLookups)
            {
                if (slash < 0 || !packageLookups.TryGetValue(javaClass.Substring(0, slash), out lookup))
                    return null;
            }
            return lookup(javaClass);
        }
    }
}
