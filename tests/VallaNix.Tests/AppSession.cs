using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using BackendStub;
using Microsoft.AspNetCore.Builder;

namespace VallaNix.Tests
{
    /// <summary>
    /// The app run from its start as its user runs it: the backend replacement on a free loopback
    /// port in this process, and the host (stubs/AndroidHost) as a child process fed with commands.
    /// The data folder stays between runs, as the app's data stays on a device.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public static readonly string[] DriverLogin =
        {
            "type login_username sulo", "type login_password kuorma1", "type login_vehicle_ident KVX-512", "tap login_login_button", "wait 2",
        };

        /// <summary>The driver's login, then a pull to refresh that brings the routes the backend assigned.</summary>
        public static readonly string[] DriverWithRoutes = DriverLogin.Concat(new[] { "tap swipe_to_refresh", "wait 2" }).ToArray();

        public WebApplication Backend { get; }
        public BackendState State => BackendServer.GetState(Backend);
        public string DataFolder { get; } = Directory.CreateTempSubdirectory("vallanix-test-").FullName;

        /// <summary>The sample data with a change, in a file of its own (in a folder of its own).</summary>
        public static string SampleDataWith(Action<JsonObject> change)
        {
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample-data.json"))).AsObject();
            change(data);
            string file = Path.Combine(Directory.CreateTempSubdirectory("vallanix-data-").FullName, "data.json");
            File.WriteAllText(file, data.ToJsonString());
            return file;
        }

        /// <summary>Device settings for the host beside the base address (a scale's address, say).</summary>
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        public AppSession(string dataFile = null)
        {
            Backend = BackendServer.Start("http://127.0.0.1:0", dataFile ?? Path.Combine(AppContext.BaseDirectory, "sample-data.json"));
        }

        /// <summary>
        /// Starts the app, gives it the commands, quits, and returns the screen printed at the start
        /// and after each command (index 0 is the start screen, index i the screen after command i).
        /// </summary>
        public string[] Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(HostPath);
            start.ArgumentList.Add(DataFolder);
            start.Environment["VALLANIX_REMOTE_ADDRESS"] = Backend.Urls.First() + "/mob/";
            foreach (var setting in Settings)
            {
                start.Environment[setting.Key] = setting.Value;
            }
            using var host = Process.Start(start);
            var errors = host.StandardError.ReadToEndAsync();
            foreach (var command in commands.Append("quit"))
            {
                host.StandardInput.WriteLine(command);
            }
            host.StandardInput.Close();
            var output = host.StandardOutput.ReadToEndAsync();
            if (!host.WaitForExit(180_000))
            {
                host.Kill(true);
                throw new TimeoutException("The host did not end: " + output.Result);
            }
            var screens = new List<string> { "" };
            foreach (var line in output.Result.Split('\n'))
            {
                if (line.StartsWith("> "))
                {
                    screens.Add("");
                }
                screens[^1] += line + "\n";
            }
            Assert.True(screens.Count == commands.Length + 2, "Not every command ran:\n" + output.Result + errors.Result);
            return screens.Take(commands.Length + 1).ToArray();
        }

        static string HostPath
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                string configuration = dir.Parent.Name;
                while (!File.Exists(Path.Combine(dir.FullName, "VallaNix.sln")))
                {
                    dir = dir.Parent;
                }
                return Path.Combine(dir.FullName, "stubs", "AndroidHost", "bin", configuration, "net10.0", "AndroidHost.dll");
            }
        }

        public void Dispose()
        {
            Backend.StopAsync().Wait();
            Backend.DisposeAsync().AsTask().Wait();
            Directory.Delete(DataFolder, true);
        }
    }
}
