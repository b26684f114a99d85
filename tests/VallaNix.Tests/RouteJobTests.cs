/*
 * Runs scripted driver steps in an AppSession and checks the screens it records and the stub
 * backend's route records. Each test extends a shared step list, such as the driver's login and
 * pull or urho's route 1003 script, and reads its screens from the end with ^ indices, so the last
 * screens line up with the last steps. Backend records are read and changed under app.State.Sync.
 * Two tests change them from a background task while the steps run, and await that task before
 * asserting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using BackendStub;

namespace VallaNix.Tests
{
    /// <summary>
    /// Route jobs: the route lists, pull to refresh, sorting, starting and finishing a route, the
    /// details dialogs, navigating to a stop, and the route cache following the database.
    /// </summary>
    public class RouteJobTests
    {
        /// <summary>urho's one route 1003, started and both its visits arrived at and ended from the route card.</summary>
        static readonly string[] UrhoDrivesRoute1003 =
        {
            "type login_username urho", "type login_password ajo2", "type login_vehicle_ident JRP-208", "tap login_login_button", "wait 2",
            "tap swipe_to_refresh", "wait 2", "location 62.25 25.91", "tap change_state", "wait 2",
            "tap visit_item_action", "wait 1", "menu visit_menu_end", "dialog Yes", "wait 1",
            "tap route_list[0]/visits[1]/visit_item_action", "wait 1", "menu visit_menu_end", "dialog Yes", "wait 1",
        };

        /// <summary>
        /// Returns the inner "route" object of a FindRoute record: started, finished and cancel
        /// live there, while acked and vehicleIdent sit on the outer record. The helper takes no
        /// lock, so callers hold app.State.Sync.
        /// </summary>
        static JsonObject Route(AppSession app, long id) => (JsonObject)app.State.FindRoute(id)["route"];

        [Fact]
        public void J6_DrawerOpensTheNewActiveAndFinishedLists()
        {
            using var app = new AppSession();
            var screens = app.Run(AppSession.DriverWithRoutes.Concat(new[]
            {
                "menu home", "menu navigation_activeRoutes", "menu home", "menu navigation_oldRoutes",
            }).ToArray());
            // screens[^4] follows the first added "menu home", the open drawer; [x] marks the
            // checked item, here the new routes list with its count of 2.
            string drawer = screens[^4];
            Assert.Contains("navigation_newRoutes(New routes (2))[x]", drawer);
            Assert.Contains("navigation_activeRoutes(Active routes (0))", drawer);
            Assert.Contains("Murskeajo Kuusirantaan", drawer);
            // Nothing is started yet, so the active list is empty. The finished list (screens[^1])
            // must not show the unfinished route.
            Assert.Contains("== MainActivity \"Active routes\"", screens[^3]);
            Assert.Contains("RecyclerView#route_list (0 items)", screens[^3]);
            Assert.Contains("== MainActivity \"Finished routes\"", screens[^1]);
            Assert.DoesNotContain("Murskeajo Kuusirantaan", screens[^1]);
        }

        [Fact]
        public void J7_PullToRefreshBringsTheAssignedRoutesAndAcknowledgesThem()
        {
            using var app = new AppSession();
            var screens = app.Run(AppSession.DriverWithRoutes);
            // The third-last screen of the driver steps comes before the pull and the last one
            // after it.
            Assert.Contains("No routes available.", screens[^3]);
            Assert.Contains("RecyclerView#route_list (2 items)", screens[^1]);
            Assert.Contains("Lavatavarat Vehkalaan", screens[^1]);
            Assert.DoesNotContain("No routes available.", screens[^1]);
            // Only the routes this pull brought, 1001 and 1002, are acknowledged.
            lock (app.State.Sync)
            {
                Assert.True(BackendState.Bool(app.State.FindRoute(1001)["acked"]));
                Assert.True(BackendState.Bool(app.State.FindRoute(1002)["acked"]));
                Assert.False(BackendState.Bool(app.State.FindRoute(1003)["acked"]));
            }
        }

        [Fact]
        public void J8_SortMenuReordersTheListByUnloadingDay()
        {
            // Route 1002 unloads a day after route 1001.
            using var app = new AppSession(AppSession.SampleDataWith(data =>
            {
                // Rewrites the date part of both planned times of every visit of the second sample
                // route, moving it one day later than the first.
                foreach (var visit in data["routes"][1]["route"]["visits"].AsArray())
                {
                    visit["planArriveDT"] = visit["planArriveDT"].ToString().Replace("2025-05-12", "2025-05-13");
                    visit["planDepartDT"] = visit["planDepartDT"].ToString().Replace("2025-05-12", "2025-05-13");
                }
            }));
            var screens = app.Run(AppSession.DriverWithRoutes.Concat(new[]
            {
                "menu ab4_main_fragment_menu_sort_numer", "menu ab4_main_fragment_menu_sort_recent",
            }).ToArray());
            // True when route 1001's title appears above route 1002's on the screen.
            Func<string, bool> firstIsRoute1001 = screen => screen.IndexOf("Murskeajo Kuusirantaan") < screen.IndexOf("Lavatavarat Vehkalaan");
            // Before sorting, 1001 is first; sorting by number puts 1002 first; sorting by newest
            // restores 1001. The \n in the last check pins the unchecked number item at the end of
            // the menu line.
            Assert.True(firstIsRoute1001(screens[^3]));
            Assert.False(firstIsRoute1001(screens[^2]));
            Assert.Contains("sort_recent(Sort by newest), ab4_main_fragment_menu_sort_numer(Sort by number)[x]", screens[^2]);
            Assert.True(firstIsRoute1001(screens[^1]));
            Assert.Contains("sort_recent(Sort by newest)[x], ab4_main_fragment_menu_sort_numer(Sort by number)\n", screens[^1]);
        }

        [Fact]
        public async Task J9_StartingARouteSendsTheStartAndMovesItToTheActiveList()
        {
            using var app = new AppSession();
            // Once route 1002 is started, the backend assigns route 1003 to the vehicle too: the pull on
            // the active routes brings it.
            var assign = Task.Run(() =>
            {
                // Checks every 20 ms for up to 90 s. If route 1002 never starts, the task ends
                // without assigning route 1003.
                for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromSeconds(90); Thread.Sleep(20))
                {
                    lock (app.State.Sync)
                    {
                        if (Route(app, 1002)["started"] != null)
                        {
                            app.State.FindRoute(1003)["vehicleIdent"] = "KVX-512";
                            return;
                        }
                    }
                }
            });
            var screens = app.Run(AppSession.DriverWithRoutes.Concat(new[] { "location 62.24 25.72", "tap change_state", "wait 2", "tap swipe_to_refresh", "wait 2", "menu home" }).ToArray());
            await assign;
            Assert.Contains("== MainActivity \"Active routes\"", screens[^1]);
            Assert.Contains("Lavatavarat Vehkalaan", screens[^1]);
            Assert.Contains("Button#visit_item_action \"Arrive\"", screens[^1]);
            // New routes (2) counts 1001 and the newly assigned 1003; active routes (1) counts the
            // started 1002.
            Assert.Contains("navigation_newRoutes(New routes (2)), navigation_activeRoutes(Active routes (1))[x]", screens[^1]);
            lock (app.State.Sync)
            {
                // The start carries the location set just before tapping change_state.
                Assert.Contains("62.24", Route(app, 1002)["started"].ToJsonString());
                Assert.Null(Route(app, 1001)["started"]);
            }
        }

        [Fact]
        public void J10_FinishingAHazmatRouteTakesTheDriversSignatureAndSendsTheFinish()
        {
            using var app = new AppSession(AppSession.SampleDataWith(data =>
                data["routes"][2]["orders"][0]["orderRows"][0]["hazardousMaterial"] = new JsonObject { ["unNumber"] = 1202, ["officialName"] = "DIESELÖLJY", ["hazardClass"] = "3" }));
            var screens = app.Run(UrhoDrivesRoute1003.Concat(new[]
            {
                "tap change_state", "back", "menu home", "menu navigation_activeRoutes", "tap change_state", "tap Ges_Signature", "type Edt_Signature_Clarification Urho K", "tap Btn_Signature_Ok", "wait 2", "menu home",
            }).ToArray());
            // The signature cancelled: the route stays active until it is signed.
            Assert.Contains("== SignatureActivity", screens[^10]);
            // From the end: ^10 follows the first change_state, which opens the signature; after
            // back, ^7 still offers to finish; ^6 follows the second change_state.
            Assert.Contains("Button#change_state \"Finish the route\"", screens[^7]);
            Assert.Contains("== SignatureActivity", screens[^6]);
            Assert.Contains("navigation_activeRoutes(Active routes (0))[x], navigation_oldRoutes(Finished routes (1))", screens[^1]);
            lock (app.State.Sync)
            {
                // The signed finish reaches the backend, and the typed clarification appears in
                // route 1003's record.
                Assert.NotNull(Route(app, 1003)["finished"]);
                Assert.Contains("Urho K", app.State.FindRoute(1003).ToJsonString());
            }
        }

        [Fact]
        public void J12_VisitInfoShowsTheOrdersNotes()
        {
            using var app = new AppSession();
            var screens = app.Run(AppSession.DriverWithRoutes.Concat(new[] { "item route_list 1", "tap route_list[1]/visits[0]/visit_item_info" }).ToArray());
            Assert.Contains("-- dialog \"Details\"", screens[^1]);
            Assert.Contains("Kuorma peitettävä", screens[^1]);
        }

        [Fact]
        public void J13_MapMenuOpensTheStopInAMapsApp()
        {
            using var app = new AppSession();
            // The first twelve steps end right after arriving at the first visit. The map item
            // then leaves the app with a geo intent holding the stop's coordinates and its
            // URL-encoded name.
            var screens = app.Run(UrhoDrivesRoute1003.Take(12).Append("menu visit_menu_map").ToArray());
            Assert.Contains("outside the app: Intent { act=android.intent.action.VIEW dat=geo:62.2511,25.9124?q=Hiidenm%C3%A4en%20louhos", screens[^1]);
        }

        [Fact]
        public async Task B2_RouteListFollowsARouteTheBackendCancels()
        {
            using var app = new AppSession();
            // Once the app has the route and its poll is acknowledged, the backend cancels it and
            // offers it again.
            var cancel = Task.Run(() =>
            {
                for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromSeconds(90); Thread.Sleep(20))
                {
                    lock (app.State.Sync)
                    {
                        // Until route 1002 is acknowledged, continue goes on to the 20 ms sleep
                        // and checks again. The lock is released before the pause below.
                        if (!BackendState.Bool(app.State.FindRoute(1002)["acked"]))
                        {
                            continue;
                        }
                    }
                    Thread.Sleep(700);
                    lock (app.State.Sync)
                    {
                        // Cancels the route and clears acked, so the record counts as
                        // unacknowledged again. The task returns after this one change.
                        Route(app, 1002)["cancel"] = true;
                        app.State.FindRoute(1002)["acked"] = false;
                    }
                    return;
                }
            });
            var screens = app.Run(AppSession.DriverWithRoutes.Concat(new[] { "tap swipe_to_refresh", "wait 2", "menu home" }).ToArray());
            await cancel;
            // screens[^4] ends the driver steps and still lists route 1002. After the next pull,
            // the list and the new-routes count drop to one.
            Assert.Contains("Lavatavarat Vehkalaan", screens[^4]);
            Assert.Contains("RecyclerView#route_list (1 items)", screens[^1]);
            Assert.DoesNotContain("Lavatavarat Vehkalaan", screens[^1]);
            Assert.Contains("navigation_newRoutes(New routes (1))", screens[^1]);
        }
    }
}
