/*
 * Shows error dialogs built from exceptions, message strings or string resource ids. The overloads
 * without a context take R2MSApp.CurrentActivity and pass on to the context overloads. Those build
 * an AlertDialog, show it and return it; if building or showing throws, they log the error and
 * return null. ShowDataRegisterFetchError chooses a backend problem message, a connection message
 * or a generic message by exception type. ShowOk adds an Ok button whose optional callback runs
 * after the tap.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using VallaNix;
using System.Net.Http;
using System.Text;

namespace VallaNix
{
	/// <remarks>
	/// Shows error dialog when an exception occurs. The Dialog is an error message box with the 
	/// exceptions message and stack trace.
	/// </remarks>
	internal static class ErrorDialog
	{
		/// <summary>
		/// Set exception and title for the error message.
		/// </summary>
		/// <param name="e">Exception to show in the error message box.</param>
		/// <param name="title">Title of the error message box.</param>
		public static AlertDialog Show(Exception e, int title = Resource.String.errorMsg)
        {
			// With no current activity, the context overload's catch logs the failure and this
			// returns null instead of throwing.
			return Show(R2MSApp.CurrentActivity, e, title);
		}


        /// <summary>
        /// Chooses the message by exception type: backend problem texts, a fixed connection message
        /// (or nothing when showHttpException is false), or else a generic message after the
        /// exception is logged through AutoLog. Callers get null when no dialog is shown.
        /// </summary>
        public static AlertDialog ShowDataRegisterFetchError(Exception e, int title = Resource.String.dataRegisterFetchError, bool showHttpException = true)
        {
            if (e is BackendDictionaryException dictEx)
            {
                return Show(dictEx, title);
            }
            else if (e is HttpRequestException)
            {
                if (showHttpException)
                    return Show(R2MSApp.CurrentActivity, Resource.String.ServerConnectionNotInUse, title);
                else
                    return null;
                
            } else
            {
                e.AutoLog();
                return Show(title, Resource.String.errorMsg);
            }
        }

        /// <summary>
        /// Builds the message from the problem fields, with ProblemTitle on its own line. Empty
        /// fields add nothing, so when both are empty the dialog has an empty message.
        /// </summary>
        public static AlertDialog Show(BackendDictionaryException e, int title = Resource.String.errorMsg)
        {
            var dlgMessageStrBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(e.ProblemTitle))
                dlgMessageStrBuilder.AppendLine(e.ProblemTitle);
            if (!string.IsNullOrEmpty(e.ProblemDetail))
                dlgMessageStrBuilder.Append(e.Problem);
            
            return Show(dlgMessageStrBuilder.ToString(), title);
        }

		/// <summary>
		/// Set exception, context, and title for the error message.
		/// </summary>
		/// <param name="e">Exception to show in the error message box.</param>
		/// <param name="title">Title of the error message box.</param>
		public static AlertDialog Show(Context context, Exception e, int title = Resource.String.errorMsg)
		{
			// The log line also sits inside the try, so a null context or exception, or a failure
			// while showing, is logged and becomes a null return rather than an exception.
			try  
			{
				Utils.Log(NLog.Level.TRACE, "Show ErrorDialog: " + context.GetString(title) + e?.Message);

				var ad = new AlertDialog.Builder(context);

				ad.SetTitle(title);
				// Exception.ToString includes the type, the message, inner exceptions and the
				// stack trace, so the full trace appears in the dialog.
				ad.SetMessage(e.ToString());
				
				return ad.Show();
			} 
			catch (Exception ex)
			{
				Utils.Log(NLog.Level.ERROR, "Error showing ErrorDialog" + ex.Message);
				return null;
			}
		}

        public static AlertDialog Show(string errorMessage, int title = Resource.String.errorMsg)
        {
            return Show(R2MSApp.CurrentActivity, errorMessage, title);
        }

        /// <summary>
        /// Posts the dialog to the UI thread and shows it only while the current activity reports
        /// IsShown.
        /// </summary>
        public static AlertDialog ShowInUiThread(string errorMessage, int title = Resource.String.errorMsg)
        {
            AlertDialog ad = null;
            if (R2MSApp.CurrentActivity != null)
            {
                R2MSApp.CurrentActivity?.RunOnUiThread(() =>
                {
                    if (R2MSApp.CurrentActivity.IsShown)
                        ad = Show(R2MSApp.CurrentActivity, errorMessage, title);
                });
            }
            return ad;
        }

        public static AlertDialog Show(Context context, string errorMessage, int title = Resource.String.errorMsg)
        {
            try
            {   
                var ad = new AlertDialog.Builder(context);

                ad.SetTitle(title);
                ad.SetMessage(errorMessage);

                return ad.Show();
            }
            catch (Exception ex)
            {
                Utils.Log(NLog.Level.ERROR, "Error showing ErrorDialog" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Takes the title as plain text rather than a resource id, for titles built at run time.
        /// </summary>
        public static AlertDialog Show(Context context, string errorMessage, string title)
        {
            try
            {
                

                var ad = new AlertDialog.Builder(context);

                ad.SetTitle(title);
                ad.SetMessage(errorMessage);

                return ad.Show();
            }
            catch (Exception ex)
            {
                Utils.Log(NLog.Level.ERROR, "Error showing ErrorDialog" + ex.Message);
                return null;
            }
        }

        public static AlertDialog Show(int errorMessage, int title = Resource.String.errorMsg)
        {
            return Show(R2MSApp.CurrentActivity, errorMessage, title);
        }


        /// <summary>
        /// Takes the message as a string resource id, which SetMessage resolves against the
        /// context.
        /// </summary>
        public static AlertDialog Show(Context context, int errorMessage, int title = Resource.String.errorMsg)
        {
            try
            {
                
                var ad = new AlertDialog.Builder(context);

                ad.SetTitle(title);
                ad.SetMessage(errorMessage);

                return  ad.Show();
            }
            catch (Exception ex)
            {
                Utils.Log(NLog.Level.ERROR, "Error showing ErrorDialog" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The dialog is posted to MainActivity.Current's UI thread even when another context is
        /// passed in. The try covers only the posting, because the dialog itself is built later,
        /// inside the posted action.
        /// </summary>
        public static void ShowOk(Context context, int errorMessage, int title = Resource.String.errorMsg, Action action = null)
        {
            try
            {
                MainActivity.Current.RunOnUiThread(() => {

                    var ad = new AlertDialog.Builder(context);
                    ad.SetTitle(title);
                    ad.SetMessage(errorMessage);
                    // The callback runs when Ok is tapped, after which the button dismisses the
                    // dialog as usual.
                    ad.SetPositiveButton("Ok", (s, e) =>
                    {
                       
                        action?.Invoke();
                    });
                    var dialog = ad.Show();
                });
            }
            catch (Exception ex)
            {
                Utils.Log(NLog.Level.ERROR, "Error showing ErrorDialog" + ex.Message);
            }
        }
    }
}
