/*
 * Supplies attachment rows to a RecyclerView: each row is inflated from attachment_row and filled
 * by AttachmentViewHolder.Bind. Load replaces the whole list, and NotifyDataSetChanged makes the
 * RecyclerView rebind every visible row.
 */
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;

using Fragment = Android.Support.V4.App.Fragment;

namespace VallaNix
{
    class AttachmentsAdapter : RecyclerView.Adapter
    {
        IList<RealmAttachment> items;

        public override int ItemCount => items.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((AttachmentViewHolder)holder).Bind(items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.attachment_row, parent, false);
            return new AttachmentViewHolder(itemView);
        }

        public void Load(IList<RealmAttachment> attachments)
        {
            this.items = attachments;
            NotifyDataSetChanged();
        }
    }
}
