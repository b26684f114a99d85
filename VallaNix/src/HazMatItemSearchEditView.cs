/*
 * Provides a generic search-and-select control for hazardous-material register items. It fetches
 * every item of type TItem from DataSource and lists them with an adapter that inflates
 * HazMatCodeItemView rows. The chosen item is shown in a separately inflated row of the same
 * layout, which replaces the base hint text. Subclasses only implement BindViewHolder to fill a
 * row's ident and name, and both the list rows and the selected row go through it.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VallaNix
{
    abstract class HazMatItemSearchEditView<TItem> : SearchEditView<TItem, TItem> where TItem : class
    {
        /// <summary>
        /// This is the row that shows the current selection in the content area; it is built once
        /// in Init and rebound on each refresh.
        /// </summary>
        private ItemViewHolder normalViewHolder;

        public HazMatItemSearchEditView(Context context) : base(context)
        {
        }

        public HazMatItemSearchEditView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public HazMatItemSearchEditView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>
        /// Finds the ident and name text views in an inflated HazMatCodeItemView row by resource
        /// id.
        /// </summary>
        protected class ItemViewHolder
        {
            public View ItemView { get; set; }
            public TextView Ident { get; set; }
            public TextView Name { get; set; }

            public ItemViewHolder(View itemView)
            {
                ItemView = itemView;
                Name = itemView.FindViewById<TextView>(Resource.Id.textName);
                Ident = itemView.FindViewById<TextView>(Resource.Id.textIdent);
            }
        }

        /// <summary>
        /// The base constructor calls Init, so this override runs during construction.
        /// </summary>
        protected override void Init()
        {
            // normalViewHolder is built before base.Init because base.Init calls the
            // RefreshSelectedItem and GetNormalItemView overrides below.
            View normalView = Inflate(Context, Resource.Layout.HazMatCodeItemView, null);
            normalViewHolder = new ItemViewHolder(normalView);
            // These three calls clear any em-based width on the selected row's ident text and lift
            // its minimum and maximum widths; list rows keep the widths from the layout.
            normalViewHolder.Ident.SetEms(0);
            normalViewHolder.Ident.SetMinWidth(0);
            normalViewHolder.Ident.SetMaxWidth(int.MaxValue);

            base.Init();
            // Editable is set after base.Init because its setter calls UpdateVisibility, which
            // uses buttons that base.Init looks up; false hides the edit button so only searching
            // is offered.
            Editable = false;            
        }        

        /// <summary>
        /// Returns the whole register for TItem; no search text filters it here.
        /// </summary>
        protected override async Task<List<TItem>> GetItemsAsync()
        {
            return await DataSource.GetItemsAsync<TItem>();
        }

        protected abstract void BindViewHolder(HazMatItemSearchEditView<TItem>.ItemViewHolder vievHolder, TItem item);

        /// <summary>
        /// When there is a selection and the row exists, the row is bound to it; otherwise the base
        /// hint text is shown. Binding errors are logged instead of propagating out of the refresh.
        /// </summary>
        protected override void RefreshSelectedItem()
        {
            try
            {
                if (SelectedItem != null && normalViewHolder?.ItemView != null)
                {
                    BindViewHolder(normalViewHolder, SelectedItem);
                }
                else
                {
                    base.RefreshSelectedItem();
                }
            }
            catch(Exception ex)
            {
                Utils.AutoLog(ex);
            }
}

        /// <summary>
        /// When an item is selected, the custom row replaces the base text view in the content
        /// area.
        /// </summary>
        protected override View GetNormalItemView()
        {
            if (SelectedItem != null)
            {
                return normalViewHolder?.ItemView;
            }
            else
            {
                return base.GetNormalItemView();
            }
        }

        protected override IListAdapter GetAdapter(List<TItem> items)
        {
            return new HazMatItemAdapter(Context, items, this);
        }

        private class HazMatItemAdapter : ArrayAdapter
        {
            HazMatItemSearchEditView<TItem> parentView;

            public HazMatItemAdapter(Context context, IList items, HazMatItemSearchEditView<TItem> parent) : base(context, 0, items)
            {
                this.parentView = parent;
            }

            /// <summary>
            /// Each call wraps the row in a new ItemViewHolder rather than caching it, and the
            /// parent control does the binding, so list rows and the selected row look the same.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var item = GetItem(position).Cast<TItem>();

                if (item == null)
                {
                    return null;
                }

                View itemView = convertView;

                if (itemView == null)
                {
                    // Inflating with the parent and false gives the row the parent's layout
                    // parameters without attaching it, because the list attaches returned views
                    // itself.
                    itemView = LayoutInflater.FromContext(Context).Inflate(Resource.Layout.HazMatCodeItemView, parent, false);
                }

                parentView.BindViewHolder(new ItemViewHolder(itemView), item);
                return itemView;
            }
        }
    }
}
