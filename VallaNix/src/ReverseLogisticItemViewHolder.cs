/*
 * Manages one customer row of a reverse-logistics form: a customer spinner, a horizontally
 * scrolling list of package counts, and add and remove buttons. Load sets the customer and fills
 * the ReverseLogisticsAdapter. SetCustomers fills the spinner and keeps the current customer
 * selectable even when the given list lacks it. Choosing another customer rewrites CustomerId on
 * every package count and raises CustomerChanged. The remove button only raises RemoveCustomer, so
 * removing the row is up to the subscriber. After a load or any adapter change, the span count
 * grows step by step on posted callbacks while items are cut off.
 */
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNix
{
    class ReverseLogisticItemViewHolder
    {
        /// <summary>
        /// This holds the last value passed to Load, and SetButtonVisibilities reads it.
        /// </summary>
        private bool editable;
        private Spinner customerSelector;
        private RecyclerView packageCountList;
        private Button addPackageTypeButton;
        private Button removeCustomerButton;
        private ReverseLogisticsAdapter adapter;

        public View ItemView { get; private set; }

        /// <summary>
        /// Returns the adapter's Items, the same objects whose CustomerId the spinner handler
        /// rewrites.
        /// </summary>
        public IEnumerable<RealmPackageCount> GetPackageCounts() => adapter.Items;

        /// <summary>
        /// Returns the currently selected customer.
        /// </summary>
        public RealmCustomer Customer { get; private set; }

        public event EventHandler CustomerChanged;

        public event EventHandler RemoveCustomer;

        public ReverseLogisticItemViewHolder(LayoutInflater inflater)
        {
            ItemView = inflater.Inflate(Resource.Layout.ReverseLogisticPackageItem, null);
            customerSelector = ItemView.FindViewById<Spinner>(Resource.Id.customerSelector);
            packageCountList = ItemView.FindViewById<RecyclerView>(Resource.Id.packageCountList);
            addPackageTypeButton = ItemView.FindViewById<Button>(Resource.Id.addPackageTypeButton);
            removeCustomerButton = ItemView.FindViewById<Button>(Resource.Id.removeCustomerButton);
            
            addPackageTypeButton.Click += addPackageType_Click;
            removeCustomerButton.Click += RemoveCustomerButton_Click;
            adapter = new ReverseLogisticsAdapter();
            // The list starts with one horizontal span, and SetPackageSpanCount adds more as
            // needed.
            var layoutManager = new StaggeredGridLayoutManager(1, StaggeredGridLayoutManager.Horizontal);
            packageCountList.SetAdapter(adapter);
            packageCountList.SetLayoutManager(layoutManager);
            adapter.ItemsChanged += ReturnLogisticsAdapter_ItemsChanged;
            customerSelector.ItemSelected += CustomerSelector_SelectedItemChanged;
        }

        public void Load(RealmCustomer selectedCustomer, IList<RealmPackageType> packageTypes, IEnumerable<RealmPackageCount> packageCounts, bool editable)
        {
            // Customer is assigned directly here, which neither raises CustomerChanged nor moves
            // the spinner.
            Customer = selectedCustomer;
            adapter.Load(packageTypes, packageCounts, editable);
            this.editable = editable;
            customerSelector.Enabled = editable;
            // This runs after adapter.Load, so RemainingTypes reflects the counts just loaded.
            SetButtonVisibilities();
            // The call is posted so it runs after layout, once visible positions can be measured.
            packageCountList?.Post(SetPackageSpanCount);
        }

        public void SetCustomers(IEnumerable<RealmCustomer> customers)
        {
            var selectedCustomer = Customer;
            var itemList = new List<RealmCustomer>(customers);
            // Customers are matched by Id. For example, customers [A, B] with selected C, not
            // among them, give [C, A, B], and index 0 is then selected.
            if (selectedCustomer != null && !itemList.Any(c => c.Id == selectedCustomer.Id))
                itemList.Insert(0, selectedCustomer);

            var customerAdapter = new ArrayAdapter<RealmCustomer>(ItemView.Context, Android.Resource.Layout.SimpleListItem1, itemList);
            customerSelector.Adapter = customerAdapter;
            // A null selected customer gives -1, and the spinner keeps the new adapter's default
            // selection.
            var itemListIndex = itemList.IndexOf(selectedCustomer);
            if (itemListIndex >= 0)
                customerSelector.SetSelection(itemListIndex);
        }

        private void addPackageType_Click(object sender, EventArgs e)
        {
            var popup = new Android.Support.V7.Widget.PopupMenu(ItemView.Context, sender as View);
            // The menu titles are the type names, and the chosen title is passed back to
            // AddPackageType as its key.
            foreach (var type in adapter.RemainingTypes())
            {
                popup.Menu.Add(type.Name);
            }
            popup.MenuItemClick += AddPackagePopup_MenuItemClick;
            popup.Show();
        }

        private void AddPackagePopup_MenuItemClick(object sender, Android.Support.V7.Widget.PopupMenu.MenuItemClickEventArgs e)
        {
            adapter.AddPackageType(e.Item.TitleFormatted.ToString());
        }

        private void RemoveCustomerButton_Click(object sender, EventArgs e)
        {
            // The holder is passed as sender so the subscriber can tell which row asked to be
            // removed.
            RemoveCustomer?.Invoke(this, new EventArgs());
        }

        private void SetButtonVisibilities()
        {
            if (editable)
            {
                // The add button is made visible only when some package type is still unused.
                if (adapter.RemainingTypes().Any())
                    addPackageTypeButton.Visibility = ViewStates.Visible;
                removeCustomerButton.Visibility = ViewStates.Visible;
            }
            else
            {
                addPackageTypeButton.Visibility = ViewStates.Gone;
                removeCustomerButton.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// For example, with one span and a list showing items 0–3 with item 3 cut off, the last
        /// visible item is 3 and the last completely visible item is 2. The span count becomes 2,
        /// and another pass is posted if 2 is still below ItemCount. The loop stops at the first
        /// span that has a cut-off item.
        /// </summary>
        private void SetPackageSpanCount()
        {
            var layoutManager = packageCountList.GetLayoutManager() as StaggeredGridLayoutManager;
            int spanCount = layoutManager.SpanCount;
            // Passing null lets the layout manager allocate an array with one entry per span.
            var lastVisiblePositions = layoutManager.FindLastVisibleItemPositions(null);
            var lastCompletelyVisiblePositions = layoutManager.FindLastCompletelyVisibleItemPositions(null);

            for (int i = 0; i < spanCount; i++)
            {
                int lastCompletelyVisible = lastCompletelyVisiblePositions[i];
                int lastVisible = lastVisiblePositions[i];
                if (lastCompletelyVisible != lastVisible)
                {
                    // There is a partially visible item in this row, so add partially visible row.
                    layoutManager.SpanCount = ++spanCount;
                    // Iterate this a few times
                    if (layoutManager.SpanCount < adapter.ItemCount)
                        packageCountList.Post(SetPackageSpanCount);
                    break;
                }
            }
        }

        private void ReturnLogisticsAdapter_ItemsChanged(object sender, ItemChangeEventArgs e)
        {
            SetButtonVisibilities();
            // Reset performance optimization
            ((StaggeredGridLayoutManager)packageCountList.GetLayoutManager()).SpanCount = 1;
            packageCountList.Post(SetPackageSpanCount);
        }

        private void CustomerSelector_SelectedItemChanged(object sender, EventArgs e)
        {
            // Nothing changes when the selected Id matches the current one, for example when
            // SetCustomers reselects the same customer.
            var c = customerSelector.SelectedItem.Cast<RealmCustomer>();
            if (c?.Id != Customer?.Id)
            {
                Customer = c;
                // The Id is null when no customer is selected, and that null is written to every
                // package count.
                long? id = Customer?.Id;
                foreach (var packageCount in adapter.Items)
                    packageCount.CustomerId = id;
                CustomerChanged?.Invoke(this, new EventArgs());
            }
        }
    }
}
