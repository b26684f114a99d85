/*
 * Binds one attachment row: it shows the attachment's file name and, when tapped, opens the
 * attachment URI in another app that Android picks by the MIME type of the file extension.
 * Failures are shown in an error dialog and logged along with the URI, MIME type and extension.
 */
using Android.Content;
using Android.Net;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using VallaNix;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace VallaNix
{
    public class AttachmentViewHolder : RecyclerView.ViewHolder
    {
        RealmAttachment attachment;

        ImageView icon;
        TextView fileName;

        public AttachmentViewHolder(View itemView) : base(itemView)
        {
            this.icon = itemView.FindViewById<ImageView>(Resource.Id.attachmentIcon);
            this.fileName = itemView.FindViewById<TextView>(Resource.Id.attachmentName);
            itemView.Click += ItemView_Click;
        }

        public void Bind(RealmAttachment attachment)
        {
            try
            {
                this.attachment = attachment;
                // The name shown is the last URI path segment, URL-decoded; for example
                // ".../docs/Delivery%20note.pdf" shows "Delivery note.pdf". A URI that cannot be
                // parsed is logged and leaves the previous text.
                fileName.Text = WebUtility.UrlDecode(new System.Uri(attachment.Uri).Segments.Last());
            } catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        private void ItemView_Click(object sender, EventArgs e)
        {
            string mimeType = null;
            string ext = null;
            try
            {
                ext = Path.GetExtension(attachment.Uri);
                ext.Trim();

                // MimeTypeMap expects the extension without its dot, so ".pdf" becomes "pdf",
                // which maps to "application/pdf".
                if (ext.StartsWith("."))
                {
                    ext = ext.Substring(1);
                }

                mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(ext);
                var intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(Android.Net.Uri.Parse(attachment.Uri), mimeType);
                // Grants the receiving app read access to the attachment URI.
                intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                this.ItemView.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException ex)
            {
                // Thrown when no installed app handles a view intent for this type; the dialog
                // names the extension.
                ErrorDialog.Show("Laitteessa ei ole sovellusta, joka osaisi näyttää liitettä, jonka tyyppi on: \"" + ext + "\".", Resource.String.error_title);
                var info = $"No handler for attachment: '{attachment?.Uri}', MimeType:'{mimeType}', Ext:'{ext}'";
                Utils.Log(NLog.Level.ERROR, info);
                ex.AutoLog();
            }
            catch (Exception ex)
            {
                ErrorDialog.Show("Virhe liitettä avattaessa. " + ex.Message, Resource.String.error_title);
                var info = $"Error viewing attachment: '{attachment?.Uri}', MimeType:'{mimeType}', Ext:'{ext}'";
                Utils.Log(NLog.Level.ERROR, info);
                ex.AutoLog();
            }
        }
    }
}
