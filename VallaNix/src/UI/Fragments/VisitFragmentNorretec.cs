/*
 * A screen for one stop on a route that shows its place, address, times, periodic interval and
 * grouped tasks. It gets the visit from the constructor, or rebuilds it from the static VisitId
 * and RouteId, which the saved-state bundle keeps across recreation. It reloads the visit from the
 * route's memory clone on resume. It saves the visit on pause while the visit is editable. Ending
 * the visit asks for confirmation, validates the task groups, saves and changes the visit state. A
 * static signature event is subscribed while the view exists and adds a customer acknowledgement
 * to the visit, which also switches the menu's signature icons.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using VallaNix;
using VallaNix.Database;
using Realms;
using Android.Support.V4.App;
using VallaNix.CommonManagers;
using System.Transactions;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Newtonsoft.Json;

namespace VallaNix.UI.Fragments
{
    /// <summary>
    /// Fragment for a single visit; it and the task group adapter share the visit object, which
    /// OnResume replaces with a fresh clone.
    /// </summary>
    class VisitFragmentNorretec : V4AppFragmentBase, IVisitFragment
    {
        #region data members

        /// <summary>
        /// The header toggle shows this arrow while the header details are expanded, and
        /// expandArrow while they are collapsed.
        /// </summary>
        protected const string collapseArrow = "▲";
        protected const string expandArrow = "▼";

        protected RealmVisit visit;
        /// <summary>
        /// Static ids are shared by every instance, so a fragment recreated by the system can find
        /// the last visit shown through GetVisit.
        /// </summary>
        public static long? VisitId { get; set; }
        public static long? RouteId { get; set; }
        protected TasksAdapter tasksAdapter = null;
        ReverseLogisticsAdapter returnLogisticsAdapter = null;
        protected TextView odometer;

        protected string additionalInfoTexts;
        protected string addressTxt;
        protected string plannedTime;
        protected string actualTime;

        protected bool collapseHeaders = false;
        protected IMenu mMenu;

        protected bool eventsSubscribed = false;

        public Button ReclamationButton { get; private set; }
        public Button AdditionalInfoButton { get; private set; }

        #endregion data members

        #region constructors

        public VisitFragmentNorretec()
        { 
        }

        /// <summary>
        /// Records the visit's id and its route's id in the static properties, so they can be saved
        /// to the bundle and the visit rebuilt later.
        /// </summary>
        public VisitFragmentNorretec(RealmVisit visit)
        {
            this.visit = visit;
            VisitId = visit.Id;
            RouteId = visit.Route.Id;
        }
        #endregion constructors
        protected TaskGroupAdapterNorretec taskGroupAdapter;

        #region overrided methods

        /// <summary>
        /// Resolves the visit, sets up the action bar for up navigation, fills the header, attaches
        /// the task group adapter and subscribes to the signature event; tasks are loaded into the
        /// adapter later, in OnResume.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The parameterless constructor leaves the visit null, so it is rebuilt here from the
            // static ids.
            if (visit == null)
            {
                visit = GetVisit();
            }

            var mainAct = Activity as MainActivity;
            mainAct.Title = null;
            mainAct.SetDrawerEnabled(false);
            mainAct.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            mainAct.SupportActionBar.SetDisplayShowHomeEnabled(true);

            var view = inflater.Inflate(Resource.Layout.visit, container, false);
            var locationLabel = view.FindViewById<TextView>(Resource.Id.Visit_Location);
            // With an external id the label reads as place name followed by the id in brackets,
            // for example "Depot (A1)"; without one it is just the place name.
            var text = visit.ExtId != null ? visit?.PlaceName + " (" + visit.ExtId + ")" : visit?.PlaceName;
            locationLabel.Text = text;

            // SetupPeriodicInfo reads the tasks through the Visit property, so it has to run after
            // the visit is resolved above.
            SetupPeriodicInfo(view);

            taskGroupAdapter = new TaskGroupAdapterNorretec();
            tasksAdapter = new TasksAdapter();
            taskGroupAdapter.Activity = this.Activity;
            var taskRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.visit_taskRecyclerView);

            taskRecyclerView.SetAdapter(taskGroupAdapter);
            taskRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));

            // Nested scrolling is turned off for the task list.
            ViewCompat.SetNestedScrollingEnabled(taskRecyclerView, false);

            var freeLinesLbl = view.FindViewById<TextView>(Resource.Id.visit_free_lines_lbl);
            freeLinesLbl.Visibility = Android.Views.ViewStates.Gone;
            odometer = view.FindViewById<TextView>(Resource.Id.visit_odometerText);
            odometer.Visibility = Android.Views.ViewStates.Gone;
            ReclamationButton = view.FindViewById<Button>(Resource.Id.visit_reclamation_button);
            AdditionalInfoButton = view.FindViewById<Button>(Resource.Id.visit_additional_info_button);

            ReclamationButton.Click += ShowReclamation;
            AdditionalInfoButton.Click += ShowAdditionalInfo;

            // Blank parts are dropped before joining, so an address "Main St 1", an empty postal
            // code and a town "Town" give "Main St 1, Town".
            addressTxt = string.Join(", ", (from s in new[] { visit.Address, visit.PostalCode, visit.Town }
                                                       where !string.IsNullOrWhiteSpace(s)
                                                       select s));

            plannedTime = DurationString(visit.PlannedArrival, visit.PlannedDeparture);
            actualTime = DurationString(visit.Started, visit.Completed);

            // Only the order of the first task is read; each of its info texts is appended with a
            // leading newline.
            if(this.visit.Tasks.FirstOrDefault()?.OrderRow?.Order?.AdditionalInfos?.Count > 0)
            {
                var order = this.visit.Tasks.FirstOrDefault()?.OrderRow?.Order;
                foreach(var info in order?.AdditionalInfos)
                {
                    additionalInfoTexts += "\n" + info.InfoText;
                }
            }


            SetHeaderVisibility(view);
            SubscribeEvents();

            // Runs after the buttons are found above, since it sets their state directly.
            SetInfoAndReclamationEnablation();

            return view;
        } // End of OnCreateView:

        /// <summary>
        /// Needs both static ids; it loads the visit and its route and returns a clone built from
        /// the two, or null if either id is missing.
        /// </summary>
        private RealmVisit GetVisit()
        {
            if (VisitId != null && RouteId != null)
            {
                var visitId = (long)VisitId;
                var routeId = (long)RouteId;
                IDatabaseManager databaseManager = DatabaseManager.GetDatabaseManager();
                RealmVisit rVisit = databaseManager.GetVisit(visitId);
                RealmRoute rRoute = databaseManager.GetRoute(routeId);
                return ObjectMapper.VisitToCloneVisit(rVisit, rRoute);
            }
            return null;
        }

        /// <summary>
        /// Builds the periodic label from the distinct minimum week intervals of the visit's task
        /// order rows, in ascending order.
        /// </summary>
        private void SetupPeriodicInfo(View view)
        {
            TextView periodicLabelTextView = view.FindViewById<TextView>(Resource.Id.periodic_label);
            TextView periodicTimeTextView = view.FindViewById<TextView>(Resource.Id.periodic_time);
            // Tasks without an order row, periodic info or interval are skipped, so a visit whose
            // tasks give intervals 4, 2 and 4 yields the list 2, 4.
            var distinct = (from task in Visit.Tasks
                            let min = task.OrderRow?.PeriodicInfo?.MinWeeksBetween
                            from mwb in new[] { min }
                            where mwb.HasValue
                            orderby mwb
                            select mwb)
                .Distinct();
            var l = distinct.ToList();
            // With no intervals both the label and the time view are collapsed; otherwise only the
            // label text is set.
            if (l.Count == 0)
            {
                periodicLabelTextView.Visibility = ViewStates.Gone;
                periodicTimeTextView.Visibility = ViewStates.Gone;
            }
            else if (l.Count == 1)
            {
                periodicLabelTextView.Text = string.Format("{0} vko", l.First());
            }
            else
            {
                var n = l.Count - 1;
                // The last value is joined with " ja " and the rest with ", ", so the intervals 2,
                // 4 and 8 give "2, 4 ja 8 vko".
                var last2 = string.Join(" ja ", string.Join(", ", l.Take(n)), l.ElementAt(n));
                periodicLabelTextView.Text = last2 + " vko";
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
            // Restores the static ids only when both keys are present, so GetVisit can rebuild the
            // visit after recreation.
            if (savedInstanceState != null && savedInstanceState.ContainsKey("VisitId") && savedInstanceState.ContainsKey("RouteId"))
            {
                VisitId = savedInstanceState.GetLong("VisitId");
                RouteId = savedInstanceState.GetLong("RouteId");
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Both ids are written only when both are known, matching the check in OnCreate.
            if (VisitId != null && RouteId != null)
            {
                outState.PutLong("VisitId", (long)VisitId);
                outState.PutLong("RouteId", (long)RouteId);
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.visit_menu, menu);
            base.OnCreateOptionsMenu(menu, inflater);

            var endItem = menu.FindItem(Resource.Id.visit_end);
            // The end item is shown only when CanEnd holds at the time the menu is created; the
            // call item is always hidden.
            endItem.SetVisible(CanEnd());

            var callItem = menu.FindItem(Resource.Id.visit_call);
            callItem.SetVisible(false);

            SetupSignatureIcon(menu);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        /// <summary>
        /// A visit can be ended only while it is editable and the task group adapter holds at least
        /// one item.
        /// </summary>
        protected bool CanEnd()
        {
            return visit.IsEditable && taskGroupAdapter.ItemCount > 0;
        }

        /// <summary>
        /// Formats a start-end range: an empty string without a start, the end as a short time
        /// alone when both fall on the same date, and both full stamps otherwise.
        /// </summary>
        protected string DurationString(DateTime? start, DateTime? end)
        {
            if (!start.HasValue) return string.Empty;
            // A missing end has a null date, which differs from the start's date, so it takes the
            // second format and the end part stays empty.
            if (start?.Date == end?.Date)
            {
                return string.Format("{0:d.M.yy H.mm} - {1:t}", start, end);
            }
            else
            {
                return string.Format("{0:d.M.yy H.mm} - {1:d.M.yy H.mm}", start, end);
            }
        }


        /// <summary>
        /// The additional-info button ends up enabled but collapsed; the reclamation button's
        /// enabled state follows IsEditable, and its visibility is set to Gone last.
        /// </summary>
        private void SetInfoAndReclamationEnablation()
        {
            ReclamationButton.Enabled = visit.IsEditable;
            ReclamationButton.Visibility = visit.IsEditable ? ViewStates.Visible : ViewStates.Gone;
            AdditionalInfoButton.Enabled = true;
            AdditionalInfoButton.Visibility = ViewStates.Gone;
            ReclamationButton.Visibility = ViewStates.Gone;
        }

        private void ShowReclamation(object sender, EventArgs e)
        {
            var activity = ((MainActivity)Activity);
            activity.ShowFragment(new ReclamationFragment(), true, false, "ReclamationFragment");
        }

        private void ShowAdditionalInfo(object sender, EventArgs e)
        {
            var activity = ((MainActivity)Activity);
            activity.ShowFragment(new AdditionalInfoFragment(), true, false, "AdditionalInfoFragment");
        }

        /// <summary>
        /// Clears the action bar subtitle and, for an editable visit, starts a normal save without
        /// awaiting it, so the pause does not wait for the save and its result is not checked.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            (Activity as AppCompatActivity).SupportActionBar.Subtitle = null;

            if (visit.IsEditable)
            {
                SaveAsync(endVisit: false).ConfigureAwait(false);
            }
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.visit_map:
                    ShowMap();
                    return true;
                case Resource.Id.visit_call:
                    Call();
                    return true;
                case Resource.Id.visit_end:
                    // Ending shows a dialog and awaits it, so the async call is started on the UI
                    // thread.
                    Activity.RunOnUiThread(async () => await EndAsync());
                    return true;
                case Resource.Id.visit_signing:
                case Resource.Id.visit_signed:
                    Context.StartActivity(typeof(SignatureActivity));
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);
        }

        /// <summary>
        /// Unsubscribing here keeps the static signature event from holding on to a fragment whose
        /// view is gone.
        /// </summary>
        public override void OnDestroyView()
        {
            UnsubscribeEvents();
            base.OnDestroyView();
        }

        /// <summary>
        /// Asks for confirmation, saves with ending, and goes back only if the save reports
        /// success; any exception is logged with the visit id and place and shown as an error
        /// dialog.
        /// </summary>
        protected async Task EndAsync()
        {
            var end = await MessageDialog.ShowYesNoAsync(Context, null, Resource.String.visit_ending_title,
                                                   Resource.String.visit_ending_text,
                                                   Resource.String.visit_ending_ok);
            if (!end)
            {
                return;
            }

            try
            {
                var saved = await SaveAsync(endVisit: true);
                if (saved)
                {
                    // The activity may already be gone after the awaits, so a null activity just
                    // skips the back navigation.
                    var act = (Activity)Activity;
                    if (act != null)
                        act.OnBackPressed();
                }
            }
            catch (Exception x)
            {
                var logMessage = string.Format("Error saving event: location: {0} {1}", visit.Id, visit.PlaceName);
                Log(x, logMessage);
                ErrorDialog.Show(Context, Resource.String.error_saving_title, Resource.String.error_try_again);
            }
        }

        /// <summary>
        /// Returns false if there is no task group adapter, if validation fails when ending, or if
        /// saving the visit fails; true otherwise.
        /// </summary>
        protected async Task<bool> SaveAsync(bool endVisit = false)
        {
            var view = View.FindFocus();

            // The focused view loses focus and, unless the visit is being ended, gets it back, so
            // an ordinary save leaves the user where they were.
            if (view != null) view.ClearFocus();
            if (view != null && view.Enabled && !endVisit)
                view.RequestFocus();  // set focus to previously focused edit control

            if (this.taskGroupAdapter == null)
            {
                return false;
            }

            // Validation of the task groups runs only when ending; an ordinary save proceeds
            // without it.
            var proceed = !endVisit;

            if (!proceed)
            {
                proceed = await this.taskGroupAdapter.Validate();
            }

            if (proceed)
            {
                VallaNix.CommonManagers.IDUpdateMngr updateMngr = VallaNix.CommonManagers.IDUpdateMngr.GetIDUpdateMngr();
                bool result = updateMngr.SaveVisit(Visit);
                if (!result)
                {
                    return false;
                }
                if (endVisit)
                {
                    // The visit state is changed only after the save has succeeded.
                    await R2MSApp.ChangeVisitStateAsync(visit.Id, visit.Route.Id, visit);
                }
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Replaces the visit with the matching visit from a fresh memory clone of its route, then
        /// loads that visit into the task group adapter, so each resume shows the latest stored
        /// data.
        /// </summary>
        public override void OnResume()
        {
            var dbManager = DatabaseManager.GetDatabaseManager();
            var rRoute = dbManager.GetRouteAsMemoryClone((long)visit.Route.Id);
            visit = rRoute.Visits.FirstOrDefault(v => v.Id == visit.Id);

            taskGroupAdapter.Load(visit);
            base.OnResume();
        }

        #endregion overrided methods

        #region private methods

        /// <summary>
        /// Collapsed state hides every header title and value; expanded state shows each title and
        /// value pair only when its text is not blank.
        /// </summary>
        protected void SetHeaderVisibility(View view)
        {
            if (collapseHeaders)
            {
                view.FindViewById<TextView>(Resource.Id.visit_headerToggle).Text = expandArrow;
                view.FindViewById<TextView>(Resource.Id.visit_txtTimes).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_txtTimesData).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_txtAddress).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_txtAddressData).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_txtDrivingInstructions).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_txtDrivingInstructionsData).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_txtReference).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_txtReferenceData).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_txtPhone).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_txtPhoneData).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_txtTimes).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_txtTimesData).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_ActualTime).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.visit_ActualTimeData).Visibility = ViewStates.Gone;
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.visit_headerToggle).Text = collapseArrow;
                SetTextAndVisibility(view, Resource.Id.visit_txtAddress, Resource.Id.visit_txtAddressData, addressTxt);
                SetTextAndVisibility(view, Resource.Id.visit_txtDrivingInstructions, Resource.Id.visit_txtDrivingInstructionsData, visit.DrivingInstructions);
                SetTextAndVisibility(view, Resource.Id.visit_txtReference, Resource.Id.visit_txtReferenceData, visit.ContactPerson);
                SetTextAndVisibility(view, Resource.Id.visit_txtPhone, Resource.Id.visit_txtPhoneData, visit.Telephone);
                SetTextAndVisibility(view, Resource.Id.visit_txtTimes, Resource.Id.visit_txtTimesData, plannedTime);
                SetTextAndVisibility(view, Resource.Id.visit_ActualTime, Resource.Id.visit_ActualTimeData, actualTime);
            }
        }

        /// <summary>
        /// The flag keeps the handler from being added twice to the static event, which would add
        /// each signature twice.
        /// </summary>
        protected void SubscribeEvents()
        {
            if (!eventsSubscribed)
            {
                SignatureActivity.OnOKButtonPressed += SignatureActivity_OnOKButtonPressed;
            }
            eventsSubscribed = true;
        }

        protected void UnsubscribeEvents()
        {
            if (eventsSubscribed)
                SignatureActivity.OnOKButtonPressed -= SignatureActivity_OnOKButtonPressed;
            eventsSubscribed = false;
        }

        /// <summary>
        /// Switches the menu between the signing and signed items by whether the visit has an
        /// acknowledgement, and keeps the menu so the signature handler can refresh it; a null menu
        /// does nothing.
        /// </summary>
        protected void SetupSignatureIcon(IMenu menu)
        {
            if (menu != null)
            {
                // The signature items are shown only when the visit has unloading tasks.
                var signingItem = menu.FindItem(Resource.Id.visit_signing);
                var signedItem = menu.FindItem(Resource.Id.visit_signed);

                if (!HasUnloadings)
                {
                    signingItem.SetVisible(false);
                    signedItem.SetVisible(false);
                    return;
                }

                bool hasSignature = ContainsSignature();

                if (signingItem != null)
                {
                    signingItem.SetVisible(!hasSignature);
                }
                if (signedItem != null)
                {
                    signedItem.SetVisible(hasSignature);
                }
                // The menu is kept only when the visit has unloadings; until then the signature
                // handler passes null and the icons are not refreshed.
                mMenu = menu;
            }
        }

        private bool HasUnloadings
        {
            get { return visit.Tasks.Any(e => e.TaskType == TaskType.Unloading); }
        }
        #endregion private members
        #region public methods

        public RealmVisit Visit
        {
            get
            {
                return visit;
            }
            set
            {
                this.visit = value;
            }
        }
        /// <summary>
        /// A signature counts as present when the visit has at least one customer acknowledgement.
        /// </summary>
        private bool ContainsSignature()
        {
            if (visit.CustomerAcknowledgements != null && visit.CustomerAcknowledgements.Count > 0)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Adds an acknowledgement with the signer's name, the current time and the signature image
        /// as an attachment with a new Guid, stores the visit merged with any existing record,
        /// refreshes the route cache and updates the menu icons.
        /// </summary>
        protected void SignatureActivity_OnOKButtonPressed(string nameClarification, string contentType, string autographDataAsBase64String)
        {
            visit.CustomerAcknowledgements.Add(
                new RealmCustomerAcknowledgement
                {
                    SignTime = Utils.GetDateNow(),
                    SignerName = nameClarification,
                    Signature = new RealmAttachment
                    {
                        MimeType = contentType,
                        Content = autographDataAsBase64String,
                        Guid = Guid.NewGuid().ToString()
                    }
                }
            );

            R2MSApp.Db.StoreVisitAndMergeWithExisting(visit);
            R2MSApp.UpdateRoutesCacheFromDatase(new long?[] { visit.Route.Id });
            SetupSignatureIcon(mMenu);
        }

        #endregion public methods

        /// <summary>
        /// Shows or collapses a title and its value together by whether the text is blank; a blank
        /// text leaves the old value text in place but hidden.
        /// </summary>
        protected void SetTextAndVisibility(View view, int titleId, int textId, string text)
        {
            TextView title = view.FindViewById<TextView>(titleId);
            TextView t = view.FindViewById<TextView>(textId);
            if (string.IsNullOrWhiteSpace(text))
            {
                title.Visibility = ViewStates.Gone;
                t.Visibility = ViewStates.Gone;
            }
            else
            {
                title.Visibility = ViewStates.Visible;
                t.Visibility = ViewStates.Visible;
                t.Text = text;
            }
        }

        protected void ShowMap()
        {
            // Missing coordinates become 0, so a visit without them gives a URI starting
            // "geo:0,0?q=" followed by the encoded place and address.
            string position = string.Format("{0},{1}", visit.Latitude ?? 0, visit.Longitude ?? 0);
            string label = Android.Net.Uri.Encode(
                string.Format("{0} {1} {2} {3}", visit.PlaceName, visit.Address, visit.PostalCode, visit.Town));
            var uri = Android.Net.Uri.Parse(string.Format("geo:{0}?q={1}", position, label));
            var intent = new Intent(Intent.ActionView);
            intent.SetData(uri);
            // The map is started only when some installed activity can handle the intent.
            if (intent.ResolveActivity(Activity.PackageManager) != null)
            {
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Does nothing; the call menu item is hidden in OnCreateOptionsMenu.
        /// </summary>
        protected void Call()
        {
        }
    }
}
