using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using VallaNix.Utilities;

namespace VallaNix.Tests
{
    /// <summary>
    /// Loader jobs: the loading requests of the loader's place, loading one and recording the
    /// loaded amount, weighing with the serial or Bluetooth LoadMaster scale, and the scale settings.
    /// </summary>
    public class LoaderJobTests
    {
        /// <summary>The loader's login and choice of place; the requests come with the first loader sync, 30 s later (Sync).</summary>
        static readonly string[] LoaderLogin =
        {
            "tap login_modegroup_loader", "type login_username aino", "type login_password lastaus3", "type login_vehicle_ident PK-1",
            "tap login_login_button", "wait 2", "item item_container 0", "tap ok_button", "wait 1",
        };

        const string Sync = "wait 35";

        /// <summary>A LoadMaster weight line ("RA", 34 fields, the weight 9th, the CRC last) with its CRC, or the CRC given.</summary>
        internal static string Frame(string weight, string crc = null, int fields = 34)
        {
            string data = "RA,0,0,0,0,0,0,0," + weight + string.Concat(Enumerable.Repeat(",0", fields - 10)) + ",";
            return data + (crc ?? new CRC32().Calculate(Encoding.ASCII.GetBytes(data)).ToString("x")) + "\r\n";
        }

        /// <summary>
        /// A scale on loopback: sends its weight line to each connection twice a second; the app's
        /// device setting names its address.
        /// </summary>
        sealed class Scale : IDisposable
        {
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public int Connections;

            public Scale(AppSession app, string variable, string format, string weight)
            {
                _listener.Start();
                app.Settings[variable] = string.Format(format, "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port);
                Task.Run(async () =>
                {
                    while (true)
                    {
                        var client = await _listener.AcceptTcpClientAsync();
                        Interlocked.Increment(ref Connections);
                        _ = Task.Run(async () =>
                        {
                            using (client)
                            {
                                var bytes = Encoding.ASCII.GetBytes(Frame(weight));
                                while (true)
                                {
                                    await client.GetStream().WriteAsync(bytes);
                                    await Task.Delay(500);
                                }
                            }
                        });
                    }
                });
            }

            public void Dispose()
            {
                _listener.Stop();
            }
        }

        static JsonObject Request(AppSession app, string guid)
        {
            lock (app.State.Sync)
            {
                return (JsonObject)app.State.Find("loadingRequests", "guid", guid).DeepClone();
            }
        }

        [Fact]
        public void J39_LoaderSeesTheOpenRequestsOfThePlace()
        {
            using var app = new AppSession();
            lock (app.State.Sync)
            {
                app.State.List("loadingRequests").Add(JsonNode.Parse("{\"guid\":\"f1\",\"state\":\"FINISHED\",\"placeId\":3001,\"cargoId\":8003,\"amount1\":{\"unitId\":1,\"amount\":5.0},\"worksite\":\"Valmis\",\"vehicleIdent\":\"KVX-512\"}"));
                app.State.List("loadingRequests").Add(JsonNode.Parse("{\"guid\":\"p2\",\"state\":\"REQUEST\",\"placeId\":3002,\"cargoId\":8003,\"amount1\":{\"unitId\":1,\"amount\":6.0},\"worksite\":\"Muu paikka\",\"vehicleIdent\":\"KVX-512\"}"));
            }
            var screens = app.Run(LoaderLogin.Append(Sync).ToArray());

            Assert.Contains("== MainActivity \"Loading requests\"", screens[^2]);
            Assert.Contains("RecyclerView#recycler_view (0 items)", screens[^2]);
            var list = screens[^1];
            Assert.Contains("RecyclerView#recycler_view (2 items)", list);
            Assert.Contains("TextView#item_label_text \"Sepeli 6/16\"", list);
            Assert.Contains("TextView#wte_vehicle_info_work_site \"Ruokosuon terminaali\"", list);
            Assert.Contains("TextView#item_label_text \"Murske 0/16\"", list);
            Assert.DoesNotContain("Valmis", list);
            Assert.DoesNotContain("Muu paikka", list);
        }

