using System;
using System.IO;
using System.Linq;
using Android.Runtime;
using BackendStub;
using Microsoft.AspNetCore.Builder;

namespace VallaNix.Tests
{
    /// <summary>
    /// The app's own classes in this process, for the rules the jobs rest on: the Android
    /// stand-in's UI thread started once, the backend replacement on a free loopback port that
    /// Constants.RemoteAddress points at, and R2MSApp.Init() run as the login screen runs it.
    /// Tests that use it share the one app of the process, so they are in one collection.
    /// </summary>
    public static class InProcessApp
    {
        static readonly Lazy<WebApplication> backend = new Lazy<WebApplication>(() =>
        {
            var server = BackendServer.Start("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "sample-data.json"));
            Environment.SetEnvironmentVariable("VALLANIX_REMOTE_ADDRESS", server.Urls.First() + "/mob/");
            AndroidDevice.Start(typeof(R2MSApp).Assembly, Directory.CreateTempSubdirectory("vallanix-inprocess-").FullName, "fi.zaldazo.R2MSApp");
            AndroidDevice.Run(R2MSApp.Init);
            return server;
        });

        /// <summary>The backend replacement's state, once the app is started.</summary>
        public static BackendState Backend => BackendServer.GetState(backend.Value);

        /// <summary>Runs on the app's UI thread, as the app's own code runs, once the app is started.</summary>
        public static T Run<T>(Func<T> func)
        {
            _ = backend.Value;
            return AndroidDevice.Run(func);
        }

        public static void Run(Action action) => Run<object>(() => { action(); return null; });
    }

    [CollectionDefinition(nameof(InProcessApp), DisableParallelization = true)]
    public class InProcessAppCollection
    {
    }
}
