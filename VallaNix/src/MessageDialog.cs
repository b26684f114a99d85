/*
 * Shows Android AlertDialogs and lets callers await the user's choice. Each async method builds a
 * dialog with AlertDialog.Builder and wires its buttons to the handlers of a new MessageDialog
 * instance. It then shows the dialog and awaits WaitForResultAsync; a handler stores the result
 * and releases that instance's semaphore, which completes the await. AskTextAsync works the same
 * way with an inflated layout holding a message and an input field, and wraps the outcome in
 * AskTextResult. The plain Show overloads and ShowOnUiThread display a message without waiting for
 * anything.
 */
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using VallaNix.Utilities;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VallaNix
{
    class MessageDialog
    {
        protected AlertDialog alert;
        /// <summary>
        /// Starts at 0 so WaitAsync suspends until a handler releases it; the maximum count of 1
        /// allows only one outstanding release per wait.
        /// </summary>
        protected SemaphoreSlim signal = new SemaphoreSlim(0, 1);

        /// <summary>
        /// A handler writes this before it releases the semaphore, so WaitForResultAsync reads the
        /// value set by the click that woke it.
        /// </summary>
        protected bool result;

        /// <summary>
        /// Title, message and each button are added only when their resource id is given. No cancel
        /// handler is attached here, so the returned task completes through one of the button
        /// handlers.
        /// </summary>
        public static async Task<bool> ShowAsync(Context context, int? titleId = null, int? msgId = null, int? positiveButtonId = null, int? negativeButtonId = null)
        {
            var dialog = new MessageDialog();

            var alertEditBuilder = new AlertDialog.Builder(context);

            if (titleId != null)
            {
                alertEditBuilder.SetTitle(titleId.Value);
            }

            if (msgId != null)
            {
                alertEditBuilder.SetMessage(msgId.Value);
            }

            if (positiveButtonId != null)
            {
                alertEditBuilder.SetPositiveButton(positiveButtonId.Value, dialog.PositiveButtonHandler);
            }

            if (negativeButtonId != null)
            {
                alertEditBuilder.SetNegativeButton(negativeButtonId.Value, dialog.NegativeButtonHandler);
            }

            // Show both builds and displays the dialog; the instance keeps it in alert.
            dialog.alert = alertEditBuilder.Show();

            return await dialog.WaitForResultAsync();
        }

        /// <summary>
        /// Both buttons are always present; Back or a tap outside the dialog counts as the
        /// negative button.
        /// </summary>
        public static async Task<bool> ShowYesNoAsync(
            Context context,
            int? titleId,
            int msgId,
            int positiveButtonId,
            int negativeButtonId)
        {
            var dialog = new MessageDialog();
            var alertEditBuilder = new AlertDialog.Builder(context);

            if (titleId != null)
            {
                alertEditBuilder.SetTitle(titleId.Value);
            }

            alertEditBuilder.SetMessage(msgId);
            alertEditBuilder.SetPositiveButton(positiveButtonId, dialog.PositiveButtonHandler);
            alertEditBuilder.SetNegativeButton(negativeButtonId, dialog.NegativeButtonHandler);

            dialog.alert = alertEditBuilder.Show();
            dialog.alert.CancelEvent += (sender, args) => dialog.NegativeButtonHandler(null, null);

            return await dialog.WaitForResultAsync();
        }

        /// <summary>
        /// Same as the overload above, but the message is passed as a string instead of a resource
        /// id.
        /// </summary>
        public static async Task<bool> ShowYesNoAsync(
            Context context,
            int? titleId,
            string msg,
            int positiveButtonId,
            int negativeButtonId)
        {
            var dialog = new MessageDialog();
            var alertEditBuilder = new AlertDialog.Builder(context);

            if (titleId != null)
            {
                alertEditBuilder.SetTitle(titleId.Value);
            }

            alertEditBuilder.SetMessage(msg);
            alertEditBuilder.SetPositiveButton(positiveButtonId, dialog.PositiveButtonHandler);
            alertEditBuilder.SetNegativeButton(negativeButtonId, dialog.NegativeButtonHandler);

            dialog.alert = alertEditBuilder.Show();
            dialog.alert.CancelEvent += (sender, args) => dialog.NegativeButtonHandler(null, null);

            return await dialog.WaitForResultAsync();
        }

        /// <summary>
        /// Returns the entered text, or AskTextResult.Cancell when the negative button, Back or a
        /// tap outside ends the dialog. By default it uses a single-line plain text field with the
        /// saveButton and cancelButton strings.
        /// </summary>
        public static async Task<AskTextResult> AskTextAsync(
            Context context,
            int? titleId = null,
            int? msgId = null,
            string initialText = "",
            int positiveButtonId = Resource.String.saveButton,
            int negativeButtonId = Resource.String.cancelButton,
            InputTypes inputTypes = InputTypes.ClassText,
            int? maxLength = null,
            bool singleLine = true)
        {
            var dialog = new MessageDialog();

            var alertEditBuilder = new AlertDialog.Builder(context);

            if (titleId != null)
            {
                alertEditBuilder.SetTitle(titleId.Value);
            }

            alertEditBuilder.SetPositiveButton(positiveButtonId, dialog.PositiveButtonHandler);
            alertEditBuilder.SetNegativeButton(negativeButtonId, dialog.NegativeButtonHandler);
            // Inflated with no parent because SetView attaches it to the dialog; the layout must
            // contain the two ids looked up below.
            var dialogLayout = LayoutInflater.FromContext(context).Inflate(Resource.Layout.CommentDialogLayout, null);

            var msg = dialogLayout.FindViewById<TextView>(Resource.Id.text_dialog_textview_message);

            if (msgId != null)
            {
                msg.SetText(msgId.Value);
            }

            var input = dialogLayout.FindViewById<EditText>(Resource.Id.text_dialog_txtInput);

            if (maxLength != null)
            {
                // The length filter caps the field at maxLength characters; SetFilters replaces
                // any filters the layout defined.
                input.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(maxLength.Value) });
            }

            input.InputType = inputTypes;
            input.Text = initialText;
            input.SetSingleLine(singleLine);

            alertEditBuilder.SetView(dialogLayout);

            dialog.alert = alertEditBuilder.Show();
            dialog.alert.CancelEvent += (sender, args) => dialog.NegativeButtonHandler(null, null);

            // Focus and the soft keyboard are requested 250 ms after Show so the dialog window is
            // in place first. SetSelection then moves the caret to the end of initialText.
            input.PostDelayed(() =>
            {
                input.RequestFocusAndShowSoftInput();
                input.SetSelection(input.Length());
            }, 250);

            // The Done key bypasses the dialog buttons, so it counts as the positive button and
            // closes the dialog itself. Dismiss does not raise CancelEvent, so the negative
            // handler does not also run.
            input.EditorAction += (sender, args) =>
            {
                if (args.ActionId == ImeAction.Done)
                {
                    dialog.PositiveButtonHandler(null, null);
                    dialog.alert.Dismiss();
                }
            };
            var ok = await dialog.WaitForResultAsync();

            // input.Text is read after the dialog has closed, so it holds what was typed at that
            // moment; the cancelled result carries no text.
            return ok
                ? new AskTextResult(input.Text)
                : AskTextResult.Cancell;
        }

        /// <summary>
        /// Shows a message with no buttons and returns at once; the MessageDialog instance only
        /// holds the AlertDialog, and nothing awaits it.
        /// </summary>
        public static void Show(Context context, int msgId)
        {
            var dialog = new MessageDialog();
            var alertEditBuilder = new AlertDialog.Builder(context);

            alertEditBuilder.SetMessage(msgId);
            dialog.alert = alertEditBuilder.Show();
        }

        public static void ShowOnUiThread(string msg)
        {
            try
            {
                // MainActivity.Current is cast with as, so when the current activity is missing or
                // of another type, nothing is shown.
                var mainActivity = MainActivity.Current as MainActivity;
                mainActivity?.RunOnUiThread(() =>
                {
                    // The lambda runs later on the UI thread, outside the outer try, so it needs
                    // its own catch to log failures.
                    try
                    {
                        // Skips the dialog when the activity reports that it is not shown.
                        if (mainActivity.IsShown)
                        {
                            Show(mainActivity, msg);
                        }
                    }
                    catch (Exception ex2)
                    {
                        Utils.AutoLog(ex2);
                    }
                });
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }

        /// <summary>
        /// Shows a message that is already localized, from any thread, as ShowOnUiThread does.
        /// </summary>
        public static void ShowLocalized(string msg)
        {
            ShowOnUiThread(msg);
        }

        public static void Show(Context context, string msg)
        {
            var dialog = new MessageDialog();
            var alertEditBuilder = new AlertDialog.Builder(context);

            alertEditBuilder.SetMessage(msg);
            dialog.alert = alertEditBuilder.Show();
        }

        /// <summary>
        /// Like the string overload above, with a title added.
        /// </summary>
        public static void Show(Context context, string title, string msg)
        {
            var dialog = new MessageDialog();
            var alertEditBuilder = new AlertDialog.Builder(context);

            alertEditBuilder.SetTitle(title);
            alertEditBuilder.SetMessage(msg);
            dialog.alert = alertEditBuilder.Show();
        }

        /// <summary>
        /// Suspends until a handler releases signal, then returns the flag that handler set.
        /// </summary>
        protected async Task<bool> WaitForResultAsync()
        {
            await signal.WaitAsync();
            return result;
        }

        /// <summary>
        /// Virtual so subclasses can override it; sender and e are unused, which is why the cancel
        /// and Done paths pass null.
        /// </summary>
        protected virtual void NegativeButtonHandler(object sender, DialogClickEventArgs e)
        {
            result = false;
            signal.Release();
        }

        protected virtual void PositiveButtonHandler(object sender, DialogClickEventArgs e)
        {
            result = true;
            signal.Release();
        }
    }

    struct AskTextResult
    {
        public bool Cancelled { get; private set; }
        public string Text { get; private set; }

        /// <summary>
        /// Text stays null, so callers should check Cancelled before reading Text.
        /// </summary>
        public static AskTextResult Cancell => new AskTextResult { Cancelled = true };

        public AskTextResult(string text)
        {
            Text = text;
            Cancelled = false;
        }
    }
}
