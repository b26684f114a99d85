/*
 * Lists customers fetched from DataSource in a filterable ListView and lets one be checked as the
 * selection. A customer id to preselect comes from the route's first order or from
 * RestoreInstanceState. LoadAsync applies that id once it has bound the list. GetSelectedCustomer
 * and SaveInstanceState then read the choice back from the list's checked position, so the stored
 * id only matters until the list is loaded.
 */
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;
using System;
using System.Linq;
using Android.OS;
using System.Threading.Tasks;
using Android.Text;
using Android.Views.InputMethods;
using Android.Content;

namespace VallaNix
{
    internal class SearchCustomerFragment : V4AppFragmentBase
    {
        /// <summary>
        /// Bundle key for the checked customer's id, written by SaveInstanceState and read by
        /// RestoreInstanceState.
        /// </summary>
        const string CustomerIdKey = "CustomerID";
        private TextView searchTitle;
        private ListView itemContainer;
        private EditText searchTextEdit;
        private TextView emptyListIndicator;
        private IListAdapter itemContainerAdapter;
        /// <summary>
        /// Id of the customer to check when the list loads; null means nothing is preselected.
        /// </summary>
        long? selectedCustomer;

        public SearchCustomerFragment()
        {
        }

        public SearchCustomerFragment(RealmRoute route)
        {
            // Takes the customer of the route's first order; a null route, a null or empty order
            // list, or an order without a customer all leave it null.
            this.selectedCustomer = route?.Orders?.FirstOrDefault()?.CustomerId;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_select_customer, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            searchTitle = View.FindViewById<TextView>(Resource.Id.search_title);
            searchTextEdit = View.FindViewById<EditText>(Resource.Id.customer_search_edit);
            itemContainer = View.FindViewById<ListView>(Resource.Id.item_container);
            emptyListIndicator = View.FindViewById<TextView>(Resource.Id.empty_list_indicator);

            // The adapter field outlives the view, so a recreated view gets the previously loaded
            // list back until LoadAsync replaces it.
            if (itemContainerAdapter != null)
                itemContainer.Adapter = itemContainerAdapter;

            searchTextEdit.TextChanged += SearchTextEdit_TextChanged;

            base.OnViewCreated(view, savedInstanceState);
            LoadAsync();
        }

        public async Task LoadAsync()
        {
            try
            {
                var items = await DataSource.GetCustomersAsync();
                // With no customers, only the empty indicator stays visible and the search box,
                // title and list are hidden; the branch below shows them again on a later
                // non-empty load.
                if (items == null || !items.Any())
                {
                    emptyListIndicator.Visibility = ViewStates.Visible;
                    searchTextEdit.Visibility = ViewStates.Gone;
                    searchTitle.Visibility = ViewStates.Gone;
                    itemContainer.Visibility = ViewStates.Gone;
                    return;
                }

                emptyListIndicator.Visibility = ViewStates.Gone;
                searchTextEdit.Visibility = ViewStates.Visible;
                searchTitle.Visibility = ViewStates.Visible;
                itemContainer.Visibility = ViewStates.Visible;

                itemContainerAdapter = new CustomerAdapter(Context, items);
                itemContainer.Adapter = itemContainerAdapter;
                if (selectedCustomer != null)
                {
                    // FindIndex returns -1 when no customer has the id, and the null-conditional
                    // comparison below rejects both -1 and null, so only a real match is checked
                    // and scrolled to.
                    var index = items?.FindIndex(c => c.Id == selectedCustomer);
                    if (index?.CompareTo(0) >= 0)
                    {
                        itemContainer.SetItemChecked(index.Value, true);
                        itemContainer.SetSelection(index.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowDataRegisterFetchError(ex, Resource.String.customer_fetch_error_short);
            }
        }

        public RealmCustomer GetSelectedCustomer()
        {
            // The ListView reports -1 when nothing is checked, which yields null here.
            int position = itemContainer.CheckedItemPosition;
            if (position >= 0)
            {
                return (itemContainerAdapter?.GetItem(position))?.Cast<RealmCustomer>();
            }

            return null;
        }

        public void SaveInstanceState(Bundle savedInstanceState)
        {
            var id = GetSelectedCustomer()?.Id;
            if (id != null)
            {
                savedInstanceState.PutLong(CustomerIdKey, id.Value);
            }
        }

        public void RestoreInstanceState(Bundle savedInstanceState)
        {
            if (savedInstanceState.ContainsKey(CustomerIdKey))
            {
                selectedCustomer = savedInstanceState.GetLong(CustomerIdKey);
            }
        }

        /// <summary>
        /// Every text change runs the bound adapter's filter with the whole current text, not just
        /// the typed characters.
        /// </summary>
        void SearchTextEdit_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            var filter = ((EditText)sender).Text;
            ((ArrayAdapter)itemContainer.Adapter)?.Filter.InvokeFilter(filter);
        }
    }
}
