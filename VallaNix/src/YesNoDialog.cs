/*
 * Shows an Android alert dialog asking a yes/no question: the constructor only keeps the texts,
 * the two click handlers and the activity, and Show builds the dialog from them.
 */
using System;
using Android.App;
using Android.Content;

namespace VallaNix
{
    /// <summary>
    /// Yes/no question whose buttons run the given handlers; the title may be null.
    /// </summary>
    class YesNoDialog
    {
        private readonly string title;
        private readonly string message;
        private readonly EventHandler<DialogClickEventArgs> onYes;
        private readonly EventHandler<DialogClickEventArgs> onNo;
        private readonly Activity activity;

        public YesNoDialog(string title, string message, EventHandler<DialogClickEventArgs> onYes, EventHandler<DialogClickEventArgs> onNo, Activity activity)
        {
            this.title = title;
            this.message = message;
            this.onYes = onYes;
            this.onNo = onNo;
            this.activity = activity;
        }

        public void Show()
        {
            var builder = new AlertDialog.Builder(activity);
            // A null title is skipped, so the dialog appears with no title.
            if (title != null)
            {
                builder.SetTitle(title);
            }
            builder.SetMessage(message);
            // Button labels come from the yes and no string resources; each button runs its stored
            // handler.
            builder.SetPositiveButton(Resource.String.yes, onYes);
            builder.SetNegativeButton(Resource.String.no, onNo);
            // Each call builds and shows a new dialog.
            builder.Show();
        }
    }
}
