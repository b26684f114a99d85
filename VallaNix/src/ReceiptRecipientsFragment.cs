/*
 * A dialog for picking the email recipients of the receipt for a route's order. It is built from
 * the route's first order, fills its list in OnStart from the order's existing recipients, the
 * provisional customer's email and the recipients and contacts fetched from the backend, and lets
 * the user type in an extra address. The OK button sends only the checked rows to
 * R2MSApp.AddReceiptRecipients, closes the dialog and then changes the route's state. The ids and
 * the list go into the bundle and come back in OnViewStateRestored, which runs before OnStart, so
 * restored rows come first and keep their check marks while OnStart's repeated copies are dropped
 * as duplicates.
 */
using Android.OS;
using Android.Support.Constraints;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using VallaNix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using static VallaNix.EndpointOrderReceipts;
using static VallaNix.CommonManagers.IDUpdateMngr;

namespace VallaNix
{
    class ReceiptRecipientsFragment : DialogFragment
    {
        private long orderId;
        private long routeId;
        private RealmProvisionalCustomer customer;
        private IList<ReceiptRecipientItem> existingRecipients;
        private ReceiptRecipientsAdapter adapter;
        private RecyclerView recipientsList;
        private TextView addedEmail;
        private TextView addedName;
        private ImageButton acceptAddButton;
        private Button addButton;
        private Button okButton;
        private Group addGroup;
        private ProgressBar progressBar;
        private TextView errorText;
        private ScrollView scrollView;

        /// <summary>
        /// Used on recreation; the ids come back from the bundle, while customer and
        /// existingRecipients stay null.
        /// </summary>
        public ReceiptRecipientsFragment() { }

        public ReceiptRecipientsFragment(RealmRoute route)
        {
            // The route must have an id and at least one order with an id, because .Value and
            // First() throw otherwise.
            this.routeId = route.Id.Value;
            this.orderId = route.Orders.First().Id.Value;
            this.customer = route.Orders.First().ProvisionalCustomer;
            // Existing recipients are added with Checked left at false, so they start unchecked
            // like the other prefilled rows.
            this.existingRecipients = route.Orders.First().ReceiptRecipients?.Select(r => new ReceiptRecipientItem { Name = r.Name, Email = r.EmailAddress }).ToList();
        }
        public static void Show(FragmentManager fragmentManager, RealmRoute route)
        {
            var fragment = new ReceiptRecipientsFragment(route);
            var transaction = fragmentManager.BeginTransaction();
            fragment.Show(transaction, "receiptRecipientsFragment");

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_receipt_recipients, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            this.recipientsList = view.FindViewById<RecyclerView>(Resource.Id.receiptRecipientsList);
            this.addedEmail = view.FindViewById<TextView>(Resource.Id.addedEmail);
            this.addedName = view.FindViewById<TextView>(Resource.Id.addedName);
            this.acceptAddButton = view.FindViewById<ImageButton>(Resource.Id.acceptAddButton);
            this.addButton = view.FindViewById<Button>(Resource.Id.addButton);
            this.okButton = view.FindViewById<Button>(Resource.Id.okButton);
            this.addGroup = view.FindViewById<Group>(Resource.Id.addGroup);
            this.progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            this.errorText = view.FindViewById<TextView>(Resource.Id.errorText);
            this.scrollView = view.FindViewById<ScrollView>(Resource.Id.scrollView);

            addButton.Click += AddButton_Click;
            okButton.Click += OkButton_Click;
            acceptAddButton.Click += AcceptAddButton_Click;
            addedEmail.EditorAction += AcceptAddButton_Click;
            addedName.EditorAction += AddedName_EditorAction;
            addedName.FocusChange += AddedName_FocusChange;

            adapter = new ReceiptRecipientsAdapter();
            recipientsList.SetAdapter(adapter);
            recipientsList.SetLayoutManager(new LinearLayoutManager(Context));
        }

        private void AddedName_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            addedEmail.RequestFocus();
        }

