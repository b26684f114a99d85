/*
 * Shows a task's image attachments as a two-column thumbnail grid and, unless the order is
 * finished, lets the user add images and save them. OnCreate restores the task from saved state
 * when the fragment is recreated. OnViewCreated fills the grid from the task's editable info and
 * sets up the OK button, and OnCreateOptionsMenu hides the capture and attach actions for finished
 * orders. OK copies thumbnails that are not yet stored as attachments into that info, stores the
 * visit, refreshes the route and then navigates back. Each lifecycle handler logs and swallows its
 * exceptions, so a failure leaves a partly set up screen instead of crashing.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
    internal class OpenOrderImagesFragment : ImageFragment
    {
        RealmTask task;

        Button okButton;

        /// <summary>
        /// Leaves task null; when the system recreates the fragment, OnCreate fills task from the
        /// saved bundle before the view is built.
        /// </summary>
        public OpenOrderImagesFragment() { }
        public OpenOrderImagesFragment(RealmTask task)
        {
            this.task = task;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated without a parent, so the root's layout parameters are not resolved against
            // a container.
            return inflater.Inflate(Resource.Layout.FragmentOpenOrderImages, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            try
            { 
                base.OnViewCreated(view, savedInstanceState);
                okButton = view.FindViewById<Button>(Resource.Id.ImagesOk);
                var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.ThumbnailsRecyclerView);
                InitImageView(recyclerView, task.GetEditableNonOfficeInfo()?.Attachments, savedInstanceState);

                recyclerView.SetLayoutManager(new GridLayoutManager(Context, 2));

                // The finished flag is read from the task's grandparent. For a finished order, the
                // OK button is removed and no click handler is attached, which makes the grid
                // view-only.
                if (task.Parent.Parent.IsFinished)
                {
                    okButton.Visibility = ViewStates.Gone;
                }
                else
                {
                    okButton.Visibility = ViewStates.Visible;
                    okButton.Click += OkButton_Click;
                }

                // The null-conditional chain turns a missing order row or order into an empty id
                // after the prefix rather than an exception.
                Activity.Title = $"Tilaus: {task?.OrderRow?.Order?.Id}";
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                base.OnCreateOptionsMenu(menu, inflater);
                var takePhotoMenuItem = menu.FindItem(Resource.Id.action_capture_image);
                var choosePhotoMenuItem = menu.FindItem(Resource.Id.action_attach_image);
                // Capture and attach stay visible only while the order is not finished, matching
                // the OK button's visibility.
                bool shouldBeVisible = task.Parent.Parent.IsFinished == false;
                takePhotoMenuItem.SetVisible(shouldBeVisible);
                choosePhotoMenuItem.SetVisible(shouldBeVisible);
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            try
            { 
                base.OnCreate(savedInstanceState);

                if (savedInstanceState != null)
                {
                    task = Utils.LoadTaskInstanceState(savedInstanceState);
                }
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            try
            {
                base.OnSaveInstanceState(outState);
                Utils.SaveInstanceState(outState, task);
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // With no thumbnails nothing is saved, and the user is simply taken back.
            if (imagesAdapter.ItemCount > 0)
            {
                var additionalInfo = task.GetEditableNonOfficeInfo();
                bool saveNedded = false;
                foreach (var image in imagesAdapter.Items)
                {
                    // Matching on Guid skips images that are already attachments. For example,
                    // with three thumbnails of which two are already stored, only one is added and
                    // a save follows.
                    var exists = additionalInfo.Attachments.Any(a => a.Guid == image.Guid);
                    if (!exists)
                    {
                        var attachment = image.ToAttachment();
                        additionalInfo.Attachments.Add(attachment);
                        saveNedded = true;
                    }
                }

                if (saveNedded)
                {
                    var db = R2MSApp.Db;
                    // SynchronizedWithBackend is cleared only when at least one attachment was
                    // actually added.
                    additionalInfo.SynchronizedWithBackend = false;
                    // The info is appended to the task only if no entry with the same Guid is
                    // present, so it is never listed twice.
                    if (!task.TaskAdditionalInfos.Any(t => t.Guid == additionalInfo.Guid))
                        task.TaskAdditionalInfos.Add(additionalInfo);
                    var success = db.StoreVisitAndMergeWithExisting(task.Visit);

                    R2MSApp.SetRouteUpdatedFromDatabase(task.Visit.Parent, null);
                }
            }
            // Navigation back happens whether or not anything was saved.
            Activity.OnBackPressed();
        }
    }
}
