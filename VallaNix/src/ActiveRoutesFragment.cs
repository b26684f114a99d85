using VallaNix.UI.Fragments;

namespace VallaNix
{
	/// <summary>
	/// Fragment for the active routes: started and not yet finished.
	/// </summary>
	class ActiveRoutesFragment :
		RouteListFragment,
		IActiveRoutesFragment
	{
		public ActiveRoutesFragment() : base(Resource.String.active_routes, R2MSApp.RouteListType.UnfinishedRoutes) { }
	}
}
