/*
 * Turns an Error code or a raw message into an Android alert dialog with a single OK button. The
 * Error overloads post all their work to the host activity's UI thread. There they ask a fresh
 * instance's SetErrorContent for the localized title and message, log the pair, and show the
 * dialog. No-network errors are throttled by two things: a static flag that the no-network
 * dialog's OK handler clears, and MainActivity.UserNotifiedNoNetWork, which that handler sets when
 * the host is MainActivity. The string overloads skip the lookup and the throttling, run on the
 * calling thread and use a fixed title.
 */
using System;
using System.Text;

using Android.Util;

using Android.App;
using Android.Views;

namespace VallaNix
{
	/// <summary>
	/// ShowErrorDialog creates one instance per call to carry the text it then copies into the
	/// dialog builder.
	/// </summary>
	internal class ErrorDialogClass
	{
        /// <summary>
        /// Set by SetErrorContent; the string overloads never assign it, so it stays null there.
        /// </summary>
        public string Title
        {
            get;
            set;
        }
        /// <summary>
        /// Filled by SetErrorContent from resources, or directly with the caller's text in the
        /// string overloads.
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Shared by every call and activity. It becomes true when a non-bypassed no-network dialog
        /// is requested and returns to false only when a no-network dialog's OK is pressed. While
        /// it is true, every further non-bypassed no-network request is dropped.
        /// </summary>
        private static bool noNetworkAlreadyShown;

        /// <summary>
        /// Uses the current activity as host.
        /// </summary>
        public static void ShowErrorDialog(Error error, string debugError = null, bool bypassAllreadyShown = false)
        {
            // R2MSApp.CurrentActivity must be non-null here, because the overload below calls
            // RunOnUiThread on it.
            ShowErrorDialog(R2MSApp.CurrentActivity, error, debugError, bypassAllreadyShown);
        }

        /// <summary>
        /// act both hosts the dialog and supplies the resource strings. Because the body is posted
        /// through RunOnUiThread, a call from a background thread can return before the dialog
        /// exists.
        /// </summary>
        public static void ShowErrorDialog(Activity act, Error error, string debugError = null, bool bypassAllreadyShown = false)
        {
            act.RunOnUiThread(new Action(() =>
            {

                // bypassAllreadyShown skips both suppression checks. The OK handler below still
                // clears the flag for a bypassed dialog.
                if (error == Error.ErrorNoNetwork && !bypassAllreadyShown)
                {
                    if (noNetworkAlreadyShown)
                    {
                        return;
                    }

                    // The flag is set before the UserNotifiedNoNetWork check. When that check
                    // returns early, the flag stays set and later requests are dropped until some
                    // no-network dialog's OK is pressed.
                    noNetworkAlreadyShown = true;

                    // Once the user has acknowledged a no-network dialog hosted by MainActivity,
                    // no further non-bypassed no-network dialogs are shown.
                    if (MainActivity.UserNotifiedNoNetWork)
                    {
                        return;
                    }
                }

                var errorClass = new ErrorDialogClass();
                // Must run before the builder calls, which read Title and Message. For NoReason
                // both end up as empty strings.
                errorClass.SetErrorContent(act, error);
                var alert = new AlertDialog.Builder(act);
                alert.SetTitle(errorClass.Title);
                alert.SetMessage(errorClass.Message);

                // Only the no-network dialog's OK has side effects. It clears the throttle so the
                // next outage can show again and, when hosted by MainActivity, records that the
                // user was told.
                if (error == Error.ErrorNoNetwork)
                {
                    alert.SetPositiveButton(act.GetString(Android.Resource.String.Ok), (senderAlert, args) =>
                    {
                        noNetworkAlreadyShown = false;

                        if (act is MainActivity)
                        {
                            MainActivity.UserNotifiedNoNetWork = true;
                        }
                    });
                }
                else
                {
                    // Empty handler: the button only dismisses the dialog.
                    alert.SetPositiveButton(act.GetString(Android.Resource.String.Ok), (senderAlert, args) =>
                    {
                    });
                }

                // Showing on an activity whose window is gone raises
                // WindowManagerBadTokenException. That case is logged together with the lost
                // message and swallowed; any other exception is logged and rethrown.
                try
                {
                    Dialog dialog = alert.Create();
                    // Logged before Show, so the text reaches the Android log even when Show
                    // throws.
                    Android.Util.Log.Error("ErrorDialog", errorClass.Title + " - " + errorClass.Message);

                    dialog.Show();
                }
                catch (WindowManagerBadTokenException ex)
                {
                    Utils.Log(NLog.Level.ERROR, "Error displaying error: " + ex.Message);
                    Utils.Log(NLog.Level.ERROR, "Original dialog error message: " + errorClass.Message);
                }
                catch (Exception ex)
                {
                    Utils.Log(ex);
                    throw;
                }
            }));            
        }

        /// <summary>
        /// Has the same requirement as the Error overload that R2MSApp.CurrentActivity is set.
        /// </summary>
        public static void ShowErrorDialog(string errorMsg, string debugError = null)
        {
            ShowErrorDialog(R2MSApp.CurrentActivity, errorMsg, debugError);
        }

