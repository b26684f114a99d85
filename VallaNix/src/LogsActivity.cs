using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Content;
using Android.Util;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VallaNix
{
    /// <summary>
    /// Lists the .log files in the app's personal folder, mails a chosen one as an attachment, and
    /// deletes every log except today's.
    /// </summary>
    [Activity(Label = "LOGS", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LogsActivity : Activity
    {
        private string PersonalDir;
        private ListView LogsListView;
        private DirectoryInfo directoryInfo;
        private FileListAdapter adapter;
        private List<FileSystemInfo> files;
        private DebugFragment debugFragment;

        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);

            debugFragment = new DebugFragment();

            //SETS PERSONAL DIRECTORY TO FIND LOG-FILES CREATED BY NLOG
            PersonalDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            // Starts as an empty list so the adapter still has a list when reading the folder
            // fails, because GetFilesFromFolder then returns without replacing it.
            files = new List<FileSystemInfo>();

            SetContentView(Resource.Layout.LogsPage);

            LogsListView = FindViewById<ListView>(Resource.Id.logsListView);
            Button ClearButton = FindViewById<Button>(Resource.Id.clearButton);

            ClearButton.Click += ClearButton_Click;

            //Adds list of filesInDirectory to listView
            GetFilesFromFolder(PersonalDir);
            // Must come after GetFilesFromFolder, which swaps in a new list instance; an adapter
            // built earlier would stay bound to the old empty list.
            adapter = new FileListAdapter(this, files);
            LogsListView.Adapter = adapter;

            //Send log via email
            LogsListView.ItemClick += LogsListView_ItemClick;
        }

        private void LogsListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e) => LogsListView_ItemClick(sender, null);

        //Deletes all files except todays log
        private void ClearButton_Click(object sender, System.EventArgs e)
        {
            //gets todays log filename
            var LogFileName = "Log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";

            //DirectoryInfo instance
            DirectoryInfo directoryInfo = new DirectoryInfo(PersonalDir);

            //Try to delete all files except todays log
            try
            {
                // Contains matches ".log" anywhere in the name, not only at the end, so any such
                // file is a deletion candidate.
                foreach (var file in directoryInfo.GetFileSystemInfos())
                {
                    if (file.Name.Contains(".log"))
                    {
                        // Only an exact name match survives. Today's name uses the device's local
                        // date as yyyy-MM-dd and must follow the same pattern the log files are
                        // written with.
                        if (!file.Name.Equals(LogFileName))
                            File.Delete(file.FullName);
                    }
                }

                //clears list
                files.Clear();
                //Update the adapter
                adapter = new FileListAdapter(this, files);
                // The list is emptied completely, so today's log, though kept on disk, is not
                // shown until the screen is built again.
                LogsListView.Adapter = adapter;
                //Refresh listview
                adapter.NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
                //Toast message and debug message
                Log.Error("FileListFragment", "Couldn't access the directory " + directoryInfo.FullName + "; " + ex.ToString());
                // Files deleted before the failure stay deleted, and the list shown is left as it
                // was.
                Toast.MakeText(this, "Problem retrieving contents of " + PersonalDir, ToastLength.Long).Show();
            }
        }

        //Handles Item click events and sends chosen file from listview via e-mail
        private void LogsListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            //A log-file at index of event.position
            var file = files.ElementAt(e.Position);

            //Check for nullptr AND .log-file
            if (file != null && file.Name.Contains(".log"))
            {
                //List of filepaths that will included to email
                List<FileInfo> paths = new List<FileInfo>();
                //Add log-file to list
                paths.Add((FileInfo)file);

                //email subject
                string dateNow = DateTime.Now.ToString("yyyy-MM-dd");
                string EmailText = "VELNEFEN logs: " + dateNow;

                //Send email
                SendLogViaEmail(null, null, null, EmailText, paths);
            }
        }

        //Sends email with own mail application and adds selected file as attachment
        private void SendLogViaEmail(string emailTo, string emailCC, string emailCC2, string emailText, List<FileInfo> filePaths)
        {
            try
            {
                // ActionSendMultiple with a list under ExtraStream lets several attachments go in
                // one mail, though a click passes only one file.
                Android.Content.Intent email = new Android.Content.Intent(Android.Content.Intent.ActionSendMultiple);

                // The rfc822 type steers the chooser towards mail apps.
                email.SetType("message/rfc822");

                //sets addresses
                if (!string.IsNullOrEmpty(emailTo))
                    email.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { emailTo });
                if (!string.IsNullOrEmpty(emailCC))
                    email.PutExtra(Android.Content.Intent.ExtraCc, new string[] { emailCC });
                if (!string.IsNullOrEmpty(emailCC2))
                    email.PutExtra(Android.Content.Intent.ExtraCc, new string[] { emailCC2 });

                //SUBJECT
                email.PutExtra(Android.Content.Intent.ExtraSubject, "Log file from VELNEFEN application.");

                //TEXT
                var appVersion = Utils.GetApplicationVersion();
                var emailtext = "Log file from VELNEFEN app version" + appVersion;
                email.PutExtra(Android.Content.Intent.ExtraText, emailtext);

                //ATTACHMENTS
                List<IParcelable> uris = new List<IParcelable>();

                foreach (var file in filePaths)
                {
                    // The log is copied into the external cache folder so the mail app can reach
                    // it. A copy with the same name is overwritten.
                    var docsPath = System.IO.Path.Combine(ExternalCacheDir.AbsolutePath, file.Name);
                    var fileToByte = File.ReadAllBytes(file.FullName);
                    File.WriteAllBytes(docsPath, fileToByte);

                    // What was happening is that the Uri.FromFile(file) was unable to find the path
                    // of the file and was opening the messenger but no content.
                    //
                    // Wrote the piece above to transform the file that resides in the app
                    // content to App.ExternalCacheDir.Absolutpath so it can be taken by the FromFile
                    // and Mail app will enclose the file when its opened.
                    Java.IO.File documentsPath = new Java.IO.File(docsPath);

                    //This implementation allows API 24+ environments to open the
                    //messaging services.

                    //Again, as before passes the FileInfos into Java file without being
                    //discarded by .FromFile
                    Android.Net.Uri uri;
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
                    {
                        // The authority must equal the provider declared in the manifest (package
                        // name + ".fileprovider"), and its paths must cover the external cache
                        // folder.
                        uri = FileProvider.GetUriForFile(this.ApplicationContext, this.ApplicationContext.PackageName + ".fileprovider", documentsPath);
                    }
                    else
                    {
                        uri = Android.Net.Uri.FromFile(documentsPath);
                    }

                    documentsPath.SetReadable(true, false);

                    uris.Add(uri);
                }
                email.PutParcelableArrayListExtra(Android.Content.Intent.ExtraStream, uris);
                // Lets the receiving mail app open the content URI.
                email.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission | Android.Content.ActivityFlags.GrantWriteUriPermission | Android.Content.ActivityFlags.GrantPersistableUriPermission);

                // SENDING
                this.StartActivity(Android.Content.Intent.CreateChooser(email, "Send mail..."));
            }
            catch (Exception e)
            {
                // Failures go only to the console; the user sees no message.
                Console.WriteLine("email failed with exception: {0}", e.ToString());
            }
        }


        //Gets list of ALL files FILESINDIRECTORY FROM APPLICATION PERSONALDIR
        private void GetFilesFromFolder(string directory)
        {
            // Results are collected first so that a failure midway leaves files and directoryInfo
            // unchanged.
            var temporaryFiles = new List<FileSystemInfo>();

            var directoryFromMethodInput = new DirectoryInfo(directory);

            //Try to get all files from directory
            try
            {
                foreach (var file in directoryFromMethodInput.GetFileSystemInfos())
                {
                    //This if catches our log file only
                    if (file.Name.Contains(".log"))
                    {
                        temporaryFiles.Add(file);
                    }
                }
            }
            catch (Exception ex)
            {
                //Toast error and debug messages
                Android.Util.Log.Error("FileListFragment", "Couldn't access the directory " + directoryFromMethodInput.FullName + "; " + ex.ToString());
                Toast.MakeText(this, "Problem retrieving contents of " + directory, ToastLength.Long).Show();

                // Keeps the earlier list, so the screen shows whatever was loaded before.
                return;
            }
            directoryInfo = directoryFromMethodInput;
            files = temporaryFiles;
        }
    }
}
