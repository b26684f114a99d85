/*
 * Keeps a time-stamped cache that maps temporary negative IDs to permanent IDs, stored as JSON in
 * the default shared preferences, and uses it to swap temporary tasks for their stored
 * counterparts before a visit is saved. A single lazily created instance loads the cache when it
 * is constructed. CacheNewIds appends maps, and both it and SaveVisit prune entries older than the
 * retention window. Each change to the list is followed by a save, so the preference copy mirrors
 * memory.
 */
using Android.Content;
using Android.Preferences;
using NLog;
using Newtonsoft.Json;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNix.CommonManagers
{
    public class IDUpdateMngr
    {
        public const string PreferenceName = "idUpdatePairs";
        /// <summary>
        /// Entries older than this many hours are dropped: one cached 4.5 hours ago is removed,
        /// while one cached exactly 4 hours ago stays, since the comparison is strictly greater.
        /// </summary>
        public const int HoursToRememberTempIds = 4;

        private static IDUpdateMngr Instance = null;
        private IDatabaseManager mDB;
        /// <summary>
        /// Each entry pairs a map with the time it was cached, and GetNewID also uses that date to
        /// tell a hit from a miss.
        /// </summary>
        private List<(DateTime date, EndPointIdMap map)> IDMappings = new List<(DateTime date, EndPointIdMap map)>();

        private IDUpdateMngr()
        {
            mDB = DatabaseManager.GetDatabaseManager();
            LoadFromPrefs();
        }

        public static IDUpdateMngr GetIDUpdateMngr()
        {
            // The instance is created on the first call and reused after that, so the preferences
            // are read only once.
            Instance = Instance != null ? Instance : new IDUpdateMngr();
            return Instance;
        }

        // checks if ID is temporary (negative) and tries to find new ID from cache, otherwise returns input
        public static long? CheckId(long? usedId)
        {
            // A null ID compares false here, so null is returned unchanged.
            if (usedId < 0)
            {
                var idMngr = GetIDUpdateMngr();
                var newId = idMngr.GetNewID(usedId);
                if (newId != null)
                    return newId;
            }
            return usedId;
        }


        public void CacheNewIds(List<EndPointIdMap> endPointIdMaps)
        {
            DateTime date = DateTime.Now;
            // All maps from one call share one timestamp, so they expire together.
            var cachedMaps = endPointIdMaps.Select(m => (date, m)).ToList();
            IDMappings.AddRange(cachedMaps);
            SaveToPrefs();
            // Pruning runs after the save and then saves again itself.
            ClearOldMappings();
        }


        public bool SaveVisit(RealmVisit visit)
        {
            Utils.AutoLog(NLog.Level.TRACE, "Saving visit");
            try
            {
                List<long?> tempIds = new List<long?>();
                // The query is copied to a list so the visit's task collection can be changed
                // inside the loop.
                var tasksToUpdate = visit.Tasks.Where(t => t.Id < 0).ToList();
                if (tasksToUpdate.Count > 0)
                {
                    // update new task Ids
                    foreach (var taskToUpdate in tasksToUpdate)
                    {
                        var newId = GetNewID(taskToUpdate.Id);
                        if (newId != null)
                        {
                            var newIdAsLong = (long)newId;
                            // The stored task with the permanent ID takes the amounts from the
                            // temporary copy and replaces it in the visit; tasks with no cached
                            // mapping keep their negative IDs.
                            var taskInDB = mDB.GetObject<RealmTask>(newIdAsLong);
                            WriteAmounts2DBTask(taskInDB, taskToUpdate);
                            visit.Tasks.Remove(taskToUpdate);
                            visit.Tasks.Add(taskInDB);
                            tempIds.Add(taskToUpdate.Id);
                        }
                    }

                }

                var isUpdateSuccess = mDB.StoreVisit(visit);
                if (isUpdateSuccess)
                {
                    ClearOldMappings();
                }
                return isUpdateSuccess;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false instead of being thrown.
                Utils.AutoLog(ex);
            }
            return false;
        }

        public long? GetNewID(long? tempId)
        {
            if (!tempId.HasValue)
            {
                return null;
            }

            var newMap = IDMappings.FirstOrDefault(m => m.map.TemporaryId == tempId);

            // FirstOrDefault returns a default tuple when nothing matches, and its date is
            // DateTime.MinValue; for example, an uncached -5 yields null.
            if (newMap.date == default(DateTime))
            {
                return null;
            }

            return newMap.map.PermanentId;
        }

        public void ClearOldMappings()
        {
            IDMappings.RemoveAll(m => (DateTime.Now - m.date).TotalHours > HoursToRememberTempIds);
            SaveToPrefs();
        }

        void WriteAmounts2DBTask(RealmTask taskInDB, RealmTask tt)
        {
            taskInDB.AmountsOrdered = tt.AmountsOrdered;
            taskInDB.AmountsPlanned = tt.AmountsPlanned;
        }

        void SaveToPrefs()
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(MainActivity.Current);
            var json = JsonConvert.SerializeObject(IDMappings);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutString(PreferenceName, json);
            editor.Apply();
        }

        void LoadFromPrefs()
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(MainActivity.Current);
            var json = prefs.GetString(PreferenceName, "");
            // An empty string is the fallback when nothing was saved, and it leaves the list as
            // initialized.
            if (json == "")
                return;

            IDMappings = JsonConvert.DeserializeObject<List<(DateTime date, EndPointIdMap map)>>(json);
        }

        public void PrintCache()
        {
            foreach (var mapping in IDMappings)
            {
            }
        }

        public void ClearCache()
        {
            PrintCache();
            IDMappings.Clear();
            SaveToPrefs();
            // Reloading the value just written leaves memory matching what was stored.
            LoadFromPrefs();
            PrintCache();
        }
    }
}
