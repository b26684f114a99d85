using System;
using System.Threading.Tasks;
using Android.Content;

namespace VallaNix
{
    /// <summary>
    /// A named trip counter of the vehicle; RealmOdometer is its stored form.
    /// </summary>
    public class Odometer
    {
        public Odometer(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Raised when the name, the distance or the active state changes.
        /// </summary>
        public event EventHandler Change;

        public string Name { get; private set; }

        public float Meters { get; private set; }

        public double Kilometers => Meters / 1000.0;

        public bool Active { get; private set; }

        /// <summary>
        /// Asks the user for a new name; true when one was saved.
        /// </summary>
        public async Task<bool> Rename()
        {
            var result = await MessageDialog.AskTextAsync(MainActivity.Current, initialText: Name);
            if (result.Cancelled || string.IsNullOrWhiteSpace(result.Text))
            {
                return false;
            }
            Name = result.Text.Trim();
            OnChange();
            return true;
        }

        /// <summary>
        /// Sets the distance back to zero once the user confirms it.
        /// </summary>
        public async void RequestReset(Context context)
        {
            string question = string.Format(context.GetString(Resource.String.odometer_reset_question), Name);
            if (await MessageDialog.ShowYesNoAsync(context, null, question, Resource.String.yes, Resource.String.no))
            {
                Meters = 0;
                OnChange();
            }
        }

        public void ToggleActive()
        {
            Active = !Active;
            OnChange();
        }

        public RealmOdometer ToRealmOdometer()
        {
            return new RealmOdometer
            {
                Vehicle = R2MSApp.User?.VehicleIdentification,
                Name = Name,
                Meters = Meters,
                Active = Active
            };
        }

        private void OnChange()
        {
            Change?.Invoke(this, EventArgs.Empty);
        }
    }
}
