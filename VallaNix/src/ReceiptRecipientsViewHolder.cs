/*
 * Binds one ReceiptRecipientItem to a row and writes the check box state straight back into that
 * item, so the adapter's list always holds the user's current choices. Bind stores the item before
 * setting Check.Checked, so the change handler that this can trigger writes the same value into
 * the newly bound item, and a recycled row never changes the item it showed before.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;

namespace VallaNix
{
    class ReceiptRecipientsViewHolder : RecyclerView.ViewHolder
    {
        private ReceiptRecipientItem recipient;
        public TextView Email { get; set; }
        public TextView Name { get; set; }
        public CheckBox Check { get; set; }

        public ReceiptRecipientsViewHolder(View itemView, Action<int> deleteBtHandler) : base(itemView)
        {
            Email = itemView.FindViewById<TextView>(Resource.Id.recipientEmail);
            Name = itemView.FindViewById<TextView>(Resource.Id.recipientName);
            Check = itemView.FindViewById<CheckBox>(Resource.Id.useAsReceiptRecipientCheck);

            Check.CheckedChange += Check_CheckedChange;
        }

        private void Check_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Writes to the shared item object that the adapter's list holds, not to a copy, so
            // GetItems sees the change.
            recipient.Checked = e.IsChecked;
        }

        public void Bind(ReceiptRecipientItem recipient)
        {
            this.recipient = recipient;
            Email.Text = recipient.Email;
            Name.Text = recipient.Name;
            Check.Checked = recipient.Checked;
        }
    }
}
