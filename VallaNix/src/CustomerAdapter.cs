/*
 * Renders RealmCustomer items as two-line rows: the name on top, and the address, postal code and
 * post office below. Rows reuse convertView when one is given.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;
using System.Collections;

namespace VallaNix
{
    class CustomerAdapter : ArrayAdapter
    {
        public CustomerAdapter(Context context, IList items) : base(context, 0, items)
        {
            
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var customer = GetItem(position).Cast<RealmCustomer>();

            // If Cast yields null, no row is built and null is returned.
            if (customer == null)
            {
                return null;
            }
            if(convertView == null)
            {
                convertView = LayoutInflater.FromContext(Context).Inflate(Resource.Layout.item_custom_name_address, parent, false);
            }
            var mainText = convertView.FindViewById<TextView>(Resource.Id.mainText);
            var secondaryText = convertView.FindViewById<TextView>(Resource.Id.secondaryText);
            secondaryText.Visibility = ViewStates.Visible;

            mainText.Text = customer.Name;
            // Joined with single spaces, e.g. "Katu 1", "00100", "Town" gives "Katu 1 00100 Town";
            // a null part becomes empty but its spaces remain.
            secondaryText.Text = customer.Address + " " + customer.PostalCode + " " + customer.PostOffice;

            return convertView;
        }
    }
}
