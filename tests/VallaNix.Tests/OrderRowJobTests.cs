/*
 * Runs UI scripts for jobs on the rows of a driver's own order, then checks the stub backend's
 * copy of the route. The scripts are built from shared arrays: the login, the drawer's new-order
 * entry, a customer choice, the filled form with the order opened, optionally working time with a
 * 20 t loading, and a finish that answers two dialogs. OpenOrders takes snapshots of the routes
 * holding an open order under the state lock, and Tasks flattens a snapshot into pairs of visit
 * and task for one subtype. OrderRowRuleTests calls the app's database and its backend error
 * handling directly inside InProcessApp.Run, and removes the route it wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;

namespace VallaNix.Tests
{
    /// <summary>
    /// The jobs on the rows of a driver's own (open) order: unloading, the customer's signature,
    /// hazardous-material details and their acknowledgement, photos, the customer, and copying.
    /// Each starts from a new order made from the drawer's "New order".
    /// </summary>
    public class OrderRowJobTests
    {
        /// <summary>
        /// Opens the new-order form. The customer choice is kept separate, so a test can leave it
        /// out or put other steps before it.
        /// </summary>
        static readonly string[] OpenNewOrder = { "menu home", "menu creationsNavigationFragment" };

        /// <summary>
        /// Picks item 1 of the customer list. The test without a customer later picks item 0
        /// instead, which the backend stores as customer 7002.
        /// </summary>
        static readonly string[] ChooseCustomer = { "tap customerSelector/buttonSearch", "item list_select_items 1" };

        /// <summary>From Hiidenmäen louhos to Kelloniemen halli, 20 t of Murske 0/16; then the order is opened from the active routes.</summary>
        static readonly string[] FillNewOrder =
        {
            "tap departureLocationSelector/buttonSearch", "item list_select_items 0",
            "tap destinationLocationSelector/buttonSearch", "item list_select_items 1",
            "tap cargoSelector/buttonSearch", "item list_select_items 0",
            "type editTextOrderAmount 20", "tap okButton", "wait 2", "tap card",
        };

        /// <summary>A new order of customer Rakennus Kelloniemi Oy.</summary>
        static readonly string[] NewOrder = AppSession.DriverLogin.Concat(OpenNewOrder).Concat(ChooseCustomer).Concat(FillNewOrder).ToArray();

        /// <summary>Work started and the row loaded ("done here") with 20 t.</summary>
        static readonly string[] NewOrderLoaded = NewOrder.Concat(new[] { "tap workTimeButton", "tap plus", "type editTextAmount 20", "tap okButton" }).ToArray();

        /// <summary>
        /// Finishing while rows are not driven asks twice, and both answers are positive. What
        /// comes next depends on the order: a signature when hazardous material is present, or a
        /// customer choice when none is set.
        /// </summary>
        static readonly string[] FinishWithUndrivenRows = { "tap changeStateButton", "dialog positive", "dialog positive" };

        [Fact]
        public void J31_DriverRecordsAnUnloading()
        {
            using var app = new AppSession();
            var screens = app.Run(NewOrderLoaded.Concat(new[]
            {
                "tap unload", "type editText_km 12", "type open_order_details_edittext Purettu portille", "tap save_button", "wait 1", "tap dropdown",
            }).ToArray());

            // screens[^5] follows the km entry and is still inside the unload fragment.
            Assert.Contains("OpenOrderUnloadFragment", screens[^5]);
            Assert.Contains("TextView#UnloadingTime", screens[^1]);
            // Once the row is unloaded, it no longer offers an unload button.
            Assert.DoesNotContain("Button#unload", screens[^1]);
            // Single() requires exactly one delivery task on the route.
            var delivery = Tasks(OpenOrders(app).Single(), "DELIV").Single();
            Assert.NotNull(delivery.Visit["departed"]);
            Assert.Equal(12, (double)delivery.Task["km"]);
            // The 20 t of the loading is carried over as the delivery's amount.
            Assert.Equal(20, (double)delivery.Task["amountsOrdered"]["amount"]);
            Assert.Contains(delivery.Task["taskAdditionalInfos"].AsArray(), i => (string)i["infoText"] == "Purettu portille");
        }

        [Fact]
        public void J26_LoadingsAfterTheUnloadingAreStoredAsNewTaskPairsOfTheOrder()
        {
            using var app = new AppSession();
            var screens = app.Run(NewOrderLoaded.Concat(new[]
            {
                "tap unload", "tap save_button", "wait 1",
                // Another unit makes a new row; the same row again a new pair of the row.
                "tap plus", "item editTextSelectedUnit 1", "type editTextAmount 5", "tap okButton", "wait 2",
                "tap taskPairTableLayout[0]/plus", "type editTextAmount 7", "tap okButton", "wait 2",
            }).ToArray());

            // The first row's pickups add up to 20 + 7 = 27 against the 20 t ordered. The row in
            // unit item 1 shows just 5 m3.
            Assert.Contains("TextView#amount_string \"27/20 t\"", screens[^1]);
            Assert.Contains("TextView#amount_string \"5 m3\"", screens[^1]);
            var entry = OpenOrders(app).Single();
            var rows = entry["orders"].AsArray().Single()["orderRows"].AsArray().Select(r => (long)r["id"]).ToArray();
            Assert.Equal(2, rows.Length);
            var pickups = Tasks(entry, "PICKUP").Select(p => p.Task).ToArray();
            // There are three pickups in route order: the first row, the new m3 row, then the
            // first row again.
            Assert.Equal(new[] { rows[0], rows[1], rows[0] }, pickups.Select(t => (long)t["orderRowId"]));
            // taskPairs pairs the pickups and deliveries in the same order as the tasks appear in
            // the visits.
            Assert.Equal(pickups.Select(t => (long)t["id"]), entry["route"]["taskPairs"].AsArray().Select(p => (long)p["pickupTaskId"]));
            Assert.Equal(Tasks(entry, "DELIV").Select(d => (long)d.Task["id"]), entry["route"]["taskPairs"].AsArray().Select(p => (long)p["deliveryTaskId"]));
        }

        [Fact]
        public void J32_CustomerSignsTheLoading()
        {
            using var app = new AppSession();
            var screens = app.Run(NewOrder.Concat(new[]
            {
                "tap workTimeButton", "tap plus", "menu action_selled_order_row", "tap Ges_Signature",
                "type Edt_Signature_Clarification Eino 2", "tap Btn_Signature_Ok", "dialog positive",
                "type Edt_Signature_Clarification Eino Louhela", "tap Btn_Signature_Ok",
                "menu action_selled_order_row", "type editTextAmount 20", "tap okButton", "wait 2",
            }).ToArray());

            // Counting back over the 13 commands: ^11 follows the row menu that opens the
            // signature, ^8 the OK with a digit in the name, and ^4 the second try of the row
            // menu.
            Assert.Contains("== SignatureActivity", screens[^11]);
            // A name with a digit is refused; the dialog is dismissed and the name is typed again.
            Assert.Contains("The name cannot contain digits.", screens[^8]);
            Assert.Contains("toast: A signed row cannot be changed.", screens[^4]);
            var pickup = Tasks(OpenOrders(app).Single(), "PICKUP").Single();
            // The acknowledgement is stored on the pickup's visit.
            var acknowledgement = pickup.Visit["customerAcknowledgements"].AsArray().Single();
            Assert.Equal("Eino Louhela", (string)acknowledgement["signerName"]);
            // Only the start of the stored signature's base64 text is checked.
            Assert.StartsWith("iVBOR", (string)acknowledgement["signature"]["base64"]);
        }

        [Fact]
        public void J33_HazardousMaterialIsEnteredAndAcknowledgedAtTheEnd()
        {
            using var app = new AppSession();
            // The hazardous material is entered before the customer is chosen, and the order is
            // then finished at once.
            var screens = app.Run(AppSession.DriverLogin.Concat(OpenNewOrder).Concat(new[]
            {
                "tap showHazardousMaterialButton", "tap hazmat_waste_identifier/buttonSearch", "item list_select_items 1",
                "type hazmat_amount 20", "item hazmat_unit 1", "type hazmat_description Käytetty moottoriöljy", "tap hazmat_next",
            }).Concat(ChooseCustomer).Concat(FillNewOrder).Concat(FinishWithUndrivenRows).Concat(new[]
            {
                "tap Ges_Signature", "type Edt_Signature_Clarification Sulo Raanumäki", "tap Btn_Signature_Ok", "wait 2",
            }).ToArray());

            // Finishing opens the signature screen, and the last screen is back in the main
            // activity.
            Assert.Contains("== SignatureActivity", screens[^4]);
            Assert.Contains("== MainActivity", screens[^1]);
            var entry = OpenOrders(app).Single();
            // The route counts as finished only after the signature is given.
            Assert.NotNull(entry["route"]["finished"]);
            var row = entry["orders"][0]["orderRows"].AsArray().Single();
            // The waste identifier comes from list item 1.
            Assert.Equal("13 02 05", (string)row["hazardousMaterial"]["wasteIdentifier"]);
            Assert.Equal("Käytetty moottoriöljy", (string)row["hazardousMaterial"]["description"]);
            // Here the signature lands on the row's acknowledgements, not on a visit as in J32.
            Assert.Equal("Sulo Raanumäki", (string)row["acknowledgements"].AsArray().Single()["signerName"]);
        }

        [Fact]
        public void J34_DriverAttachesAPhotoToAnOrderRow()
        {
            using var app = new AppSession();
            string photo = Path.Combine(app.DataFolder, "kuorma.png");
            // Writes the base64 bytes into kuorma.png, the file that both photo commands feed in.
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII="));
            // The 35 s wait lets the sync run between the two photos, so the first photo is
            // uploaded before the second is attached.
            var screens = app.Run(NewOrderLoaded.Concat(new[]
            {
                "tap dropdown", "tap openImagesButton", "menu action_capture_image", "photo " + photo, "tap ImagesOk", "wait 35",
                "tap openImagesButton", "menu action_attach_image", "photo " + photo, "tap ImagesOk", "tap unload", "tap save_button", "wait 1",
                "tap changeStateButton", "dialog positive", "wait 1", "menu home", "menu navigation_oldRoutes", "tap card", "tap dropdown", "tap openImagesButton",
            }).ToArray());

            // Counted back from the 21 commands, screens[^18] follows the first photo.
            Assert.Contains("ThumbnailsRecyclerView (1 items)", screens[^18]);
            // The photos are kept; those of a finished order are only shown.
            Assert.Contains("ThumbnailsRecyclerView (2 items)", screens[^1]);
            // The images view of a finished order has neither capture nor OK.
            Assert.DoesNotContain("action_capture_image", screens[^1]);
            Assert.DoesNotContain("ImagesOk", screens[^1]);
            var delivery = Tasks(OpenOrders(app).Single(), "DELIV").Single();
            // Collects the attachments of all of the delivery's additional infos.
            var uris = delivery.Task["taskAdditionalInfos"].AsArray().SelectMany(i => i["preStoredAttachments"].AsArray()).Select(a => (string)a["fileUri"]);
            lock (app.State.Sync)
            {
                // Each photo is uploaded once, the first before the second is added.
                Assert.Equal(2, app.State.Files.Count);
                Assert.Equal(2, uris.Count());
                // The file name after the URI's last slash is the key of the stored upload, and
                // each upload is stored as image/jpeg.
                Assert.All(uris, uri => Assert.Equal("image/jpeg", app.State.Files[uri.Substring(uri.LastIndexOf('/') + 1)].ContentType));
            }
        }

        [Fact]
        public void J35_DriverGivesTheOrderAProvisionalCustomer()
        {
            using var app = new AppSession();
            // Tab 1 of the customer selection holds the form for a provisional customer.
            var screens = app.Run(NewOrder.Concat(new[]
            {
                "tap faye_editCustomerButton", "item selectCustomerTabLayout 1", "type provisionalCustomerName Mäkelän Sora Oy",
                "type provisionalCustomerEmail sora@makela.example", "menu menu_select_customer_ok", "wait 1",
            }).ToArray());

            Assert.Contains("TextView#customerReferenceText3 \"Mäkelän Sora Oy\"", screens[^1]);
            // The provisional customer is stored on the order itself.
            var customer = OpenOrders(app).Single()["orders"][0]["provisionalCustomer"];
            Assert.Equal("Mäkelän Sora Oy", (string)customer["name"]);
            Assert.Equal("sora@makela.example", (string)customer["email"]);
        }

        [Fact]
        public void AnOrderWithoutCustomerIsFinishedOnlyOnceOneIsChosen()
        {
            using var app = new AppSession();
            // No customer is chosen here, so finishing stops at the customer selection.
            var screens = app.Run(AppSession.DriverLogin.Concat(OpenNewOrder).Concat(FillNewOrder).Concat(FinishWithUndrivenRows).Concat(new[]
            {
                "menu menu_select_customer_ok", "back", "item item_container 0", "menu menu_select_customer_ok", "wait 2",
            }).ToArray());

            // screens[^6] follows the second dialog answer. ^5 shows the prompt raised by OK with
            // nothing chosen, and back then closes it.
            Assert.Contains("SelectCustomerFragment", screens[^6]);
            Assert.Contains("TextView#android:message \"Valitse asiakas\"", screens[^5]);
            var entry = OpenOrders(app).Single();
            Assert.NotNull(entry["route"]["finished"]);
            // List item 0 is customer 7002, as in J24.
            Assert.Equal(7002, (long)entry["orders"][0]["customerId"]);
        }

        [Fact]
        public void J36_DriverCopiesARowOfAFinishedOrder()
        {
            using var app = new AppSession();
            // Finishes the order at once, then opens it from the old routes and copies it.
            var screens = app.Run(NewOrder.Concat(FinishWithUndrivenRows).Concat(new[]
            {
                "wait 1", "menu home", "menu navigation_oldRoutes", "tap card", "tap copy", "wait 1",
            }).ToArray());

            Assert.Contains("Button#copy", screens[^3]);
            Assert.Contains("TextView#changeStateButtonText \"Lopeta\"", screens[^2]);
            // OpenOrders keeps the backend's order: the finished original comes first and the
            // running copy second.
            var orders = OpenOrders(app);
            Assert.Equal(2, orders.Length);
            Assert.NotNull(orders[0]["route"]["finished"]);
            Assert.Null(orders[1]["route"]["finished"]);
            // The copy is a new route with its own id.
            Assert.NotEqual((long)orders[0]["route"]["id"], (long)orders[1]["route"]["id"]);
            // The copy keeps the original's places and cargo.
            Assert.Equal(new long[] { 3001, 3005 }, orders[1]["route"]["visits"].AsArray().Select(v => (long)v["placeId"]));
            Assert.Equal(8001, (long)orders[1]["orders"][0]["orderRows"][0]["cargoId"]);
        }

        /// <summary>The backend's copies of the routes with an open order (the driver's own), in the order they came.</summary>
        static JsonObject[] OpenOrders(AppSession app)
        {
            lock (app.State.Sync)
            {
                // An order without the open flag counts as not open. Each match is deep-cloned, so
                // callers can read it after the lock is released without racing the backend.
                return app.State.List("routes").OfType<JsonObject>()
                    .Where(e => e["orders"].AsArray().Any(o => o["open"]?.GetValue<bool>() == true))
                    .Select(e => e.DeepClone().AsObject()).ToArray();
            }
        }

        /// <summary>The tasks of the route with the subtype (PICKUP, DELIV), each with its visit.</summary>
        static IEnumerable<(JsonObject Visit, JsonObject Task)> Tasks(JsonObject entry, string subtype)
        {
            // Visits come in route order and each visit's tasks in their order. The query runs
            // lazily, on the snapshot given.
            return entry["route"]["visits"].AsArray().OfType<JsonObject>()
                .SelectMany(v => v["tasks"].AsArray().OfType<JsonObject>().Select(t => (v, t)))
                .Where(vt => (string)vt.t["subtype"] == subtype);
        }
    }

    /// <summary>
    /// The rules under the order-row jobs, through the app's own classes.
    /// </summary>
    [Collection(nameof(InProcessApp))]
    public class OrderRowRuleTests
    {
        [Fact]
        public void HazardousMaterialAlreadySignedMarksOnlyTheRowsWaitingToBeSent()
        {
            // The route, the database and the backend handling are the app's own classes, run
            // inside InProcessApp.Run.
            InProcessApp.Run(() =>
            {
                var route = new RealmRoute { Id = 9101 };
                var order = new RealmOrder { Id = 9102, Open = true };
                // Only the first row's hazardous material is waiting to be sent.
                order.OrderRows.Add(new RealmOrderRow { Id = 9103, HazardousMaterial = new RealmHazardousMaterial { WasteIdentifier = "13 02 05", SyncWithBackend = true } });
                order.OrderRows.Add(new RealmOrderRow { Id = 9104, HazardousMaterial = new RealmHazardousMaterial { WasteIdentifier = "17 05 04" } });
                route.Orders.Add(order);
                // The out values are not needed here.
                Assert.True(R2MSApp.Db.WriteRouteToDatabase(route, out _, out _));

                // An unknown problem type is not handled: the call returns false and leaves the
                // rows unchanged.
                Assert.False(Backend.HandleBackendDictionaryException(route, Problem("tag:zaldazo.fi,2019:r2ms/problem/unknown")));
                // The handled type is given a fresh clone read back from the database.
                Assert.True(Backend.HandleBackendDictionaryException(R2MSApp.Db.GetRouteAsMemoryClone(9101), Problem("tag:zaldazo.fi,2019:r2ms/problem/hazardous-material-already-signed")));

                var rows = R2MSApp.Db.GetRouteAsMemoryClone(9101).Orders.Single().OrderRows;
                // The waiting row becomes signed and stops waiting, while the other row stays
                // unsigned.
                Assert.True(rows[0].HazardousMaterial.IsSigned);
                Assert.False(rows[0].HazardousMaterial.SyncWithBackend);
                Assert.False(rows[1].HazardousMaterial.IsSigned);
                // Removing route 9101 leaves the shared database without this test's route.
                R2MSApp.Db.RemoveRouteFromDatabase(9101);
            });
        }

        static BackendDictionaryException Problem(string type)
        {
            // Only the type entry is set, with status 409 Conflict.
            return new BackendDictionaryException(new Dictionary<string, string> { { "type", type } }, HttpStatusCode.Conflict);
        }
    }
}
