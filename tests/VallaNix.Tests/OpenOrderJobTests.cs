/*
 * Drives the app through scripted UI commands to create a driver's own order, then reads the stub
 * backend's state to check what the app sent. The command arrays are built by concatenation:
 * OrderForm fills the new-order form, NewOrder puts the driver login and the route list's menu
 * before it and opening the route after it, and RequestLoading goes on from there to a loading
 * request. Each test runs one AppSession, indexes the returned screens from the end, and reads
 * app.State under its Sync lock through NewRoute and LoadingRequest. J30 also starts a background
 * task that acts as the loader by changing the backend's request while the app runs.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using BackendStub;

namespace VallaNix.Tests
{
    /// <summary>
    /// A driver's own (open) orders: creating one, reviewing it, working time, recording a loading
    /// with the weight calculator, and the loading requests sent to the loader, cancelled and
    /// finished.
    /// </summary>
    public class OpenOrderJobTests
    {
        /// <summary>
        /// The new-order form: the amount 24 typed first, customer Peltolan Tukku Oy, departure place
        /// item N of the list, to Kelloniemen halli, Murske 0/16 in unit item U; OK.
        /// </summary>
        static string[] OrderForm(int departure, int unit) => new[]
        {
            "type editTextOrderAmount 24", "tap customerSelector/buttonSearch", "item list_select_items 0",
            "tap departureLocationSelector/buttonSearch", $"item list_select_items {departure}",
            "tap destinationLocationSelector/buttonSearch", "item list_select_items 1",
            "tap cargoSelector/buttonSearch", "item list_select_items 0",
            $"item editTextSelectedUnit {unit}", "tap okButton", "wait 2",
        };

        /// <summary>A new order from the route list's menu (from Hiidenmäen louhos, in t unless said), then opened from the active routes.</summary>
        static string[] NewOrder(int departure = 0, int unit = 0) => AppSession.DriverLogin
            .Concat(new[] { "menu ab4_main_fragment_menu_lf_40" }).Concat(OrderForm(departure, unit)).Concat(new[] { "tap route_list[0]" }).ToArray();

        /// <summary>The loading of the new order's row asked of loader PK-1 (24 t).</summary>
        static readonly string[] RequestLoading = NewOrder().Concat(new[]
        {
            "tap finnish_loading", "item editTextSelectedLoader 1", "type editTextAmount 24", "tap loadingRequestButton", "wait 2",
        }).ToArray();

        /// <summary>The driver's route that the app created (the sample data's routes come before it).</summary>
        static JsonObject NewRoute(AppSession app)
        {
            // The lock guards the backend's lists, which J30's background task also changes under
            // the same lock. The node returned is the live one, not a copy, so a caller that reads
            // several fields holds the lock itself. Monitor locks are reentrant, so calling this
            // inside such a lock works.
            lock (app.State.Sync)
            {
                // Last() throws when the backend holds no routes. The app's new route is expected
                // to come after the sample data's routes.
                return app.State.List("routes").Last().AsObject();
            }
        }

        static JsonObject LoadingRequest(AppSession app, long routeId)
        {
            lock (app.State.Sync)
            {
                // SingleOrDefault gives null when no request carries the route's id and throws
                // when more than one does, so each test here expects at most one request per
                // route.
                return app.State.List("loadingRequests").Select(r => r.AsObject()).SingleOrDefault(r => BackendState.Long(r["routeId"]) == routeId);
            }
        }

        [Fact]
        public void J24_DriverCreatesAnOrderThatTheBackendStoresUnderPermanentIds()
        {
            using var app = new AppSession();
            // The reference and the amount typed first, and the tick "job at departure place", outlast
            // the search lists opened after them.
            var form = OrderForm(0, 0).Prepend("type editTextCustomerReference PO-77").ToList();
            // IndexOf finds the cargo search tap, at index 8 once the reference is prepended. The
            // tick is therefore set after the departure and destination lists and before the cargo
            // list opens, and the test checks that it survives that list.
            form.Insert(form.IndexOf("tap cargoSelector/buttonSearch"), "tap jobExecPlace");
            // This goes through home and the drawer's creations entry instead of the route list's
            // menu, and adds no tap on the route afterwards, so the last screen is the active
            // routes list.
            var screens = app.Run(AppSession.DriverLogin.Concat(new[] { "menu home", "menu creationsNavigationFragment" }).Concat(form).ToArray());

            Assert.Contains("Murske 0/16 (Kalliomurske 0/16)", screens[^2]);
            // screens[^2] is the form after the last list choice and before OK; the 24 typed first
            // shows as 0/24 t.
            Assert.Contains("\"0/24 t\"", screens[^2]);
            Assert.Contains("== MainActivity \"Active routes\"", screens[^1]);
            Assert.Contains("Louhostie 4  ➔  Louhostie 4", screens[^1]);
            // The lock is held across all the reads because NewRoute returns live nodes of the
            // backend state.
            lock (app.State.Sync)
            {
                var entry = NewRoute(app);
                var route = entry["route"];
                Assert.Equal("KVX-512", (string)entry["vehicleIdent"]);
                Assert.NotNull(route["started"]);
                // With the job-at-departure tick, both visits carry place 3001, the departure
                // place.
                Assert.Equal(new long?[] { 3001, 3001 }, route["visits"].AsArray().Select(v => BackendState.Long(v["placeId"])));
                // Positive visit and task ids are what the test name calls permanent ids stored by
                // the backend.
                Assert.All(route["visits"].AsArray(), v => Assert.True((long)v["visitId"] > 0 && (long)v["tasks"][0]["id"] > 0));
                var order = entry["orders"][0];
                Assert.Equal(7002, (long)order["customerId"]);
                Assert.Equal("PO-77", (string)order["customerReference"]);
                Assert.Equal(8001, (long)order["orderRows"][0]["cargoId"]);
                // The ordered 24 becomes the plan amount of the first visit's first task.
                Assert.Equal(24, (double)route["visits"][0]["tasks"][0]["amountsOrdered"]["planAmount"]);
                // The order card shows the order under its permanent id.
                Assert.Contains($"TextView#order \"{order["id"]}\"", screens[^1]);
            }
        }

        [Fact]
        public void J25_DriverOpensTheOrderFromTheRouteList()
        {
            using var app = new AppSession();
            var screens = app.Run(NewOrder());

            // The title carries the id the backend stored, so the id is read from the backend
            // after the run.
            long orderId = (long)NewRoute(app)["orders"][0]["id"];
            Assert.Contains($"== MainActivity \"Tilaus: {orderId}\"", screens[^1]);
            Assert.Contains("TextView#customerReferenceText3 \"Peltolan Tukku Oy\"", screens[^1]);
            Assert.Contains("TextView#open_order_load_place_name \"Hiidenmäen louhos\"", screens[^1]);
            Assert.Contains("TextView#unload_place_name \"Kelloniemen halli\"", screens[^1]);
            // Lopeta on the state button shows that the order is still running.
            Assert.Contains("TextView#changeStateButtonText \"Lopeta\"", screens[^1]);
        }

        [Fact]
        public void J23_DriverStartsAndStopsWorkingTimeForTheOrder()
        {
            using var app = new AppSession();
            // The same button is tapped twice: the first tap starts working time and the second
            // stops it.
            var screens = app.Run(NewOrder().Concat(new[] { "tap workTimeButton", "tap workTimeButton" }).ToArray());

            Assert.Contains("TextView#workTimeText \"Lopeta työt\"", screens[^2]);
            Assert.Contains("ImageButton#plus", screens[^2]);
            Assert.Contains("TextView#workTimeText \"Aloita työt\"", screens[^1]);
            lock (app.State.Sync)
            {
                // Single() requires exactly one working-time record, so stopping fills endDt on
                // the record that was started instead of adding a second one.
                var workingTime = app.State.List("workingTimes").Single();
                Assert.Equal((long)NewRoute(app)["route"]["id"], (long)workingTime["routeId"]);
                Assert.Equal("sulo", (string)workingTime["userIdent"]);
                Assert.NotNull(workingTime["startDt"]);
                Assert.NotNull(workingTime["endDt"]);
            }
        }

        [Fact]
        public void J26_DriverRecordsTheLoadingDoneHere()
        {
            using var app = new AppSession();
            var screens = app.Run(NewOrder().Concat(new[]
            {
                "tap finnish_loading", "item editTextSelectedLoader 1", "type editTextAmount 23.5", "tap okButton", "wait 2",
            }).ToArray());

            // screens[^3] is the screen after the amount is typed, with loader item 1 still
            // chosen.
            Assert.Contains("Spinner#editTextSelectedLoader = [1] \"Pyöräkuormaaja 1, Hiidenmäki\"", screens[^3]);
            // 23.5 of the planned 24 t.
            Assert.Contains("TextView#amount_string \"23.5/24 t\"", screens[^1]);
            Assert.Contains("TextView#load_start_time \"Lastaus: ", screens[^1]);
            lock (app.State.Sync)
            {
                // Visit 0 is the pickup visit, and recording the loading marks it as departed.
                var pickupVisit = NewRoute(app)["route"]["visits"][0];
                Assert.NotNull(pickupVisit["departed"]);
                Assert.Equal(23.5, (double)pickupVisit["tasks"][0]["amountsOrdered"]["amount"]);
                Assert.Equal("PK-1", (string)pickupVisit["tasks"][0]["loader"]["ident"]);
            }
        }

        [Fact]
        public void J27_CargoWeightIsGrossMinusTare()
        {
            using var app = new AppSession();
            // Kuusirannan työmaa takes no loading requests, and tn is a weight unit: the calculator is offered.
            var screens = app.Run(NewOrder(departure: 2, unit: 3).Concat(new[]
            {
                "tap finnish_loading", "tap calculateWeightButton", "type ownWeight 12", "type totalWeight 10",
                "type totalWeight 36.5", "tap okButton", "tap calculateWeightButton",
            }).ToArray());

            // A negative cargo weight is shown but cannot be taken.
            var negative = screens[^4].Substring(screens[^4].IndexOf("-- dialog"));
            // Only the dialog part is checked, because the screen beneath it has its own okButton.
            // Here gross 10 minus tare 12 gives -2.
            Assert.Contains("TextView#cargoWeight \"-2 tn\"", negative);
            Assert.DoesNotContain("okButton", negative);
            // After the gross is retyped: 36.5 - 12 = 24.5.
            Assert.Contains("TextView#cargoWeight \"24.5 tn\"", screens[^3]);
            // OK copies the cargo weight into the amount field and closes the dialog.
            Assert.Contains("EditText#editTextAmount \"24.5\"", screens[^2]);
            Assert.DoesNotContain("-- dialog", screens[^2]);
            // The vehicle's own weight is kept (in kg) and shown again in the unit.
            Assert.Contains("EditText#ownWeight \"12\"", screens[^1]);
        }

        [Fact]
        public void J28_DriverSendsALoadingRequest()
        {
            using var app = new AppSession();
            var screens = app.Run(RequestLoading);

            // Once the request is sent, the pickup row's time text changes to the request text.
            Assert.Contains("TextView#load_start_time \"Lastauspyyntö", screens[^1]);
            var route = NewRoute(app)["route"];
            var request = LoadingRequest(app, (long)route["id"]);
            Assert.Equal("REQUEST", (string)request["state"]);
            Assert.Equal("KVX-512", (string)request["vehicleIdent"]);
            Assert.Equal(3001, (long)request["placeId"]);
            Assert.Equal(8001, (long)request["cargoId"]);
            // The request points to the pickup task of the new route's first visit.
            Assert.Equal((long)route["visits"][0]["tasks"][0]["id"], (long)request["taskId"]);
        }

        [Fact]
        public void J29_DriverCancelsTheLoadingRequest()
        {
            using var app = new AppSession();
            // Counting from the end: ^3 follows the working-time tap, ^2 the cancel, and ^1 the
            // wait.
            var screens = app.Run(RequestLoading.Concat(new[] { "tap workTimeButton", "tap cancel_loading_request", "wait 1" }).ToArray());

            Assert.Contains("TextView#load_start_time \"Lastauspyyntö lähetetty\"", screens[^3]);
            Assert.Contains("Button#cancel_loading_request", screens[^3]);
            Assert.DoesNotContain("cancel_loading_request", screens[^1]);
            Assert.Contains("Button#finnish_loading", screens[^1]);
            // The backend keeps the request and marks it CANCELED.
            Assert.Equal("CANCELED", (string)LoadingRequest(app, (long)NewRoute(app)["route"]["id"])["state"]);
        }

        [Fact]
        public void J30_DriverIsToldWhenTheLoaderHasFinished()
        {
            using var app = new AppSession();
            // Cancelling stops the polling loop once the run ends, even if no request ever reached
            // the backend.
            using var done = new CancellationTokenSource();
            // The loader finishes the request as soon as it reaches the backend.
            var loader = Task.Run(async () =>
            {
                while (!done.IsCancellationRequested)
                {
                    lock (app.State.Sync)
                    {
                        // The match uses only the state and the vehicle, so the first REQUEST of
                        // KVX-512 is taken.
                        var request = app.State.List("loadingRequests").Select(r => r.AsObject()).FirstOrDefault(r => (string)r["state"] == "REQUEST" && (string)r["vehicleIdent"] == "KVX-512");
                        if (request != null)
                        {
                            // All three fields change inside one lock, so the app's sync never
                            // sees a finished request without its amount or loader.
                            request["state"] = "FINISHED";
                            request["loadedAmount1"] = new JsonObject { ["unitId"] = 1, ["amount"] = 23.8 };
                            request["loader"] = new JsonObject { ["ident"] = "PK-1" };
                            // Returning after one request means the loop finishes a request only
                            // once.
                            return;
                        }
                    }
                    // The delay sits outside the lock, so the backend is not blocked while the
                    // loop waits.
                    await Task.Delay(100);
                }
            });
            // The 30-second synchronisation asks for the request's state.
            var screens = app.Run(RequestLoading.Concat(new[] { "wait 35", "notification Lastauspyyntö suoritettu" }).ToArray());
            done.Cancel();

            // screens[^2] follows the 35 s wait that covers the 30-second sync. The notification
            // joins the cargo, the loaded amount with its unit, and the loader's name.
            Assert.Contains("notification: Lastauspyyntö suoritettu: Murske 0/16 23.8 t   Kuormaaja: Pyöräkuormaaja 1, Hiidenmäki", screens[^2]);
            Assert.Contains("OpenOrderCreateTaskPairFragment", screens[^1]);
            // Opening the notification shows the loading form filled in from the finished request,
            // with 23.8 t and the loader fixed.
            Assert.Contains("EditText#editTextAmount \"23.8\"", screens[^1]);
            Assert.Contains("Spinner#editTextSelectedLoader = [1] \"Pyöräkuormaaja 1, Hiidenmäki\" [disabled]", screens[^1]);
        }
    }
}
