using System;
using System.Linq;
using VallaNix.Utilities;
using Realms;

namespace VallaNix
{
    // merging of objects into the realm db
    // found by a criteria or added as a new automapped record
    public partial class DatabaseManager 
    {
        public bool StoreObjectIfDoesNotExist<T>(T realmObject, Func<T, bool> findCriteria) where T : RealmObject
        {
            return RunLogged(nameof(StoreObjectIfDoesNotExist), () => _realm.Write(() => MergeWithExistingRealmObject(findCriteria, realmObject)));
        }

        private void MergeWithExistingRealmObject<T>(
            System.Func<T, bool> findCriteria,
            T realmObject)
            where T : RealmObject
        {
            // Because a delegate is passed, this filter runs in memory over every stored object of
            // the type, not as a Realm query.
            var query = _realm.All<T>().Where(findCriteria);
            var firstAsRealm = query.FirstOrDefault<T>();

            T dbObj = null;

            // if not found create a new one automapped
            if (ReferenceEquals(firstAsRealm, null))
            {
                // When nothing matches, a mapped copy is stored; with update set to false, adding
                // one whose key already exists throws.
                dbObj = R2MSApp.AutoObjectMapper.Map<T>(realmObject);
                _realm.Add(dbObj, update: false);
            }
            else
            // found one merge the dto fields into the found record and save
            {
                // The first match only is updated with the incoming fields; any further matches
                // are left unchanged.
                dbObj = UtilsReflection.UpdateFields(realmObject, firstAsRealm);
            }
        }


    }
}
