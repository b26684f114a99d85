/*
 * Holds up to ten named odometers for the logged-in vehicle in memory. Adds and deletes persist
 * the list to the app database and raise OdometersChanged so views can refresh. A new odometer
 * gets a generated default name and is kept only when Rename reports that it was saved.
 */
using Android.App;
using Android.Locations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace VallaNix
{
    internal class OdometerManager
    {
        private const int maxOdometers = 10;

        public static OdometerManager Instance { get; } = new OdometerManager();


        public IList<Odometer> Odometers { get; } = new List<Odometer>();
        public event EventHandler OdometersChanged;

        public bool CanAdd => Odometers.Count < maxOdometers;

        public void LoggedIn(string vehicle)
        {
        }

        public void LoggedOut()
        {
            // Clears only the in-memory list; the database copy is left as stored.
            Odometers.Clear();
            OdometersChanged?.Invoke(this, new EventArgs());
        }

        public void Update(Location location)
        {
        }
        public async Task AddOdometer()
        {
            if (Odometers.Count >= maxOdometers)
            { 
                return;
            }

            string defaultNameFmt = Android.App.Application.Context.GetString(Resource.String.odometer_default_name_fmt);
            // Starts at the count plus one and steps past taken names, e.g. with one odometer
            // left, named with number 2, it tries 2, finds it taken, and returns the name with 3.
            string getNewName(int num)
            {
                var name = string.Format(defaultNameFmt, num);
                if (Odometers.Any(o => o.Name == name)) //Duplicate name was generated, try with the next number.
                {
                    return getNewName(++num);
                }
                return name;
            }
            var newOdometer = new Odometer(getNewName(Odometers.Count + 1));

            // Rename returns false when nothing was saved, and the new odometer is then discarded.
            bool saved = await newOdometer.Rename();
            if (saved)
            {
                Odometers.Add(newOdometer);
                OdometersChanged?.Invoke(this, new EventArgs());
                SaveOdometers();
            }
        }
        public void DeleteOdometer(Odometer odometer)
        {
            Odometers.Remove(odometer);
            SaveOdometers();
            OdometersChanged?.Invoke(this, new EventArgs());
        }

        private void SaveOdometers()
        {
            var realmOdos = Odometers.Select(o => o.ToRealmOdometer()).ToList();
            // Stores under the current vehicle ident, so R2MSApp.User must be set when adding or
            // deleting.
            R2MSApp.Db.SaveOdometers(R2MSApp.User.VehicleIdentification, realmOdos);
        }
    }
}