        [Fact]
        public void J40_LoaderLoadsARequestAndRecordsTheAmount()
        {
            using var app = new AppSession();
            // Once the first request is loaded, the office takes the other one away on the backend.
            var cancel = new Thread(() => SpinWait.SpinUntil(() =>
            {
                lock (app.State.Sync)
                {
                    if ((string)app.State.Find("loadingRequests", "guid", "0c7d2a44-5b1e-4f3a-8e2d-6a9f10015503")["state"] != "FINISHED")
                    {
                        return false;
                    }
                    return app.State.List("loadingRequests").Remove(app.State.Find("loadingRequests", "guid", "5e81b0f9-2c47-4d0b-b3a6-7f4e20015504"));
                }
            }, 120_000)) { IsBackground = true };
            cancel.Start();
            var screens = app.Run(LoaderLogin.Concat(new[]
            {
                Sync, "tap wte_vehicle_loaded", "type amount 28.5", "type weighingNumber W-77", "tap okButton", "wait 1",
                "tap wte_vehicle_loaded", "type amount 12", "tap okButton", "wait 1",
            }).ToArray());

            Assert.Contains("== MainActivity \"Lastauspyyntö\"", screens[^9]);
            Assert.Contains("TextView#product \"Sepeli 6/16\"", screens[^9]);
            Assert.Contains("TextView#phone \"040 555 0208\"", screens[^9]);
            Assert.Contains("RecyclerView#recycler_view (1 items)", screens[^5]);
            Assert.DoesNotContain("Sepeli 6/16", screens[^5]);
            // The backend refuses the other one: the screen stays, with the error.
            Assert.Contains("TextView#product \"Murske 0/16\"", screens[^1]);
            Assert.Contains("-- dialog", screens[^1]);
            var request = Request(app, "0c7d2a44-5b1e-4f3a-8e2d-6a9f10015503");
            Assert.Equal("FINISHED", (string)request["state"]);
            Assert.Equal("PK-1", (string)request["loader"]["ident"]);
            Assert.NotNull(request["startDt"]);
            Assert.NotNull(request["endDt"]);
            Assert.Equal(28.5, (double)request["loadedAmount1"]["amount"]);
            Assert.Equal(1, (long)request["loadedAmount1"]["unitId"]);
            Assert.Equal("W-77", (string)request["weighingIdentifier"]);
        }

        [Fact]
        public void J41_SerialScaleFillsTheAmountForEachRequest()
        {
            using var app = new AppSession();
            using var scale = new Scale(app, "VALLANIX_SERIAL_ADDRESS", "{0}", "31.25");
            var screens = app.Run(LoaderLogin.Concat(new[]
            {
                "menu settings", "tap scale_interface_serial", "back", Sync,
                "tap wte_vehicle_loaded", "wait 1", "tap okButton", "wait 6",
                // The scale is connected again for the next request.
                "tap wte_vehicle_loaded", "wait 1",
            }).ToArray());

            Assert.Contains("RadioButton#scale_interface_serial \"\" [x]", screens[LoaderLogin.Length + 2]);
            Assert.Contains("EditText#amount \"31.25\"", screens[^5]);
            Assert.Contains("TextView#product \"Murske 0/16\"", screens[^1]);
            Assert.Contains("EditText#amount \"31.25\"", screens[^1]);
            Assert.Equal(2, scale.Connections);
            Assert.Equal(31.25, (double)Request(app, "0c7d2a44-5b1e-4f3a-8e2d-6a9f10015503")["loadedAmount1"]["amount"]);
        }

