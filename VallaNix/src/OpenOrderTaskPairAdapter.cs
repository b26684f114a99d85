/*
 * Supplies the sub-pairs of one TaskPairGroup to a RecyclerView, drawing each with
 * OpenOrderTaskPairViewHolder and highlighting every other row. Load swaps in a group's list and
 * redraws the whole list.
 */
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;

namespace VallaNix
{
    class OpenOrderTaskPairAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Starts as an empty array, so ItemCount is 0 until Load.
        /// </summary>
        public IList<TaskPairGroup> items = new TaskPairGroup[0];

        public override int ItemCount
        {
            get { return items.Count; }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (OpenOrderTaskPairViewHolder)holder;
            var taskPair = items[position];
            // Even positions are highlighted: rows 0, 2 and 4 get the highlight colour, rows 1 and
            // 3 are transparent.
            bool highlight = position % 2 == 0;
            viewHolder.Bind(taskPair, highlight);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ListItemOpenOrderTaskPair, parent, false);
            return new OpenOrderTaskPairViewHolder(itemView);
        }

        public void Load(TaskPairGroup group)
        {
            items = group.SubTaskPairInfos;
            NotifyDataSetChanged();
        }
    }
}
