using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Brings the routes that the backend assigns onto the device: polls for them, fetches each
    /// one, stores it merged with the stored copy and acknowledges it, then acknowledges the poll.
    /// The route lists follow the database through RoutesChangedHandler.
    /// </summary>
    public class RoutesManager
    {
        private static RoutesManager _routesManager;

        private RoutesManager()
        {
        }

        public static RoutesManager GetRoutesManager()
        {
            if (_routesManager == null)
            {
                _routesManager = new RoutesManager();
            }
            return _routesManager;
        }

        /// <summary>
        /// fromPolling is true for the timed poll. Its failures are only logged, while a poll the
        /// driver asked for shows them (BackendExceptionHandler reads MainActivity.RoutesFromPolling).
        /// A route that cannot be fetched or stored is not acknowledged, so the next poll offers it
        /// again.
        /// </summary>
        public async Task PollRoutes(bool fromPolling)
        {
            R2MSApp.MainActivity.RoutesFromPolling = fromPolling;

            List<EndpointPollRoutes.ResponseRouteIdentityDto> polledRoutes;
            try
            {
                polledRoutes = await Backend.SendPollRequestAsync();
            }
            catch (Exception ex)
            {
                BackendExceptionHandler.HandleBackendException(ex, Backend.BackendAction.PollRoutes);
                return;
            }

            var ackedRouteIds = new List<int>();
            int newRouteCount = 0;
            int updatedRouteCount = 0;

            foreach (var routeId in polledRoutes.Where(r => r.RouteId != null).Select(r => r.RouteId.Value))
            {
                try
                {
                    RealmRoute route = await Backend.GetRouteAsync(routeId);
                    if (!R2MSApp.Db.StoreRouteAndMergeWithExisting(route, out bool routeUpdated, out bool routeInserted))
                    {
                        Utils.Log(Level.ERROR, "Storing the polled route {0} failed.", routeId);
                        continue;
                    }
                    if (routeInserted)
                        newRouteCount++;
                    else if (routeUpdated)
                        updatedRouteCount++;
                }
                catch (Exception ex)
                {
                    BackendExceptionHandler.HandleBackendException(ex, Backend.BackendAction.GetRoute);
                    continue;
                }

                try
                {
                    await Backend.SendRouteAckAsync(routeId);
                    ackedRouteIds.Add(routeId);
                }
                catch (Exception ex)
                {
                    BackendExceptionHandler.HandleBackendException(ex, Backend.BackendAction.RouteAck);
                }
            }

            if (newRouteCount > 0)
            {
                R2MSApp.NotifyNewRoutesFromBackend(newRouteCount);
                R2MSApp.ShowNoRoutesLabel(false);
            }
            if (updatedRouteCount > 0)
                R2MSApp.NotifyUpdatedRoutesFromBackend(updatedRouteCount);

            if (ackedRouteIds.Count > 0)
            {
                try
                {
                    var pollAck = EndpointPollAck.CreatePostRequestDto(ackedRouteIds.ToArray());
                    await Backend.PostAsync<NoContentResponseDto>(EndpointPollAck.Uri, JsonConvert.SerializeObject(pollAck));
                }
                catch (Exception ex)
                {
                    BackendExceptionHandler.HandleBackendException(ex, Backend.BackendAction.PollRoutes);
                }
            }
        }
    }
}
