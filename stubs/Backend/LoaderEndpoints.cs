// Stand-in for the app's backend server: the loader's endpoints (ldr/v2).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static BackendStub.BackendServer;
using static BackendStub.BackendState;

namespace BackendStub
{
    /// <summary>
    /// The loader's session, the loading places, the loader's place ("loaderPlaces") and the
    /// loading requests the drivers posted for a place.
    /// </summary>
    public static class LoaderEndpoints
    {
        public static void Map(WebApplication app, BackendState state)
        {
            app.MapPost("/ldr/v2/session/loader", async (HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                var session = GetSession(context);
                lock (state.Sync)
                {
                    return DriverEndpoints.OpenSession(state, session, "loader", "loaders", Str(body["loaderIdent"]), ident => session.LoaderIdent = ident);
                }
            });

            // The app asks for the places that take loading requests (?use=loadingRequest).
            app.MapGet("/ldr/v2/places", () =>
            {
                lock (state.Sync)
                {
                    var places = state.List("places").Where(p => Bool(p["allowLoadingRequest"])).Select(p => p.DeepClone());
                    return Json(new JsonObject { ["places"] = new JsonArray(places.ToArray()) });
                }
            });

            app.MapPut("/ldr/v2/loadingRequestPlace", async (HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                string loaderIdent = Query(context, "loaderIdent");
                lock (state.Sync)
                {
                    var place = state.Find("places", "id", Long(body["place"]?["id"]) ?? 0);
                    if (place == null)
                    {
                        return Problem(404, "Lastauspaikkaa ei löydy");
                    }
                    state.Object("loaderPlaces")[loaderIdent] = Long(place["id"]);
                    return Results.NoContent();
                }
            });

            app.MapGet("/ldr/v2/loadingRequests", (HttpContext context) =>
            {
                long? placeId = QueryLong(context, "placeId");
                lock (state.Sync)
                {
                    var requests = state.List("loadingRequests").OfType<JsonObject>()
                        .Where(r => Long(r["placeId"]) == placeId)
                        .Select(r => LoaderView(state, r));
                    return Json(new JsonObject { ["loadingRequests"] = new JsonArray(requests.ToArray()), ["units"] = state.List("units").DeepClone() });
                }
            });

            app.MapPost("/ldr/v2/loadingRequest", async (HttpContext context) =>
            {
                var body = await ReadJsonAsync(context);
                lock (state.Sync)
                {
                    var request = state.Find("loadingRequests", "guid", Query(context, "guid"));
                    if (request == null)
                    {
                        return Problem(404, "Lastauspyyntöä ei löydy");
                    }
                    Merge(request, body["loadingRequest"] as JsonObject ?? new JsonObject());
                    return Json(new JsonObject { ["loadingRequest"] = LoaderView(state, request), ["units"] = state.List("units").DeepClone() });
                }
            });
        }

        /// <summary>
        /// A loading request as the loader sees it: with the vehicle that asked for it.
        /// </summary>
        private static JsonNode LoaderView(BackendState state, JsonObject request)
        {
            var view = request.DeepClone().AsObject();
            view["vehicle"] = state.Find("vehicles", "ident", Str(request["vehicleIdent"]))?.DeepClone();
            return view;
        }
    }
}