        [Fact]
        public void J42_BluetoothScaleIsChosenLoggedAndKept()
        {
            using var app = new AppSession();
            using var scale = new Scale(app, "VALLANIX_BLUETOOTH_DEVICES", "LoadMaster 7|00:11:22:33:44:55|{0}", "27.40");
            var screens = app.Run(LoaderLogin.Concat(new[]
            {
                // Coming from the serial scale, the Bluetooth scales are searched too.
                "menu settings", "tap scale_log_switch", "tap scale_interface_serial", "tap scale_interface_bluetooth", "item scaleList 0", "wait 1",
            }).ToArray());

            Assert.Contains("RadioButton#scale_interface_serial", screens[LoaderLogin.Length + 1]);
            Assert.Contains("TextView#scale_item_name \"LoadMaster 7\"", screens[^3]);
            Assert.Contains("Button#changeButton \"Change the scale\"", screens[^1]);
            Assert.Equal(1, scale.Connections);
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(app.DataFolder, "files"), "Log_*_scale.log").Single());
            Assert.Contains("BluetoothScale connected", log);
            Assert.Contains("Weigth received: 27.4", log);

            // Started again, the app has kept the interface, the scale and the logging.
            screens = app.Run("tap login_login_button", "wait 2", "tap ok_button", "wait 1", "menu settings");
            Assert.Contains("RadioButton#scale_interface_bluetooth \"\" [x]", screens[^1]);
            Assert.Contains("TextView#scale_item_address \"00:11:22:33:44:55\"", screens[^1]);
            Assert.Contains("Switch#scale_log_switch \"käytössä\" [x]", screens[^1]);
        }
    }

    /// <summary>
    /// The scale's frames: LoadmasterScale's parsing of them and the CRC-32 they carry, through the
    /// app's own (internal) scale class.
    /// </summary>
    [Collection(nameof(InProcessApp))]
    public class ScaleFrameTests
    {
        [Fact]
        public void OnlyWholeWeightLinesWithTheRightCrcGiveAWeight()
        {
            var type = typeof(R2MSApp).Assembly.GetType("VallaNix.LoadMasterBluetoothScale");
            var scale = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { "LoadMaster", "00:11:22:33:44:55" }, null);
            var events = new List<string>();
            var handler = typeof(ScaleFrameTests).GetMethod(nameof(Record), BindingFlags.Static | BindingFlags.NonPublic);
            foreach (var name in new[] { "WeightScale", "Error" })
            {
                var e = type.GetEvent(name);
                e.AddEventHandler(scale, Delegate.CreateDelegate(e.EventHandlerType, events, handler));
            }
            var parse = type.GetMethod("Parse", BindingFlags.Instance | BindingFlags.NonPublic);
            string[] Feed(params string[] chunks)
            {
                events.Clear();
                InProcessApp.Run(() => { foreach (var chunk in chunks) parse.Invoke(scale, new object[] { chunk }); });
                return events.ToArray();
            }

            // A whole line whose last field is the standard CRC-32 of the rest gives its weight.
            Assert.Equal(new[] { "12.5" }, Feed(LoaderJobTests.Frame("12.5", "1d4acd5c")));
            // A line split over two reads is parsed once it is whole; the blank between \r and \n is skipped.
            string frame = LoaderJobTests.Frame("7.25");
            Assert.Empty(Feed(frame.Substring(0, 20)));
            Assert.Equal(new[] { "7.25", "3" }, Feed(frame.Substring(20), LoaderJobTests.Frame("3")));
            // A wrong CRC, a missing field or an unreadable weight is an error; other line types are ignored.
            Assert.Equal(new[] { "error" }, Feed(LoaderJobTests.Frame("12.5", "abd3cd19")));
            Assert.Equal(new[] { "error" }, Feed(LoaderJobTests.Frame("12.5", fields: 33)));
            Assert.Equal(new[] { "error" }, Feed(LoaderJobTests.Frame("x")));
            Assert.Empty(Feed("ST,0,1\r\n"));
        }

        static void Record(List<string> events, object sender, EventArgs e)
        {
            var weight = e.GetType().GetProperty("Weight");
            events.Add(weight == null ? "error" : ((double)weight.GetValue(e)).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
