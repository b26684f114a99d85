/*
 * Shows a visit's returned package counts grouped by customer and lets them be edited. LoadAsync
 * builds one ReverseLogisticItemViewHolder row per customer found in visit.ReverseLogistics.
 * SetCustomers then gives every row the customer list without the customers already used. Adding,
 * removing or changing a row's customer re-runs that filtering. SavePackageCounts writes the rows'
 * counts back into the visit, removing, updating or adding records by package type and customer
 * pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaNix;
using Android.Content;
using Android.Support.Constraints;
using Android.Util;
using Android.Widget;

namespace VallaNix
{
    class ReverseLogisticsView : ConstraintLayout
    {
        private TextView packageCountTitle;
        private LinearLayout packageCountProgressLayout;
        private LinearLayout packageCountListLayout;
        private Button addCustomerButton;
        private bool editable;
        private IList<RealmPackageType> packageTypes;
        private IList<RealmCustomer> customers;

        public ReverseLogisticsView(Context context) : this(context, null)
        {
        }

        public ReverseLogisticsView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        /// <summary>
        /// Holds one entry per customer row, kept in step with the child views of
        /// packageCountListLayout.
        /// </summary>
        List<ReverseLogisticItemViewHolder> items = new List<ReverseLogisticItemViewHolder>();

        public ReverseLogisticsView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public async Task LoadAsync(RealmVisit visit, bool editable)
        {
            this.editable = editable;

            packageCountProgressLayout.Visibility = Android.Views.ViewStates.Visible;
            // Package types are loaded before any row is added because each row's Load receives
            // them.
            packageTypes = await DataSource.GetAllPackageTypesAsync();

            // Counts with no CustomerId share a null key, so they form one row with an empty
            // RealmCustomer.
            var groups = visit.ReverseLogistics.GroupBy(p => p.CustomerId);

            foreach (var group in groups)
            {
                var customer = group.Key.HasValue ? DataSource.GetCustomer(group.Key.Value) : new RealmCustomer();
                AddCustomer(customer, group);
            }

            if (editable)
            {
                addCustomerButton.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                addCustomerButton.Visibility = Android.Views.ViewStates.Gone;
            }

            packageCountProgressLayout.Visibility = Android.Views.ViewStates.Gone;

            // This runs after all rows exist so that customers already used by a row can be left
            // out of every list.
            await SetCustomers();
        }

        public void SavePackageCounts(RealmVisit visit)
        {
            // This is a deferred LINQ query, so each later enumeration calls GetPackageCounts on
            // every row again.
            var allCounts = items.SelectMany(i => i.GetPackageCounts());
            // ToList takes a snapshot so that visit.ReverseLogistics is not modified while the
            // query over it is still being enumerated.
            var toRemove = visit.ReverseLogistics.Where(pc => !allCounts.Any(pc2 => IsSamePackageCount(pc, pc2))).ToList();

            foreach (var packageCount in toRemove)
            {
                visit.ReverseLogistics.Remove(packageCount);
            }

            foreach (var packageCount in allCounts)
            {
                var storedPackageCount = visit.ReverseLogistics.FirstOrDefault(pc => IsSamePackageCount(packageCount, pc));
                var sameCounts = allCounts.Where(pc => IsSamePackageCount(packageCount, pc)).ToList();

                // Rows that hold the same pair are summed into a record that is no row's own count,
                // so the rows keep their counts and a later save does not add them again.
                if (sameCounts.Count > 1 && (storedPackageCount == null || sameCounts.Contains(storedPackageCount)))
                {
                    if (storedPackageCount != null)
                        visit.ReverseLogistics.Remove(storedPackageCount);
                    storedPackageCount = new RealmPackageCount { PackageTypeIdent = packageCount.PackageTypeIdent, CustomerId = packageCount.CustomerId };
                    visit.ReverseLogistics.Add(storedPackageCount);
                }

                // When no stored record has this pair, the row's own count object is added to the
                // visit.
                if (storedPackageCount == null)
                {
                    visit.ReverseLogistics.Add(packageCount);
                }
                else
                {
                    // For example, two rows for customer 5 with package type A and counts 2 and 3
                    // give the summed record a count of 5, while a single match copies its count.
                    storedPackageCount.Count = sameCounts.Count > 1 ? sameCounts.Sum(pc => pc.Count) : packageCount.Count;
                }
            }
        }

        /// <summary>
        /// The customer list is reloaded on every call, with an empty customer inserted at index 0
        /// as the no-customer choice. Customers used by rows are removed using the list's own
        /// equality on RealmCustomer, and every row receives the same list.
        /// </summary>
        private async Task SetCustomers()
        {
            customers = await DataSource.GetCustomersForReverseLogisticsAsync();
            customers.Insert(0, new RealmCustomer());

            var usedCustomers = items.Select(i => i.Customer);

            foreach (var customer in usedCustomers)
            {
                if (customers.Contains(customer))
                {
                    customers.Remove(customer);
                }
            }

            foreach (var item in items)
            {
                item.SetCustomers(customers);
            }
        }

        /// <summary>
        /// The row is placed in the layout before Load, and its events are subscribed after Load.
        /// </summary>
        private void AddCustomer(RealmCustomer customer, IEnumerable<RealmPackageCount> packageCounts)
        {
            var item = new ReverseLogisticItemViewHolder(Android.Views.LayoutInflater.FromContext(Context));
            items.Add(item);
            packageCountListLayout.AddView(item.ItemView);
            item.Load(customer, packageTypes, packageCounts, editable);

            item.RemoveCustomer += ViewHolder_RemoveCustomer;
            item.CustomerChanged += ViewHolder_CustomerChanged;
        }

        private void ViewHolder_CustomerChanged(object sender, EventArgs e)
        {
            // SetCustomers is started here without being awaited.
            SetCustomers();
        }

        /// <summary>
        /// The row is removed from both the items list and the layout, and re-filtering makes its
        /// customer selectable again.
        /// </summary>
        private void ViewHolder_RemoveCustomer(object sender, EventArgs e)
        {
            var item = sender as ReverseLogisticItemViewHolder;
            items.Remove(item);
            packageCountListLayout.RemoveView(item.ItemView);
            SetCustomers();
        }

        protected virtual void Init()
        {
            Inflate(Context, Resource.Layout.ReverseLogisticsView, this);
            packageCountTitle = FindViewById<TextView>(Resource.Id.textPackageCountTitle);
            packageCountProgressLayout = FindViewById<LinearLayout>(Resource.Id.layoutPackageCountProgress);
            packageCountListLayout = FindViewById<LinearLayout>(Resource.Id.layoutPackageCountList);
            addCustomerButton = FindViewById<Button>(Resource.Id.buttonAddCustomer);
            addCustomerButton.Click += AddCustomerButton_Click;
        }

        private void AddCustomerButton_Click(object sender, EventArgs e)
        {
            // The new row takes the empty customer from the current list, so this relies on
            // SetCustomers having filled customers through LoadAsync.
            AddCustomer(customers.FirstOrDefault(c => c.Id == null), new RealmPackageCount[] { });
            SetCustomers();
        }

        /// <summary>
        /// Two counts match when they have the same package type ident and the same customer id;
        /// null customer ids match each other.
        /// </summary>
        private static bool IsSamePackageCount(RealmPackageCount pc1, RealmPackageCount pc2)
        {
            return pc1.PackageTypeIdent == pc2.PackageTypeIdent && pc1.CustomerId == pc2.CustomerId;
        }
    }
}
