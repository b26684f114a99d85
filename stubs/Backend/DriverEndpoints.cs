// Stand-in for the app's backend server: the login, session and driver endpoints (user/v1, drv/v8).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static BackendStub.BackendServer;
using static BackendStub.BackendState;

namespace BackendStub
{
    /// <summary>
    /// The login, the sessions, the routes (poll, get, ack, status, visits, new, cancel, forget,
    /// drop), the files, working times, vehicle locations, order receipts, the driver's loading
    /// requests and the reference lists. Answers come from the state and posts change it.
    /// </summary>
    public static class DriverEndpoints
    {
        private static readonly string[] ReferenceLists =
        {
            "places", "units", "loaders", "customers", "packageTypes",
            "hazMatHazardClasses", "hazMatPackingGroups", "hazMatPackingTypes", "hazMatSubrisks", "hazMatTransportTypes",
            "wasteIdentifiers", "wasteMatterStates", "wasteQualities"
        };

        public static void Map(WebApplication app, BackendState state)
        {
            app.MapPost("/user/v1/authenticateUser", async (HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                lock (state.Sync)
                {
                    var user = state.Find("users", "ident", Str(body["userIdent"]));
                    if (user == null || Str(user["password"]) != Str(body["userPassword"]))
                    {
                        return Problem(401, "Väärä käyttäjätunnus tai salasana");
                    }
                    string deviceToken = Str(body["deviceToken"]);
                    var session = new Session
                    {
                        Token = Guid.NewGuid().ToString("N"),
                        UserIdent = Str(user["ident"]),
                        DeviceToken = string.IsNullOrEmpty(deviceToken) ? Guid.NewGuid().ToString("N") : deviceToken
                    };
                    state.Sessions[session.Token] = session;
                    context.Items["session"] = session;
                    return Json(new JsonObject { ["bearerToken"] = session.Token, ["deviceToken"] = session.DeviceToken });
                }
            });

            app.MapPost("/drv/v8/session/vehicle", async (HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                var session = GetSession(context);
                lock (state.Sync)
                {
                    return OpenSession(state, session, "driver", "vehicles", Str(body["vehicleIdent"]), ident => session.VehicleIdent = ident);
                }
            });

            app.MapGet("/drv/v8/poll", (HttpContext context) =>
            {
                var session = GetSession(context);
                lock (state.Sync)
                {
                    var routes = new JsonArray();
                    foreach (var entry in state.List("routes").OfType<JsonObject>())
                    {
                        if (IsAssigned(entry, session) && !Bool(entry["acked"]) && !Bool(entry["forgotten"]))
                        {
                            routes.Add(new JsonObject { ["id"] = Long(entry["route"]["id"]) });
                        }
                    }
                    return Json(new JsonObject { ["routes"] = routes });
                }
            });

            app.MapGet("/drv/v8/route/{routeId:long}", (long routeId, HttpContext context) =>
                OnRoute(state, context, routeId, entry => Json(RouteResponse(state, entry))));

            app.MapPost("/drv/v8/route/{routeId:long}/ack", (long routeId, HttpContext context) => OnRoute(state, context, routeId, entry =>
            {
                entry["acked"] = true;
                return Results.NoContent();
            }));

            app.MapPost("/drv/v8/pollAck", async (HttpContext context) =>
            {
                return MarkRoutes(state, context, await ReadJsonAsync(context), "ackRoutes", "acked");
            });

            app.MapPost("/drv/v8/route/{routeId:long}/status", async (long routeId, HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                return OnRoute(state, context, routeId, entry =>
                {
                    var posted = body["route"] as JsonObject ?? new JsonObject();
                    Merge(entry["route"].AsObject(), new JsonObject { ["started"] = posted["started"]?.DeepClone(), ["finished"] = posted["finished"]?.DeepClone() });
                    return Results.NoContent();
                });
            });

            app.MapPost("/drv/v8/route/{routeId:long}/visits", async (long routeId, HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                return OnRoute(state, context, routeId, entry =>
                {
                    if (entry["route"]["finished"] != null)
                    {
                        return Problem(409, "Reitti on jo päättynyt", RouteAccessSequence);
                    }
                    var idMap = state.AssignPermanentIds(body, GetSession(context).UserIdent);
                    Merge(entry, body);
                    return Json(new JsonObject { ["idMap"] = idMap });
                });
            });

            app.MapPost("/drv/v8/route/new", async (HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                var session = GetSession(context);
                lock (state.Sync)
                {
                    var idMap = state.AssignPermanentIds(body, session.UserIdent);
                    long routeId = Long(body["route"]["Id"]).Value;
                    body["route"].AsObject().Remove("Id");

                    var entry = state.FindRoute(routeId);
                    if (entry == null)
                    {
                        entry = new JsonObject
                        {
                            ["vehicleIdent"] = session.VehicleIdent,
                            ["acked"] = true,
                            ["route"] = new JsonObject
                            {
                                ["id"] = routeId,
                                ["ident"] = "R" + routeId,
                                ["driverIdent"] = session.UserIdent,
                                ["cancel"] = false,
                                ["transportMode"] = "FRAME",
                                ["planStartDT"] = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                                ["visits"] = new JsonArray(),
                                ["taskPairs"] = new JsonArray(),
                                ["exceptions"] = new JsonArray()
                            },
                            ["orders"] = new JsonArray()
                        };
                        state.List("routes").Add(entry);
                    }
                    else if (!IsAssigned(entry, session))
                    {
                        return Problem(403, "Reitti ei kuulu tälle ajoneuvolle", RouteNotAssignedToVehicle);
                    }
                    Merge(entry, body);

                    var response = RouteResponse(state, entry);
                    response["idMap"] = idMap;
                    return Json(response, StatusCodes.Status201Created);
                }
            });

            app.MapPost("/drv/v8/route/{routeId:long}/cancel", (long routeId, HttpContext context) => OnRoute(state, context, routeId, entry =>
            {
                entry["route"]["cancel"] = true;
                return Results.NoContent();
            }));

            app.MapPost("/drv/v8/forgetRoutes", async (HttpContext context) =>
            {
                return MarkRoutes(state, context, await ReadJsonAsync(context), "forgetRoutes", "forgotten");
            });

            app.MapGet("/drv/v8/route/{routeId:long}/suggestedDropPlaces", (long routeId, HttpContext context) => OnRoute(state, context, routeId, entry =>
            {
                var dropPlaceIds = state.List("dropPlaceIds").Select(Long).ToList();
                var places = new JsonArray(state.List("places").Where(p => dropPlaceIds.Contains(Long(p["id"]))).Select(p => p.DeepClone()).ToArray());
                return Json(new JsonObject { ["suggestedDropPlaces"] = places });
            }));

            app.MapPost("/drv/v8/route/{routeId:long}/drop", async (long routeId, HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                return OnRoute(state, context, routeId, entry =>
                {
                    var place = state.Find("places", "id", Long(body["dropPlaceId"]) ?? 0);
                    if (place == null)
                    {
                        return Problem(404, "Pudotuspaikkaa ei löydy");
                    }
                    Drop(state, entry["route"].AsObject(), place, body["dropTaskPairs"] as JsonArray ?? new JsonArray());
                    return Json(RouteResponse(state, entry));
                });
            });

            app.MapPost("/drv/v8/newFile", async (HttpContext context) =>
            {
                var content = new MemoryStream();
                await context.Request.Body.CopyToAsync(content);
                string contentType = context.Request.ContentType ?? "application/octet-stream";
                lock (state.Sync)
                {
                    string name = state.NextId() + (contentType == "image/jpeg" ? ".jpg" : contentType == "image/png" ? ".png" : ".bin");
                    state.Files[name] = new StoredFile { ContentType = contentType, Content = content.ToArray() };
                    context.Response.Headers.Location = BaseUrl(context) + "drv/v8/files/" + name;
                    return Results.StatusCode(StatusCodes.Status201Created);
                }
            });

            app.MapGet("/drv/v8/files/{name}", (string name) =>
            {
                lock (state.Sync)
                {
                    return state.Files.TryGetValue(name, out StoredFile file)
                        ? Results.File(file.Content, file.ContentType, name)
                        : Problem(404, "Tiedostoa ei löydy");
                }
            });

            app.MapPut("/drv/v8/workingTime", async (HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                string guid = Query(context, "workingTimeGuid");
                lock (state.Sync)
                {
                    var stored = state.Find("workingTimes", "guid", guid);
                    if (stored == null)
                    {
                        stored = new JsonObject();
                        state.List("workingTimes").Add(stored);
                    }
                    Merge(stored, body["workingTime"].AsObject());
                    stored["guid"] = guid;
                    return Results.NoContent();
                }
            });

            app.MapPost("/drv/v8/vehicleLocations", async (HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                lock (state.Sync)
                {
                    var vehicle = state.Find("vehicles", "ident", Str(body["vehicleIdent"]));
                    if (vehicle == null)
                    {
                        return Problem(403, "Ajoneuvolla ei ole oikeutta", VehicleNotAuthorized);
                    }
                    var locations = state.Object("vehicleLocations");
                    string ident = Str(vehicle["ident"]);
                    if (!(locations[ident] is JsonArray list))
                    {
                        list = new JsonArray();
                        locations[ident] = list;
                    }
                    foreach (var location in body["locations"] as JsonArray ?? new JsonArray())
                    {
                        list.Add(location?.DeepClone());
                    }
                    return Results.NoContent();
                }
            });

            app.MapGet("/drv/v8/order/{orderId:long}/receipts", (long orderId, HttpContext context) =>
            {
                lock (state.Sync)
                {
                    var receipts = Receipts(state, context, orderId, null, out JsonObject order, out bool ready, out IResult problem);
                    if (receipts == null)
                    {
                        return problem;
                    }
                    var customer = state.Find("customers", "id", Long(order["customerId"]) ?? 0);
                    return Json(new JsonObject
                    {
                        ["customerContacts"] = customer?["contacts"]?.DeepClone() ?? new JsonArray(),
                        ["attemptedRecipients"] = receipts["attemptedRecipients"].DeepClone(),
                        ["pendingRecipients"] = receipts["pendingRecipients"].DeepClone(),
                        ["orderIsReady"] = ready
                    });
                }
            });

            app.MapPost("/drv/v8/order/{orderId:long}/receipts", async (long orderId, HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                lock (state.Sync)
                {
                    var receipts = Receipts(state, context, orderId, body["addRecipients"] as JsonArray, out _, out bool ready, out IResult problem);
                    return receipts == null ? problem : Json(new JsonObject { ["orderIsReady"] = ready });
                }
            });

            app.MapPost("/drv/v8/route/{routeId:long}/loadingRequest", async (long routeId, HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                string guid = Query(context, "guid");
                return OnRoute(state, context, routeId, entry =>
                {
                    var request = state.Find("loadingRequests", "guid", guid);
                    bool created = request == null;
                    if (created)
                    {
                        request = new JsonObject { ["guid"] = guid, ["state"] = "REQUEST", ["vehicleIdent"] = GetSession(context).VehicleIdent };
                        state.List("loadingRequests").Add(request);
                    }
                    Merge(request, body["loadingRequest"].AsObject());
                    request["routeId"] = routeId;
                    return Json(new JsonObject { ["loadingRequest"] = request.DeepClone() }, created ? StatusCodes.Status201Created : StatusCodes.Status200OK);
                });
            });

            app.MapGet("/drv/v8/route/{routeId:long}/loadingRequest", (long routeId, HttpContext context) => OnRoute(state, context, routeId, entry =>
            {
                var request = state.Find("loadingRequests", "guid", Query(context, "guid"));
                return request == null
                    ? Problem(404, "Lastauspyyntöä ei löydy")
                    : Json(new JsonObject { ["loadingRequest"] = request.DeepClone() });
            }));

            app.MapGet("/drv/v8/cargos", () =>
            {
                lock (state.Sync)
                {
                    return Json(new JsonObject { ["cargos"] = state.List("cargos").DeepClone(), ["units"] = state.List("units").DeepClone() });
                }
            });

            foreach (string name in ReferenceLists)
            {
                app.MapGet("/drv/v8/" + name, () =>
                {
                    lock (state.Sync)
                    {
                        return Json(new JsonObject { [name] = state.List(name).DeepClone() });
                    }
                });
            }

            app.MapGet("/swupdate.json", () =>
            {
                lock (state.Sync)
                {
                    return state.Data["swUpdate"] is JsonObject update ? Json(update.DeepClone()) : Problem(404, "Ei päivitystietoja");
                }
            });
        }

