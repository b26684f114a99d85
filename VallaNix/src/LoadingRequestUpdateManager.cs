/*
 * Refreshes one locally stored loading request from the backend and reacts to the result. The
 * static UpdateAsync builds a short-lived instance that holds the route and the stored request,
 * fetches the current request by route id and Guid, maps the returned data onto a new local record
 * and writes it over the stored one. On success, LoadingRequestUpdated posts a notification when
 * the state is finished and then fires an update event. A route-access-sequence problem instead
 * stores a copy of the original marked cancelled. Every other exception is logged and swallowed,
 * so the awaited task completes without throwing.
 */
namespace VallaNix
{
    using System;
    using System.Linq;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Support.V4.App;
    using Android.Support.V4.Content;
    using NLog;
    using VallaNix.Configuration;
    using Application = Android.App.Application;
    using static Utils;

    class LoadingRequestUpdateManager
    {
        /// <summary>
        /// Fixed id shared by NotifyRequestFinished and CancelNotification; posting again with the
        /// same id replaces the earlier notification, so at most one finished-request notification
        /// from this class is shown at a time.
        /// </summary>
        private const int notificationId = 2;

        private RealmRoute route;
        private RealmLoadingRequest originalRequest;

        /// <summary>
        /// Each call creates its own instance, so the route and request fields are never shared
        /// between concurrent updates.
        /// </summary>
        public static System.Threading.Tasks.Task UpdateAsync(RealmRoute route, RealmLoadingRequest request)
        {
            var manager = new LoadingRequestUpdateManager(route, request);
            return manager.UpdateAsync();
        }

        private LoadingRequestUpdateManager(RealmRoute route, RealmLoadingRequest request)
        {
            this.route = route;
            originalRequest = request;
        }

        private async System.Threading.Tasks.Task UpdateAsync()
        {
            try
            {
                Utils.Log(Level.TRACE, $"Updating loading request  Route: {route.Id}, Guid: {originalRequest.Guid}");

                // The route id is cast to long for the backend call, and the stored request's Guid
                // selects which request to fetch.
                var response = await Backend.GetLoadingRequestAsync((long)route.Id, originalRequest.Guid);

                if (response.HttpError == System.Net.HttpStatusCode.OK)
                {
                    // The DTO is mapped to a new local object rather than edited in place;
                    // UpdateLoadingRequest receives both the old and new objects and is asked to
                    // update children as well.
                    var newRequest = R2MSApp.AutoObjectMapper.Map<RealmLoadingRequest>(response.LoadingRequest);
                    R2MSApp.Db.UpdateLoadingRequest(originalRequest, newRequest, updateChildren: true);
                    // The notification and the event use the DTO from the response, not the mapped
                    // local object.
                    LoadingRequestUpdated(response.LoadingRequest);
                }
                else
                {
                    Utils.Log(Level.ERROR, $"Failed to Get loading request {response.LoadingRequest.Guid}, for route: {route.Id}, with error: {response.HttpError}");
                }
            }
            catch (BackendDictionaryException ex)
            {
                // Only this one problem type gets special handling; any other backend problem is
                // only logged.
                if (ex.ProblemType == "tag:zaldazo.fi,2019:r2ms/problem/route-access-sequence")
                {
                    Utils.Log(Level.WARN, $"Got route-access-sequence error when updating loading request {originalRequest.Guid}, for route: {route.Id}. Set loading request as cancelled");
                    
                    // The copy is mapped from the original local record itself, so the stored
                    // fields are kept and only State changes, stored as the enum's name string. No
                    // event or notification is raised on this path.
                    var newRequest = R2MSApp.AutoObjectMapper.Map<RealmLoadingRequest>(originalRequest);
                    newRequest.State = LoadingRequestState.CANCELED.ToString();
                    R2MSApp.Db.UpdateLoadingRequest(originalRequest, newRequest, updateChildren: true);
                }
                else
                {
                    ex.AutoLog();
                }
            }

            catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        /// <summary>
        /// The state is compared as a string against the enum name, so a State of "FINISHED" posts
        /// the notification first; the event fires afterwards for every state.
        /// </summary>
        public void LoadingRequestUpdated(DriverLoadingRequestDto loadingRequest)
        {
            Utils.Log(Level.TRACE, $"Loading request updated Route: {route.Id}, Guid: {loadingRequest.Guid}, State: {loadingRequest.State}");

            if (loadingRequest.State == LoadingRequestState.FINISHED.ToString())
            {
                NotifyRequestFinished(loadingRequest);
            }

            EventDispatcher.FireEvent(this, new LoadingRequestUpdatedEventInfo(route.Id, loadingRequest));
        }

        private void NotifyRequestFinished(DriverLoadingRequestDto loadingRequest)
        {
            // Each lookup tolerates missing data: a null loader, cargo, unit or amount leaves that
            // part of the text empty instead of throwing. The cargo name falls back to the route's
            // own cargo list when DataSource has no match.
            var loaderName = DataSource.GetLoader(loadingRequest.Loader?.Ident)?.Title;
            var cargoName = (DataSource.GetCargo(loadingRequest.CargoId)
                ?? route.Cargos.FirstOrDefault(c => c.Id == loadingRequest.CargoId))?.Name;
            var unitName = DataSource.GetUnit(loadingRequest.LoadedAmount1?.UnitId)?.Name;

            Notification.Builder builder;

            // API level 26 and up needs a channel id, here "default"; older versions set sound and
            // vibration on the builder instead.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                builder = new Notification.Builder(Application.Context, "default");
            }
            else
            {
                builder = new Notification.Builder(Application.Context)
                    .SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate);
            }

            builder.SetContentTitle("Lastauspyyntö suoritettu")
                .SetContentText($"{cargoName} {loadingRequest.LoadedAmount1?.Amount} {unitName}   Kuormaaja: {loaderName}")
                .SetSmallIcon(ContainerConfig.NotificationResourceIdWhite)
                .SetColor(ContextCompat.GetColor(Application.Context, Resource.Color.RoyBlue))
                .SetAutoCancel(true);

            // Tapping the notification opens MainActivity with extras naming the fragment, route
            // and task to show; SingleTop reuses an instance already on top instead of stacking a
            // new one. The task id comes from the original local request, not from the response.
            var intent = new Intent(Application.Context, typeof(MainActivity));
            intent.SetFlags(ActivityFlags.SingleTop);
            intent.PutExtra("nav_id", Resource.Id.creationsNavigationFragment); // nav id can be used when navigating to given fragment
            intent.PutExtra("ShowFragment", "OpenOrderCreateTaskPairFragment");
            intent.PutExtra("Route", (long)route.Id);
            intent.PutExtra("Task", (long)originalRequest.Task.Id);
            // Request code 1 with UpdateCurrent makes a later notification replace the extras of
            // the earlier pending intent instead of creating a second one.
            var pendingIntent = PendingIntent.GetActivity(Application.Context, 1, intent, PendingIntentFlags.UpdateCurrent);

            builder.SetContentIntent(pendingIntent);
            
            var notificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;
            notificationManager.Notify(notificationId, builder.Build());
        }

        /// <summary>
        /// Static, so it can be called without an instance; it removes whatever notification was
        /// last posted with the shared id.
        /// </summary>
        static public void CancelNotification()
        {
            NotificationManager notificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;
            notificationManager.Cancel(notificationId);
        }
    }
}
