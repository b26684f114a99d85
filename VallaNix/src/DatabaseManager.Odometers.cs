using System.Collections.Generic;
using System.Linq;
using VallaNix.Utilities;

namespace VallaNix
{
    // back from json we need to have proper Realm collection linked
    // because realm db possibilities
    public partial class DatabaseManager
    {
        public IList<RealmOdometer> GetOdometers(string vehicle)
        {
            return _realm.All<RealmOdometer>().ToList().Where(o => o.Vehicle == vehicle).ToList();
        }

        /// <summary>
        /// The odometers carry their vehicle; the stored list becomes the given one.
        /// </summary>
        public bool SaveOdometers(string vehicle, IEnumerable<RealmOdometer> odometers)
        {
            return RunLogged(nameof(SaveOdometers), () => _realm.Write(() => CollectOdometersForDb(odometers)));
        }

        private void CollectOdometersForDb(IEnumerable<RealmOdometer> odometers)
        {
            // The stored list is loaded once before the loop, so odometers added during the loop
            // are not in it.
            var existingOdometers = _realm.All<RealmOdometer>()
                .ToList();

            // upsert the existing and the added and drop the ones no longer on the list
            foreach (var odometer in odometers)
            {
                // existing we update, else store it in the db

                var existingOdometer = existingOdometers.FirstOrDefault(o => o.Name == odometer.Name);
                // Odometers are matched by Name; if several share a name only the first is
                // updated.
                if (existingOdometer == null)
                {
                    // New odometers are added as given; a primary key that is already stored makes
                    // this throw because update is false.
                    _realm.Add(odometer, update: false);
                }
                else
                {
                    existingOdometer.Meters = odometer.Meters;
                    existingOdometer.Active = odometer.Active;
                }

            }

            // odometers was also removed on the serverside, get these out of our list
            foreach (var existingOdometer in existingOdometers.Where(o1 => !odometers.Any(o2 => o1.Name == o2.Name)))
            {
                // Stored odometers whose name is not in the incoming list are deleted, so an empty
                // list deletes all of them.
                _realm.Remove(existingOdometer);
            }

        }

    }

   
}
