using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Runtime;
using Autofac;
using VallaNix;
using VallaNix.Configuration;
using VallaNix.NLog;
using Realms;
using System.Linq;

namespace VallaNix
{
	/// <summary>
	/// Lazily created single instance that listens for changes on all stored routes, updates the
	/// route cache from them and notifies one subscriber.
	/// </summary>
	public class RoutesChangedHandler
	{
		public static RealmConfiguration Config { get; set; }

		static RoutesChangedHandler Instance;
		public IDisposable mSubscription { get; private set; }
		bool waitingToNotify = false;
		List<ISubscriber> Subscribers = new List<ISubscriber>();


		private RoutesChangedHandler()
		{
			Config = DatabaseManager.GetDatabaseManager().RealmConfiguration;
			SetupRouteNotifs();
		}

		public static RoutesChangedHandler GetNotificationHandler()
		{
			Instance = Instance != null ? Instance : new RoutesChangedHandler();
			return Instance;
		}


		public void Subscribe(ISubscriber subs)
		{
			// Only one subscriber is kept at a time; subscribing replaces any earlier one.
			Subscribers.Clear();
			Subscribers.Add(subs);
		}

		public void UnSubscribe(ISubscriber subs)
		{
			Subscribers.Remove(subs);
		}





		private void SetupRouteNotifs()
		{
			var realmInst = Realm.GetInstance(Config);
			// The route ids in collection order as of the last notification: deleted and modified
			// indices are positions before the commit, inserted ones positions after it.
			var routeIds = realmInst.All<RealmRoute>().Select(r => r.Id).ToList();

			// The subscription must stay referenced, or Realm stops delivering change
			// notifications for this collection.
			mSubscription = realmInst.All<RealmRoute>().SubscribeForNotifications((sender, changes, errors) =>
			{
				try
				{
					if (changes != null)
					{
						var modcount = changes.ModifiedIndices.Count();
						var delCount = changes.DeletedIndices.Count();
						var insCount = changes.InsertedIndices.Count();

						var routes = realmInst.All<RealmRoute>();

						// Changed indices are mapped to route ids here, because the cache update
						// runs later on a worker thread.
						List<long?> modifiedIds = changes.ModifiedIndices.Select(i => routeIds[i]).ToList();
						List<long?> delIds = changes.DeletedIndices.Select(i => routeIds[i]).ToList();
						List<long?> insIds = changes.InsertedIndices.Select(i => routes.ElementAt(i).Id).ToList();
						foreach (var i in changes.DeletedIndices.OrderByDescending(i => i))
							routeIds.RemoveAt(i);
						foreach (var i in changes.InsertedIndices)
							routeIds.Insert(i, routes.ElementAt(i).Id);

						// A notification with no inserted, deleted or modified indices leaves the
						// cache as it is and notifies nobody.
						if (modcount == 0 && delCount == 0 && insCount == 0)
						{
							return;
						}

						Task.Run(() => HandleChangedRoutes(modifiedIds,delIds,insIds));
					}
				}
				catch (Exception ex)
				{
				}
			});
		}

		private async void HandleChangedRoutes(IEnumerable<long?> modifiedIds, IEnumerable<long?> delIds, IEnumerable<long?> insIds)
		{
			
			// Deletions are applied before inserts and updates, so the cache holds no stale ids
			// while it is being refilled. Each notification runs on its own worker thread, so the
			// updates are made one at a time; two updates of one route at once would both add it.
			lock (Subscribers)
			{
				R2MSApp.DeleteFromRoutesCache(delIds);
				R2MSApp.InsertRoutesCacheFromDatase(insIds);
				R2MSApp.UpdateRoutesCacheFromDatase(modifiedIds);
			}

			Notify();
		}

		private async void HandleChangedRoutes()
		{	
			R2MSApp.UpdateRoutesCacheFromDatase();

			Notify();
		}

		/// <summary>
		/// Debounces bursts of changes: calls within the one-second wait are dropped, and
		/// subscribers are told once after it ends.
		/// </summary>
		private async void Notify()
		{
			if (waitingToNotify)
			{
				return;
			}
			waitingToNotify = true;
			await Task.Delay(1000);
			waitingToNotify = false;

			foreach (var subscriber in Subscribers)
			{
				subscriber.RoutesChanged();
			}
		}


		~RoutesChangedHandler()
		{
			mSubscription.Dispose();
		}
	}
}