        /// <summary>
        /// Unlike the Error overloads, this one does not post to the UI thread, so callers must
        /// already be on it. No no-network throttling applies.
        /// </summary>
        public static void ShowErrorDialog(Android.App.Activity act, string errorMsg, string debugError = null)
        {
            var errorClass = new ErrorDialogClass();
            var alert = new AlertDialog.Builder(act);
            // A fixed literal title rather than a resource string, so it does not follow the
            // device language.
            alert.SetTitle("Häiriö");
            errorClass.Message = errorMsg;
            alert.SetMessage(errorClass.Message);

            alert.SetPositiveButton(act.GetString(Android.Resource.String.Ok), (senderAlert, args) =>
            {

            });

            Dialog dialog = alert.Create();
            // Title is never set in this overload, so the logged line has an empty part before the
            // dash.
            Android.Util.Log.Error("ErrorDialog", errorClass.Title + " - " + errorClass.Message);
            dialog.Show();
        }

        /// <summary>
        /// Maps each Error to a title and message read from act's string resources, so the result
        /// can depend on the host. Any code without its own case falls to the generic pair in
        /// default.
        /// </summary>
        public void SetErrorContent(Activity act, Error error)
        {
            switch (error)
            {
                // Both texts are empty here, and no resource is read.
                case Error.NoReason:
                    Title = "";
                    Message = "";
                    break;
                case Error.ErrorPollFailed:
                    Title = act.GetString(Resource.String.error);
                    Message = act.GetString(Resource.String.error_poll_failed);
                    break;
                case Error.ErrorPollAckFailed:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error); 
                    break;
                case Error.ErrorGetRoutesFailed:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error);
                    break;
                case Error.ErrorGetRoutesAckFailed:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_routes_ack_failed);
                    break;
                case Error.ErrorRouteStatusFailed:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_route_status_failed);
                    break;
                case Error.ErrorRouteVisitFailed:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_route_visit_failed);
                    break;
                case Error.ErrorNoRoutesReceived:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_no_routes_received);
                    break;
                // The title is empty, so only the message carries text; ErrorRegisterationFailed
                // below works the same way.
                case Error.ErrorNoRoutesAvailable:
                    Title = "";
                    Message = act.GetString(Resource.String.error_no_routes_available);
                    break;
                case Error.ErrorNoBearerTokenReceived:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_credentials_problem);
                    break;
                case Error.Error401:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_credentials_problem);
                    break;
                case Error.Error404:
                    Title = act.GetString(Resource.String.error_server);
                    Message = act.GetString(Resource.String.error_server_port);
                    break;
                case Error.Error500:
                    Title = act.GetString(Resource.String.error_server);
                    Message = act.GetString(Resource.String.error_server_internal);
                    break;
                case Error.ErrorRequestExcept:
                    Title = act.GetString(Resource.String.error_server);
                    Message = act.GetString(Resource.String.error_request_exception);
                    break;
                case Error.ErrorCredentialsFailed:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_credentials_failed);
                    break;
                case Error.ErrorCredentialsMissing:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_credentials_missing);
                    break;
                case Error.ErrorNoVisitsFound:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_no_visits_found);
                    break;
                case Error.ErrorVehicleInfoMissing:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_vehicle_info_missing);
                    break;
                // For example, ErrorNoNetwork on a LoginActivity gets error_no_network_login,
                // while on any other activity it gets error_no_network; the title is error_server
                // in both cases.
                case Error.ErrorNoNetwork:
                    Title = act.GetString(Resource.String.error_server);
                    if (act is LoginActivity)
                    {
                        Message = act.GetString(Resource.String.error_no_network_login);
                    }
                    else
                    {
                        Message = act.GetString(Resource.String.error_no_network);
                    }
                    break;
                case Error.ErrorNoDomain:
                    Title = act.GetString(Resource.String.error_server);
                    Message = act.GetString(Resource.String.error_no_domain);
                    break;
                case Error.ErrorFileNotFound:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_transaction_problem);
                    break;
                case Error.ErrorRegisterationFailed:
                    Title = "";
                    Message = act.GetString(Resource.String.error_registeration_failed);
                    break;
                case Error.ErrorGeneric:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_generic);
                    break;
                case Error.ErrorActionFailed:
                    Title = act.GetString(Resource.String.error_action_failed);
                    Message = act.GetString(Resource.String.error_action_failed_caption);
                    break;
                case Error.ErrorBackendActionFailedDueToConnectionProblem:
                    Title = act.GetString(Resource.String.error_action_failed);
                    Message = act.GetString(Resource.String.error_backend_action_failed_due_to_connection_problem);
                    break;
                case Error.ErrorBackendActionFailed:
                    Title = act.GetString(Resource.String.error_action_failed);
                    Message = act.GetString(Resource.String.error_backend_action_failed);
                    break;
                case Error.ErrorFailedToStartRoute:
                    Title = act.GetString(Resource.String.error_starting_route_title);
                    Message = act.GetString(Resource.String.error_starting_route);
                    break;
                case Error.ErrorFailedToStartRouteNoNetwork:
                    Title = act.GetString(Resource.String.error_starting_route_title);
                    Message = act.GetString(Resource.String.error_starting_route_no_network);
                    break;
                // Unlisted codes get the same texts as ErrorGeneric.
                default:
                    Title = act.GetString(Resource.String.error_general);
                    Message = act.GetString(Resource.String.error_generic);
                    break;
            }
        }
    }
}
