using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaNix.CommonManagers;
using VallaNix.NLog;

namespace VallaNix
{
    /// <summary>
    /// Accepts the backend's copy of a route that was created on the device: the stored route, with
    /// everything recorded on it, takes the permanent ids of the backend's copy in place of its
    /// temporary (negative) ones. The backend returns the route's visits, tasks, orders and order
    /// rows in the order they were sent, so the ids are paired by position.
    /// </summary>
    class RouteConversionAcceptTask
    {
        private readonly long? routeId;
        private readonly RealmRoute sentRoute;
        private RealmRoute converted;

        public RouteConversionAcceptTask(long? routeId, RealmRoute sentRoute)
        {
            this.routeId = routeId;
            this.sentRoute = sentRoute;
        }

        public Task ImplementSync()
        {
            var db = R2MSApp.Db;
            var localRoute = db.GetRouteAsMemoryClone(routeId.Value);
            var idMap = PairIds(localRoute, sentRoute);

            var response = new EndpointRouteNew.ResponseDto
            {
                Route = new EndpointRouteNew.RouteDto { Id = routeId, RouteIdentity = sentRoute.RouteIdentity },
                Orders = sentRoute.Orders.Select(o => new EndpointRouteNew.OrderDto { Id = o.Id, AutoNumber = o.AutoNumber }).ToList(),
                IdMap = idMap.Select(m => new EndpointRouteNew.IdMapItemDto { TemporaryId = m.TemporaryId, PermanentId = m.PermanentId }).ToList(),
            };

            // The route lists pick the replaced route up from the database through
            // RoutesChangedHandler.
            long? newRouteId = db.StorePermanentIds(response, routeId.Value);
            if (newRouteId == null)
            {
                Utils.Log(Level.ERROR, "Accepting the permanent ids of route {0} failed.", routeId);
                converted = localRoute;
                return Task.CompletedTask;
            }

            // Code that still holds a temporary id finds the permanent one here.
            IDUpdateMngr.GetIDUpdateMngr().CacheNewIds(idMap);

            converted = db.GetRouteAsMemoryClone(newRouteId.Value);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The route as stored after ImplementSync.
        /// </summary>
        public RealmRoute GetConverted()
        {
            return converted;
        }

        private static List<EndPointIdMap> PairIds(RealmRoute localRoute, RealmRoute sentRoute)
        {
            var idMap = new List<EndPointIdMap>();

            void Pair(long? temporaryId, long? permanentId)
            {
                if (temporaryId < 0 && permanentId != null)
                {
                    idMap.Add(new EndPointIdMap { TemporaryId = temporaryId, PermanentId = permanentId });
                }
            }

            Pair(localRoute.Id, sentRoute.Id);

            for (int i = 0; i < Math.Min(localRoute.Visits.Count, sentRoute.Visits.Count); i++)
            {
                var localVisit = localRoute.Visits[i];
                var sentVisit = sentRoute.Visits[i];
                Pair(localVisit.Id, sentVisit.Id);

                for (int j = 0; j < Math.Min(localVisit.Tasks.Count, sentVisit.Tasks.Count); j++)
                {
                    Pair(localVisit.Tasks[j].Id, sentVisit.Tasks[j].Id);
                }
            }

            for (int i = 0; i < Math.Min(localRoute.Orders.Count, sentRoute.Orders.Count); i++)
            {
                var localOrder = localRoute.Orders[i];
                var sentOrder = sentRoute.Orders[i];
                Pair(localOrder.Id, sentOrder.Id);

                for (int j = 0; j < Math.Min(localOrder.OrderRows.Count, sentOrder.OrderRows.Count); j++)
                {
                    Pair(localOrder.OrderRows[j].Id, sentOrder.OrderRows[j].Id);
                }
            }

            return idMap;
        }
    }
}
