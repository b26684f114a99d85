using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace VallaNix.Tests
{
    /// <summary>
    /// The REST client's handling of the backend's problem replies (RestAPIClientBase.cs) through
    /// the app's Backend facade: a problem reply becomes a BackendDictionaryException, and a 401
    /// takes a logged-in user back to the login screen, whose own failures show the problem.
    /// </summary>
    [Collection(nameof(InProcessApp))]
    public class RestClientTests
    {
        static T Await<T>(Func<Task<T>> call) => InProcessApp.Run(call).GetAwaiter().GetResult();

        /// <summary>Stores the bearer token as the login does, and gives back the one stored before.</summary>
        static string StoreToken(string token) => InProcessApp.Run(() =>
        {
            var prefs = Android.App.Application.Context.GetSharedPreferences("R2MS", Android.Content.FileCreationMode.Private);
            string stored = prefs.GetString("bearerToken", null);
            prefs.Edit().PutString("bearerToken", token).Commit();
            return stored;
        });

        [Fact]
        public void UnauthorizedOpensTheLoginOnceForALoggedInUser()
        {
            string stored = StoreToken("expired");
            var logins = AndroidDevice.Activities.OfType<LoginActivity>().ToList();
            bool loggedIn = LoginFragment.LoggedInToDriverSide;
            LoginFragment.LoggedInToDriverSide = false;
            _ = ReLoginManager.ReloginOnTheWay;
            try
            {
                // Not logged in: the 401 is only the caller's failure.
                var unauthorized = Assert.Throws<BackendDictionaryException>(() => Await(() => Backend.SendPollRequestAsync()));
                Assert.Equal(HttpStatusCode.Unauthorized, unauthorized.StatusCode);
                Assert.Equal("Istunto ei ole voimassa", unauthorized.ProblemTitle);
                AndroidDevice.Idle();
                Assert.Equal(logins, AndroidDevice.Activities.OfType<LoginActivity>());

                LoginFragment.LoggedInToDriverSide = true;
                // A 401 with no body at all (no problem, no content type) opens it as well.
                using var bare = WebApplication.Create();
                bare.Urls.Add("http://127.0.0.1:0");
                bare.MapGet("/", () => Results.StatusCode(401));
                bare.Start();
                var getFile = typeof(R2MSApp).Assembly.GetType("VallaNix.GenericRestAPIClient").GetMethod("GetFileAsync");
                Assert.Throws<BackendDictionaryException>(() => Await(() => (Task<HttpResponseMessage>)getFile.Invoke(null, new object[] { new Uri(bare.Urls.First()) })));
                AndroidDevice.Idle();
                Assert.Single(AndroidDevice.Activities.OfType<LoginActivity>().Except(logins));
                Assert.Throws<BackendDictionaryException>(() => Await(() => Backend.SendPollRequestAsync()));
                Assert.Throws<BackendDictionaryException>(() => Await(() => Backend.SendPollRequestAsync()));
                AndroidDevice.Idle();
                Assert.Single(AndroidDevice.Activities.OfType<LoginActivity>().Except(logins));
                Assert.IsType<LoginActivity>(AndroidDevice.CurrentActivity);

                // A failed login there shows the backend's problem, and the relogin stays on the way.
                Assert.Null(AndroidDevice.Type("login_username", "sulo"));
                Assert.Null(AndroidDevice.Type("login_password", "wrong"));
                Assert.Null(AndroidDevice.Tap("login_login_button"));
                Assert.True(SpinWait.SpinUntil(() => AndroidDevice.Screen().Contains("Väärä käyttäjätunnus tai salasana"), 10_000));
                Assert.True(ReLoginManager.ReloginOnTheWay);
                Assert.False(ReLoginManager.ReloginOnTheWay);
                AndroidDevice.Dialog("positive");
            }
            finally
            {
                LoginFragment.LoggedInToDriverSide = loggedIn;
                StoreToken(stored);
                var opened = AndroidDevice.Activities.OfType<LoginActivity>().Except(logins).ToList();
                AndroidDevice.Run(() => opened.ForEach(a => a.Finish()));
                AndroidDevice.Idle();
            }
        }
    }
}
