/*
 * Collects a handwritten signature and a typed signer name, checks both, turns the drawn gesture
 * into a smaller PNG, and passes the name, MIME type and Base64 data to subscribers of a static
 * event before closing. A gesture listener sets a flag that the OK handler checks, and Clear
 * resets that flag along with the name field and image view. Leaving through Home or back raises a
 * separate static Cancel event. Because both events are static, their handlers stay attached to
 * the type across activity instances until ClearOkHandlers drops the OK subscribers.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Gestures;
using Android.Support.V7.Widget;
using Android.Content.PM;


namespace VallaNix
{
    [Activity(Label = "Signature")]
    public class SignatureActivity : V7AppActivityBase
    {
        EditText mClarification;
        View mBtnOk;
        /// <summary>
        /// Set by any gesture event on the overlay and reset only by Clear; while it is false, OK
        /// shows an alert instead of producing an image.
        /// </summary>
        bool mSignatureDrawn = false;
        public bool DisabledMode { get; private set; }

        /// <summary>
        /// Invoked with the trimmed signer name, the literal "image/png" and the Base64 text of the
        /// PNG bytes, in that order.
        /// </summary>
        public static event Action<string, string, string> OnOKButtonPressed;
        public static event EventHandler Cancel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Activity_Signature);
            RequestedOrientation = ScreenOrientation.Sensor;

            mBtnOk = FindViewById(Resource.Id.Btn_Signature_Ok);
            mBtnOk.Click += OkButton_Click;
            mClarification = FindViewById<EditText>(Resource.Id.Edt_Signature_Clarification);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.SetTitle(Resource.String.Signature);

            var gestureView = FindViewById<GestureOverlayView>(Resource.Id.Ges_Signature);
            gestureView.GestureEvent += (s, eargs) =>
            {
                mSignatureDrawn = true;
            };
        }

        /// <summary>
        /// Runs as async void, so the try/catch here is what keeps failures from CompressAsync or
        /// subscriber code from escaping; they are passed to Utils.AutoLog instead.
        /// </summary>
        private async void OkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Each of the three checks shows a one-button alert and returns before OK is
                // disabled, so the user can correct the input and press again: no stroke drawn, a
                // blank name, or a name with a digit such as "Ann2".
                if (!mSignatureDrawn)
                {
                    Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(this);
                    alert.SetTitle("");
                    alert.SetMessage(this.GetString(Resource.String.NoSignature));
                    alert.SetPositiveButton(this.GetString(Android.Resource.String.Ok), (senderAlert, args) => { });
                    Android.App.Dialog dialog = alert.Create();
                    dialog.Show();
                    return;
                }

                string clarification = mClarification.Text.Trim();
                // The text is trimmed first, so a name of only spaces is rejected here too.
                if (string.IsNullOrWhiteSpace(clarification))
                {
                    Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(this);
                    alert.SetTitle("");
                    alert.SetMessage(this.GetString(Resource.String.NoSignerName));
                    alert.SetPositiveButton(this.GetString(Android.Resource.String.Ok), (senderAlert, args) => { });
                    Android.App.Dialog dialog = alert.Create();
                    dialog.Show();
                    return;
                }

                if (clarification.Any(c => Char.IsDigit(c)))
                {
                    Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(this);
                    alert.SetTitle("");
                    alert.SetMessage(this.GetString(Resource.String.NameContainsDigits));
                    alert.SetPositiveButton(this.GetString(Android.Resource.String.Ok), (senderAlert, args) => { });
                    Android.App.Dialog dialog = alert.Create();
                    dialog.Show();
                    return;
                }

                // Disable the button so no duplicates can be generated if someone is fast enough
                mBtnOk.Enabled = false;

                // Get the signature from the gestures view
                var gestureView = FindViewById<GestureOverlayView>(Resource.Id.Ges_Signature);
                var editText = FindViewById<EditText>(Resource.Id.Edt_Signature_Clarification);
                var signerName = editText.Text;

                var gesture = gestureView.Gesture;

                // Because the gesture view only *shows* the gesture,
                // we need to draw it onto another bitmap ourselves.
                // We also need to resize it a bit and get the drawing cache
                // (really a hack of the WM but works) once AGAIN
                gestureView.Clear(false);
                gestureView.GestureColor = Color.Black;
                gestureView.Gesture = gesture;

                // With the drawing cache on, DrawingCache returns a bitmap snapshot of the view as
                // currently drawn, which is what Resize scales down.
                gestureView.DrawingCacheEnabled = true;

                MemoryStream outStream = new MemoryStream();

                // Resize the bitmap once we fetched it from cache
                var bitmap = Resize(gestureView.DrawingCache);
                // PNG is lossless, so the quality argument of 100 does not change the output.
                await bitmap.CompressAsync(Bitmap.CompressFormat.Png, 100, outStream);

                var data = outStream.ToArray();
                // The name is read and trimmed again from the field; it matches the value that
                // passed the checks above.
                OnOKButtonPressed?.Invoke(mClarification.Text.Trim(), "image/png", Convert.ToBase64String(data));

                // Subscribers run synchronously inside Invoke, so they have finished before the
                // activity is closed.
                Finish();
                outStream = null;
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }

        /// <summary>
        /// Height and width are divided as integers before becoming floats, so a 1000x600 snapshot
        /// becomes 250x150. The transparent background is made white before the copy to RGB565,
        /// which has no alpha channel. The intermediate scaled bitmap is recycled and only the copy
        /// is returned.
        /// </summary>
        private Bitmap Resize(Bitmap originalImage)
        {
            BitmapFactory.Options bitmapFactoryOptions = new BitmapFactory.Options();
            bitmapFactoryOptions.InPurgeable = true;

            int height = originalImage.Height;
            int width = originalImage.Width;
            float proportionaltyY = height / 4;
            float proportionaltyX = width / 4;

            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)proportionaltyX, (int)proportionaltyY, true);

            SetZeroAlphasToWhite(resizedImage);

            Bitmap copy = resizedImage.Copy(Bitmap.Config.Rgb565, resizedImage.IsMutable);
            resizedImage.Recycle();
            return copy;
        }

        /// <summary>
        /// Only pixels whose alpha and RGB are all zero are replaced, so stroke pixels, including
        /// partly transparent edges, keep their colour. The pixels are visited one by one, so a
        /// 250x150 image costs 37,500 GetPixel calls.
        /// </summary>
        private void SetZeroAlphasToWhite(Bitmap img)
        {
            var width = img.Width;
            var height = img.Height;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    int pixel = img.GetPixel(x, y);
                    Color color = new Color(pixel);
                    if (color.A == 0 && color.R == 0 && color.G == 0 && color.B == 0)
                    {
                        img.SetPixel(x, y, Color.White);
                    }
                }
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.signature_option_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Finish comes before Cancel, unlike OnBackPressed below, but in both cases the
                // Cancel event fires without a result being sent.
                case Android.Resource.Id.Home:
                    Finish();
                    Cancel?.Invoke(this, new EventArgs());
                    return true;

                case Resource.Id.action_signature_clear:
                    Clear();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            Cancel?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Resetting the flag makes OK require a new stroke before it will build an image again.
        /// </summary>
        private void Clear()
        {
            var gestureView = FindViewById<GestureOverlayView>(Resource.Id.Ges_Signature);
            var imageView = FindViewById<ImageView>(Resource.Id.Image_Signature_Image);

            gestureView.Clear(false);
            mSignatureDrawn = false;

            imageView.SetImageBitmap(null);
            FindViewById<EditText>(Resource.Id.Edt_Signature_Clarification).Text = null;
        }

        /// <summary>
        /// Only the OK subscribers are dropped; handlers attached to Cancel stay registered.
        /// </summary>
        public static void ClearOkHandlers()
        {
            OnOKButtonPressed = null;
        }
    }
}
