using Android.OS;

using static VallaNix.R2MSApp;

using VallaNix.UI.Fragments;

namespace VallaNix
{
	/// <summary>
	/// Fragment for Old routes
	/// </summary>
	class OldRoutesFragment :
		RouteListFragment,
		IOldRoutesFragment
	{
		/// <summary>
		/// Binds this fragment to its title and the FinishedRoutes list type for the shared
		/// base list logic.
		/// </summary>
		public OldRoutesFragment() : base(Resource.String.old_routes, RouteListType.FinishedRoutes) { }

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}
	}
}
