using System;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
    /// <summary>
    /// Screen for the driver's own note on a task: the task's editable additional info, the one
    /// that is not meant for the office. OK puts the note on the task and goes back; the visit
    /// screen then stores the task with its visit, unless storeVisit asks for it to be stored at
    /// once.
    /// </summary>
    public class AdditionalInfoFragment : V4AppFragmentBase
    {
        private readonly RealmTask task;
        private readonly bool storeVisit;

        private EditText infoText;

        public AdditionalInfoFragment()
        {
        }

        public AdditionalInfoFragment(RealmTask task, bool storeVisit = false)
        {
            this.task = task;
            this.storeVisit = storeVisit;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var activity = Activity as MainActivity;
            activity.SetDrawerEnabled(false);
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.SetTitle(Resource.String.additional_info_title);

            var view = inflater.Inflate(Resource.Layout.additional_info, container, false);
            infoText = view.FindViewById<EditText>(Resource.Id.additional_info_text);
            infoText.Text = task?.GetEditableNonOfficeInfo().InfoText;

            var okButton = view.FindViewById<Button>(Resource.Id.additional_info_ok);
            okButton.Click += Ok_Click;

            return view;
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            try
            {
                if (task != null)
                {
                    // The note goes in as a new object with the editable info's Guid, so
                    // SetTaskAdditionalInfos updates that info, or adds it when the task has none,
                    // and marks a changed text for sending.
                    var info = task.GetEditableNonOfficeInfo();
                    task.SetTaskAdditionalInfos(new[]
                    {
                        new RealmAdditionalInfo { Guid = info.Guid, TargetOffice = false, InfoText = infoText.Text }
                    });

                    if (storeVisit && !R2MSApp.Db.StoreVisitAndMergeWithExisting(task.Visit))
                    {
                        ErrorDialog.Show(Activity, Resource.String.visit_save_fail, Resource.String.general_error_title);
                    }
                }

                Activity.OnBackPressed();
            }
            catch (Exception ex)
            {
                Log(ex, "Saving the additional info failed");
                ErrorDialog.Show(Context, ex, Resource.String.general_error_title);
            }
        }
    }
}
