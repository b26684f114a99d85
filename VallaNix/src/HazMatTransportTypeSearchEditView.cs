/*
 * Specializes the generic hazardous-material search edit view for RealmHazMatTransportType items.
 * The three constructors pass straight to the base view, Init adds a hint after the base setup has
 * run, and each list row shows the item's Ident and Name.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace VallaNix
{
    class HazMatTransportTypeSearchEditView : HazMatItemSearchEditView<RealmHazMatTransportType>
    {
        public HazMatTransportTypeSearchEditView(Context context) : base(context) { }

        public HazMatTransportTypeSearchEditView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public HazMatTransportTypeSearchEditView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected override void Init()
        {
            base.Init();
            this.Hint = "Valitse kuljetustapa";
        }

        /// <summary>
        /// Copies the item's Ident and Name into the holder's two text views, overwriting whatever
        /// the holder showed before.
        /// </summary>
        protected override void BindViewHolder(ItemViewHolder vievHolder, RealmHazMatTransportType item)
        {
            vievHolder.Ident.Text = item.Ident;
            vievHolder.Name.Text = item.Name;
        }
    }
}