        /// <summary>
        /// Opens the session's vehicle or loader: the user must have the mode and the ident must
        /// be in the list.
        /// </summary>
        public static IResult OpenSession(BackendState state, Session session, string mode, string list, string ident, Action<string> open)
        {
            var user = state.Find("users", "ident", session.UserIdent);
            if (!(user?["modes"] as JsonArray ?? new JsonArray()).Any(m => Str(m) == mode))
            {
                return Problem(403, "Käyttäjällä ei ole oikeutta tähän tilaan");
            }
            var item = state.Find(list, "ident", ident);
            if (item == null)
            {
                return Problem(404, "Tunnusta " + ident + " ei löydy");
            }
            open(Str(item["ident"]));
            return Results.NoContent();
        }

        /// <summary>
        /// The route entry if the route is the session's; else null and a problem: 404 for an
        /// unknown route, 403 route-not-assigned-to-vehicle for another vehicle's.
        /// </summary>
        public static JsonObject SessionRoute(BackendState state, HttpContext context, long routeId, out IResult problem)
        {
            var entry = state.FindRoute(routeId);
            problem = entry == null ? Problem(404, "Reittiä " + routeId + " ei löydy")
                : !IsAssigned(entry, GetSession(context)) ? Problem(403, "Reitti ei kuulu tälle ajoneuvolle", RouteNotAssignedToVehicle)
                : null;
            return problem == null ? entry : null;
        }

