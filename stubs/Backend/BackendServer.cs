// Stand-in for the app's backend server: the entry that builds and starts the replacement.
//
// Entry points (Program.cs and the tests use them):
//   WebApplication BackendServer.Create(string url, string dataFile)  builds the server, not started
//   WebApplication BackendServer.Start(string url, string dataFile)   builds and starts it; with port 0
//                                                                     (http://127.0.0.1:0) it takes a
//                                                                     free port, which app.Urls names
//   BackendState BackendServer.GetState(WebApplication app)           its state (lock State.Sync)
// The app is pointed at it with VALLANIX_REMOTE_ADDRESS=<url>/mob/ (the /mob prefix is optional).
using System;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BackendStub
{
    /// <summary>
    /// The backend replacement: an ASP.NET Core minimal API over a BackendState loaded from a
    /// data file. Every request but the login needs the bearer token the login issued (else 401),
    /// its path may repeat slashes and carry a /mob prefix, and each request handled is logged on
    /// one line.
    /// </summary>
    public static class BackendServer
    {
        public const string RouteNotAssignedToVehicle = "tag:zaldazo.fi,2019:r2ms/problem/route-not-assigned-to-vehicle";
        public const string RouteAccessSequence = "tag:zaldazo.fi,2019:r2ms/problem/route-access-sequence";
        public const string VehicleNotAuthorized = "tag:zaldazo.fi,2019:r2ms/problem/vehicle-not-authorized";

        private const string SessionKey = "session";
        private const string MobPrefixKey = "mobPrefix";

        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static WebApplication Create(string url, string dataFile)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(options =>
            {
                options.SingleLine = true;
                options.TimestampFormat = "HH:mm:ss ";
            });
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSingleton(BackendState.Load(dataFile));

            var app = builder.Build();
            var state = GetState(app);
            var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Backend");

            app.Use(async (context, next) =>
            {
                var request = context.Request;
                string original = request.Path.Value + request.QueryString.Value;
                request.Path = NormalizePath(request.Path.Value, out bool mobPrefix);
                context.Items[MobPrefixKey] = mobPrefix;

                string authorization = request.Headers.Authorization;
                lock (state.Sync)
                {
                    if (authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                        && state.Sessions.TryGetValue(authorization.Substring(7).Trim(), out Session session))
                    {
                        context.Items[SessionKey] = session;
                    }
                }

                try
                {
                    if (GetSession(context) == null && request.Path != "/user/v1/authenticateUser" && request.Path != "/swupdate.json")
                    {
                        await Problem(401, "Istunto ei ole voimassa", detail: "Kirjaudu sisään uudelleen.").ExecuteAsync(context);
                    }
                    else
                    {
                        await next(context);
                    }
                }
                catch (Exception ex) when (!context.Response.HasStarted)
                {
                    await Problem(ex is JsonException ? 400 : 500, "Pyyntöä ei voitu käsitellä", detail: ex.Message).ExecuteAsync(context);
                }
                logger.LogInformation("{Method} {Path} -> {Status} ({User})", request.Method, original, context.Response.StatusCode, GetSession(context)?.UserIdent ?? "-");
            });
            app.UseRouting();

            DriverEndpoints.Map(app, state);
            LoaderEndpoints.Map(app, state);
            app.MapFallback(() => Problem(404, "Tuntematon osoite"));
            return app;
        }

        public static WebApplication Start(string url, string dataFile)
        {
            var app = Create(url, dataFile);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static BackendState GetState(WebApplication app)
        {
            return app.Services.GetRequiredService<BackendState>();
        }

        /// <summary>
        /// The session of the request's bearer token, or null.
        /// </summary>
        public static Session GetSession(HttpContext context)
        {
            return context.Items[SessionKey] as Session;
        }

        /// <summary>
        /// The address the request came to, with its /mob prefix if it had one, ending in '/'.
        /// </summary>
        public static string BaseUrl(HttpContext context)
        {
            bool mobPrefix = context.Items[MobPrefixKey] is bool b && b;
            return context.Request.Scheme + "://" + context.Request.Host + (mobPrefix ? "/mob/" : "/");
        }

        /// <summary>
        /// Collapses repeated slashes and strips a leading /mob segment.
        /// </summary>
        public static string NormalizePath(string path, out bool mobPrefix)
        {
            path = Regex.Replace(path ?? "/", "/{2,}", "/");
            mobPrefix = path == "/mob" || path.StartsWith("/mob/", StringComparison.Ordinal);
            if (mobPrefix)
            {
                path = path.Substring(4);
            }
            return path.Length == 0 ? "/" : path;
        }

        /// <summary>
        /// A query value, cut at an embedded '?' (the app repeats the loaderIdent query).
        /// </summary>
        public static string Query(HttpContext context, string name)
        {
            string value = context.Request.Query[name];
            int cut = value?.IndexOf('?') ?? -1;
            return cut >= 0 ? value.Substring(0, cut) : value;
        }

        public static long? QueryLong(HttpContext context, string name)
        {
            return long.TryParse(Query(context, name), out long value) ? value : (long?)null;
        }

        /// <summary>
        /// The request's JSON object; an empty object when the body is empty or not an object.
        /// </summary>
        public static async Task<JsonObject> ReadJsonAsync(HttpContext context)
        {
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                string text = await reader.ReadToEndAsync();
                return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();
            }
        }

        public static IResult Json(JsonNode body, int status = 200)
        {
            return Results.Content(body.ToJsonString(WriteOptions), "application/json", Encoding.UTF8, status);
        }

        /// <summary>
        /// An RFC 7807 problem as the app reads it: a flat application/problem+json object.
        /// </summary>
        public static IResult Problem(int status, string title, string type = "about:blank", string detail = null)
        {
            var body = new JsonObject { ["type"] = type, ["title"] = title, ["status"] = status };
            if (detail != null)
            {
                body["detail"] = detail;
            }
            return Results.Content(body.ToJsonString(WriteOptions), "application/problem+json", Encoding.UTF8, status);
        }
    }
}
