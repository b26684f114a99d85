/*
 * Turns a code-to-text dictionary into list rows that show each text. A row turns orange when the
 * supplied predicate accepts its code. The dictionary is copied to a list once in the constructor,
 * which fixes the row order used by GetView, the indexer and GetItemPositionByCode. Rows reuse a
 * holder stored in the view's Tag.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;
using System.Linq;

namespace VallaNix
{
    public class ExceptionsAdapter : BaseAdapter<KeyValuePair<string, string>>
    {
        private Context context;
        private Dictionary<string, string> exceptions;
        private List<KeyValuePair<string, string>> list;

        /// <summary>
        /// Called with the entry's key on every GetView.
        /// </summary>
        private Func<string, bool> hasExceptionCodeFunc;
        /// <summary>
        /// Captured from the first freshly inflated title, then used to undo the orange on recycled
        /// rows whose code is not accepted.
        /// </summary>
        private Android.Content.Res.ColorStateList defaultTitleColors;
        public ExceptionsAdapter(Context context, Dictionary<string, string> excs, Func<string, bool> hasCodeException) : base()
        {
            this.context = context;
            this.exceptions = excs;
            // A one-time copy; rows and positions come from it, while Count reads the dictionary.
            this.list = excs.ToList();
            this.hasExceptionCodeFunc = hasCodeException;
        }


        public override Java.Lang.Object GetItem(int position)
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
            ExceptionsAdapterViewHolder holder = null;

            if (rowView != null)
            {
                holder = rowView.Tag as ExceptionsAdapterViewHolder;
            }
            if (holder == null)
            {
                holder = new ExceptionsAdapterViewHolder();
                var inflater = context.GetSystemService(Context.LayoutInflaterService).JavaCast<LayoutInflater>();
                rowView = inflater.Inflate(Resource.Layout.drivin_exceptions_adapter_item, null);
                holder.Title = rowView.FindViewById<TextView>(Resource.Id.title);
                if (defaultTitleColors == null)
                {
                    defaultTitleColors = holder.Title.TextColors;
                }
                rowView.Tag = holder;
            }
            var item = list[position];


            holder.Title.Text = item.Value;
            if (hasExceptionCodeFunc(item.Key))
            {
                holder.Title.SetTextColor(Color.Orange);
            }
            else if (defaultTitleColors != null)
            {
                holder.Title.SetTextColor(defaultTitleColors);
            }
            return rowView;
        }

        public override int Count
        {
            // Every entry is listed, on every system version.
            get { return exceptions.Count; }
        }

        public override KeyValuePair<string, string> this[int position]
        {
            get { return list[position]; }
        }

        internal int GetItemPositionByCode(string code)
        {
            // Dictionary keys are never null, so the default pair from FirstOrDefault is never in
            // the list, and an unknown or null code gives -1.
            var selected = list.FirstOrDefault(kvp => kvp.Key == code);
            int pos = list.IndexOf(selected);
            
            return pos;
        }
    }
}
