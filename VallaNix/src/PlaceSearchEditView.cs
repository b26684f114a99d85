/*
 * A place picker built on SearchEditView that lets the user either select a registered place or
 * type a custom one. Init builds two views: an edit layout for a custom place, and a selected-item
 * layout that can reveal address fields. Only after both exist does it call base.Init. GetPlace
 * returns the custom place when the edit view is visible; otherwise it returns a mapped copy of
 * the selected item, with the typed address applied when the address fields are showing. Text
 * changes in those fields call RaiseSelectedItemChanged, except while RefreshSelectedItem is
 * writing into them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Support.Constraints;
using Android.Support.V7.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;
using Realms;

namespace VallaNix
{
    class PlaceSearchEditView : SearchEditView<RealmPlace, RealmPlace>
    {
        /// <summary>
        /// This is true only while RefreshSelectedItem fills the fields, so its own text writes are
        /// not reported as user changes.
        /// </summary>
        private bool disableChangeEvent = false;
        private TextView customPlaceName;
        private TextView customPlaceAddress;
        private TextView customPlaceZipCode;
        private TextView customPlacePostOffice;
        private View normalItemView;
        private TextView normalPlaceName;
        private TextView normalPlaceAddress;
        private TextView normalPlaceZipCode;
        private TextView normalPlacePostOffice;
        private Group normalPlaceEditableGroup;

        protected override int EmptyRegisterErrorResource => Resource.String.NO_PLACES_REGISTERED;

        public PlaceSearchEditView(Context context) : base(context)
        {
        }

        public PlaceSearchEditView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PlaceSearchEditView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>
        /// When true, a selected place whose stored record has no address, postal code or town
        /// shows editable address fields under its name.
        /// </summary>
        public bool NormalPlaceAddressEditable { get; set; } = false;

        protected override IListAdapter GetAdapter(List<RealmPlace> items) => new PlaceAdapter(Context, items);

        /// <summary>
        /// Returns null while the edit view is hidden, so the custom fields count only in
        /// custom-entry mode. Each call builds a new RealmPlace from the current texts.
        /// </summary>
        public override RealmPlace GetCustomItem()
        {
            if (!EditViewVisible)
                return null;

            var p = new RealmPlace
            {
                Name = customPlaceName.Text,
                Address = customPlaceAddress.Text,
                PostalCode = customPlaceZipCode.Text,
                Town = customPlacePostOffice.Text
            };
            return p;

        }

        /// <summary>
        /// The typed address, postal code and town override the mapper's result only when the
        /// editable group is visible. That group is visible only when RefreshSelectedItem found no
        /// address data in the stored place.
        /// </summary>
        private RealmPlace GetNormalItem()
        {
            if (SelectedItem == null)
                return null;

            var realmPLace = R2MSApp.AutoObjectMapper.Map<RealmPlace>(SelectedItem);
            if (realmPLace != null && normalPlaceEditableGroup.Visibility == ViewStates.Visible)
            {
                realmPLace.Address = normalPlaceAddress.Text;
                realmPLace.PostalCode = normalPlaceZipCode.Text;
                realmPLace.Town = normalPlacePostOffice.Text;
            }
            return realmPLace;
        }

        /// <summary>
        /// Assigning null blanks all four custom fields.
        /// </summary>
        public override void SetCustomItem(RealmPlace item)
        {
            customPlaceName.Text = item?.Name;
            customPlaceAddress.Text = item?.Address;
            customPlaceZipCode.Text = item?.PostalCode;
            customPlacePostOffice.Text = item?.Town;
        }

        public RealmPlace GetPlace()
        {
            if (!EditViewVisible)
                return GetNormalItem();
            else
                return GetCustomItem();
        }

        protected override void Init()
        {
            // Inflating with a null root gives a detached view, which is kept in EditView.
            EditView = Inflate(Context, Resource.Layout.PlaceEditLayout, null);
            customPlaceName = EditView.FindViewById<TextView>(Resource.Id.Name);
            customPlaceAddress = EditView.FindViewById<TextView>(Resource.Id.Address);
            customPlacePostOffice = EditView.FindViewById<TextView>(Resource.Id.Postoffice);
            customPlaceZipCode = EditView.FindViewById<TextView>(Resource.Id.Zipcode);
            customPlaceName.TextChanged += TextChanged;
            customPlaceAddress.TextChanged += TextChanged;
            customPlacePostOffice.TextChanged += TextChanged;
            customPlaceZipCode.TextChanged += TextChanged;

            // This view is what GetNormalItemView returns.
            normalItemView = Inflate(Context, Resource.Layout.PlaceListItemWithEdit, null);
            normalPlaceEditableGroup = normalItemView.FindViewById<Group>(Resource.Id.normalPlaceEditableGroup);
            normalPlaceName = normalItemView.FindViewById<TextView>(Resource.Id.Name);
            normalPlaceAddress = normalItemView.FindViewById<TextView>(Resource.Id.Address);
            normalPlacePostOffice = normalItemView.FindViewById<TextView>(Resource.Id.Postoffice);
            normalPlaceZipCode = normalItemView.FindViewById<TextView>(Resource.Id.Zipcode);
            // Only the three address fields report changes; the name field of the selected-item
            // view is display only.
            normalPlaceAddress.TextChanged += TextChanged;
            normalPlaceZipCode.TextChanged += TextChanged;
            normalPlacePostOffice.TextChanged += TextChanged;

            // base.Init is called only after EditView, normalItemView and every field reference
            // are assigned. RefreshSelectedItem still checks normalPlaceName for null.
            base.Init();

            // The hint also serves as the displayed name when nothing is selected.
            Hint = "Valitse paikka";
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            if (disableChangeEvent)
                return;

            RaiseSelectedItemChanged();
        }

        protected override Task<List<RealmPlace>> GetItemsAsync() => DataSource.GetPlacesAsync(false);
        class PlaceAdapter : ArrayAdapter
        {
            public PlaceAdapter(Context context, IList items) : base(context, 0, items)
            {
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // A null item produces a null row view.
                RealmPlace place = GetItem(position).Cast<RealmPlace>();
                if (place == null)
                    return null;
                View view = convertView;
                if (view == null)
                {
                    // A recycled convertView is reused, and a row layout is inflated only when
                    // none is given.
                    view = LayoutInflater.FromContext(Context).Inflate(Resource.Layout.plain_list_item_2, parent, false);
                }

                TextView listItemName = view.FindViewById<TextView>(Resource.Id.listItemName);
                TextView listItemAddress = view.FindViewById<TextView>(Resource.Id.listItemAddress);
                listItemName.Text = place.Name;
                // Null parts concatenate as empty text. For example, Address "Tie 5", PostalCode
                // "00100" and Town null give "Tie 5 00100 ". When all three are null or empty the
                // text is just two spaces, which counts as whitespace, so the line is hidden.
                listItemAddress.Text = place.Address + " " + place.PostalCode + " " + place.Town;
                // Visibility is set in both branches because a recycled row may carry the other
                // state.
                if (string.IsNullOrWhiteSpace(listItemAddress.Text))
                    listItemAddress.Visibility = ViewStates.Gone;
                else
                    listItemAddress.Visibility = ViewStates.Visible;
                return view;
            }
        }

        protected override View GetNormalItemView() => normalItemView;
        protected override void RefreshSelectedItem()
        {
            // The flag is raised before any text write and cleared in finally, so change events
            // come back on even if an exception is logged.
            disableChangeEvent = true;
            try
            {
                if (normalPlaceName != null)
                {
                    normalPlaceName.Text = SelectedItem?.Name ?? Hint;
                    if (SelectedItem != null)
                    {
                        normalPlaceName.SetTextColor(ColorUtils.TextColorPrimary(Context));
                        // The emptiness test uses the stored place fetched by Id, while the fields
                        // below are filled from SelectedItem itself.
                        var detailedPlace = DataSource.GetPlace(SelectedItem.Id);
                        // The group is shown only if editing is enabled and the stored place's
                        // Address, PostalCode and Town are all null or empty. A place that
                        // GetPlace does not find gives null here, which passes the same test.
                        if (NormalPlaceAddressEditable && string.IsNullOrEmpty(detailedPlace?.Address) && string.IsNullOrEmpty(detailedPlace?.PostalCode) && string.IsNullOrEmpty(detailedPlace?.Town))
                        {
                            normalPlaceEditableGroup.Visibility = ViewStates.Visible;
                            normalPlaceAddress.Text = SelectedItem.Address;
                            normalPlaceZipCode.Text = SelectedItem.PostalCode;
                            normalPlacePostOffice.Text = SelectedItem.Town;
                        }
                        else
                        {
                            normalPlaceEditableGroup.Visibility = ViewStates.Gone;
                        }

                    }
                    else
                    {
                        normalPlaceEditableGroup.Visibility = ViewStates.Gone;
                        // With no selection the hint text is shown in the hint colour.
                        normalPlaceName.SetTextColor(ColorUtils.TextColorHint(Context));
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown.
                Utils.AutoLog(e);
            }
            finally
            {
                disableChangeEvent = false;
            }
        }

    }
}
