/*
 * A static hub that raises app-wide events about routes, visits, route lists and loading requests.
 * Each route or visit overload first calls R2MSApp.UpdateRouteCacheFromDatabase for the event's
 * route and then invokes subscribers, so handlers run only after that call. A loading-request
 * update first goes through the route-updated overload, which refreshes the cache and notifies
 * route subscribers before loading-request subscribers. The route-list overload only raises its
 * event.
 */
using VallaNix;
using Realms;
using System;

namespace VallaNix
{
	public static class EventDispatcher
	{
		public static event EventHandler<RouteStateChangedEventInfo> OnRouteStateChanged;
		public static void FireEvent(object sender, RouteStateChangedEventInfo arg)
		{
			// RouteId must be set: casting a null long? throws InvalidOperationException, so no
			// subscriber runs.
			R2MSApp.UpdateRouteCacheFromDatabase((long)arg.RouteId, null);
			OnRouteStateChanged?.Invoke(sender, arg);
		}

		public static event EventHandler<RouteUpdatedEventInfo> OnRouteUpdated;
		public static void FireEvent(object sender, RouteUpdatedEventInfo arg)
		{
			// Unlike the other overloads, this one passes OldRouteId, which may be null, as the
			// second argument.
			R2MSApp.UpdateRouteCacheFromDatabase((long)arg.RouteId, arg.OldRouteId);
			OnRouteUpdated?.Invoke(sender, arg);
		}

		public static event EventHandler<VisitStateChangedEventInfo> OnVisitStateChanged;
		public static void FireEvent(object sender, VisitStateChangedEventInfo arg)
		{
			R2MSApp.UpdateRouteCacheFromDatabase((long)arg.RouteId, null);
			OnVisitStateChanged?.Invoke(sender, arg);
		}

		public static event EventHandler<RouteListUpdatedFromDatabaseEventInfo> OnRouteListUpdatedFromDatabase;
		public static void FireEvent(object sender, RouteListUpdatedFromDatabaseEventInfo arg)
		{
			// There is no cache refresh here, only the notification.
			OnRouteListUpdatedFromDatabase?.Invoke(sender, arg);
		}

		public static event EventHandler<LoadingRequestUpdatedEventInfo> OnLoadingRequestUpdated;
		public static void FireEvent(object sender, LoadingRequestUpdatedEventInfo arg)
		{
			// also route event has to be fired, so the route list items will get updated
			FireEvent(sender, new RouteUpdatedEventInfo { RouteId = arg.RouteId });
			// The nested call has already refreshed the cache and run the OnRouteUpdated handlers.
			// A null RouteId throws in that call, so this line is never reached.
			OnLoadingRequestUpdated?.Invoke(sender, arg);
		}
	}

	/// <summary>
	/// Shared base for all event payloads, with an optional free-text description.
	/// </summary>
	public abstract class EventInfo : EventArgs
	{
		public string EventDescription;
	}

	public class DebugEventInfo : EventInfo
	{
		/// <summary>
		/// Stays 0 unless the sender sets it.
		/// </summary>
		public int VerbosityLevel = 0;
	}

	public class OrderRowCreatedEventInfo : EventInfo
	{
		public long? routeId = null;
		public long? orderRowId = null;
	}

	public class RouteStateChangedEventInfo : EventInfo
	{
		/// <summary>
		/// None is 0, so an unset NewState reads as None.
		/// </summary>
		public enum RouteState
		{
			None = 0,
			RouteStarted,
			RouteFinished
		}

		public long? RouteId { get; set; }
		public RouteState NewState { get; set; }
	}

	public class RouteUpdatedEventInfo : EventInfo
	{
		public long? OldRouteId { get; set; }
		public long? RouteId { get; set; }
	}

	public class VisitStateChangedEventInfo : EventInfo
	{
		public long? RouteId { get; set; }
		public long? VisitId { get; set; }
		public VisitState NewState { get; set; }
	}

	public class RouteListUpdatedFromDatabaseEventInfo : EventInfo
	{
		
	}

	public class LoadingRequestUpdatedEventInfo : EventInfo
	{
		public long? RouteId { get; set; }
		public DriverLoadingRequestDto LoadingRequest { get; set; }

		/// <summary>
		/// Unlike the other payloads, this one is built through its constructor rather than an
		/// object initializer.
		/// </summary>
		public LoadingRequestUpdatedEventInfo(long? routeId, DriverLoadingRequestDto loadingRequest)
		{
			RouteId = routeId;
			LoadingRequest = loadingRequest;
		}
	}
}
