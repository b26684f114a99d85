/*
 * Shows a list of routes in a RecyclerView whose adapter is resolved from the Autofac container,
 * and turns adapter events into fragment navigation, dialogs or starting work on a route. The
 * selected route is held in the selectedRoute field while no adapter exists and in the adapter
 * afterwards; OnPause copies it back and OnActivityCreated reapplies it. Pull-to-refresh polls
 * routes on a background task and marshals every view change back to the UI thread. The options
 * menu switches the shared route sort order and reloads the adapter.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Autofac;
using VallaNix;
using VallaNix.CommonManagers;

namespace VallaNix
{
	class RouteListFragment : V4AppFragmentBase
	{
		/// <summary>
		/// Reports the list's vertical scroll offset in pixels to the handler, but only when the
		/// scroll state changes, not on every scrolled pixel.
		/// </summary>
		public class ScrollListener : RecyclerView.OnScrollListener
		{
			private LinearLayoutManager _layoutManager;

			public Action<int> OnScrollEvent;

			public ScrollListener(LinearLayoutManager layoutManager, Action<int> ScrollEventHandler)
			{
				_layoutManager = layoutManager;
				this.OnScrollEvent = ScrollEventHandler;
			}

			public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
			{
				base.OnScrollStateChanged(recyclerView, newState);
				var row = recyclerView.ComputeVerticalScrollOffset();

				OnScrollEvent?.Invoke(row);
			}
		}


		/// <summary>
		/// Reads and writes the selectedRoute field until the adapter is created in
		/// OnActivityCreated, so a selection set before then is applied once the adapter is
		/// attached.
		/// </summary>
		public RealmRoute Selected
		{
			get
			{
				if (adapter == null)
				{
					return this.selectedRoute;
				}
				else
				{
					return adapter.Selected;
				}
			}
			set
			{
				if (adapter == null)
				{
					this.selectedRoute = value;
				}
				else
				{
					adapter.Selected = value;
				}
			}
		}
		/// <summary>
		/// Does nothing while there is no adapter, and any exception from the adapter is discarded.
		/// </summary>
		public void SetRouteSelected(long? routeId)
		{
			try
			{
				if (adapter != null)
				{
					adapter.SetSelectedRouteByRouteID(routeId);
				}
			}
			catch (Exception ex) { }

		}
		protected R2MSApp.RouteListType routeListType;
		protected int title;
		protected IRouteListAdapter adapter;
		/// <summary>
		/// Holds the selection across the time the adapter is absent or the view is rebuilt; it is
		/// written in OnPause and reapplied at the end of OnActivityCreated.
		/// </summary>
		RealmRoute selectedRoute = null;
		protected SwipeRefreshLayout swipeToRefreshAllRoutes;
		private ProgressBar receivingRoutesProgress;
		private RelativeLayout noRoutesLabel;
		private IMenu _menu;

		public RouteListFragment(int titleId, R2MSApp.RouteListType routeListType)
		{
			this.routeListType = routeListType;
			this.title = titleId;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			// Must be set for OnCreateOptionsMenu and OnOptionsItemSelected to be called for this
			// fragment.
			this.HasOptionsMenu = true;

			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			View root = inflater.Inflate(Resource.Layout.route_list_fragment, container, false);

			return root;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			// The hard cast-free 'as' yields null if the host is not MainActivity, and the next
			// line would then throw.
			MainActivity activity = this.Activity as MainActivity;

			activity.SetDrawerEnabled(true);
			activity.SetTitle(title);

			adapter = Configuration.Container.Scope.Resolve<IRouteListAdapter>(new
				Autofac.NamedParameter("context", this.Activity),
				new Autofac.NamedParameter("routeListType", routeListType));

			adapter.OnAddLocation += new EventHandler<RouteActionEventArgs>(Adapter_OnAddLocation);
			adapter.ShowRoute += new EventHandler<ShowRouteEventArgs>(Adapter_OnShowRoute);
			adapter.ShowVisit += new EventHandler<ShowVisitEventArgs>(Adapter_ShowVisit);
			adapter.ShowVisitInfo += new EventHandler<ShowVisitEventArgs>(Adapter_ShowVisitInfo);

			this.receivingRoutesProgress = this.View.FindViewById<ProgressBar>(Resource.Id.receiving_routes_progress);
			this.noRoutesLabel = this.View.FindViewById<RelativeLayout>(Resource.Id.no_routes_label);

			noRoutesLabel.Visibility = ViewStates.Gone;


			this.swipeToRefreshAllRoutes = this.InitSwipeToRefresh(this.View);

			if (swipeToRefreshAllRoutes != null)
			{
				this.swipeToRefreshAllRoutes.Refresh += SwipeToRefreshAllRoutes_Refresh;
				// Pull-to-refresh starts enabled, as the list starts at offset 0; the scroll listener
				// then enables or disables it on each scroll-state change, so a list too short to
				// scroll can still be refreshed.
				swipeToRefreshAllRoutes.Enabled = true;
			}
			// Loads before any saved selection is applied, so the selection can be matched against
			// loaded routes.
			adapter.Load();
			if (savedInstanceState != null)
			{
				if (savedInstanceState.ContainsKey("SelectedRouteID"))
				{
					// The id was stored as an int by OnSaveInstanceState and widens back to the
					// long? the adapter expects.
					var id = savedInstanceState.GetInt("SelectedRouteID");
					adapter.SetSelectedRouteByRouteID(id);
				}
			}

			//scroll listener for disable refresh when list is scrolling
			var layoutManager = new LinearLayoutManager(this.Activity);
			// Together with StackFromEnd, items are laid out from the bottom of the view in
			// reverse adapter order.
			layoutManager.ReverseLayout = true;
			layoutManager.StackFromEnd = true;

			var recyclerView = this.View.FindViewById<RecyclerView>(Resource.Id.route_list);
			recyclerView.AddOnScrollListener(new ScrollListener(layoutManager, i =>
			{
				// Offset 0 means the list is at its starting edge, where a pull gesture should
				// refresh rather than scroll.
				if (i == 0)
				{
					swipeToRefreshAllRoutes.Enabled = true;
				}
				else
				{
					swipeToRefreshAllRoutes.Enabled = false;
				}
			}));

			recyclerView.SetLayoutManager(layoutManager);

			recyclerView.SetAdapter(adapter as RecyclerView.Adapter);

			// Applied last, so a selection remembered in the field wins over the one read from the
			// bundle above.
			if (selectedRoute != null)
			{
				adapter.Selected = selectedRoute;
			}
		}

		public override void OnPause()
		{
			this.StopSwipeToRefresh();

			base.OnPause();

			// Runs on every pause, so a fragment brought back from the back stack regains its
			// selection through the field.
			this.selectedRoute = this.adapter?.Selected;
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			if(adapter?.Selected!=null)
			{
				// Only the id is stored, narrowed to int; for example a route with Id 42 is saved
				// as 42 and restored by id lookup.
				outState.PutInt("SelectedRouteID", (int)adapter.Selected.Id.Value);
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			if (this.adapter != null)
			{
				(this.adapter as Android.Support.V7.Widget.RecyclerView.Adapter)?.Dispose();
			}
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.list_fragment_tab, menu);
			var item = menu.FindItem(Resource.Id.ab4_main_fragment_menu_lf_40);
			item.SetVisible(true);
			_menu = menu;
			// Needs _menu set on the line above, since SetSortChecks reads it.
			SetSortChecks();
			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.ab4_main_fragment_menu_lf_40:
					NewRoute();
					return true;
				case Resource.Id.ab4_main_fragment_menu_sort_recent:
					// Changes the sort order held by the shared manager, then updates the
					// checkmarks and reloads so the list reflects the new order.
					RouteSortManager.GetManager().UpdateSorting(ERouteSortOrder.NewFirstThenByOrder);
					SetSortChecks();
					this.adapter.Load();
					return true;
				case Resource.Id.ab4_main_fragment_menu_sort_numer:
					RouteSortManager.GetManager().UpdateSorting(ERouteSortOrder.OldFirstThenByOrder);
					SetSortChecks();
					this.adapter.Load();
					return true;

				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		private void SetSortChecks()
		{
			// A null order leaves both sort items unchecked; any order other than the two listed
			// also checks neither.
			ERouteSortOrder? sortOrder = VallaNix.CommonManagers.RouteSortManager.GetManager().RouteSortOrder;
			if (sortOrder != null)
			{
				switch (sortOrder)
				{
					case ERouteSortOrder.NewFirstThenByOrder:
						_menu.FindItem(Resource.Id.ab4_main_fragment_menu_sort_recent).SetChecked(true);
						break;
					case ERouteSortOrder.OldFirstThenByOrder:
						_menu.FindItem(Resource.Id.ab4_main_fragment_menu_sort_numer).SetChecked(true);
						break;
				}
			}
		}

		void NewRoute()
		{
			OpenOrderCreateOrderFragment.Show();
		}

		SwipeRefreshLayout InitSwipeToRefresh(View v)
		{
			// Returns null when the layout has no swipe view; callers check for this before
			// subscribing.
			SwipeRefreshLayout swipeToRefresh = v.FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_to_refresh);
			if (swipeToRefresh != null)
			{
				// The spinner cycles through these four colours while refreshing.
				swipeToRefresh.SetColorSchemeColors(
					new Android.Graphics.Color(Context.GetColor(Resource.Color.FitKitDarkBlueText)),
					Android.Graphics.Color.Blue,
					new Android.Graphics.Color(Context.GetColor(Resource.Color.window_background)),
					Android.Graphics.Color.LightBlue);
			}
			return swipeToRefresh;
		}

		void StopSwipeToRefresh()
		{
			if (this.swipeToRefreshAllRoutes != null)
			{
				this.swipeToRefreshAllRoutes.Refreshing = false;
				// Also clears the drawing cache and animation so the spinner does not linger after
				// a pause.
				this.swipeToRefreshAllRoutes.DestroyDrawingCache();
				this.swipeToRefreshAllRoutes.ClearAnimation();
			}
		}

		public void ShowNoRoutesLabel(bool show)
		{
			if (noRoutesLabel != null)
			{
				if (show)
				{
					this.noRoutesLabel.Visibility = ViewStates.Visible;
				}
				else
				{
					this.noRoutesLabel.Visibility = ViewStates.Gone;
				}
			}
		}

		void Adapter_OnAddLocation(object sender, RouteActionEventArgs e)
		{
			MainActivity activity = this.Activity as MainActivity;
		}
		void Adapter_OnShowRoute(object sender, ShowRouteEventArgs e)
		{
			try
			{
				// Only open-order routes are acted on; any other route leaves the screen
				// unchanged.
				if (e.Route.IsOpenOrder)
				{
					if (e.StartWork)
					{
						// Starts work only when asked and not already running for this route, so a
						// repeated tap does not start it twice.
						if (!R2MSApp.Instance.IsWorkingForRoute(e.Route.Id.Value))
						{
							R2MSApp.Instance.StartWorkForRoute(e.Route.Id.Value);
						}
					}
					((MainActivity)this.Activity).ShowFragment(new OpenOrderTaskPairGroupsFragment(e.Route), true, false, "OpenOrderTaskPairGroupsFragment");

				}
			}
			catch (Exception ex)
			{
				// A failure in starting work or opening the task fragment is shown to the user and
				// logged, and the navigation is abandoned.
				ErrorDialog.Show(ex.Message, Resource.String.open_order_start_work_route_error);
				Utils.AutoLog(ex);
			}
		}

		void Adapter_ShowVisit(object sender, ShowVisitEventArgs e)
		{
			MainActivity activity = this.Activity as MainActivity;
			// The visit fragment is resolved from the container with the visit passed as the named
			// parameter "visit".
			Android.Support.V4.App.Fragment fragment = Configuration.Container.Scope.Resolve<IVisitFragment>(new
				Autofac.NamedParameter("visit", e.Visit)) as Android.Support.V4.App.Fragment;
			activity.ShowFragment(fragment, true);
		}

		void Adapter_ShowVisitInfo(object sender, ShowVisitEventArgs e)
		{
			DetailsDialog.Show(this.Activity, e.Visit);
		}

		void SwipeToRefreshAllRoutes_Refresh(object sender, EventArgs e)
		{
			// Set on the UI thread before the background task starts, and cleared again only in
			// the posted callback below.
			this.adapter.Refreshing = true;
			Task.Run(async () =>
			{
				try
				{
					// Activity is null once the fragment is detached, in which case the progress
					// update is skipped.
					Activity?.RunOnUiThread(() => SetProgressBarVisibility(true));
					await R2MSApp.RoutesManager.PollRoutes(false);
				}
				catch (Exception ex)
				{
					Utils.AutoLog(ex);
				}
				finally
				{
					if (this.swipeToRefreshAllRoutes != null)
					{
						// Posting to the view runs the reset on the UI thread, as the finally
						// block runs on a thread-pool thread.
						this.swipeToRefreshAllRoutes.Post(() =>
						{
							this.StopSwipeToRefresh();

							this.adapter.Refreshing = false;
						});
					}
					Activity?.RunOnUiThread(() => SetProgressBarVisibility(false));
				}
			});
		}
		public void SetProgressBarVisibility(bool visible)
		{
			// Returns early when the progress view has not been found yet, such as before
			// OnActivityCreated.
			if (receivingRoutesProgress == null)
			{
				return;
			}
			if (visible)
			{
				receivingRoutesProgress.Visibility = ViewStates.Gone;
			}
			else
			{
				receivingRoutesProgress.Visibility = ViewStates.Gone;
			}
		}
	}
}
