namespace VallaNix.Tests
{
    /// <summary>
    /// Session jobs: logging in as a driver or a loader, logging out, the re-login on an expired
    /// session and the log files.
    /// </summary>
    public class SessionJobTests
    {
        [Fact]
        public void J1_DriverLogsInAndSeesTheMainScreen()
        {
            using var app = new AppSession();
            var screens = app.Run(AppSession.DriverLogin);
            Assert.Contains("== MainActivity", screens[^1]);
            lock (app.State.Sync)
            {
                Assert.Contains(app.State.Sessions.Values, s => s.UserIdent == "sulo" && s.VehicleIdent == "KVX-512");
            }
        }
    }
}
