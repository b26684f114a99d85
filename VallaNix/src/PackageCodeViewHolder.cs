/*
 * Shows one row of a package-code list: a barcode and its package type, greyed as hint text when
 * the item is not read. Editable rows swap the type label for a spinner of all package types and
 * show a delete button. Both controls report back through handlers with the row's LayoutPosition.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;

namespace VallaNix
{
	public class PackageCodeViewHolder : RecyclerView.ViewHolder
	{
		private Action<int, RealmPackageType> pkgTypeChangeHandler;
		private PackageCodeItem item;

		private TextView barCodeView;
		private TextView packageTypeView;
		private Spinner packageTypeSelector;
		private ImageButton deleteButton;

		/// <summary>
		/// deleteHandler is captured by the click lambda; the type-change handler is kept in a
		/// field for the spinner event.
		/// </summary>
		public PackageCodeViewHolder(View view, Action<int> deleteHandler, Action<int, RealmPackageType> pkgTypeChangeHandler) : base(view)
		{
			this.pkgTypeChangeHandler = pkgTypeChangeHandler;

			barCodeView = view.FindViewById<TextView>(Resource.Id.barCodeTextView);
			packageTypeView = view.FindViewById<TextView>(Resource.Id.packageTypeNameTextView);
			packageTypeSelector = view.FindViewById<Spinner>(Resource.Id.packageTypeSelector);
			deleteButton = view.FindViewById<ImageButton>(Resource.Id.deleteImageButton2);

			deleteButton.Click += (s, e) =>
			{
				deleteHandler(LayoutPosition);
			};

			packageTypeSelector.ItemSelected += PackageTypeSelector_ItemSelected;
		}

		internal void Bind(PackageCodeItem item)
		{
			this.item = item;
			this.barCodeView.Text = item.Barcode;
			this.packageTypeView.Text = item.PackageTypeName;

			if (item.IsRead)
			{
				barCodeView.SetTextColor(ColorUtils.TextColorPrimary(barCodeView.Context));
				packageTypeView.SetTextColor(ColorUtils.TextColorPrimary(barCodeView.Context));
			}
			else
			{
				barCodeView.SetTextColor(ColorUtils.TextColorHint(barCodeView.Context));
				packageTypeView.SetTextColor(ColorUtils.TextColorHint(barCodeView.Context));
			}

			// Every bind of an editable row refills the spinner, so its selection follows the
			// newly bound item.
			if (item.Editable)
			{
				packageTypeSelector.Visibility = ViewStates.Visible;
				deleteButton.Visibility = ViewStates.Visible;
				packageTypeView.Visibility = ViewStates.Gone;
				FillPackageTypes();
			}
			else
			{
				packageTypeSelector.Visibility = ViewStates.Gone;
				deleteButton.Visibility = ViewStates.Gone;
				packageTypeView.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Bind does not wait for this, so the spinner gets its adapter only after the type list
		/// has loaded.
		/// </summary>
		private async Task FillPackageTypes()
		{
			var allTypes = await DataSource.GetAllPackageTypesAsync();

			// A blank RealmPackageType is put first, so index 0 is the empty choice and real types
			// start at index 1.
			var selectorList = allTypes.Prepend(new RealmPackageType()).ToList();

			var dataAdapter = new ArrayAdapter(packageTypeSelector.Context, Android.Resource.Layout.SimpleSpinnerItem, selectorList);
			dataAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

			packageTypeSelector.Adapter = dataAdapter;

			// Matching is by name; with no name or no match the spinner keeps its first, blank
			// entry.
			if (item.PackageTypeName != null)
			{
				var found = selectorList.FirstOrDefault(p => p.Name == item.PackageTypeName);

				if (found != null)
				{
					var index = selectorList.IndexOf(found);
					if (index >= 0)
					{
						packageTypeSelector.SetSelection(index);
					}

				}
			}
		}

		private void PackageTypeSelector_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// The handler receives the spinner's selected type, which is the blank entry when
			// index 0 is chosen.
			var item = packageTypeSelector.SelectedItem.Cast<RealmPackageType>();
			pkgTypeChangeHandler(LayoutPosition, item);
		}
	}

}
