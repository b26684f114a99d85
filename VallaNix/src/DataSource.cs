/*
 * Keeps in-memory lists of backend reference data, one cache entry per item type, and serves them
 * through the static DataSource facade. The cached types depend on the user's mode when a
 * DataSourceCache is built, so UserChanged replaces the cache and forces a reload. List getters
 * refresh an outdated entry first and then sort or filter; single-item lookups search only what is
 * already loaded and, for customers, cargos and units, fall back to the local database. Refresh
 * failures are logged or swallowed, so callers get stale or empty lists instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using VallaNix.Utilities;

namespace VallaNix
{
    /// <summary>
    /// Holds one type's list and the time it was last loaded; refreshFunc is the backend call that
    /// reloads it.
    /// </summary>
    public class DataSourceCacheEntry<T> : IDataSourceCacheEntry
    {
        public List<T> Items { get; set; }
        public DateTime? RefreshedDt { get; set; }

        private readonly Func<Task<List<T>>> refreshFunc;

        public DataSourceCacheEntry(Func<Task<List<T>>> refreshFunc)
        {
            this.refreshFunc = refreshFunc;
        }
        public async Task RefreshIfOutdatedAsync()
        {
            try
            {
                var threshold = DateTime.Now - ConstantDefaults.DataSourceCacheRefreshInterval;
                // An entry is outdated when it was never loaded or its last load is older than the
                // refresh interval; with a 10-minute interval, a list loaded 15 minutes ago
                // reloads, one loaded 5 minutes ago does not.
                if (Items is null || RefreshedDt is null || RefreshedDt < threshold)
                {
                    // Only a non-empty result replaces the list; a null or empty result keeps the
                    // old items and the old timestamp, so the next call tries again.
                    if (await refreshFunc() is List<T> items && items.Any())
                    {
                        Items = items;
                        RefreshedDt = DateTime.Now;
                    }
                }
            }
            catch (Exception ex) { Utils.Log(ex); }
        }
    }
    public class DataSourceCache
    {
        /// <summary>
        /// Stays empty for modes other than Customer and Loader, so every lookup then finds no
        /// entry.
        /// </summary>
        private IDataSourceCacheEntry[] CacheEntries = new IDataSourceCacheEntry[] { };
        public DataSourceCache()
        {
            if (R2MSApp.User.Mode == UserMode.Customer)
            {
                // Customers get fourteen entries, loaders only cargos; a second entry of the same
                // type would never be read, since GetCacheEntry takes the first match.
                CacheEntries = new IDataSourceCacheEntry[]
                {
                    new DataSourceCacheEntry<RealmPlace>(Backend.GetPlacesWithCargoIdsAsync),
                    new DataSourceCacheEntry<RealmUnit>(Backend.GetUnitsAsync),
                    new DataSourceCacheEntry<RealmCargo>(Backend.GetCargosAsync),
                    new DataSourceCacheEntry<RealmLoader>(Backend.GetLoadersAsync),
                    new DataSourceCacheEntry<RealmCustomer>(Backend.GetCustomersAsync),
                    new DataSourceCacheEntry<RealmPackageType>(Backend.GetPackageTypesAsync),
                };
                CacheEntries = CacheEntries
                    .Append((new DataSourceCacheEntry<RealmHazMatHazardClass>(Backend.GetHazMatHazardClassesAsync)))
                    .Append((new DataSourceCacheEntry<RealmHazMatPackingGroup>(Backend.GetHazMatPackingGroupsAsync)))
                    .Append((new DataSourceCacheEntry<RealmHazMatPackingType>(Backend.GetHazMatPackingTypesAsync)))
                    .Append((new DataSourceCacheEntry<RealmHazMatSubrisk>(Backend.GetHazMatSubrisksAsync)))
                    .Append((new DataSourceCacheEntry<RealmHazMatTransportType>(Backend.GetHazMatTransportTypesAsync)))
                    .Append((new DataSourceCacheEntry<RealmWasteIdentifier>(Backend.GetWasteIdentifiersAsync)))
                    .Append((new DataSourceCacheEntry<RealmWasteMatterState>(Backend.GetWasteMatterStatesAsync)))
                    .Append((new DataSourceCacheEntry<RealmWasteQuality>(Backend.GetWasteQualitiesAsync)))
                    .ToArray();
            } 
            else if (R2MSApp.User.Mode == UserMode.Loader) 
            {
                CacheEntries = new IDataSourceCacheEntry[]
                {
                    new DataSourceCacheEntry<RealmCargo>(Backend.GetCargosAsync)
                };
            }
        }
        /// <summary>
        /// Matches by the exact entry type, so an unregistered T yields null.
        /// </summary>
        public DataSourceCacheEntry<T> GetCacheEntry<T>() => CacheEntries.OfType<DataSourceCacheEntry<T>>().FirstOrDefault();
        public async Task<List<T>> GetItemsAsync<T>()
        {
            // The entry is refreshed first when outdated; an unregistered type or a never-loaded
            // entry yields a new empty list rather than null.
            var cacheEntry = GetCacheEntry<T>();
            if (cacheEntry != null)
                await cacheEntry.RefreshIfOutdatedAsync();
            return cacheEntry?.Items ?? new List<T>();
        }
        /// <summary>
        /// Searches only the loaded items without refreshing; before the first load, or for an
        /// unregistered type, it returns default(T).
        /// </summary>
        public T GetCachedItem<T>(Func<T, bool> predicate) => GetCacheEntry<T>()?.Items is List<T> items ? items.FirstOrDefault(predicate) : default(T);
        /// <summary>
        /// Entries refresh one after another; reset clears each timestamp so every entry reloads
        /// regardless of age, and a failure in one entry does not stop the rest.
        /// </summary>
        public async Task RefreshAllAsync(bool reset = false)
        {
            foreach (var entry in CacheEntries)
            {
                if (reset)
                    entry.RefreshedDt = null;
                try
                {
                    await entry.RefreshIfOutdatedAsync();
                }
                catch (Exception ex) 
                { 
                    // hide caching error message from user
                }
            }
        }
    }
    public class DataSource
    {
        // singleton pattern
        public static DataSource Instance { get; }

        static DataSource()
        {
            Instance = new DataSource();
        }

        /// <summary>
        /// Built for the user's mode when the singleton is first created; UserChanged swaps in a
        /// new one.
        /// </summary>
        DataSourceCache Cache = new DataSourceCache();

        DataSource() { }

        public void UserChanged()
        {
            // The set of entries depends on the user's mode, so the cache is rebuilt rather than
            // refreshed, then reloaded in full.
            Cache = new DataSourceCache();
            ReloadCaches();
        }

        public static void ReloadCaches()
        {
            // Not awaited: callers return before the reload ends, and until then list getters load
            // outdated entries themselves while cached lookups see nothing.
            _ = Instance.Cache.RefreshAllAsync(true).ConfigureAwait(false);
        }
        public static Task RefreshOutdatedCachesAsync()
        {
            return Instance.Cache.RefreshAllAsync();
        }

        public static async Task<List<RealmPlace>> GetPlacesAsync(bool getDestinationPlaces = false)
        {
            var places = await Instance.Cache.GetItemsAsync<RealmPlace>();
            // Returns a new list sorted by name; the cached list keeps its order.
            return places?.OrderBy(p => p.Name)?.ToList();
        }
        /// <summary>
        /// Looks in the cached customers first and falls back to the local database by id.
        /// </summary>
        public static RealmCustomer GetCustomer(long id) => Instance.Cache.GetCachedItem<RealmCustomer>(c => c.Id == id) ?? R2MSApp.Db.GetObject<RealmCustomer>(id);
        /// <summary>
        /// Cache only, with no database fallback; before places are loaded this returns null.
        /// </summary>
        public static RealmPlace GetPlace(long? id) => Instance.Cache.GetCachedItem<RealmPlace>(p => p.Id == id);
        public static RealmCargo GetCargo(long? id)
        {
            // Depth-first over each cargo and its Subtypes; managed items are cloned before they
            // are inspected and returned, so a match is a clone rather than the stored object.
            RealmCargo FindCargo(IList<RealmCargo> cargos)
            {
                if (cargos is null) return null;
                foreach (var cargo in cargos.Select(c => c.IsManaged ? R2MSApp.Db.CloneCargo(c) : c))
                {
                    var found = cargo.Id == id ? cargo : FindCargo(cargo.Subtypes);
                    if (found != null) return found;
                }
                return null;
            }
            if (id is null) return null;
            // A null id returns early; otherwise a miss anywhere in the cached tree falls back to
            // the local database.
            return FindCargo(Instance.Cache.GetCacheEntry<RealmCargo>()?.Items) ?? R2MSApp.Db.GetObject<RealmCargo>(id.Value);
        }
        public static RealmLoader GetLoader(string ident) => Instance.Cache.GetCachedItem<RealmLoader>(l => l.Ident == ident);
        public static RealmPackageType GetPackageType(string ident) => Instance.Cache.GetCachedItem<RealmPackageType>(t => t.Ident == ident);
        public static RealmUnit GetUnit(long? id) => id is null ? null : Instance.Cache.GetCachedItem<RealmUnit>(u => u.Id == id) ?? R2MSApp.Db.GetObject<RealmUnit>((long)id);

        public static async Task<List<RealmUnit>> GetUnitsAsync()
        {
            return await Instance.Cache.GetItemsAsync<RealmUnit>();
        }
        public static async Task<List<RealmCargo>> GetCargosAsync(bool cargosForOpenOrder, bool noGroups, bool forOrderRow = false)
        {
            var cargos = await Instance.Cache.GetItemsAsync<RealmCargo>();
            var result = cargos;

            var db = DatabaseManager.GetDatabaseManager();
            // With noGroups, subtypes, cloned when managed, are brought into the same list through
            // Flatten, so the filters below see them too; without it the filters apply only to
            // top-level cargos and subtypes stay nested.
            if (noGroups)
                result = cargos.Flatten(c => c.Subtypes.Select(a => a.IsManaged ? db.CloneCargo(a) : a))
                    .ToList();

            // Flags are compared with 'is true', so a null flag excludes a cargo just as false
            // does.
            if (cargosForOpenOrder)
                result = result.Where(c => c.ForOpenOrder is true).ToList();

            if (forOrderRow)
                result = result.Where(c => c.ForOrderRow is true).ToList();

            // Each call returns a new sorted list, even when no flag is set.
            return result.OrderBy(c => c.Name).ToList();
        }
        public static async Task<List<RealmLoader>> GetLoadersAsync()
        {
            var loaders = await Instance.Cache.GetItemsAsync<RealmLoader>();
            loaders = loaders.OrderBy(l => l.Ident).ToList();
            return loaders;
        }
        public static async Task<List<RealmCustomer>> GetCustomersAsync()
        {
            var customers = await Instance.Cache.GetItemsAsync<RealmCustomer>();
            customers = customers.OrderBy(c => c.Name).ToList();
            return customers;
        }
        public static async Task<List<RealmCustomer>> GetCustomersForReverseLogisticsAsync()
        {
            var customers = await Instance.Cache.GetItemsAsync<RealmCustomer>();
            // A null ReverseLogistics flag excludes the customer, as false does.
            customers = customers.Where(c => c.ReverseLogistics is true).OrderBy(c => c.Name).ToList();
            return customers;
        }
        public static async Task<List<RealmExceptionType>> GetExceptionTypesAsync()
        {
            // Reads an entry of type RealmExceptionType; the cache constructor registers none, so
            // this returns an empty list.
            var items = await Instance.Cache.GetItemsAsync<RealmExceptionType>();
            return items;
        }
        public static async Task<List<RealmPackageType>> GetReverseLogisticTypesAsync()
        {
            var items = await GetAllPackageTypesAsync();
            return items.Where(pt => pt.VisibleAtReverseLogistics).ToList();
        }
        public static Task<List<RealmPackageType>> GetAllPackageTypesAsync()
        {
            return Instance.Cache.GetItemsAsync<RealmPackageType>();
        }
        public static async Task<List<RealmWasteIdentifier>> GetWasteIdentifiersAsync()
        {
            var results = await Instance.Cache.GetItemsAsync<RealmWasteIdentifier>();
            results = results.OrderBy(l => l.Ident).ToList();
            return results;
        }
        public static async Task<List<RealmWasteMatterState>> GetWasteMatterStatesAsync()
        {
            var results = await Instance.Cache.GetItemsAsync<RealmWasteMatterState>();
            return results;
        }
        public static async Task<List<RealmHazMatPackingType>> GetHazMatPackingTypesAsync()
        {
            var results = await Instance.Cache.GetItemsAsync<RealmHazMatPackingType>();
            return results;
        }
        public static async Task<List<RealmHazMatTransportType>> GetHazMatTransportTypesAsync()
        {
            var results = await Instance.Cache.GetItemsAsync<RealmHazMatTransportType>();
            return results;
        }
        /// <summary>
        /// Passes any cached type through unsorted and unfiltered.
        /// </summary>
        public static async Task<List<T>> GetItemsAsync<T>()
        {
            var results = await Instance.Cache.GetItemsAsync<T>();
            return results;
        }

        /// <summary>
        /// Ident lookups return null for a null ident without searching, and search only the loaded
        /// items.
        /// </summary>
        internal static RealmWasteIdentifier GetWasteIdentifier(string ident) => ident is null ? null : Instance.Cache.GetCachedItem<RealmWasteIdentifier>(i => i.Ident == ident);
        internal static RealmWasteMatterState GetWasteMatterState(string ident) => ident is null ? null : Instance.Cache.GetCachedItem<RealmWasteMatterState>(i => i.Ident == ident);
        internal static RealmHazMatPackingType GetHazMatPackingType(string ident) => ident is null ? null : Instance.Cache.GetCachedItem<RealmHazMatPackingType>(i => i.Ident == ident);
        internal static RealmHazMatTransportType GetHazMatTransportType(string ident) => ident is null ? null : Instance.Cache.GetCachedItem<RealmHazMatTransportType>(i => i.Ident == ident);
        internal static RealmWasteQuality GetWasteQuality(string ident) => ident is null ? null : Instance.Cache.GetCachedItem<RealmWasteQuality>(i => i.Ident == ident);
    }
}
