/*
 * Shows an update-status text once AppUpdateManager reports a received update. Tapping the text
 * asks for confirmation and then opens the system package installer on the manager's
 * UpdateFilePath. The file is handed over as a FileProvider content Uri with read and write
 * grants. The fragment subscribes to the manager's UpdateReceived event in OnCreate.
 */
using System;
using System.IO;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Content;
using Java.IO;
using Android.Support.V4.Content;
using VallaNix.Utilities;
using Android.Support.V7.App;
using static Android.Content.ClipData;
using Android.Net;
using Android.Webkit;
using Paths = System.IO.Path;
using Path = System.IO.Path;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using Realms;
using Object = Java.Lang.Object;

namespace VallaNix
{
    public class UpdateStateFragment : Android.App.Fragment
    {
        /// <summary>
        /// Assigned in OnCreateView, and made visible by UpdateReceived.
        /// </summary>
        TextView mUpdateStatusTxt;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AppUpdateManager.GetAppUpdateManager().UpdateReceived += UpdateReceived;
        }

        void Refresh()
        {
            if (View != null)
            {
                Activity.RunOnUiThread(() =>
                {
                });
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.fragment_update_state, container, false);
            mUpdateStatusTxt = rootView.FindViewById<TextView>(Resource.Id.update_status_txt);
            // The status text is tapped to confirm installing.
            mUpdateStatusTxt.Click += (s, e) =>
            {
                // The path is read from the manager when "yes" is tapped, not when the view is
                // created.
                ShowChooseDialog(Activity, "Päivitys", "Asenna päivitys?", (s1, e1) =>
                {
                    InstallUpdate(AppUpdateManager.GetAppUpdateManager().UpdateFilePath);
                }, (s1, e1) =>
                {
                    // Do nothing!
                });
            };
            return rootView;
        }

        private Intent GetUpdateIntent(string filePath, string intentType, out Android.Net.Uri fileUri)
        {
            Java.IO.File file = new Java.IO.File(filePath);
            // The authority is the package name plus ".fileprovider", which has to match a
            // FileProvider declared for the app.
            fileUri = FileProvider.GetUriForFile(Context, Context.ApplicationContext.PackageName + ".fileprovider", file);

            Intent updateIntent = new Intent(intentType);
            // These grant flags let the receiving app read the content Uri once the caller sets it
            // as the intent's data.
            updateIntent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission | ActivityFlags.GrantPersistableUriPermission);

            return updateIntent;
        }

        private void InstallUpdate(string filePath)
        {
            try
            {
                Android.Net.Uri fileUri;
                Intent updateIntent = GetUpdateIntent(filePath, Intent.ActionInstallPackage, out fileUri);
                // This is the standard APK MIME type, which the package installer action expects.
                updateIntent.SetDataAndType(fileUri, "application/vnd.android.package-archive");
                StartActivity(updateIntent);
            }
            catch (System.Exception ex)
            {
            }
        }

        private void ExecFile(string filePath)
        {
            try
            {
                Android.Net.Uri fileUri;
                Intent updateIntent = GetUpdateIntent(filePath, Intent.ActionView, out fileUri);

                // The MIME type is looked up from the file extension; an unknown extension gives a
                // null MIME type and the intent then carries only the Uri.
                string mime = MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(filePath).TrimStart('.').ToLowerInvariant());

                updateIntent.SetDataAndType(fileUri, mime);
                // AddFlags keeps the grant flags added in GetUpdateIntent.
                updateIntent.AddFlags(ActivityFlags.NewDocument | ActivityFlags.NewTask);
                // The chooser lets the user pick which app opens the file.
                StartActivity(Intent.CreateChooser(updateIntent, "Select App"));
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// The dialog is built inside RunOnUiThread, so this can be called from a background
        /// thread. The button labels come from string resources.
        /// </summary>
        public static void ShowChooseDialog(Activity act, string title, string message, Action<object, EventArgs> yesAction, Action<object, EventArgs> noAction)
        {
            act.RunOnUiThread(() =>
            {
                Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(act);
                builder.SetTitle(title);
                builder.SetMessage(message);
                builder.SetPositiveButton(Resource.String.yes, (s, e) => yesAction(s, e));
                builder.SetNegativeButton(Resource.String.no, (s, e) => noAction(s, e));
                builder.Show();
            });
        }

        public override void OnResume()
        {
            base.OnResume();

            Refresh();
        }

        /// <summary>
        /// The callback can arrive off the UI thread, so the visibility change is posted to it.
        /// When the fragment has no activity, nothing happens.
        /// </summary>
        void UpdateReceived(string path)
        {
            try
            {
                Activity?.RunOnUiThread(() =>
                {
                    mUpdateStatusTxt.Visibility = ViewStates.Visible;
                });
            }
            catch (Exception ex)
            {
                Utils.Log(VallaNix.NLog.Level.ERROR, "Error in UpdateStateFragment.UpdateReceived" + ex.Message);
            }
        }
    }
}
