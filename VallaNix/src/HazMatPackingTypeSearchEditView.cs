/*
 * Provides a search-and-select control for hazardous-material packing types, filling each row's
 * ident and name from a RealmHazMatPackingType.
 */
using Android.Content;
using Android.Util;

namespace VallaNix
{
    class HazMatPackingTypeSearchEditView : HazMatItemSearchEditView<RealmHazMatPackingType>
    {
        public HazMatPackingTypeSearchEditView(Context context) : base(context)
        {
        }

        public HazMatPackingTypeSearchEditView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public HazMatPackingTypeSearchEditView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected override void Init()
        {
            base.Init();
            // The Finnish hint is set after base.Init because the Hint setter refreshes views that
            // base.Init creates.
            Hint = "Valitse pakkaustapa";
        }

        protected override void BindViewHolder(ItemViewHolder vievHolder, RealmHazMatPackingType item)
        {
            vievHolder.Ident.Text = item.Ident;
            vievHolder.Name.Text = item.Name;
        }
    }
}
