using Android.OS;

using VallaNix.UI.Fragments;

using static VallaNix.R2MSApp;

namespace VallaNix
{
	/// <summary>
	/// Fragment for new routes into view.
	/// </summary>
	class NewRoutesFragment : 
		RouteListFragment,
		INewRoutesFragment
	{
		/// <summary>
		/// Binds this fragment to its title and the NewRoutes list type; the base class uses
		/// both to build the list.
		/// </summary>
		public NewRoutesFragment() : base(Resource.String.new_routes, RouteListType.NewRoutes) { }

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			// The base call must run first, so the label and swipe control it sets up exist before
			// they are changed here.
			base.OnActivityCreated(savedInstanceState);

			// if there are no orders, show the "No Routes loaded" message
			if (R2MSApp.NewRouteCount == 0)
			{
				ShowNoRoutesLabel(true);

				// since there are no routes, keep the swipe enabled
				if (this.swipeToRefreshAllRoutes != null)
					this.swipeToRefreshAllRoutes.Enabled = true;
			}
		}
	}
}
