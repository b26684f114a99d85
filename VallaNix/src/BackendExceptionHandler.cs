/*
 * Turns an exception from a backend request into a log entry and, on the UI thread, possibly a
 * dialog. The first overload sorts the exception into one of three cases: a problem dictionary
 * from the server, an HTTP transport failure, or anything else. It then passes a flag, optional
 * texts and the action to the second overload. The second overload picks what to show. Server
 * texts come first, then transport messages for starting or finishing a route, then general
 * messages per action.
 */
using System;
using System.Net.Http;

namespace VallaNix
{
    class BackendExceptionHandler
    {
        /// <summary>
        /// The two expected failure kinds are logged at TRACE level. Any other exception is logged
        /// at ERROR, together with its stack trace.
        /// </summary>
        public static void HandleBackendException(Exception ex, Backend.BackendAction backendAction)
        {
            if(ex is BackendDictionaryException)
            {
                string messageTitle = "";
                string message = "";
                var problem = ((BackendDictionaryException)ex).Problem;

                // Only a problem that has a title is shown as the server's own text. TryGetValue
                // leaves message null when there is no detail, and the title is then shown alone.
                // The action is passed as None here, so a title made only of whitespace shows no
                // dialog at all.
                if (problem.ContainsKey("title"))
                {
                    problem.TryGetValue("title", out messageTitle);
                    problem.TryGetValue("detail", out message);

                    HandleBackendException(false, messageTitle, message, Backend.BackendAction.None);
                    Utils.Log(NLog.Level.TRACE, "An exception occurred when sending " + backendAction.ToString() + " request. " + messageTitle + " " + message);
                }
                else
                {
                    // A problem without a title falls back to the general-error message for the
                    // action.
                    Utils.Log(NLog.Level.TRACE, "An exception occurred when sending " + backendAction.ToString() + " request. " + ex.Message);
                    HandleBackendException(false, backendAction: backendAction);
                }
            }
            else if(ex is HttpRequestException)
            {
                Utils.Log(NLog.Level.TRACE, "An exception occurred when sending " + backendAction.ToString() + " request. " + ex.Message);
                HandleBackendException(true, backendAction: backendAction);
            }
            else
            {
                Utils.Log(NLog.Level.ERROR, "An exception occurred when sending " + backendAction.ToString() + " request. " + ex.Message + " " + ex.StackTrace);
                HandleBackendException(false, backendAction: backendAction);
            }
        }

        /// <summary>
        /// Only the first argument is positional. A call with the action None shows nothing unless
        /// a title is given, because None matches no dialog branch.
        /// </summary>
        public static void HandleBackendException(bool isHttpRequestException, string messageTitle = null, string message = null, Backend.BackendAction backendAction = Backend.BackendAction.None)
        {
            // The whole choice runs on the UI thread of the current activity, so this method may
            // be called from any thread.
            R2MSApp.CurrentActivity.RunOnUiThread(new Action(() => {
                if (!string.IsNullOrWhiteSpace(messageTitle))
                {
                    // Example: title "Invalid route" with a null detail gives "Invalid route".
                    // With detail "Already started" it gives "Invalid route Already started".
                    string messageToShow = (string.IsNullOrWhiteSpace(message)) ?
                        (messageTitle ?? "") :
                        (messageTitle + " " + message);

                    ErrorDialogClass.ShowErrorDialog(messageToShow);
                }
                else if (isHttpRequestException)
                {
                    // For a transport failure, only starting and finishing a route show a dialog.
                    // Polling and the other actions fail silently.
                    if (backendAction == Backend.BackendAction.StartRoute)
                    {
                        ErrorDialog.Show(Resource.String.error_communication_impossible_start, Resource.String.error_dialog_title_error);
                    }
                    else if (backendAction == Backend.BackendAction.FinishRoute)
                    {
                        ErrorDialog.Show(Resource.String.error_communication_impossible_finish, Resource.String.error_dialog_title_error);
                    }
                    else if (backendAction == Backend.BackendAction.PollRoutes)
                    {
                        // Nothing here
                    }
                    else
                    {
                        // Nothing here
                    }
                }
                else // General error
                {
                    if (backendAction == Backend.BackendAction.StartRoute)
                    {
                        ErrorDialog.Show(Resource.String.error_route_start_failed, Resource.String.error_dialog_title_error);
                    }
                    else if (backendAction == Backend.BackendAction.FinishRoute)
                    {
                        ErrorDialog.Show(Resource.String.error_route_finish_failed, Resource.String.error_dialog_title_error);
                    }
                    else if (backendAction == Backend.BackendAction.PollRoutes)
                    {
                        // Failures to poll, or to get or acknowledge a route, show a warning
                        // instead of an error, and only while RoutesFromPolling is false.
                        if (!R2MSApp.MainActivity.RoutesFromPolling)
                        {
                            ErrorDialog.Show(Resource.String.error_route_poll_failed, Resource.String.error_dialog_title_warning);
                        }
                    }
                    else if (backendAction == Backend.BackendAction.GetRoute || backendAction == Backend.BackendAction.RouteAck)
                    {
                        if (!R2MSApp.MainActivity.RoutesFromPolling)
                        {
                            ErrorDialog.Show(Resource.String.error_route_get_failed, Resource.String.error_dialog_title_warning);
                        }
                    }
                    else
                    {
                        // Nothing here
                    }
                }
            }));
        }
    }
}
