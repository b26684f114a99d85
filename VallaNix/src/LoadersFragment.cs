/*
 * Lists loaders fetched from DataSource in a RecyclerView and highlights the one row the user
 * taps. The view holder reports taps by LayoutPosition to the adapter's OnSelect, which stores
 * Selected and redraws only the affected rows; OnBindViewHolder then styles the row matching
 * Selected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
	class LoadersAdapter : RecyclerView.Adapter
	{
		IList<RealmLoader> loaders;

		/// <summary>
		/// Zero rows until LoadAsync has set the list.
		/// </summary>
		public override int ItemCount => loaders?.Count ?? 0;

		public int? Selected { get; private set; }

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var loader = loaders[position];
			(holder as LoaderViewHolder).Bind(loader, position == Selected);
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var itemView = LayoutInflater.From(parent.Context).Inflate(Android.Resource.Layout.SimpleListItem1, parent, false);
			return new LoaderViewHolder(itemView, OnSelect);
		}

		public async Task LoadAsync()
		{
			loaders = await DataSource.GetLoadersAsync();
			NotifyDataSetChanged();
		}

		/// <summary>
		/// Redraws only the old and new rows, e.g. moving from row 2 to row 5 rebinds 2 and 5;
		/// Selected stays null until the first tap.
		/// </summary>
		void OnSelect(int position)
		{
			if (Selected != null)
			{
				NotifyItemChanged(Selected.Value);
			}
			Selected = position;
			NotifyItemChanged(position);
		}
	}

	class LoaderViewHolder : RecyclerView.ViewHolder
	{
		TextView loaderName;
		Action<int> onSelect;

		public LoaderViewHolder(View view, Action<int> onSelect) : base(view)
		{
			this.loaderName = view.FindViewById<TextView>(Android.Resource.Id.Text1);
			// The handler captures the constructor's onSelect parameter.
			view.Click += (s, e) =>
			{
				onSelect(LayoutPosition);
			};
		}

		public void Bind(RealmLoader loader, bool selected)
		{
			loaderName.Text = loader.Title;

			// Both branches set colors because holders are reused, so a row that was selected must
			// be reset when rebound unselected.
			if (selected)
			{
				ItemView.SetBackgroundColor(new Android.Graphics.Color(ItemView.Context.GetColor(Resource.Color.colorPrimary)));
				loaderName.SetTextColor(Android.Graphics.Color.White);
			}
			else
			{
				ItemView.SetBackgroundColor(Android.Graphics.Color.White);
				loaderName.SetTextColor(Android.Graphics.Color.Black);
			}
		}
	}
}