        /// <summary>
        /// Answers a request on the session's route under the state's lock, or with the problem
        /// of SessionRoute.
        /// </summary>
        private static IResult OnRoute(BackendState state, HttpContext context, long routeId, Func<JsonObject, IResult> answer)
        {
            lock (state.Sync)
            {
                var entry = SessionRoute(state, context, routeId, out IResult problem);
                return entry == null ? problem : answer(entry);
            }
        }

        /// <summary>
        /// Sets the flag on each route of the posted list ({"id"}) that is the session's.
        /// </summary>
        private static IResult MarkRoutes(BackendState state, HttpContext context, JsonObject body, string list, string flag)
        {
            lock (state.Sync)
            {
                foreach (var item in (body[list] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    var entry = state.FindRoute(Long(item["id"]) ?? 0);
                    if (entry != null && IsAssigned(entry, GetSession(context)))
                    {
                        entry[flag] = true;
                    }
                }
                return Results.NoContent();
            }
        }

        /// <summary>
        /// The GET drv/v8/route answer: the route, its orders and the reference lists it maps.
        /// </summary>
        public static JsonObject RouteResponse(BackendState state, JsonObject entry)
        {
            return new JsonObject
            {
                ["route"] = entry["route"].DeepClone(),
                ["orders"] = entry["orders"]?.DeepClone() ?? new JsonArray(),
                ["cargos"] = state.List("cargos").DeepClone(),
                ["units"] = state.List("units").DeepClone(),
                ["loaders"] = state.List("loaders").DeepClone(),
                ["customers"] = state.List("customers").DeepClone()
            };
        }

        /// <summary>
        /// Drops the pairs' delivery tasks at a terminal: a new visit at the place gets a DROP
        /// task for each, the delivery task is replaced with it and the pair points at it.
        /// </summary>
        private static void Drop(BackendState state, JsonObject route, JsonObject place, JsonArray dropTaskPairs)
        {
            var tasks = new JsonArray();
            var visits = route["visits"].AsArray();
            foreach (var pair in dropTaskPairs.OfType<JsonObject>())
            {
                var delivery = visits.SelectMany(v => v["tasks"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(t => Long(t["id"]) == Long(pair["deliveryTaskId"]));
                if (delivery == null)
                {
                    continue;
                }
                long taskId = state.NextId();
                tasks.Add(new JsonObject
                {
                    ["id"] = taskId,
                    ["subtype"] = "DROP",
                    ["mandatoryPackageRead"] = "NO",
                    ["orderRowId"] = delivery["orderRowId"]?.DeepClone(),
                    ["amountsOrdered"] = delivery["amountsOrdered"]?.DeepClone(),
                    ["amountsPlanned"] = delivery["amountsPlanned"]?.DeepClone()
                });
                delivery["replacedWith"] = taskId;
                if (!(route["taskPairs"] is JsonArray taskPairs))
                {
                    taskPairs = new JsonArray();
                    route["taskPairs"] = taskPairs;
                }
                taskPairs.Add(new JsonObject { ["pickupTaskId"] = Long(pair["pickupTaskId"]), ["deliveryTaskId"] = taskId });
            }
            if (tasks.Count > 0)
            {
                visits.Add(new JsonObject
                {
                    ["visitId"] = state.NextId(),
                    ["placeId"] = Long(place["id"]),
                    ["placeName"] = place["name"]?.DeepClone(),
                    ["address"] = place["address"]?.DeepClone(),
                    ["postalCode"] = place["postalCode"]?.DeepClone(),
                    ["town"] = place["town"]?.DeepClone(),
                    ["wgs84"] = place["wgs84"]?.DeepClone(),
                    ["tasks"] = tasks
                });
            }
        }

        /// <summary>
        /// The order's receipt recipients {"attemptedRecipients", "pendingRecipients"} after
        /// adding the new ones as pending; once every task of the order's rows has departed its
        /// visit, the order is ready and pending recipients become attempted (the receipt goes
        /// out). Null and a problem when the order isn't on the session's route of ?routeId.
        /// </summary>
        private static JsonObject Receipts(BackendState state, HttpContext context, long orderId, JsonArray add, out JsonObject order, out bool ready, out IResult problem)
        {
            order = null;
            ready = false;
            var entry = SessionRoute(state, context, QueryLong(context, "routeId") ?? 0, out problem);
            order = entry?["orders"]?.AsArray().OfType<JsonObject>().FirstOrDefault(o => Long(o["id"]) == orderId);
            if (order == null)
            {
                problem = problem ?? Problem(404, "Tilausta " + orderId + " ei löydy");
                return null;
            }

            var all = state.Object("receipts");
            if (!(all[orderId.ToString()] is JsonObject receipts))
            {
                receipts = new JsonObject { ["attemptedRecipients"] = new JsonArray(), ["pendingRecipients"] = new JsonArray() };
                all[orderId.ToString()] = receipts;
            }
            var pending = receipts["pendingRecipients"].AsArray();
            foreach (var recipient in add ?? new JsonArray())
            {
                pending.Add(recipient?.DeepClone());
            }

            var rowIds = order["orderRows"]?.AsArray().Select(r => Long(r["id"])).ToList() ?? new System.Collections.Generic.List<long?>();
            var visits = entry["route"]["visits"].AsArray().OfType<JsonObject>()
                .Where(v => (v["tasks"] as JsonArray ?? new JsonArray()).Any(t => rowIds.Contains(Long(t["orderRowId"]))))
                .ToList();
            ready = visits.Count > 0 && visits.All(v => v["departed"] != null);
            if (ready)
            {
                var attempted = receipts["attemptedRecipients"].AsArray();
                foreach (var recipient in pending.ToList())
                {
                    pending.Remove(recipient);
                    attempted.Add(recipient);
                }
            }
            return receipts;
        }
    }
}
