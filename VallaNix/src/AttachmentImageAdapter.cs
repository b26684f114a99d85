/*
 * Shows a grid of image thumbnails and opens a tapped image in an external viewer. Images arrive
 * one at a time through Add, in bulk through AddRange, or by syncing with a list of stored
 * attachments, and the list can be saved to and restored from a Bundle. Once the adapter is
 * attached to a RecyclerView, each real change of its bounds recomputes the column count and cell
 * width, pushes the count into the GridLayoutManager and reloads every thumbnail at the new width.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Exception = System.Exception;

namespace VallaNix
{
    public class AttachmentImageAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Pixel width that every LoadThumbnailAsync call uses; it stays 200 until
        /// CalculateImageWidth first replaces it.
        /// </summary>
        private int thumbnailImageWidth = 200;
        private List<AttachmentImage> items = new List<AttachmentImage>();

        public event EventHandler AdapterPopulated;

        /// <summary>
        /// CalculateImageWidth compares its new count with this value, so setting it from outside
        /// can make the next layout change re-apply the span count.
        /// </summary>
        public int NumberOfColumns { get; set; }

        public override int ItemCount => items.Count;

        /// <summary>
        /// Returns the live backing list, not a copy; changes made through it do not notify the
        /// RecyclerView.
        /// </summary>
        [SuppressMessage("ReSharper", "ConstantConditionalAccessQualifier")]
        public IList<AttachmentImage> Items => items;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            AttachmentImage image = items[position];
            (holder as AttachmentImageViewHolder).Bind(image, thumbnailImageWidth);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = new ImageView(parent.Context);
            return new AttachmentImageViewHolder(view);

        }

        /// <summary>
        /// The image is in the list, and counted by ItemCount, before its thumbnail finishes
        /// loading; the grid is told to refresh only after the load completes.
        /// </summary>
        public async System.Threading.Tasks.Task Add(AttachmentImage image)
        {
            this.items.Add(image);
            await image.LoadThumbnailAsync(thumbnailImageWidth);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Unlike Add, no thumbnail is loaded here; each cell shows whatever Thumbnail its image
        /// already holds.
        /// </summary>
        public void AddRange(IEnumerable<AttachmentImage> images)
        {
            items.AddRange(images);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// The list is rebuilt in the order of the given attachments, and images whose Guid is not
        /// among them are dropped. Example: items hold A and B, attachments are B and C, both with
        /// a Uri: the result is B (reused) then C (thumbnail newly loaded).
        /// </summary>
        public async System.Threading.Tasks.Task PopulateFromAttachmentsAsync(IList<RealmAttachment> attachments)
        {
            List<AttachmentImage> images = new List<AttachmentImage>();
            foreach (var attachment in attachments)
            {
                // Attachments without a Uri are skipped, and those whose Guid is already in the
                // list keep their existing image, so repeated population adds no duplicates.
                if (!string.IsNullOrEmpty(attachment.Uri) && !items.Any(i => i.Guid == attachment.Guid))
                {
                    var image = new AttachmentImage
                    {
                        MimeType = "image/jpeg",
                        Uri = Android.Net.Uri.Parse(attachment.Uri),
                        Guid = attachment.Guid
                    };

                    await image.LoadThumbnailAsync(thumbnailImageWidth);
                    images.Add(image);
                }
                else if (!string.IsNullOrEmpty(attachment.Uri))
                {
                    images.Add(items.First(i => i.Guid == attachment.Guid));
                }
            }

            VallaNix.R2MSApp.CurrentActivity.RunOnUiThread(() =>
            {
                // The list is replaced and the grid notified every time, but AdapterPopulated
                // fires only when at least one image is present.
                items.Clear();
                items.AddRange(images);
                NotifyDataSetChanged();
                if (images.Count > 0)
                {
                    AdapterPopulated?.Invoke(this, null);
                }
            });
        }

        /// <summary>
        /// Restore saved images from state into internal list
        /// </summary>
        /// <param name="savedState"></param>
        public void RestoreSavedState(Bundle savedState)
        {
            // Restored images are appended to whatever the list already holds. The "Images" key
            // matches SaveInstanceState; a failure while reading is only logged, keeping the
            // images added so far.
            try
            {
                // Restore image list

                foreach (IParcelable parcelable in savedState.GetParcelableArray("Images"))
                {
                     Bundle imageBundle = parcelable as Bundle;
                     AttachmentImage image = AttachmentImage.FromBundle(imageBundle);
                     items.Add(image);
                }

                NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex, "Error restoring ReclamationImageAdapter state");
            }
        }

        /// <summary>
        /// Save current images into a state
        /// </summary>
        /// <param name="outState"></param>
        public void SaveInstanceState(Bundle outState)
        {
            try
            {
                // Save image list
                var bundles = items.Select(image => image.ToBundle()).ToArray();
                outState.PutParcelableArray("Images", bundles);
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex, "Error saving ReclamationImageAdapter state");
            }
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);

            recyclerView.LayoutChange += RecyclerView_LayoutChange;
        }

        private void RecyclerView_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            // Fires on every layout pass; only an actual change of bounds goes on to recompute the
            // grid and reload thumbnails.
            if (e.Top == e.OldTop && e.Left == e.OldLeft && e.Bottom == e.OldBottom && e.Right == e.OldRight)
                return;

            RecyclerView recyclerView = sender as RecyclerView;
            CalculateImageWidth(recyclerView).ConfigureAwait(false);
        }

        /// <summary>
        /// Finds the smallest column count, starting at two, whose column width is at or below the
        /// minimum. Example: a 1000 px wide view with a 400 px minimum gives 500 at 2 columns
        /// (still above), then 333 at 3, where the loop stops. The span count and thumbnails change
        /// only when the width or count differs from the current values.
        /// </summary>
        private async System.Threading.Tasks.Task CalculateImageWidth(RecyclerView recyclerView)
        {
            int minPixelSize = Utils.DpToPx(recyclerView.Context, 200);
            int numOfCols = 1;
            int calculatedWidth = thumbnailImageWidth;

            do
            {
                numOfCols++;
                calculatedWidth = recyclerView.Width / numOfCols;
            } while (calculatedWidth > minPixelSize);

            if (calculatedWidth != thumbnailImageWidth || numOfCols != NumberOfColumns)
            {
                thumbnailImageWidth = calculatedWidth;
                NumberOfColumns = numOfCols;

                (recyclerView.GetLayoutManager() as GridLayoutManager).SpanCount = NumberOfColumns;

                // Thumbnails are reloaded before the notify so that rebound cells show images at
                // the new width.
                await LoadThumbnails();
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Loads run one after another; the first failure is logged and leaves the remaining images
        /// with their previous thumbnails.
        /// </summary>
        private async System.Threading.Tasks.Task LoadThumbnails()
        {
            try
            {
                foreach (AttachmentImage item in Items)
                {
                    await item.LoadThumbnailAsync(thumbnailImageWidth);
                }
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }
    }

    class AttachmentImageViewHolder : RecyclerView.ViewHolder
    {
        private AttachmentImage image = null;

        public ImageView ImageView { get; set; }

        public AttachmentImageViewHolder(View view)
            : base(view)
        {
            ImageView = view as ImageView;
            ImageView.Click += ImageView_Click;
        }

        /// <summary>
        /// Opens the bound image in any app that handles a view intent for its Uri; an image
        /// without a Uri gets CreateTmpFile first, and its Uri is checked again.
        /// </summary>
        private void ImageView_Click(object sender, EventArgs e)
        {
            try
            {
                if (image == null)
                    return;

                if (image.Uri == null)
                {
                    image.CreateTmpFile();
                }

                if (image?.Uri != null)
                {
                    Intent intent = new Intent(Intent.ActionView);
                    intent.SetData(image.Uri);
                    // The read grant lets the viewer open the Uri, and NewTask is needed because
                    // the activity is started from the application context rather than from an
                    // activity.
                    intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(intent);
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Keeps the image for the click handler and shows the thumbnail it currently holds,
        /// without loading one.
        /// </summary>
        public void Bind(AttachmentImage image, int imageWidth)
        {
            this.image = image;
            ImageView.SetImageBitmap(image.Thumbnail);
        }
    }
}
