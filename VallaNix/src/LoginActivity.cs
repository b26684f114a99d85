/*
 * Launcher activity that prepares the app on start and then shows the login screen. OnCreate sets
 * up logging and writes a start banner, notifies R2MSApp and creates its shared instance if none
 * exists, initialises the barcode scanner and builds the layout and toolbar. Only on a fresh start
 * does it place a LoginFragment into the layout's fragment container. Any exception during this
 * setup is logged and not rethrown.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views.InputMethods;
using VallaNix;
using VallaNix.NLog;
using Level = VallaNix.NLog.Level;
using Android.Content.PM;
using ZXing.Mobile;
using Java.Util;

namespace VallaNix
{
    [Activity(Label = "Esimerkki Kuljetus - Kuljettajan sovellus", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation)]
    public class LoginActivity : V7AppActivityBase
    {
        /// <summary>
        /// Created anew on each OnCreate, so a recreated activity gets a fresh manager.
        /// </summary>
        private LoginManager _loginManager;

        /// <summary>
        /// The null-conditional calls make this do nothing until OnCreate has installed the toolbar
        /// as the support action bar.
        /// </summary>
        public void ShowBackButton(bool backButtonVisible)
        {
            SupportActionBar?.SetDisplayHomeAsUpEnabled(backButtonVisible);
            SupportActionBar?.SetDisplayShowHomeEnabled(backButtonVisible);
        }

        protected override void OnCreate(Bundle bundle)
        {
            // An exception is logged and swallowed, so the activity can stay open half built, for
            // example with no content view if the failure comes before SetContentView.
            try
            {
                base.OnCreate(bundle);
                // Comes before the first Log call below so that the logger is initialised before
                // anything is written to it.
                InitLogger();
                Log(VallaNix.NLog.Level.DEBUG, "LoginActivity - OnCreate");


                // Runs before the null check, so the app is told about this activity even when its
                // shared instance does not exist yet.
                R2MSApp.OnLoginActivityCreated(this);

                // When the process is still alive and the activity is recreated, the existing
                // instance is kept and Init is skipped.
                if(R2MSApp.Instance == null)
                {
                    R2MSApp.Init();
                }

                ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);

                _loginManager = new LoginManager();
                Locale currentLang = Resources.Configuration.Locale;
                System.Console.WriteLine("Current lang: {0}", currentLang.Country.ToString());
                SetContentView(Resource.Layout.activity_login);

                // Only works after SetContentView, because the toolbar lives in the inflated
                // activity_login layout.
                var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);

                // A non-null bundle means the activity is being recreated and the fragment manager
                // restores the previous fragment; replacing it here would discard that fragment's
                // state.
                if (bundle == null)
                {
                    OpenFragment(new LoginFragment());
                }
                Log(VallaNix.NLog.Level.DEBUG, "LoginActivity - OnCreate END");
            }
            catch (Exception ex)
            {
                Log(ex, "LoginActivity.OnCreate");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        private void InitLogger()
        {
            NLogManager.Init();
            // The banner lines are written in a fixed order: title, version, environment, local
            // start time, then a closing line and an empty line.
            var appVesionInfo = "version: " + Utils.GetApplicationVersion();
            var environmentInfo = Utils.GetEnvironmentInfo();
            var startTimeStamp = "started: " + DateTime.Now.ToString();

            Log(Level.INFO, "*** VELNEFEN android application ***");
            Log(Level.INFO, appVesionInfo);
            Log(Level.INFO, environmentInfo);
            Log(Level.INFO, startTimeStamp);
            Log(Level.INFO, "**************************************");
            Log(Level.INFO, "");
        }

        /// <summary>
        /// Replace removes whatever fragment is in loginFragmentContainer. There is no
        /// AddToBackStack call, so Back does not bring back the previous fragment.
        /// </summary>
        private void OpenFragment(Android.Support.V4.App.Fragment fragment)
        {
            Android.Support.V4.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.loginFragmentContainer, fragment);
            transaction.SetCustomAnimations(Resource.Animation.fragment_enter, Resource.Animation.fragment_pop, Resource.Animation.fragment_back, Resource.Animation.fragment_pop_exit);
            transaction.Commit();
        }
    }
}
