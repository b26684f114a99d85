using System;
using Android.Views;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Support.V4.App;
using Android.Support.V7.Widget;

namespace VallaNix
{
    internal class LoadingRequestsFragment : V4AppFragmentBase
    {
        // Adapter for displaying loading requests in a list
        private LoadingRequestsAdapter adapter;

        // Called by Android to create the view
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Create the resource view
            var view = inflater.Inflate(Resource.Layout.wte_recycler_view, container, false);

            // Return the view
            return view;
        }

        // Called when the fragment activity is created
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // Process default actions
            base.OnActivityCreated(savedInstanceState);

            // Get the main activity
            MainActivity tMainActivity = Activity as MainActivity;
            tMainActivity.SetDrawerEnabled(true);

            // Set the activity title
            tMainActivity.SetTitle(Resource.String.title_loading_requests);

            adapter = new LoadingRequestsAdapter();
            LinearLayoutManager layoutManager = new LinearLayoutManager(this.Activity);
            // Reverse layout together with stack-from-end puts the first request at the bottom and
            // keeps the list anchored there.
            layoutManager.ReverseLayout = true;
            layoutManager.StackFromEnd = true;
            RecyclerView recyclerView = this.View.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.SetLayoutManager(layoutManager);
            recyclerView.SetAdapter(adapter);
            // The first load happens here, so requests are shown even before any update event
            // arrives.
            adapter.Reload();
        }

        /// <summary>
        /// Called when the fragment is visible to user
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            // The handler is attached only while the fragment is started and detached in OnStop,
            // so the singleton manager keeps no reference to a stopped fragment.
            LoadingRequestManager.Instance.RequestsUpdated += Instance_RequestsUpdated;
            // Pick up any changes raised while the fragment was stopped.
            adapter?.Reload();
        }

        /// <summary>
        /// Called when the fragment is no longer visible to user
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            LoadingRequestManager.Instance.RequestsUpdated -= Instance_RequestsUpdated;
        }

        /// <summary>
        /// Handle loading request update event from manager in UI thread
        /// </summary>
        private void Instance_RequestsUpdated(object sender, EventArgs e)
        {
            // The manager may raise the event off the UI thread, and adapter changes must run on
            // it. The null Activity check covers a fragment that is no longer attached.
            if (adapter != null) { Activity?.RunOnUiThread(adapter.Reload); }
        }
    }
}
