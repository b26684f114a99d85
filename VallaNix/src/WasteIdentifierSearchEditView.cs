/*
 * Provides a search-and-select control for waste identifiers, filling each row's ident and name
 * from a RealmWasteIdentifier.
 */
using Android.Content;
using Android.Util;

namespace VallaNix
{
    class WasteIdentifierSearchEditView : HazMatItemSearchEditView<RealmWasteIdentifier>
    {
        public WasteIdentifierSearchEditView(Context context) : base(context)
        {
        }

        public WasteIdentifierSearchEditView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WasteIdentifierSearchEditView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected override void Init()
        {
            base.Init();
            // The Finnish hint is set after base.Init because the Hint setter refreshes views that
            // base.Init creates.
            Hint = "Valitse jätetunnus";
        }

        protected override void BindViewHolder(ItemViewHolder vievHolder, RealmWasteIdentifier item)
        {
            vievHolder.Ident.Text = item.Ident;
            vievHolder.Name.Text = item.Name;
        }
    }
}
