/*
 * Returned from OnBind so bound clients can reach the service instance.
 */
using Android.OS;

namespace VallaNix
{
	class LocationServiceBinder : Binder
	{
		public LocationService Service { get; private set; }
		internal LocationServiceBinder(LocationService service)
		{
			Service = service;
		}
	}
}
