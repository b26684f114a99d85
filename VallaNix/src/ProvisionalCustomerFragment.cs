/*
 * Shows the contact fields of a provisional customer and returns them as a new
 * RealmProvisionalCustomer built from whatever the user has typed. The customer comes either from
 * the first order of the route given to the constructor or from JSON written to a bundle by
 * SaveInstanceState and read back by RestoreInstanceState. Those two are plain public methods that
 * the host has to call, because none of the fragment's lifecycle overrides calls them.
 * OnCreateView finds the views and OnViewCreated fills them, so a restored customer appears only
 * if RestoreInstanceState runs before the view is created.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using VallaNix;
using System.Linq;

namespace VallaNix
{
    class ProvisionalCustomerFragment : VallaNix.V4AppFragmentBase
    {
        private RealmProvisionalCustomer customer;
        private TextView name;
        private TextView address;
        private TextView zipCode;
        private TextView postOffice;
        private TextView email;
        private TextView phone;

        /// <summary>
        /// Used when Android recreates the fragment; customer stays null, so the fields start empty
        /// unless RestoreInstanceState runs first.
        /// </summary>
        public ProvisionalCustomerFragment() { }

        public ProvisionalCustomerFragment(RealmRoute route)
        {
            // The null-conditional chain gives null for a null route, a route with no orders, or a
            // first order without a provisional customer.
            this.customer = route?.Orders?.FirstOrDefault()?.ProvisionalCustomer;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_provisional_customer, container, false);

            name = view.FindViewById<TextView>(Resource.Id.provisionalCustomerName);
            address = view.FindViewById<TextView>(Resource.Id.provisionalCustomerAddress);
            zipCode = view.FindViewById<TextView>(Resource.Id.provisionalCustomerZipCode);
            postOffice = view.FindViewById<TextView>(Resource.Id.provisionalCustomerPostOffice);
            email = view.FindViewById<TextView>(Resource.Id.provisionalCustomerEmail);
            phone = view.FindViewById<TextView>(Resource.Id.provisionalCustomerPhone);

            return view;

        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Without a customer, the views keep their layout defaults.
            if (customer != null)
            {
                name.Text = customer.Name;
                address.Text = customer.Address;
                zipCode.Text = customer.PostalCode;
                postOffice.Text = customer.PostOffice;
                email.Text = customer.Email;
                phone.Text = customer.Telephone;
            }
        }

        /// <summary>
        /// Builds a new object from the current text rather than returning the loaded one, so the
        /// user's edits are included; the views exist only after OnCreateView, so calling this
        /// earlier throws.
        /// </summary>
        public RealmProvisionalCustomer GetCustomer()
        {
            return new RealmProvisionalCustomer()
            {
                Name = name.Text,
                Address = address.Text,
                PostalCode = zipCode.Text,
                PostOffice = postOffice.Text,
                Email = email.Text,
                Telephone = phone.Text
            };
        }

        public void SaveInstanceState(Bundle outState)
        {
            var customer = GetCustomer();
            var json = JsonConvert.SerializeObject(customer);
            // The key has to match the one read in RestoreInstanceState.
            outState.PutString("ProvisionalCustomer", json);
        }

        public void RestoreInstanceState(Bundle savedInstanceState)
        {
            if (savedInstanceState != null)
            {
                var json = savedInstanceState.GetString("ProvisionalCustomer");
                // A bundle without the key leaves the current customer in place.
                if (json != null)
                {
                    customer = JsonConvert.DeserializeObject<RealmProvisionalCustomer>(json);
                }
            }
        }
    }
}
