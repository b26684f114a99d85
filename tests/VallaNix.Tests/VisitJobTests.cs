/*
 * Runs the visit flows of a planned route end to end against the stub backend, then tests the task
 * rules behind them directly on RealmRoute, RealmVisit and RealmTask objects. The end-to-end tests
 * drive an AppSession with steps built on urho's started route or the shared driver steps, and
 * index its screens from the end. They read visits and tasks under app.State.Sync through two
 * lookup helpers. The rule tests build a route with NewVisit and NewTask, run the adapters inside
 * InProcessApp.Run and assert on the objects afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Runtime;
using Android.Support.V7.Widget;
using BackendStub;
using SkiaSharp;

namespace VallaNix.Tests
{
    /// <summary>
    /// Visit jobs of a planned route: arriving at a visit, task amounts and waybill, package
    /// codes, the recipient's signature, ending a visit, reclamations and task notes.
    /// </summary>
    public class VisitJobTests
    {
        /// <summary>Driver urho logs in, fetches his one route 1003 (visits 2005 and 2006) and starts it.</summary>
        static readonly string[] UrhoRouteStarted =
        {
            "type login_username urho", "type login_password ajo2", "type login_vehicle_ident JRP-208", "tap login_login_button", "wait 2",
            "tap swipe_to_refresh", "wait 2", "tap change_state", "wait 2",
        };

        /// <summary>
        /// Finds a visit by visitId among the route's visits. Single throws when none or several
        /// match, so a wrong id fails at the lookup.
        /// </summary>
        static JsonObject Visit(AppSession app, long routeId, long visitId)
        {
            return app.State.FindRoute(routeId)["route"]["visits"].AsArray().OfType<JsonObject>().Single(v => BackendState.Long(v["visitId"]) == visitId);
        }

        /// <summary>
        /// Expects exactly one task on the visit; Single throws otherwise.
        /// </summary>
        static JsonObject Task(JsonObject visit) => visit["tasks"].AsArray().OfType<JsonObject>().Single();

        [Fact]
        public void J14_DriverArrivesAtAVisitAndOpensIt()
        {
            using var app = new AppSession();
            // screens[^2] still offers Arrive on the first visit; tapping it sends the arrival and
            // opens the visit.
            var screens = app.Run(UrhoRouteStarted.Append("tap visit_item_action").ToArray());
            Assert.Contains("Button#visit_item_action \"Arrive\"", screens[^2]);
            Assert.Contains("VisitFragment", screens[^1]);
            Assert.Contains("TextView#locationName \"Hiidenmäen louhos\"", screens[^1]);
            lock (app.State.Sync)
            {
                // ?[] lets a missing arrived object reach the null check instead of throwing.
                Assert.NotNull(Visit(app, 1003, 2005)["arrived"]?["dt"]);
                Assert.Null(Visit(app, 1003, 2005)["departed"]);
            }
        }

        [Fact]
        public void J15_DriverReadsTheWaybillWithTheCameraAndTypesTheAmount()
        {
            using var app = new AppSession();
            // Arriving at the next visit posts the route, and with it the first visit's task.
            var screens = app.Run(UrhoRouteStarted.Concat(new[]
            {
                "tap visit_item_action", "tap waybillBarcodeButton", "scan RK-7001", "type actualAmount 28.5", "back", "tap visits[1]/visit_item_action",
            }).ToArray());
            // screens[^4] follows the scan step, and the scanned code is already in the waybill
            // field.
            Assert.Contains("EditText#waybillNum \"RK-7001\"", screens[^4]);
            lock (app.State.Sync)
            {
                // The scan and the typed 28.5 both reach the first visit's task, the amount as
                // amountsOrdered.amount.
                var task = Task(Visit(app, 1003, 2005));
                Assert.Equal("RK-7001", BackendState.Str(task["waybillnumber"]));
                Assert.Equal(28.5, task["amountsOrdered"]["amount"].GetValue<double>());
            }
        }

        [Fact]
        public void J16_DriverScansPackageCodesWithTheCameraAndTheZebraScanner()
        {
            using var app = new AppSession();
            // Route 1002 (its first visit's pickup must read both its planned codes) is listed first.
            var screens = app.Run(AppSession.DriverWithRoutes.Concat(new[]
            {
                "tap change_state", "wait 2", "tap visit_item_action", "tap packageCodeButton",
                "tap readCodeButton", "scan JK0015502001", "scan JK0015502002", "scan JK0015502999", "back", "menu visit_menu_end", "dialog positive",
            }).ToArray());
            // Counting the screen before the first step as screens[0], opened follows "tap
            // packageCodeButton". opened + 2 follows the first scan and still asks for all units.
            // opened + 3 follows the second planned code, when all planned codes are read. opened
            // + 4 shows the extra, unplanned code.
            int opened = AppSession.DriverWithRoutes.Length + 4;
            Assert.Contains("TextView#packageReadStatus \"Kuittaa kaikki kuljetusyksiköt\"", screens[opened]);
            Assert.Contains("TextView#packageReadStatus \"Kuittaa kaikki kuljetusyksiköt\"", screens[opened + 2]);
            Assert.Contains("TextView#packageReadStatus \"Kuljetusyksiköt kuitattu.\"", screens[opened + 3]);
            Assert.Contains("toast: Kaikki koodit luettu", screens[opened + 3]);
            Assert.Contains("\"JK0015502999\"", screens[opened + 4]);
            Assert.Contains("\"End the visit?\"", screens[^2]);
            lock (app.State.Sync)
            {
                // All three codes, the unplanned one included, are stored on the task in reading
                // order.
                var codes = Task(Visit(app, 1002, 2003))["readPackages"].AsArray().Select(p => BackendState.Str(p["identificationCode"]));
                Assert.Equal(new[] { "JK0015502001", "JK0015502002", "JK0015502999" }, codes);
                Assert.NotNull(Visit(app, 1002, 2003)["departed"]);
            }
        }

        [Fact]
        public void J17_RecipientSignsTheDeliveryAndTheSignatureIsSent()
        {
            using var app = new AppSession();
            var screens = app.Run(UrhoRouteStarted.Concat(new[]
            {
                "tap visits[1]/visit_item_action", "menu visit_menu_show_signature", "tap Btn_Signature_Ok", "dialog positive",
                "tap Ges_Signature", "tap Ges_Signature", "type Edt_Signature_Clarification Rauni Ruokosuo", "tap Btn_Signature_Ok",
                "menu visit_menu_end", "dialog positive",
            }).ToArray());
            // From the end: ^9 opens the signature screen, and ^8 refuses an empty signature. Two
            // taps then draw on the pad, and ^3, after OK, shows the menu's second signature item.
            Assert.Contains("== SignatureActivity", screens[^9]);
            Assert.Contains("\"Sign first.\"", screens[^8]);
            Assert.Contains("visit_menu_show_signature2", screens[^3]);
            lock (app.State.Sync)
            {
                var acknowledgement = Visit(app, 1003, 2006)["customerAcknowledgements"].AsArray().Single();
                Assert.Equal("Rauni Ruokosuo", BackendState.Str(acknowledgement["signerName"]));
                // The signature is sent as Base64 under signature.base64 and decoded here with
                // SkiaSharp.
                using var signature = SKBitmap.Decode(Convert.FromBase64String(BackendState.Str(acknowledgement["signature"]["base64"])));
                // The strokes are drawn in black on white: the image is not blank.
                Assert.Contains(signature.Pixels, p => p.Red < 128);
                Assert.Contains(signature.Pixels, p => p.Red > 128);
            }
        }

        [Fact]
        public void J18_DriverEndsTheVisitAndDeparts()
        {
            using var app = new AppSession();
            var screens = app.Run(UrhoRouteStarted.Concat(new[] { "tap visit_item_action", "menu visit_menu_end", "dialog positive" }).ToArray());
            // Only the first visit ends: its departure is sent and its card offers Open, while
            // visit 2006 stays undeparted.
            Assert.Contains("\"End the visit?\"", screens[^2]);
            Assert.Contains("ActiveRoutesFragment", screens[^1]);
            Assert.Contains("Button#visit_item_action \"Open\"", screens[^1]);
            lock (app.State.Sync)
            {
                var visit = Visit(app, 1003, 2005);
                Assert.NotNull(visit["departed"]?["dt"]);
                // No amount was typed, yet the task is sent with 30.0. The rule test below takes a
                // missing realized amount from the plan.
                Assert.Equal(30.0, Task(visit)["amountsOrdered"]["amount"].GetValue<double>());
                Assert.Null(Visit(app, 1003, 2006)["departed"]);
            }
        }

        [Fact]
        public void J19_B1_DriverReportsAReclamationWithAPhotoThatTheSyncSends()
        {
            using var app = new AppSession();
            // Takes an app drawable five directories above the test output directory as the photo.
            string photo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../VallaNix/Resources/drawable/start_control_24dp.png"));
            // The report and its photo are stored after the arrival was sent; only the task
            // scheduler's synchronisation (every 30 s) sends them.
            var screens = app.Run(UrhoRouteStarted.Concat(new[]
            {
                "tap visit_item_action", "tap reclamationButton", "menu reclamation_menu_image", "photo " + photo,
                "type reason_value_id Kuorma kastunut", "tap accept_button_id", "wait 30",
            }).ToArray());
            // screens[^4] follows the photo step and lists its one image; screens[^2] follows
            // accepting the report.
            Assert.Contains("RecyclerView#images_id (1 items)", screens[^4]);
            Assert.Contains("toast: The report was saved.", screens[^2]);
            lock (app.State.Sync)
            {
                var reclamation = Visit(app, 1003, 2005)["reclamations"].AsArray().Single();
                Assert.Equal("Kuorma kastunut", BackendState.Str(reclamation["Info"]));
                // The stub's Files are keyed by the last path segment of the attachment's fileUri,
                // and the stored upload must decode as a JPEG image.
                string uri = BackendState.Str(reclamation["PreStoredAttachments"][0]["fileUri"]);
                var file = app.State.Files[uri.Substring(uri.LastIndexOf('/') + 1)];
                Assert.Equal("image/jpeg", file.ContentType);
                Assert.NotNull(SKBitmap.Decode(file.Content));
            }
        }

        [Fact]
        public void J20_DriverAddsANoteToATask()
        {
            using var app = new AppSession();
            var screens = app.Run(UrhoRouteStarted.Concat(new[]
            {
                "tap visit_item_action", "tap additionalInfoButton", "type additional_info_text Kuorma peitetty", "tap additional_info_ok",
                "menu visit_menu_end", "dialog positive",
            }).ToArray());
            // ^5 follows additionalInfoButton; ^3, after OK, is back on the visit before it is
            // ended.
            Assert.Contains("AdditionalInfoFragment", screens[^5]);
            Assert.Contains("VisitFragment", screens[^3]);
            lock (app.State.Sync)
            {
                var info = Task(Visit(app, 1003, 2005))["taskAdditionalInfos"].AsArray().Single();
                Assert.Equal("Kuorma peitetty", BackendState.Str(info["infoText"]));
                // The note is sent with targetOffice false.
                Assert.False(BackendState.Bool(info["targetOffice"]));
            }
        }
    }

    /// <summary>
    /// The rules the visit jobs rest on: the task validation before a visit ends, and the package
    /// code reading.
    /// </summary>
    [Collection(nameof(InProcessApp))]
    public class VisitRuleTests
    {
        /// <summary>
        /// Creates a task linked both ways to its visit, with one EUR planned package per code.
        /// Every task built here gets waybill RK-1, so they all share one waybill.
        /// </summary>
        static RealmTask NewTask(RealmVisit visit, long id, string subtype, string readMode, params string[] plannedCodes)
        {
            var task = new RealmTask { Id = id, Subtype = subtype, MandatoryPackageRead = readMode, WaybillNumber = "RK-1", Visit = visit };
            foreach (var code in plannedCodes)
            {
                task.PlannedPackages.Add(new RealmPackage { IdentificationCode = code, PackageTypeIdent = "EUR" });
            }
            visit.Tasks.Add(task);
            return task;
        }

        /// <summary>
        /// Creates a visit linked both ways to its route.
        /// </summary>
        static RealmVisit NewVisit(RealmRoute route, long id)
        {
            var visit = new RealmVisit { Id = id, Route = route };
            route.Visits.Add(visit);
            return visit;
        }

        [Fact]
        public void EndingAVisitTakesAMissingRealizedAmountFromThePlanAndFailsWithoutBoth()
        {
            var route = new RealmRoute { Id = 1 };
            var visit = NewVisit(route, 11);
            var typed = NewTask(visit, 101, "DELIV", "NO");
            typed.AmountsOrdered = new RealmAmounts { RealAmount = 4 };
            typed.AmountsPlanned = new RealmAmounts { PlannedAmount = 5 };
            var planned = NewTask(visit, 102, "DELIV", "NO");
            planned.AmountsOrdered = new RealmAmounts();
            planned.AmountsPlanned = new RealmAmounts { PlannedAmount = 6 };

            (bool, Android.App.Dialog) Validate() => InProcessApp.Run(() =>
            {
                // Each validation loads the visit into a fresh adapter. Result blocks until
                // validation ends, and the dialog it opened, if any, is read back from the device.
                var adapter = new TasksAdapter();
                new RecyclerView(AndroidDevice.Application).SetAdapter(adapter);
                adapter.Load(visit);
                return (adapter.Validate().Result, AndroidDevice.OpenDialog);
            });

            var (valid, dialog) = Validate();
            Assert.True(valid);
            Assert.Null(dialog);
            // The typed 4 is kept over the planned 5, and the second task's empty realized amount
            // is filled from its plan, 6.
            Assert.Equal(4.0, typed.AmountsOrdered.RealAmount);
            Assert.Equal(6.0, planned.AmountsOrdered.RealAmount);

            // With neither a realized nor a planned amount, validation fails and opens a dialog,
            // which is dismissed so it does not stay open.
            planned.AmountsOrdered.RealAmount = null;
            planned.AmountsPlanned.PlannedAmount = null;
            (valid, dialog) = Validate();
            Assert.False(valid);
            Assert.NotNull(dialog);
            InProcessApp.Run(() => dialog.Dismiss());
        }

        [Fact]
        public void PackageCodesAreReadOnceAndAllOrOneOfTheWaybillMustBeRead()
        {
            var route = new RealmRoute { Id = 2 };
            // Task 201 must read A1 and A2 (ALL). Task 202 is its delivery through the task pair
            // and has no planned codes of its own.
            var pickup = NewTask(NewVisit(route, 21), 201, "PICKUP", "ALL", "A1", "A2");
            var delivery = NewTask(NewVisit(route, 22), 202, "DELIV", "ALL");
            route.TaskPairs.Add(new RealmTaskPair { PickupTaskId = 201, DeliveryTaskId = 202 });
            var combinedVisit = NewVisit(route, 23);
            var combined1 = NewTask(combinedVisit, 203, "LOAD", "COMBINED", "C1", "C2");
            var combined2 = NewTask(combinedVisit, 204, "LOAD", "COMBINED", "C3");

            InProcessApp.Run(() =>
            {
                var adapter = new PackageCodesAdapter();
                adapter.Load(pickup);
                adapter.ReadCode("A1", null);
                adapter.ReadCode("A1", null);
            });
            // ALL: every planned code must be read; a code read twice is kept once.
            Assert.Equal(new[] { "A1" }, pickup.ReadPackages.Select(p => p.IdentificationCode));
            // The read package takes its type, EUR, from the matching planned package.
            Assert.Equal("EUR", pickup.ReadPackages[0].PackageTypeIdent);
            Assert.True(pickup.PackageCodesNeedScanning());
            Assert.Equal(new[] { "A2" }, pickup.GetUnScannedPackageCodes());
            // The delivery expects the codes read at its pickup.
            Assert.Equal(new[] { "A1" }, delivery.GetUnScannedPackageCodes());

            InProcessApp.Run(() =>
            {
                var adapter = new PackageCodesAdapter();
                adapter.Load(pickup);
                adapter.ReadCode("A2", null);
                // A separate adapter loads both COMBINED tasks. Reading C3, planned only on task
                // 204, also fills task 203's read codes.
                adapter = new PackageCodesAdapter();
                adapter.Load(combined1);
                adapter.Load(combined2);
                adapter.ReadCode("C3", null);
            });
            // With A2 read, the pickup is complete, but nothing has been read at the delivery, so
            // it still needs scanning.
            Assert.False(pickup.PackageCodesNeedScanning());
            Assert.Empty(pickup.GetUnScannedPackageCodes());
            Assert.True(delivery.PackageCodesNeedScanning());
            // COMBINED: one planned code of the waybill marks every code of those tasks read.
            Assert.Equal(new[] { "C1", "C2" }, combined1.ReadPackages.Select(p => p.IdentificationCode));
            Assert.False(combined1.PackageCodesNeedScanning());
            Assert.False(combined2.PackageCodesNeedScanning());
        }
    }
}
