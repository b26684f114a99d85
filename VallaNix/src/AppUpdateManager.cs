using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Newtonsoft.Json.Linq;
using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Checks the backend's update file (Constants.UpdateUri, e.g. {"version": "1.2.0", "file":
    /// "drv/v8/files/app-1.2.0.apk"}) for a newer version of the app, downloads its package and
    /// hands it to UpdateStateFragment, which offers to install it.
    /// </summary>
    class AppUpdateManager
    {
        private static AppUpdateManager _appUpdateManager;
        private static readonly HttpClient httpClient = new HttpClient();

        private AppUpdateManager()
        {
        }

        /// <summary>
        /// The package of the newer version the last check downloaded; null before one is found.
        /// </summary>
        public string UpdateFilePath { get; private set; }

        /// <summary>
        /// Raised with the downloaded package's path.
        /// </summary>
        public event Action<string> UpdateReceived;

        public static AppUpdateManager GetAppUpdateManager()
        {
            if (_appUpdateManager == null)
            {
                _appUpdateManager = new AppUpdateManager();
            }
            return _appUpdateManager;
        }

        /// <summary>
        /// Returns at once; the check runs in the background. A missing or unreadable update file
        /// means there is no update, and is only logged.
        /// </summary>
        public void CheckForUpdate(Activity activity)
        {
            if (!Constants.UpdateCheckOn)
            {
                return;
            }
            _ = CheckForUpdateAsync(activity);
        }

        private async Task CheckForUpdateAsync(Activity activity)
        {
            try
            {
                using (var response = await httpClient.GetAsync(Constants.RemoteAddress + Constants.UpdateUri))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Utils.Log(Level.TRACE, "No update information: HTTP {0}", (int)response.StatusCode);
                        return;
                    }

                    var update = JObject.Parse(await response.Content.ReadAsStringAsync());
                    var version = (string)update["version"];
                    if (Version.TryParse(version, out Version available)
                        && Version.TryParse(Utils.GetApplicationVersion(), out Version current)
                        && available > current)
                    {
                        // The file is named relative to the backend's address; it is downloaded
                        // with the session's token into the Download folder that the FileProvider
                        // shares with the installer.
                        using (var package = await GenericRestAPIClient.GetFileAsync(new Uri(new Uri(Constants.RemoteAddress), (string)update["file"])))
                        {
                            var directory = activity.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads);
                            var path = Path.Combine(directory.Path, Path.GetFileName(package.RequestMessage.RequestUri.LocalPath));
                            File.WriteAllBytes(path, await package.Content.ReadAsByteArrayAsync());
                            UpdateFilePath = path;
                        }
                        UpdateReceived?.Invoke(UpdateFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Log(Level.WARN, "Checking for an app update failed: {0}", ex.Message);
            }
        }
    }
}
