/*
 * Lists file system entries by name, one row per element of the given list and in its order. Rows
 * are reused through a holder kept in each view's Tag.
 */
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace VallaNix
{
	internal class FileListAdapter : BaseAdapter<FileSystemInfo>
	{
		private Context context;
		/// <summary>
		/// Not copied: rows and Count follow the caller's list as it is when the adapter is next
		/// asked.
		/// </summary>
		private List<FileSystemInfo> files;

		public FileListAdapter(Context context, List<FileSystemInfo> files) : base()
		{
			this.context = context;
			this.files = files;
		}
		public override Object GetItem(int position)
		{
			// Returns the position itself; the entry is reached through the indexer.
			return position;
		}

		public override long GetItemId(int position)
		{
			return position;
		}


		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var rowView = convertView;
			FileListAdapterViewHolder holder = null;

			if (rowView != null)
			{
				holder = rowView.Tag as FileListAdapterViewHolder;
			}
			if (holder == null)
			{
				holder = new FileListAdapterViewHolder();
				var inflater = context.GetSystemService(Context.LayoutInflaterService).JavaCast<LayoutInflater>();
				// Passing the parent with false gives the row its layout parameters without adding
				// it to the parent.
				rowView = inflater.Inflate(Resource.Layout.file_list_item, parent, false);
				holder.Title = rowView.FindViewById<TextView>(Resource.Id.title);
				rowView.Tag = holder;
			}
			var item = files[position];


			// Name is only the last path segment, so entries from different folders can show the
			// same text.
			holder.Title.Text = item.Name;
			return rowView;
		}

		public override int Count
		{
			get { return files.Count; }
		}

		public override FileSystemInfo this[int position]
		{
			get { return files[position]; }
		}
	}
}
