using System.Linq;
using Realms;
using VallaNix.NLog;

namespace VallaNix.RealmExtensions
{
    /// <summary>
    /// Extension methods on the stored records.
    /// </summary>
    public static class RealmObjectExtensions
    {
        /// <summary>
        /// Writes one property of the record's stored copy, found by its primary key.
        /// </summary>
        public static bool SetDbProperty<T, TValue>(this T realmObject, string propertyName, TValue value) where T : RealmObject
        {
            var propertyInfo = typeof(T).GetProperty(propertyName);
            return R2MSApp.Db.SetRObjProp<T, TValue>(UtilsReflection.GetIdValOfRealmObject(realmObject), propertyInfo, value);
        }

        /// <summary>
        /// Records a log line for the route in the app's log.
        /// </summary>
        public static void SetLog(this RealmRoute route, string logLine)
        {
            Utils.Log(Level.ERROR, "Route {0} ({1}): {2}", route.Id, route.RouteIdentity, logLine);
        }

        /// <summary>
        /// The name of the task's cargo, with its transport name when withTransportName is set and
        /// the cargo has one; null when the task has no cargo.
        /// </summary>
        public static string TryGetCargoName(this RealmTask task, bool withTransportName)
        {
            var cargo = task.OrderRow?.Cargo;
            if (withTransportName && !string.IsNullOrWhiteSpace(cargo?.TransportName))
            {
                return cargo.Name + " " + cargo.TransportName;
            }
            return cargo?.Name;
        }

        /// <summary>
        /// The customer's product name on the task's order row.
        /// </summary>
        public static string TryGetOrderrowCustName(this RealmTask task)
        {
            return task.OrderRow?.CustProduct;
        }

        public static string TryGetOrderrowKdi(this RealmTask task)
        {
            return task.OrderRow?.Cargo?.Kdi;
        }

        /// <summary>
        /// True when the visit unloads something.
        /// </summary>
        public static bool IsUnloading(this RealmVisit visit)
        {
            return visit.Tasks.Any(t => t.TaskType == TaskType.Unloading);
        }
    }
}