        private void AddedName_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // The delay gives the keyboard time to open and the dialog time to resize under
            // AdjustResize before the view scrolls.
            if (e.HasFocus)
                scrollView.PostDelayed(ScrollToBottom, 200);
        }

        private void ScrollToBottom()
        {
            // Scrolls by the part of the content below the visible area: with a content bottom of
            // 900, ScrollY of 100 and a height of 600, it scrolls down by 200. A negative amount
            // scrolls up.
            var contentHeight = scrollView.GetChildAt(0).Bottom;
            var scrollHeight = scrollView.ScrollY + scrollView.Height;
            var scrollAmount = contentHeight - scrollHeight;
            scrollView.SmoothScrollBy(0, scrollAmount);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Width is the screen width less 32 dp, capped at 500 dp: a 360 dp screen gives 328 dp
            // and an 800 dp screen gives 500 dp, which is then converted to pixels for SetLayout.
            var screenWidthDp = Context.Resources.Configuration.ScreenWidthDp;
            var paddingDp = 32;
            var layoutWidth = screenWidthDp - paddingDp;
            var maxWidthDp = 500;
            var maxWidthPx = Utils.DpToPx(Context, Math.Min(layoutWidth, maxWidthDp));
            Dialog.Window.SetLayout(maxWidthPx, ViewGroup.LayoutParams.WrapContent);
            Dialog.Window.SetSoftInputMode(SoftInput.AdjustResize);
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);
            if (savedInstanceState != null)
            {
                LoadInstanceState(savedInstanceState);
            }
        }

        private async void OkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Only checked rows are sent; unchecked prefilled contacts are left out.
                var recipients = adapter
                    .GetItems()
                    .Where(i => i.Checked)
                    .Select(i => new RealmReceiptRecipient()
                    {
                        Name = i.Name,
                        EmailAddress = i.Email
                    }).ToList();
                routeId = CheckId(routeId).Value;
                orderId = CheckId(orderId).Value;
                await R2MSApp.AddReceiptRecipients(routeId, orderId, recipients);
                // The dialog closes only after the recipients have been added; if anything throws,
                // the error is only logged and the dialog stays open.
                Dialog.Dismiss();
                R2MSApp.ChangeRouteState(routeId);
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
            }
        }

        private void AcceptAddButton_Click(object sender, EventArgs e)
        {
            // A blank or whitespace email adds nothing but still closes the add row; the name may
            // be blank. Rows added by hand start checked.
            if (!string.IsNullOrWhiteSpace(addedEmail.Text))
            {
                adapter.Add(new ReceiptRecipientItem { Name = addedName.Text, Email = addedEmail.Text, Checked = true });
            }
            addGroup.Visibility = ViewStates.Gone;
            addButton.Visibility = ViewStates.Visible;
            okButton.Visibility = ViewStates.Visible;
            Utils.HideSoftInput(Context, View);
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            addGroup.Visibility = ViewStates.Visible;
            addButton.Visibility = ViewStates.Gone;
            okButton.Visibility = ViewStates.Gone;
            // The inputs are cleared on each opening, so an earlier entry does not show up again.
            addedName.Text = null;
            addedEmail.Text = null;
            // Focus and the keyboard are requested after a short delay, once the now visible
            // inputs are laid out.
            addedName.PostDelayed(() => addedName.RequestFocusAndShowSoftInput(), 100);
        }

        public override async void OnStart()
        {
            try
            {
                base.OnStart();

                progressBar.Visibility = ViewStates.Visible;

                // Prefill with the existing recipients of this order

                if (existingRecipients != null)
                {
                    adapter.Add(existingRecipients);
                }

                // Prefill with the provisional customer

                if (!string.IsNullOrWhiteSpace(customer?.Email))
                {
                    adapter.Add(new ReceiptRecipientItem { Email = customer.Email, Name = customer.Name, Checked = false });
                }

                // Prefill with the customer contacts and the contacts that have been attempted to be sent to

                if (routeId >= 0 && orderId >= 0)
                {
                    var result = await Backend.GetReceiptRecipients(routeId, orderId);
                    // The order of these calls sets the list order (attempted, then pending, then
                    // customer contacts), and a later copy of an address already listed is
                    // dropped.
                    adapter.Add(result.AttemptedRecipients.Select(r => new ReceiptRecipientItem { Name = r.Name, Email = r.EmailAddress, Checked = false }));
                    adapter.Add(result.PendingRecipients.Select(r => new ReceiptRecipientItem { Name = r.Name, Email = r.EmailAddress, Checked = false }));
                    adapter.Add(result.CustomerContacts.Select(r => new ReceiptRecipientItem { Name = r.Name, Email = r.EmailAddress, Checked = false }));
                }

            }
            catch (Exception e)
            {
                Utils.Log(e);
                // Rows added before the failure stay in the list, and the error text appears above
                // them.
                errorText.Text = "Yhteystietojen haku epäonnistui";
                errorText.Visibility = ViewStates.Visible;
            }
            finally
            {
                progressBar.Visibility = ViewStates.Gone;
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutLong("orderId", this.orderId);
            outState.PutLong("routeId", this.routeId);
            // The ?. covers a save before OnViewCreated. With no rows, the recipients key is not
            // written, so LoadInstanceState skips the list.
            var items = adapter?.GetItems();
            if (items != null && items.Count > 0)
            {
                // Checked is serialized too, so the user's check marks survive a restore.
                var json = JsonConvert.SerializeObject(items);
                outState.PutString("recipients", json);
            }
        }

        private void LoadInstanceState(Bundle instanceState)
        {
            orderId = instanceState.GetLong("orderId");
            routeId = instanceState.GetLong("routeId");
            if (instanceState.ContainsKey("recipients"))
            {
                var json = instanceState.GetString("recipients");
                var recipients = JsonConvert.DeserializeObject<IList<ReceiptRecipientItem>>(json);
                adapter.Add(recipients);
            }
        }
    }
}
