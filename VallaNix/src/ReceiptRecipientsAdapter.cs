/*
 * Holds the candidate receipt recipients for a RecyclerView, each with a Checked flag that its
 * view holder writes back whenever the user toggles the row. Add drops any item whose name and
 * email both equal those of an existing row, so the recipients dialog can merge several sources,
 * or add the same source twice, without duplicate rows. GetItems returns the live list, so the
 * dialog reads the current check marks from it.
 */
using Android.Support.V7.Widget;
using Android.Views;
using System.Collections.Generic;
using System.Linq;

namespace VallaNix
{
    class ReceiptRecipientItem
    {
        public bool Checked { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
    }

    class ReceiptRecipientsAdapter : RecyclerView.Adapter
    {
        private List<ReceiptRecipientItem> recipients = new List<ReceiptRecipientItem>();

        public override int ItemCount => recipients.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as ReceiptRecipientsViewHolder).Bind(recipients[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var v = LayoutInflater.From(parent.Context).Inflate(VallaNix.Resource.Layout.receipt_recipient_item, parent, false);
            return new ReceiptRecipientsViewHolder(v, OnDelete);
        }

        public void Add(ReceiptRecipientItem recipient)
        {
            // The comparison is exact and case-sensitive, so an address that differs only in
            // letter case becomes a separate row; the first row kept also keeps its Checked value.
            if (recipients.Any(r => r.Name == recipient.Name && r.Email == recipient.Email))
            {
                return;
            }
            recipients.Add(recipient);
            NotifyItemInserted(recipients.Count - 1);
        }

        private void OnDelete(int position)
        {
            recipients.RemoveAt(position);
            // Every row is redrawn, so the positions that view holders pass back stay in step
            // after removal.
            NotifyDataSetChanged();
        }

        internal void Add(IEnumerable<ReceiptRecipientItem> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
            // A full refresh follows the per-item insert notices.
            NotifyDataSetChanged();
        }

        public IList<ReceiptRecipientItem> GetItems()
        {
            return recipients;
        }
    }
}
