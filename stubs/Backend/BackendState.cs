// Stand-in for the app's backend server: its state, the data file's content changed by the app's posts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace BackendStub
{
    /// <summary>
    /// A session opened by user/v1/authenticateUser: the user, and the vehicle or loader the
    /// session call named.
    /// </summary>
    public class Session
    {
        public string Token { get; set; }

        public string UserIdent { get; set; }

        public string DeviceToken { get; set; }

        public string VehicleIdent { get; set; }

        public string LoaderIdent { get; set; }
    }

    /// <summary>
    /// A file posted to drv/v8/newFile, or the update's package.
    /// </summary>
    public class StoredFile
    {
        public string ContentType { get; set; }

        public byte[] Content { get; set; }
    }

    /// <summary>
    /// The backend's state. Data is the data file as JSON nodes: "users" (ident, password,
    /// modes "driver"/"loader"), "vehicles", "loaders", "places", the reference lists ("units",
    /// "cargos", "customers", "packageTypes", "hazMat...", "waste..."), "routes" (entries
    /// {"vehicleIdent", "acked", "forgotten", "route", "orders"}, the route and orders in the
    /// shape of GET drv/v8/route), "loadingRequests", "dropPlaceIds", and what the app posts:
    /// "workingTimes", "vehicleLocations", "receipts", "loaderPlaces" (loader ident to place id).
    /// Hold Sync while reading or changing it.
    /// </summary>
    public class BackendState
    {
        /// <summary>
        /// The keys whose negative values are the app's temporary ids.
        /// </summary>
        private static readonly HashSet<string> IdKeys = new HashSet<string> { "id", "Id", "visitId", "pickupTaskId", "deliveryTaskId", "orderRowId", "taskId", "TaskId" };

        /// <summary>
        /// The lists whose items are matched by id when a post is merged, and their id key.
        /// </summary>
        private static readonly Dictionary<string, string> KeyedLists = new Dictionary<string, string>
        {
            { "visits", "visitId" }, { "tasks", "id" }, { "orders", "id" }, { "orderRows", "id" }
        };

        private readonly Dictionary<string, long> _permanentIds = new Dictionary<string, long>();
        private long _nextId;

        public BackendState(JsonObject data)
        {
            Data = data;
            _nextId = Math.Max(MaxId(data), 0) + 1;
        }

        public object Sync { get; } = new object();

        public JsonObject Data { get; }

        /// <summary>
        /// The sessions by bearer token.
        /// </summary>
        public Dictionary<string, Session> Sessions { get; } = new Dictionary<string, Session>();

        /// <summary>
        /// The uploaded files by name (the last segment of their Location).
        /// </summary>
        public Dictionary<string, StoredFile> Files { get; } = new Dictionary<string, StoredFile>();

        /// <summary>
        /// The state of the data file. The update's package, "swUpdate" "file" drv/v8/files/NAME,
        /// is the file NAME beside the data file, when there is one.
        /// </summary>
        public static BackendState Load(string dataFile)
        {
            var state = new BackendState(JsonNode.Parse(File.ReadAllText(dataFile)).AsObject());
            string name = Path.GetFileName(Str(state.Data["swUpdate"]?["file"]) ?? "");
            string package = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), name);
            if (name != "" && File.Exists(package))
            {
                state.Files[name] = new StoredFile { ContentType = "application/vnd.android.package-archive", Content = File.ReadAllBytes(package) };
            }
            return state;
        }

        /// <summary>
        /// The named top-level list; an empty one is added when the data has none.
        /// </summary>
        public JsonArray List(string name)
        {
            if (!(Data[name] is JsonArray list))
            {
                list = new JsonArray();
                Data[name] = list;
            }
            return list;
        }

        /// <summary>
        /// The named top-level object; an empty one is added when the data has none.
        /// </summary>
        public JsonObject Object(string name)
        {
            if (!(Data[name] is JsonObject obj))
            {
                obj = new JsonObject();
                Data[name] = obj;
            }
            return obj;
        }

        /// <summary>
        /// The first object of the list whose key holds the value (idents ignore case), or null.
        /// </summary>
        public JsonObject Find(string list, string key, object value)
        {
            return value == null ? null : List(list).OfType<JsonObject>().FirstOrDefault(o => value is long id
                ? Long(o[key]) == id
                : string.Equals(Str(o[key]), value as string, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The route entry of the route id, or null.
        /// </summary>
        public JsonObject FindRoute(long routeId)
        {
            return List("routes").OfType<JsonObject>().FirstOrDefault(e => Long(e["route"]?["id"]) == routeId);
        }

        /// <summary>
        /// True when the route is the session's: its vehicle is the session's vehicle or its
        /// driver the session's user.
        /// </summary>
        public static bool IsAssigned(JsonObject entry, Session session)
        {
            return (session.VehicleIdent != null && string.Equals(Str(entry["vehicleIdent"]), session.VehicleIdent, StringComparison.OrdinalIgnoreCase))
                || string.Equals(Str(entry["route"]?["driverIdent"]), session.UserIdent, StringComparison.OrdinalIgnoreCase);
        }

        public long NextId()
        {
            return _nextId++;
        }

        /// <summary>
        /// Gives every temporary (negative) id in the posted JSON its permanent id, in place, and
        /// returns the idMap items {"temporaryId", "permanentId"}. The same user's temporary id
        /// keeps its permanent id, so a post sent again lands on the same objects.
        /// </summary>
        public JsonArray AssignPermanentIds(JsonNode node, string owner)
        {
            var idMap = new JsonArray();
            var seen = new HashSet<long>();
            AssignPermanentIds(node, owner, idMap, seen);
            return idMap;
        }

        private void AssignPermanentIds(JsonNode node, string owner, JsonArray idMap, HashSet<long> seen)
        {
            if (node is JsonObject obj)
            {
                foreach (var property in obj.ToList())
                {
                    long? temporaryId = IdKeys.Contains(property.Key) ? Long(property.Value) : null;
                    if (temporaryId < 0)
                    {
                        string key = owner + ":" + temporaryId;
                        if (!_permanentIds.TryGetValue(key, out long permanentId))
                        {
                            permanentId = NextId();
                            _permanentIds[key] = permanentId;
                        }
                        obj[property.Key] = permanentId;
                        if (seen.Add(temporaryId.Value))
                        {
                            idMap.Add(new JsonObject { ["temporaryId"] = temporaryId.Value, ["permanentId"] = permanentId });
                        }
                    }
                    else
                    {
                        AssignPermanentIds(property.Value, owner, idMap, seen);
                    }
                }
            }
            else if (node is JsonArray array)
            {
                foreach (var item in array)
                {
                    AssignPermanentIds(item, owner, idMap, seen);
                }
            }
        }

        /// <summary>
        /// Merges a post into stored JSON: null values change nothing; objects merge key by key
        /// (a provisional customer is replaced, and removed by an empty one); visits, tasks,
        /// orders and order rows merge with the stored item of the same id or are added; other
        /// list items are added unless an equal one is stored; added objects leave out their
        /// nulls; other values replace the stored ones. The visits post spells the task's
        /// "waybillnumber" as "waybillNumber".
        /// </summary>
        public static void Merge(JsonObject target, JsonObject source)
        {
            foreach (var property in source)
            {
                string name = property.Key == "waybillNumber" ? "waybillnumber" : property.Key;
                JsonNode value = property.Value;
                if (value == null)
                {
                    continue;
                }

                if (value is JsonObject obj)
                {
                    if (name == "provisionalCustomer" && obj.Count == 0)
                    {
                        target.Remove(name);
                    }
                    else if (name != "provisionalCustomer" && target[name] is JsonObject stored)
                    {
                        Merge(stored, obj);
                    }
                    else
                    {
                        target[name] = Copy(obj);
                    }
                }
                else if (value is JsonArray items)
                {
                    if (!(target[name] is JsonArray list))
                    {
                        list = new JsonArray();
                        target[name] = list;
                    }
                    KeyedLists.TryGetValue(name, out string idKey);
                    foreach (var item in items)
                    {
                        JsonNode posted = item is JsonObject itemObject ? Copy(itemObject) : item?.DeepClone();
                        long? id = idKey != null ? Long((posted as JsonObject)?[idKey]) : null;
                        var stored = id != null
                            ? list.OfType<JsonObject>().FirstOrDefault(s => Long(s[idKey]) == id)
                            : list.FirstOrDefault(s => JsonNode.DeepEquals(s, posted));
                        if (stored is JsonObject storedItem && id != null)
                        {
                            Merge(storedItem, posted.AsObject());
                        }
                        else if (stored == null && posted != null)
                        {
                            list.Add(posted);
                        }
                    }
                }
                else
                {
                    target[name] = value.DeepClone();
                }
            }
        }

        /// <summary>
        /// A copy of the posted object as Merge stores it.
        /// </summary>
        private static JsonObject Copy(JsonObject source)
        {
            var copy = new JsonObject();
            Merge(copy, source);
            return copy;
        }

        public static long? Long(JsonNode node)
        {
            if (node is JsonValue value)
            {
                if (value.TryGetValue(out long l))
                {
                    return l;
                }
                if (value.TryGetValue(out int i))
                {
                    return i;
                }
            }
            return null;
        }

        public static string Str(JsonNode node)
        {
            return node is JsonValue value && value.TryGetValue(out string s) ? s : null;
        }

        public static bool Bool(JsonNode node)
        {
            return node is JsonValue value && value.TryGetValue(out bool b) && b;
        }

        /// <summary>
        /// The largest id in the data, so new permanent ids don't meet the given ones.
        /// </summary>
        private static long MaxId(JsonNode node)
        {
            long max = 0;
            if (node is JsonObject obj)
            {
                foreach (var property in obj)
                {
                    long? id = IdKeys.Contains(property.Key) ? Long(property.Value) : null;
                    max = Math.Max(max, id ?? MaxId(property.Value));
                }
            }
            else if (node is JsonArray array)
            {
                foreach (var item in array)
                {
                    max = Math.Max(max, MaxId(item));
                }
            }
            return max;
        }
    }
}
