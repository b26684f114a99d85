/*
 * Turns SignatureActivity's static OK and Cancel events into an awaitable result. Show creates a
 * dialog, which subscribes to both events, then starts the activity and returns a task that waits
 * on a semaphore. Whichever event fires first stores the result, unsubscribes both handlers and
 * releases the semaphore.
 */
using Android.Content;
using Android.Widget;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VallaNix
{
    public class SignatureDialogResult
    {
        public bool Ok { get; set; }
        public string NameClarification { get; set; }
        public string ContentType { get; set; }
        public string AutographDataAsBase64String { get; set; }

        /// <summary>
        /// Each call stamps the current time and gives the signature attachment a new Guid.
        /// </summary>
        public RealmCustomerAcknowledgement GetCustomerAcknowledgement() => 
            new RealmCustomerAcknowledgement()
            {
                SignTime = Utils.GetDateNow(),
                SignerName = NameClarification,
                Signature = new RealmAttachment()
                {
                    MimeType = ContentType,
                    Content = AutographDataAsBase64String,
                    Guid = Guid.NewGuid().ToString(),
                },
            };
    }

    public class SignatureDialog
    {
        private SignatureDialogResult result;
        /// <summary>
        /// With an initial count of 0 and a maximum of 1, WaitAsync waits until the single Release
        /// in OnClose.
        /// </summary>
        private readonly SemaphoreSlim signal = new SemaphoreSlim(0, 1);

        public static Task<SignatureDialogResult> Show()
        {
            var dialog = new SignatureDialog();

            R2MSApp.CurrentActivity.StartActivity(typeof(SignatureActivity));

            return dialog.WaitForResultAsync();
        }

        /// <summary>
        /// Subscribing in the constructor, before the activity starts, means no result event fires
        /// before a handler is attached.
        /// </summary>
        public SignatureDialog()
        {
            SignatureActivity.OnOKButtonPressed += SignatureActivity_OnOKButtonPressed;
            SignatureActivity.Cancel += SignatureActivity_Cancel;
        }

        private void SignatureActivity_Cancel(object sender, EventArgs e)
        {
            result = new SignatureDialogResult()
            {
                Ok = false,
            };

            OnClose();
        }

        private void SignatureActivity_OnOKButtonPressed(string nameClarification, string contentType, string autographDataAsBase64String)
        {
            result = new SignatureDialogResult()
            {
                Ok = true,
                AutographDataAsBase64String = autographDataAsBase64String,
                ContentType = contentType,
                NameClarification = nameClarification,
            };

            OnClose();
        }

        private void OnClose()
        {
            // Both handlers are removed so a later event cannot release the semaphore a second
            // time beyond its maximum of 1.
            SignatureActivity.OnOKButtonPressed -= SignatureActivity_OnOKButtonPressed;
            SignatureActivity.Cancel -= SignatureActivity_Cancel;
            signal.Release();
        }

        private async Task<SignatureDialogResult> WaitForResultAsync()
        {
            await signal.WaitAsync();
            return result;
        }
    }
}
