/*
 * Each job starts an AppSession, drives the app with scripted commands, and checks the screen
 * dumps that AppSession.Run returns, one per command after the starting one, together with the
 * backend stub's state. The backend state is read and changed only under its Sync lock, because
 * the stub's server threads change it while the script runs. LogFileTests instead runs in the
 * process's shared app, on its UI thread, and checks the log file itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Android.Runtime;
using BackendStub;

namespace VallaNix.Tests
{
    /// <summary>
    /// Session jobs: logging in as a driver or a loader, logging out, the re-login on an expired
    /// session, the log files, the keep-screen-on setting and the app update.
    /// </summary>
    public class SessionJobTests
    {
        [Fact]
        public void J1_DriverLogsInAndSeesTheMainScreen()
        {
            using var app = new AppSession();
            var screens = app.Run(AppSession.DriverLogin);
            Assert.Contains("== MainActivity", screens[^1]);
            // Locks so the sessions are not read while a backend request is changing them.
            lock (app.State.Sync)
            {
                // Only the user and the vehicle are checked here, not the token or any other
                // session fields.
                Assert.Contains(app.State.Sessions.Values, s => s.UserIdent == "sulo" && s.VehicleIdent == "KVX-512");
            }
            // The user is kept for the next start, the password not in plain text.
            Assert.DoesNotContain("kuorma1", File.ReadAllText(Path.Combine(app.DataFolder, "shared_prefs", "R2MS.xml")));
        }

        [Fact]
        public void J2_LoaderLogsInAndChoosesTheLoadingPlace()
        {
            using var app = new AppSession();
            lock (app.State.Sync)
            {
                // Removing the loader's saved place makes the app ask for one, so the place list
                // appears after the login.
                app.State.Object("loaderPlaces").Remove("PK-1");
            }
            var screens = app.Run("tap login_modegroup_loader", "type login_username aino", "type login_password lastaus3",
                "type login_vehicle_ident PK-1", "tap login_login_button", "wait 2", "item item_container 0", "tap ok_button", "wait 1");
            // screens[0] is the start, so screens[6] is the screen after the sixth command, "wait
            // 2".
            Assert.Contains("== LoginActivity \"Select the loading place\"", screens[6]);
            Assert.Contains("[0] TextView \"Hiidenmäen louhos\"", screens[6]);
            Assert.Contains("== MainActivity \"Loading requests\"", screens[^1]);
            lock (app.State.Sync)
            {
                Assert.Contains(app.State.Sessions.Values, s => s.UserIdent == "aino" && s.LoaderIdent == "PK-1");
                // Choosing item 0 saves that place for PK-1 on the backend: 3001, the place listed
                // first.
                Assert.Equal(3001, BackendState.Long(app.State.Object("loaderPlaces")["PK-1"]));
            }
        }

        [Fact]
        public void J3_LogoutForgetsTheSavedUser()
        {
            using var app = new AppSession();
            // "back" on the login screen closes the app, which is what screens[7] shows.
            var screens = app.Run(AppSession.DriverLogin.Concat(new[] { "menu logout", "back" }).ToArray());
            Assert.Contains("== LoginActivity", screens[6]);
            Assert.Contains("EditText#login_username \"\"", screens[6]);
            Assert.Contains("(no activity: the app is closed)", screens[7]);
            // The next start no longer fills in the user.
            Assert.Contains("EditText#login_password \"\"", app.Run()[0]);
        }

        [Fact]
        public void J4_ExpiredSessionTakesTheUserBackToTheLogin()
        {
            using var app = new AppSession();
            // Once the driver is in, the backend forgets its tokens, as a restarted backend does.
            var expire = new Thread(() => SpinWait.SpinUntil(() =>
            {
                lock (app.State.Sync)
                {
                    // Waits until the driver's session exists, so the tokens are cleared only
                    // after the login has succeeded.
                    if (!app.State.Sessions.Values.Any(s => s.VehicleIdent == "KVX-512"))
                    {
                        return false;
                    }
                    // Dropping every session makes the refresh's next request fail as
                    // unauthorized, which opens the login screen.
                    app.State.Sessions.Clear();
                    return true;
                }
            }, 60_000)) { IsBackground = true };
            expire.Start();
            var screens = app.Run(AppSession.DriverLogin.Concat(new[] { "tap swipe_to_refresh", "wait 2", "tap login_login_button", "wait 2" }).ToArray());
            // screens[^3] follows the first "wait 2"; the login screen already has the saved user
            // filled in.
            Assert.Contains("== LoginActivity", screens[^3]);
            Assert.Contains("EditText#login_username \"sulo\"", screens[^3]);
            // The login closes the login screen: the driver is back on the main screen.
            Assert.Contains("== MainActivity \"New routes\"", screens[^1]);
            lock (app.State.Sync)
            {
                Assert.Contains(app.State.Sessions.Values, s => s.UserIdent == "sulo" && s.VehicleIdent == "KVX-512");
            }
        }

        [Fact]
        public void J5_LogFilesAreListedMailedAndCleared()
        {
            using var app = new AppSession();
            string files = Directory.CreateDirectory(Path.Combine(app.DataFolder, "files")).FullName;
            // Today's file name is built the way the log names it, from the local date.
            string today = "Log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            File.WriteAllText(Path.Combine(files, "Log_2020-01-01.log"), "old");
            // A file outside the Log_*.log pattern must be neither listed nor removed.
            File.WriteAllText(Path.Combine(files, "notes.txt"), "not a log");
            var screens = app.Run("tap login_nav_footer", "item logsListView 0", "back", "tap clearButton");
            Assert.Contains("== LogsActivity", screens[1]);
            Assert.Contains("\"Log_2020-01-01.log\"", screens[1]);
            Assert.Contains("\"" + today + "\"", screens[1]);
            Assert.DoesNotContain("notes.txt", screens[1]);
            // Picking a log hands it to a chooser outside the app, after copying it to the
            // external cache.
            Assert.Contains("outside the app: Intent { act=android.intent.action.CHOOSER", screens[2]);
            Assert.Single(Directory.GetFiles(Path.Combine(app.DataFolder, "external", "cache"), "Log_*.log"));
            Assert.Contains("ListView#logsListView (0 items)", screens[4]);
            // Clearing removes the old log, while today's file and the other file stay.
            Assert.False(File.Exists(Path.Combine(files, "Log_2020-01-01.log")));
            Assert.True(File.Exists(Path.Combine(files, today)));
            Assert.True(File.Exists(Path.Combine(files, "notes.txt")));
        }

        [Fact]
        public void J43_KeepScreenOnIsSwitchedOffInSettings()
        {
            using var app = new AppSession();
            var screens = app.Run(AppSession.DriverLogin.Concat(new[] { "menu settings", "tap keep_screen_on_switch" }).ToArray());
            // screens[6] follows "menu settings": the window flag and the switch are both on
            // before the tap.
            Assert.Contains("window: keep screen on", screens[6]);
            Assert.Contains("Switch#keep_screen_on_switch \"käytössä\" [x]", screens[6]);
            Assert.DoesNotContain("window: keep screen on", screens[7]);
            Assert.Contains("Switch#keep_screen_on_switch \"ei käytössä\" [ ]", screens[7]);
            // The choice is kept for the next start.
            Assert.DoesNotContain("window: keep screen on", app.Run(AppSession.DriverLogin)[^1]);
        }

        [Fact]
        public void J46_NewerVersionIsDownloadedAndOfferedForInstall()
        {
            // The README's way: the update in the data file, its package beside the data file.
            var package = new byte[] { 0x50, 0x4B, 0x03, 0x04, 0x14 };
            // The update is described in a copy of the sample data, and the package file is
            // written beside that copy.
            string dataFile = AppSession.SampleDataWith(data => data["swUpdate"] = new JsonObject { ["version"] = "9.0.0", ["file"] = "drv/v8/files/VallaNix-9.0.0.apk" });
            File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(dataFile), "VallaNix-9.0.0.apk"), package);
            using var app = new AppSession(dataFile);
            var screens = app.Run(AppSession.DriverLogin.Concat(new[] { "wait 1", "tap update_status_txt", "dialog Yes" }).ToArray());
            Assert.Contains("TextView#update_status_txt \"A new version of the app is available: tap to install.\"", screens[6]);
            Assert.Contains("-- dialog \"Päivitys\" [Yes] [No]", screens[7]);
            Assert.Contains("outside the app: Intent { act=android.intent.action.INSTALL_PACKAGE", screens[8]);
            // The downloaded file must match the served bytes exactly.
            Assert.Equal(package, File.ReadAllBytes(Path.Combine(app.DataFolder, "external", "files", "Download", "VallaNix-9.0.0.apk")));
        }
    }

    /// <summary>
    /// The app's log: one file a day in its personal folder, where LogsActivity lists it.
    /// </summary>
    [Collection(nameof(InProcessApp))]
    public class LogFileTests
    {
        [Fact]
        public void LogLinesGoToTodaysFileWithTheirLevel()
        {
            // The app's logging is set up and used on its UI thread, as its own code does it.
            InProcessApp.Run(() =>
            {
                NLogManager.Init();
                Utils.Log(VallaNix.NLog.Level.WARN, "Session {0} rejected", 42);
            });
            // Flushes NLog's targets so the line is on disk before the file is read.
            global::NLog.LogManager.Flush();
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            // The personal folder has to lie inside the emulated device's files folder.
            Assert.StartsWith(Path.Combine(AndroidDevice.DataDir, "files"), file);
            Assert.Contains(" WARN Session 42 rejected", File.ReadAllText(file));
        }
    }
}
