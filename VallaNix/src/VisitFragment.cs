/*
 * Shows one visit of a route as a screen with a header that can be collapsed (address, planned and
 * actual times, driving instructions, contact details), a list of the visit's tasks and an options
 * menu for the map, ending the visit and the customer signature. The visit comes from the
 * constructor or the Visit setter, or from the saved bundle in OnCreate. OnCreateView builds the
 * header strings from it, and OnViewStateRestored loads the tasks adapter. Signatures come back
 * through SignatureActivity's OK event, which is attached at most once thanks to a flag. Ending
 * goes EndAsync, then the signature check, the package code prompt and a confirmation, then
 * SaveAsync(true), which validates, stores and changes the visit state.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using System;
using System.Threading.Tasks;
using static Android.Support.V7.Widget.RecyclerView;
using Android.Support.V7.Widget;
using Android.Content;
using System.Collections.Generic;
using VallaNix;
using static Android.Support.V7.Widget.Toolbar;
using Android.Graphics;
using System.Linq;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using ZXing.Mobile;
using ZXing;
using Android.Support.V4.Content;
using Android.Util;
using NLog;
using Android.Support.V4.Widget;
using Android.Runtime;
using Android.Support.Design.Widget;

namespace VallaNix
{
    /// <summary>
    /// Builds on BarcodeReaderFragmentBase and IVisitFragment; most members are protected and
    /// SaveAsync is virtual, so subclasses can reuse the header, menu and save logic.
    /// </summary>
    public class VisitFragment : BarcodeReaderFragmentBase, IVisitFragment
    {
        /// <summary>
        /// Shown next to the place name while the header rows are expanded; tapping the name or
        /// arrow collapses them.
        /// </summary>
        protected const string collapseArrow = "▲";
        /// <summary>
        /// Shown while the header rows are collapsed.
        /// </summary>
        protected const string expandArrow = "▼";
        /// <summary>
        /// Most view code reads this without a null check (visit.Address, visit.Tasks,
        /// visit.Route), so it must be set before OnCreateView runs.
        /// </summary>
        protected RealmVisit visit;
        protected TasksAdapter tasksAdapter;
        private ReverseLogisticsAdapter returnLogisticsAdapter;
        protected TextView odometer;
        protected Button packageCodesButton;
        private ReverseLogisticsView reverseLogisticsView;
        /// <summary>
        /// Filled in OnCreateView from the first task's order; each info text is prefixed with a
        /// newline, so a non-empty value starts with "\n".
        /// </summary>
        protected string additionalInfoTexts;
        protected string addressTxt;
        protected string plannedTime;
        protected string actualTime;
        /// <summary>
        /// False by default, so the header starts expanded; flipped by LocationName_Click and
        /// applied by SetHeaderVisibility.
        /// </summary>
        protected bool collapseHeaders;
        /// <summary>
        /// Stored by SetupSignatureIcon only when the signature branch runs, so it stays null until
        /// a started visit with unloading tasks builds its menu.
        /// </summary>
        protected IMenu mMenu;
        /// <summary>
        /// Records whether the SignatureActivity handler is attached, so SubscribeEvents and
        /// UnsubscribeEvents can be called repeatedly without adding or removing it twice.
        /// </summary>
        protected bool eventsSubscribed;

        public VisitFragment()
        {
        }

        /// <summary>
        /// Used when code opens the fragment for a known visit; when Android recreates the fragment
        /// through the parameterless constructor, OnCreate reloads the visit from the bundle
        /// instead.
        /// </summary>
        public VisitFragment(RealmVisit visit)
        {
            this.visit = visit;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Paired with the removals in OnStop, so these handlers are attached only between
            // start and stop.
            EventDispatcher.OnVisitStateChanged += EventDispatcher_OnVisitStateChanged;
            EventDispatcher.OnRouteListUpdatedFromDatabase += EventDispatcher_OnRouteListUpdatedFromDatabase;
        }

        public override void OnStop()
        {
            base.OnStop();
            EventDispatcher.OnVisitStateChanged -= EventDispatcher_OnVisitStateChanged;
            EventDispatcher.OnRouteListUpdatedFromDatabase -= EventDispatcher_OnRouteListUpdatedFromDatabase;
        }

        protected void EventDispatcher_OnVisitStateChanged(object sender, VisitStateChangedEventInfo e)
        {
        }

        protected void EventDispatcher_OnRouteListUpdatedFromDatabase(object sender, RouteListUpdatedFromDatabaseEventInfo e)
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (savedInstanceState != null)
            {
                // A restored bundle takes precedence over any visit passed to the constructor.
                visit = Utils.LoadVisitInstanceState(savedInstanceState);
            }
            // Without this, OnCreateOptionsMenu would not be called and the end, map and signature
            // items would not appear.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Assumes the host is MainActivity; any other host makes activity null and the
            // following calls throw.
            var activity = (Activity as MainActivity);
            activity.Title = null; // prevent default title from being visible temporarily when this Fragment receives focus.
            // The visit screen replaces the drawer with an Up arrow in the action bar.
            activity.SetDrawerEnabled(false);
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);

            var view = inflater.Inflate(Resource.Layout.fragment_visit, container, false);

            var locationName = view.FindViewById<TextView>(Resource.Id.locationName);
            locationName.Text = visit?.PlaceName;
            // The name and the arrow next to it share one handler, so tapping either toggles the
            // header.
            locationName.Click += LocationName_Click;

            var locationNameArrow = view.FindViewById<TextView>(Resource.Id.locationNameArrow);
            locationNameArrow.Click += LocationName_Click;

            packageCodesButton = view.FindViewById<Button>(Resource.Id.packageCodeButton);
            packageCodesButton.Click += PackageCodesButton_Click;

            // A fresh adapter is made for each view; it gets its data later in
            // OnViewStateRestored, not here.
            tasksAdapter = new TasksAdapter();
            tasksAdapter.Activity = Activity;
            tasksAdapter.ConvertUnit += EventsAdapter_ConvertUnit;
            tasksAdapter.ShowReclamation += TasksAdapter_ShowReclamation;
            tasksAdapter.ShowAdditionalInfo += TasksAdapter_ShowAdditionalInfo;

            var tasksView = view.FindViewById<RecyclerView>(Resource.Id.tasksList);
            tasksView.SetAdapter(tasksAdapter);
            tasksView.SetLayoutManager(new LinearLayoutManager(Activity));
            // The list does not take part in nested scrolling, so it scrolls together with the
            // surrounding layout.
            Android.Support.V4.View.ViewCompat.SetNestedScrollingEnabled(tasksView, false);

            view.FindViewById<TextView>(Resource.Id.odometerValue).Visibility = ViewStates.Gone;
            odometer = view.FindViewById<TextView>(Resource.Id.odometer);
            odometer.Visibility = ViewStates.Gone;

            additionalInfoTexts = "";
            // Only non-blank parts are joined, e.g. Address "Street 1", PostalCode null, Town
            // "Town" gives "Street 1, Town", with no doubled comma.
            addressTxt = string.Join(", ", new string[] { visit.Address, visit.PostalCode, visit.Town }.Where(s => !string.IsNullOrWhiteSpace(s)));
            // Both time ranges are formatted once here and only displayed by SetHeaderVisibility;
            // an unstarted visit gives an empty actual time, which hides that row.
            plannedTime = DurationString(visit.PlannedArrival, visit.PlannedDeparture);
            actualTime = DurationString(visit.Started, visit.Completed);

            // Only the first task's order is consulted; if any link in the chain is null, the
            // lifted comparison null > 0 is false and nothing is appended.
            if (visit.Tasks.FirstOrDefault()?.OrderRow?.Order?.AdditionalInfos?.Count > 0)
            {
                var order = visit.Tasks.FirstOrDefault()?.OrderRow?.Order;

                foreach (var additionalInfor in order?.AdditionalInfos)
                {
                    additionalInfoTexts += "\n" + additionalInfor.InfoText;
                }
            }

            var dropButton = view.FindViewById<Button>(Resource.Id.dropButton);
            dropButton.Visibility = ViewStates.Gone;

            reverseLogisticsView = view.FindViewById<ReverseLogisticsView>(Resource.Id.reverselogisticsview);

            // The package codes button is shown only when the route's transport mode is "FRAME"
            // and at least one task has MandatoryPackageRead "ALL" or "COMBINED"; in every other
            // case it is hidden.
            if(visit.Route.TransportMode == "FRAME")
            {
                if (visit.Tasks.Any(t => t.MandatoryPackageRead == "ALL" || t.MandatoryPackageRead == "COMBINED"))
                    packageCodesButton.Visibility = ViewStates.Visible;
                else
                    packageCodesButton.Visibility = ViewStates.Gone;
            }
            else
                packageCodesButton.Visibility = ViewStates.Gone;

            // Applies the current collapse state, expanded on first creation, so that blank detail
            // rows are hidden from the start.
            SetHeaderVisibility(view);

            // Attaches the signature handler so a signature captured in SignatureActivity is added
            // to this visit.
            SubscribeEvents();

            return view;
        }

        private void PackageCodesButton_Click(object sender, EventArgs e)
        {
            // Opens the package code screen for the whole visit.
            PackageFragment.Show(visit);
        }

        private void DropButton_Click(object sender, EventArgs e)
        {
            // Picks the route's task pairs whose DeliveryTaskId is one of this visit's task ids;
            // e.g. tasks 5 and 7 select pairs delivering 5 or 7, and pairs for other visits are
            // left out of the drop.
            var taskIds = visit.Tasks.Select(t => t.Id).ToList();
            List<RealmTaskPair> pairs = visit.Route.TaskPairs.Where(tp => taskIds.Contains(tp.DeliveryTaskId)).ToList();
            RouteDropManager.Drop(visit.Route, pairs);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            CreatePackageTypes();
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);

            // Android calls this after every view creation, even with a null bundle, so the
            // adapter created in OnCreateView is filled with the visit's tasks here each time.
            tasksAdapter.Load(visit);
        }

        public override void OnPause()
        {
            base.OnPause();
            (Activity as Android.Support.V7.App.AppCompatActivity).SupportActionBar.Subtitle = null;
            // Editable visits are stored when the screen is left; SaveAsync(false) skips
            // validation, and the task is not awaited, so OnPause returns before the save
            // finishes.
            if (visit.IsEditable)
                SaveAsync(false).ConfigureAwait(false);
        }

        public override void OnResume()
        {
            base.OnResume();

            // The flag makes this a no-op when OnCreateView already subscribed; the icons are
            // refreshed because a signature may have been added in SignatureActivity while paused.
            SubscribeEvents();
            SetupSignatureIcon(mMenu);
        }

        public override void OnDetach()
        {
            base.OnDetach();

            // Detaching removes the signature handler, so the handler stays attached from view
            // creation until detach, across pauses.
            UnsubscribeEvents();
        }

        /// <summary>
        /// Runs without being awaited from OnViewCreated, so failures are logged here instead of
        /// reaching the caller.
        /// </summary>
        private async void CreatePackageTypes()
        {
            try
            {
            }
            catch (Exception e)
            {
                Log(e, "CreatePackageTypes failed");
            }
        }

        private void LocationName_Click(object sender, EventArgs e)
        {
            try
            {
                // Flips the state and reapplies it to the fragment's current root view.
                collapseHeaders = !collapseHeaders;
                SetHeaderVisibility(View);
            }
            catch (Exception exception)
            {
                Log(exception, "Error collapsing location header");
            }
        }

        private void TasksAdapter_ShowReclamation(object sender, TaskEventArgs e)
        {
           (Activity as MainActivity).ShowFragment(new ReclamationFragment(e.Task), true, false, nameof(ReclamationFragment));
        }

        private void TasksAdapter_ShowAdditionalInfo(object sender, TaskEventArgs e)
        {
            (Activity as MainActivity).ShowFragment(new AdditionalInfoFragment(e.Task), true, false, nameof(AdditionalInfoFragment));
        }

        /// <summary>
        /// Returns an empty string for a null start. On the same day the end shows only as the
        /// culture's short time, e.g. "d.M.yy H.mm - 9.30". On different days both use d.M.yy H.mm.
        /// A null end never matches the start's date, so it takes the second format and leaves an
        /// empty end after " - ".
        /// </summary>
        protected string DurationString(DateTime? start, DateTime? end)
        {
            if (start == null)
                return string.Empty;

            var sameDate = start?.Date == end?.Date;
            if (sameDate)
            {
                return string.Format("{0:d.M.yy H.mm} - {1:t}", start, end);
            }
            else
            {
                return string.Format("{0:d.M.yy H.mm} - {1:d.M.yy H.mm}", start, end);
            }
        }

        /// <summary>
        /// Collapsed hides every detail row; expanded shows each row only when its text is
        /// non-blank, through SetTextAndVisibility.
        /// </summary>
        protected void SetHeaderVisibility(View view)
        {
            if (collapseHeaders)
            {
                view.FindViewById<TextView>(Resource.Id.locationNameArrow).Text = expandArrow;
                view.FindViewById<TextView>(Resource.Id.locationPlannedTimes).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.locationPlannedTimesValue).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.locationAddress).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.locationAddressValue).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.locationActualTimes).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.locationActualTimesValue).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.drivingInstructions).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.drivingInstructionsValue).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.locationContactPerson).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.locationContactPersonValue).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.locationTelephone).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.locationTelephoneValue).Visibility = ViewStates.Gone;

                view.FindViewById<TextView>(Resource.Id.locationPlannedTimes).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.locationPlannedTimesValue).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.locationActualTimes).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.locationActualTimesValue).Visibility = ViewStates.Gone;
            }
            else
            {
                // In the expanded state the arrow points up, meaning another tap collapses.
                view.FindViewById<TextView>(Resource.Id.locationNameArrow).Text = collapseArrow;
                SetTextAndVisibility(view, Resource.Id.locationAddress, Resource.Id.locationAddressValue, addressTxt);
                SetTextAndVisibility(view, Resource.Id.drivingInstructions, Resource.Id.drivingInstructionsValue, visit.DrivingInstructions);
                SetTextAndVisibility(view, Resource.Id.locationContactPerson, Resource.Id.locationContactPersonValue, visit.ContactPerson);
                SetTextAndVisibility(view, Resource.Id.locationTelephone, Resource.Id.locationTelephoneValue, visit.Telephone);
                SetTextAndVisibility(view, Resource.Id.locationPlannedTimes, Resource.Id.locationPlannedTimesValue, plannedTime);
                SetTextAndVisibility(view, Resource.Id.locationActualTimes, Resource.Id.locationActualTimesValue, actualTime);
            }
        }

        /// <summary>
        /// Hides the title and value together when the text is null or whitespace; text is written
        /// only on the visible path, so a hidden value keeps whatever it showed before.
        /// </summary>
        protected void SetTextAndVisibility(View view, int titleId, int textId, string text)
        {
            var title = view.FindViewById<TextView>(titleId);
            var textView = view.FindViewById<TextView>(textId);
            if (string.IsNullOrWhiteSpace(text))
            {
                title.Visibility = ViewStates.Gone;
                textView.Visibility = ViewStates.Gone;
            }
            else
            {
                title.Visibility = ViewStates.Visible;
                textView.Visibility = ViewStates.Visible;
                textView.Text = text;
            }
        }

        internal async void EventsAdapter_ConvertUnit(object sender, TaskEventArgs e)
        {
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Inflates the menu first so that FindItem below can reach the items.
            inflater.Inflate(Resource.Menu.visit_fragment_menu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
            // End is offered only for an editable visit whose adapter already has tasks; the call
            // item is always hidden.
            menu.FindItem(Resource.Id.visit_menu_end).SetVisible(CanEnd());
            menu.FindItem(Resource.Id.visit_menu_call).SetVisible(false);
            SetupSignatureIcon(menu);
        }

        protected void SubscribeEvents()
        {
            // OnCreateView and OnResume both call this, and the flag keeps the handler from being
            // added twice, which would add two acknowledgements per signature.
            if(!eventsSubscribed)
            {
                SignatureActivity.OnOKButtonPressed += SignatureActivity_OnOKButtonPressed;
            }
            eventsSubscribed = true;
        }

        protected void UnsubscribeEvents()
        {
            if (eventsSubscribed)
            {
                SignatureActivity.OnOKButtonPressed -= SignatureActivity_OnOKButtonPressed;
            }
            eventsSubscribed = false;
        }

        protected void SetupSignatureIcon(IMenu menu)
        {
            // The menu is null when OnResume runs before the options menu has been created.
            if (menu != null)
            {
                IMenuItem addSignatureItem = menu.FindItem(Resource.Id.visit_menu_show_signature);
                IMenuItem replaceSignatureItem = menu.FindItem(Resource.Id.visit_menu_show_signature2);

                // Both signature items are hidden when no task is an unloading or the visit has
                // not started; this return also skips storing the menu in mMenu.
                if (!HasUnloadings || visit.Started == null)
                {
                    addSignatureItem.SetVisible(false);
                    replaceSignatureItem.SetVisible(false);
                    return;
                }
                else
                {
                    // With no acknowledgement only the add item shows; once one exists only the
                    // replace item shows.
                    var hasSignature = ContainsSignature();
                    if (addSignatureItem != null)
                        addSignatureItem.SetVisible(!hasSignature);
                    if (replaceSignatureItem != null)
                        replaceSignatureItem.SetVisible(hasSignature);
                }

                mMenu = menu;
            }
        }

        private bool HasUnloadings
        {
            get
            {
                // True when at least one task is an unloading; only such visits offer signing.
                return visit.Tasks.Any(e => e.TaskType == TaskType.Unloading);
            }
        }

        public RealmVisit Visit
        {
            get
            {
                return visit;
            }
            set
            {
                visit = value;
            }
        }

        private bool ContainsSignature()
        {
            // A null list and an empty list both count as unsigned.
            if (visit.CustomerAcknowledgements != null && visit.CustomerAcknowledgements.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds an acknowledgement with the current time, the signer's name clarification and the
        /// signature as an attachment with a new GUID. It stores the merged visit, refreshes the
        /// cache for this visit's route only, then updates the icons so "add" becomes "replace".
        /// </summary>
        protected void SignatureActivity_OnOKButtonPressed(string nameClarification, string contentType, string autographDataAsBase64String)
        {
            visit.CustomerAcknowledgements.Add(new RealmCustomerAcknowledgement
            {
                SignTime = Utils.GetDateNow(),
                SignerName = nameClarification,
                Signature = new RealmAttachment
                {
                    MimeType = contentType,
                    Content = autographDataAsBase64String,
                    Guid = Guid.NewGuid().ToString()
                }
            });

            R2MSApp.Db.StoreVisitAndMergeWithExisting(visit);
            R2MSApp.UpdateRoutesCacheFromDatase(new long?[] { visit.Route.Id });

            SetupSignatureIcon(mMenu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.visit_menu_map:
                    ShowMap();
                    return true;
                case Resource.Id.visit_menu_call:
                    Call();
                    return true;
                case Resource.Id.visit_menu_end:
                    // Runs EndAsync on the UI thread through an async lambda, since it shows
                    // dialogs and may navigate back.
                    Activity.RunOnUiThread(async () =>
                    {
                        await EndAsync();
                    });
                    return true;
                case Resource.Id.visit_menu_show_signature:
                case Resource.Id.visit_menu_show_signature2:
                    // Signing is opened only while the visit has no departure time; after
                    // departure a toast explains why, choosing the message by whether an
                    // acknowledgement already exists.
                    if (visit.DepartedDT == null)
                    {
                        Context.StartActivity(typeof(SignatureActivity));
                    }
                    else if (visit.CustomerAcknowledgements.Count != 0)
                    {
                        Toast.MakeText(MainActivity.Current, Resource.String.replacing_signature_is_not_possible, ToastLength.Long).Show();
                    }
                    else
                    {
                        Toast.MakeText(MainActivity.Current, Resource.String.signing_is_not_possible, ToastLength.Long).Show();
                    }
                    return true;
            }

            // Items not handled here go to the base implementation.
            return base.OnOptionsItemSelected(item);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            if (visit != null)
            {
                // Nothing is saved when no visit is set, so a recreated fragment then starts
                // without one.
                Utils.SaveInstanceState(outState, visit, true);
            }
        }

        /// <summary>
        /// Ends Visit.
        /// </summary>
        protected async Task EndAsync()
        {
            // Each step below can stop the end without saving: a missing mandatory signature, a
            // cancelled package code prompt, or a declined confirmation.
            if (!CheckMandatorySignature())
                return;

            if (PackageCodesNeedScanning())
            {
                // Collects distinct unscanned codes across all tasks as the prompt's default text,
                // e.g. codes A1, B2 and A1 give "A1, B2\n".
                var packageCodes = visit.Tasks.SelectMany(t => t.GetUnScannedPackageCodes()).Distinct();
                var divided = string.Join(", ", packageCodes) + "\n";
                AskTextResult result = await MessageDialog.AskTextAsync(Context, null, Resource.String.pakkauskoodi_puuttuu_lisatietoteksti, divided, Resource.String.save, Resource.String.cancel, Android.Text.InputTypes.ClassText);
                if (result.Cancelled)
                    return;

                // The single entered text is set as an additional info on every task that still
                // needs scanning, each with its own GUID.
                foreach (var task in Visit.Tasks.Where(t => t.PackageCodesNeedScanning()))
                {
                    task.SetTaskAdditionalInfos(new[] { new RealmAdditionalInfo { Guid = Guid.NewGuid().ToString(), InfoText = result.Text } });
                }
            }

            var confirmation = await MessageDialog.ShowYesNoAsync(Context, null, Resource.String.end_event_message, Resource.String.yes, Resource.String.cancel);
            if (!confirmation)
                return;

            try
            {
                // Navigates back only when SaveAsync reports success; a failed validation or store
                // leaves the user on this screen.
                if (await SaveAsync(true))
                    (Activity as Activity)?.OnBackPressed();
            }
            catch (Exception e)
            {
                // The log message carries the visit id and place name, so the failing visit can be
                // identified.
                var message = string.Format("Error saving event: location: {0} {1}", visit.Id, visit.PlaceName);
                Log(e, message);
                ErrorDialog.Show(Context, Resource.String.error_saving_signature, Resource.String.error);
            }
        }

        /// <summary>
        /// Blocks ending when no acknowledgement exists and any task has MandatorySignature set. It
        /// returns false at once while the dialog is still showing, and opens SignatureActivity
        /// only if the dialog task succeeds with a true result. An exception is logged and also
        /// blocks ending.
        /// </summary>
        private bool CheckMandatorySignature()
        {
            try
            {
                if (!visit.CustomerAcknowledgements.Any())
                {
                    if (visit.Tasks.Any(t => t.MandatorySignature == true))
                    {
                        MessageDialog.ShowAsync(Context, null, Resource.String.toimituksesta_puuttuu_vastaanottajan_nimenselvennys, Resource.String.ok).ContinueWith(t =>
                        {
                            if (t.IsCompletedSuccessfully && t.Result)
                                Context.StartActivity(typeof(SignatureActivity));
                        });

                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
                return false;
            }
        }

        private bool PackageCodesNeedScanning()
        {
            // True when any task reports package codes that still need scanning.
            return visit.Tasks.Any(t => t.PackageCodesNeedScanning());
        }

        protected bool CanEnd()
        {
            // Needs both an editable visit and a non-empty task list; it reads the adapter, so the
            // adapter must already exist.
            return visit.IsEditable && tasksAdapter.ItemCount > 0;
        }

        protected virtual async Task<bool> SaveAsync(bool endVisit = false)
        {
            // Clearing focus lets the focused field's focus-change handling run before the visit
            // is stored.
            var focusedView = View.FindFocus();
            if (focusedView != null)
            {
                focusedView.ClearFocus();
            }

            // Focus is given back only on plain saves that still have an enabled field, since
            // ending leaves the screen.
            if (focusedView != null && focusedView.Enabled && !endVisit)
            {
                focusedView.RequestFocus();
            }

            // Returns false when the view was never built and no adapter exists.
            if (tasksAdapter == null)
            {
                return false;
            }

            // Task validation runs only when ending; a plain save from OnPause stores without it.
            if (!endVisit || await tasksAdapter.Validate())
            {
                IDatabaseManager db = R2MSApp.Db;

                // Package counts from the reverse logistics view are copied into the visit only
                // while that view is shown.
                if (reverseLogisticsView != null && reverseLogisticsView.Visibility == ViewStates.Visible)
                    reverseLogisticsView.SavePackageCounts(visit);

                // A failed store returns false before any state change, so the visit is not ended.
                if (!db.StoreVisitAndMergeWithExisting(visit))
                {
                    return false;
                }

                if (endVisit)
                {
                    // When ending, zero amounts are handled first and the visit's state change is
                    // awaited before success is reported.
                    ZeroAmountsHandling(db);
                    await R2MSApp.ChangeVisitStateAsync(visit.Id, visit.Route.Id, visit);
                }
                return true;
            }

            return false;
        }

        private void ZeroAmountsHandling(IDatabaseManager db)
        {
        }

        private void ZeroAmountsHandling(decimal amount, RealmTask task, IDatabaseManager db)
        { 
        }

        protected void ScrollToTop()
        {
            // Scrolls the task list to its first item and expands the app bar, so the top of the
            // screen is shown again.
            RecyclerView packagesView = View.FindViewById<RecyclerView>(Resource.Id.tasksList);
            packagesView.ScrollToPosition(0);

            AppBarLayout appBarLayout = View.FindViewById<AppBarLayout>(Resource.Id.app_bar_layout);
            appBarLayout.SetExpanded(true);
        }

        protected void ShowMap()
        {
            // Opens navigation to this visit's location.
            Utils.NavigateToVisit(visit);
        }

        protected void Call()
        {
        }

        protected void Locations_UpdateStatusChanged(object sender, EventArgs e)
        {
        }
    }
}
