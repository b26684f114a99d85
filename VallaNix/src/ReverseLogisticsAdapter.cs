using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;

namespace VallaNix
{
    /// <summary>
    /// Package counts of one customer's row of returned packages, one item per package type.
    /// </summary>
    class ReverseLogisticsAdapter : RecyclerView.Adapter
    {
        private IList<RealmPackageType> packageTypes = new List<RealmPackageType>();
        private List<RealmPackageCount> items = new List<RealmPackageCount>();
        private bool editable;

        public event EventHandler<ItemChangeEventArgs> ItemsChanged;

        public IEnumerable<RealmPackageCount> Items => items;

        public override int ItemCount => items.Count;

        /// <summary>
        /// The counts are kept as they are, so changes made in the rows are made on them.
        /// </summary>
        public void Load(IList<RealmPackageType> types, IEnumerable<RealmPackageCount> counts, bool editable)
        {
            packageTypes = types;
            items = counts.ToList();
            this.editable = editable;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Types shown at reverse logistics that have no count in this row yet.
        /// </summary>
        public IEnumerable<RealmPackageType> RemainingTypes()
        {
            return packageTypes.Where(t => t.VisibleAtReverseLogistics && !items.Any(i => i.PackageTypeIdent == t.Ident));
        }

        /// <summary>
        /// Adds an empty count of the type with the given name. The new count gets the row's
        /// customer from the counts already in it.
        /// </summary>
        public void AddPackageType(string packageTypeName)
        {
            var type = packageTypes.FirstOrDefault(t => t.Name == packageTypeName);
            if (type == null)
                return;

            items.Add(new RealmPackageCount
            {
                PackageTypeIdent = type.Ident,
                CustomerId = items.FirstOrDefault()?.CustomerId,
            });
            NotifyItemInserted(items.Count - 1);
            ItemsChanged?.Invoke(this, new ItemChangeEventArgs(ItemChangeType.ItemAdded));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var packageCount = items[position];
            // A count whose type is no longer listed shows its type ident.
            var name = packageTypes.FirstOrDefault(t => t.Ident == packageCount.PackageTypeIdent)?.Name ?? packageCount.PackageTypeIdent;
            ((PackageCountViewHolder)holder).Bind(packageCount, name, editable, OnDelete);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.package_count_item, parent, false);
            return new PackageCountViewHolder(view);
        }

        private void OnDelete(int position)
        {
            items.RemoveAt(position);
            NotifyItemRemoved(position);
            ItemsChanged?.Invoke(this, new ItemChangeEventArgs(ItemChangeType.ItemReomved));
        }
    }
}
