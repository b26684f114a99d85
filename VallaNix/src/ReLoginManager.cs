using Android.App;
using Android.Content;

namespace VallaNix
{
    /// <summary>
    /// Takes the user back to the login screen when the backend no longer accepts the session
    /// (HTTP 401). After the relogin the login screen closes and the user is back where he was.
    /// </summary>
    public static class ReLoginManager
    {
        private static bool _reloginOnTheWay;

        /// <summary>
        /// True from a rejected session until the next successful login reads it; reading it ends
        /// the relogin.
        /// </summary>
        public static bool ReloginOnTheWay
        {
            get
            {
                bool onTheWay = _reloginOnTheWay;
                _reloginOnTheWay = false;
                return onTheWay;
            }
        }

        /// <summary>
        /// Opens the login screen once, and only for a user who is logged in: the failures of a
        /// login itself are shown by the login screen.
        /// </summary>
        public static void Relogin()
        {
            if (_reloginOnTheWay || !LoginFragment.LoggedInToDriverSide)
            {
                return;
            }
            _reloginOnTheWay = true;
            Utils.Log(NLog.Level.WARN, "Session rejected by the backend, opening the login screen.");

            var intent = new Intent(Application.Context, typeof(LoginActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
