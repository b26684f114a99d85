/*
 * Provides a search-and-select control for waste matter states, filling each row's ident and name
 * from a RealmWasteMatterState.
 */
using Android.Content;
using Android.Util;

namespace VallaNix
{
    class WasteMatterStateSearchEditView : HazMatItemSearchEditView<RealmWasteMatterState>
    {
        public WasteMatterStateSearchEditView(Context context) : base(context)
        {
        }

        public WasteMatterStateSearchEditView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WasteMatterStateSearchEditView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected override void Init()
        {
            base.Init();
            // The Finnish hint is set after base.Init because the Hint setter refreshes views that
            // base.Init creates.
            Hint = "Valitse olomuoto";
        }

        protected override void BindViewHolder(ItemViewHolder vievHolder, RealmWasteMatterState item)
        {
            vievHolder.Ident.Text = item.Ident;
            vievHolder.Name.Text = item.Name;
        }
    }
}
