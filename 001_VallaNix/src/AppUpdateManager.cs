using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Newtonsoft.Json.Linq;
using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Checks the backend's update file (Constants.UpdateUri, e.g. {"version": "1.2.0"}) for a
    /// newer version of the app and tells the user when there is one.
    /// </summary>
    class AppUpdateManager
    {
        private static AppUpdateManager _appUpdateManager;
        private static readonly HttpClient httpClient = new HttpClient();

        private AppUpdateManager()
        {
        }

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

                    var version = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["version"];
                    if (Version.TryParse(version, out Version available)
                        && Version.TryParse(Utils.GetApplicationVersion(), out Version current)
                        && available > current)
                    {
                        activity.RunOnUiThread(() => MessageDialog.Show(activity, activity.GetString(Resource.String.update_available, version)));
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
