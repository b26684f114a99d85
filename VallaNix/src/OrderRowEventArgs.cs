/*
 * Two event-argument types with the same shape: one for a created order row, one for a modified
 * row. Each carries a RealmTaskPair and an optional route ID, and both are set only through the
 * constructors.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Support.V4.Widget;
using Android.Widget;

using Autofac;



using VallaNix.UI.Fragments;
using Android.Content;

using Realms;

namespace VallaNix
{
	public class OrderRowCreatedEventArgs : EventArgs
	{
		public RealmTaskPair TaskPair { get; private set; }
		/// <summary>
		/// Stays null when the one-argument constructor is used.
		/// </summary>
		public long? RouteID { get; private set; }

		public OrderRowCreatedEventArgs(RealmTaskPair pair)
		{
			this.TaskPair = pair;
		}

		public OrderRowCreatedEventArgs(RealmTaskPair pair, long? routeID)
		{
			this.TaskPair = pair;
			this.RouteID = routeID;
		}
	}

	public class OrderRowModifiedEventArgs : EventArgs
	{
		public RealmTaskPair TaskPair { get; private set; }
		/// <summary>
		/// Null unless the two-argument constructor supplied it.
		/// </summary>
		public long? RouteID { get; private set; }

		public OrderRowModifiedEventArgs(RealmTaskPair pair)
		{
			this.TaskPair = pair;
		}

		public OrderRowModifiedEventArgs(RealmTaskPair pair, long? routeID)
		{
			this.TaskPair = pair;
			this.RouteID = routeID;
		}
	}
}
