/*
 * Hosts the customer choice for a route's first order as two tabs and applies it when the OK menu
 * item is pressed. Only the route id is kept. OnViewCreated loads the in-memory route to build the
 * pager adapter and pick the opening tab. Ok reloads the route from the database and calls
 * R2MSApp.UpdateCustomer only when the choice differs from the order's current customer. With
 * endRoute set, a choice is required and the route is ended after the fragment is popped.
 */
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;
using System;
using System.Linq;

namespace VallaNix
{
    internal class SelectCustomerFragment : V4AppFragmentBase
    {
        ViewPager viewPager;
        /// <summary>
        /// Null when the fragment is created through the parameterless constructor, until
        /// OnViewStateRestored reads it back from the bundle.
        /// </summary>
        long? routeId;
        /// <summary>
        /// When true, OK demands a customer and then ends the route.
        /// </summary>
        bool endRoute;

        public SelectCustomerFragment() { }
        public SelectCustomerFragment(RealmRoute route, bool endRoute = false)
        {
            this.routeId = route.Id;
            this.endRoute = endRoute;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
            Activity.Title = "Asiakkaan tiedot";
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = inflater.Inflate(Resource.Layout.fragment_select_customer_list, container, false);
            return v;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            RealmRoute route = null;
            if (routeId != null)
            {
                route = R2MSApp.Instance.GetRouteInMemoryByRouteId(routeId.Value);
            }
            viewPager = view.FindViewById<ViewPager>(Resource.Id.customerSelectorPager);
            // The pager does not save its own state; OnSaveInstanceState stores the current tab
            // under "CurrentItem" instead.
            viewPager.SaveEnabled = false;
            viewPager.SaveFromParentEnabled = false;
            viewPager.Adapter = new SelectCustomerAdapter(ChildFragmentManager, route);
            TabLayout tabLayout = view.FindViewById<TabLayout>(Resource.Id.selectCustomerTabLayout);
            tabLayout.SetupWithViewPager(viewPager);

            // An existing customer on the first order opens the register tab, otherwise a
            // provisional customer opens the new-customer tab; with neither, the pager stays on
            // its default page.
            if (route != null && route.Orders?.FirstOrDefault()?.CustomerId != null)
            {
                viewPager.SetCurrentItem(0, true);
            }
            else if (route != null && route.Orders?.FirstOrDefault()?.ProvisionalCustomer != null)
            {
                viewPager.SetCurrentItem(1, true);
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_select_customer, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_select_customer_ok)
            {
                Ok();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        async void Ok()
        {
            try
            {
                var route = R2MSApp.Db.GetRouteAsMemoryClone((long)routeId); //Get updated route.
                var order = route.Orders.First(); //Current order is the only order we operate with.
                // The visible tab decides the source: tab 0 uses the checked register customer,
                // and any other tab uses the provisional form.
                if (viewPager.CurrentItem == 0)
                {
                    var selectedCustomer = GetAdapter().SearchCustomerFragment.GetSelectedCustomer();

                    if (endRoute && selectedCustomer == null)
                    {
                        ErrorDialog.Show("Valitse asiakas", Resource.String.cannot_perform_action);
                        return;
                    }

                    // With no selection and endRoute off, the null id differs from an existing
                    // customer id, so UpdateCustomer is called with a null customer; when both ids
                    // are null or equal, no update is made.
                    if (selectedCustomer?.Id != order.CustomerId)
                    {
                        await R2MSApp.UpdateCustomer((long)routeId, order, selectedCustomer, null);
                    }
                }
                else
                {
                    var newCustomer = GetAdapter().ProvisionalCustomerFragment.GetCustomer();

                    if (endRoute && !Utils.IsCustomerOK(newCustomer))
                    {
                        ErrorDialog.Show("Syötä ainakin yksi asiakkaan tiedoista", Resource.String.cannot_perform_action);
                        return;
                    }

                    if (!ProvisionalCustomersEqual(newCustomer, order.ProvisionalCustomer))
                    {
                        await R2MSApp.UpdateCustomer((long)routeId, order, null, newCustomer);
                    }
                }

                // Reached only after any update has finished; the route passed to EndRouteAsync is
                // the copy loaded at the top of Ok.
                FragmentManager.PopBackStack();
                if (endRoute)
                {
                    await R2MSApp.EndRouteAsync(route);
                }
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutLong("routeId", (long)routeId);
            outState.PutBoolean("endRoute", endRoute);

            outState.PutInt("CurrentItem", viewPager.CurrentItem);
            GetAdapter().SaveInstanceState(outState);
        }

        /// <summary>
        /// Runs after OnViewCreated, so viewPager and its adapter exist here. On recreation the
        /// adapter was built with a null route, and the route id, flag, tab and page selections
        /// come from the bundle instead.
        /// </summary>
        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);
            if (savedInstanceState != null)
            {
                routeId = savedInstanceState.GetLong("routeId");
                endRoute = savedInstanceState.GetBoolean("endRoute");
                viewPager.SetCurrentItem(savedInstanceState.GetInt("CurrentItem", 0), false);
                GetAdapter().RestoreInstanceState(savedInstanceState);
            }
        }

        private SelectCustomerAdapter GetAdapter()
        {
            return viewPager?.Adapter as SelectCustomerAdapter;
        }

        /// <summary>
        /// Compares the six contact fields, treating null, empty and whitespace-only text as the
        /// same missing value; other text must match exactly, case included. For example, a Name of
        /// "  " against null is equal, while "Oy" against "oy" is not. Two null customers compare
        /// equal.
        /// </summary>
        private bool ProvisionalCustomersEqual(RealmProvisionalCustomer c1, RealmProvisionalCustomer c2)
        {
            bool Eq(string s1, string s2)
            {
                if (string.IsNullOrWhiteSpace(s1))
                    s1 = null;

                if (string.IsNullOrWhiteSpace(s2))
                    s2 = null;

                return s1 == s2;
            }

            return
                Eq(c1?.Name, c2?.Name) &&
                Eq(c1?.Address, c2?.Address) &&
                Eq(c1?.Email, c2?.Email) &&
                Eq(c1?.PostOffice, c2?.PostOffice) &&
                Eq(c1?.PostalCode, c2?.PostalCode) &&
                Eq(c1?.Telephone, c2?.Telephone);
        }
    }
}
