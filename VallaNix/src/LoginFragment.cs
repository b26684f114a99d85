/*
 * Drives the login screen. It prefills the form from saved instance state or the LoginManager's
 * stored user and switches the vehicle field's hint between driver and loader mode. On the login
 * button it checks the network, requires a non-empty username and password, verifies the
 * credentials and then sends the vehicle ident. Only when both steps succeed does it record the
 * login app-wide, save the user and open the loader place picker, the routes activity or, during a
 * relogin, finish the activity. Each failure path shows an ErrorDialogClass dialog and re-enables
 * the button through StartLoading(false).
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Android.Util;

using Realms;
using System.Net;

namespace VallaNix
{
	public class LoginFragment :
		V4AppFragmentBase
	{
        /// <summary>
        /// All view fields are assigned in OnCreateView, so the methods that use them need the view
        /// to exist.
        /// </summary>
        private RadioGroup loginModeGroup;
        private EditText username;
        private EditText password;
        private Android.Support.Design.Widget.TextInputLayout vehicleIdentInputLayout;
        private EditText vehicleIdent;
        private Android.Support.V7.Widget.AppCompatButton buttonLogin;
        private LoginManager loginManager;
        private ProgressBar loginProgress;
        private TextView navFooter;
        
        /// <summary>
        /// Static, so it outlives this fragment. It is true only after a full successful login and
        /// is cleared by Logout, by a rejected login and by NotAuthorized.
        /// </summary>
        public static bool LoggedInToDriverSide
        {
            get;
            set;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            Log(NLog.Level.DEBUG, "LoginFragment - OnCreate");
            base.OnCreate(savedInstanceState);
        }
        
        /// <summary>
        /// Wires the views and handlers, then prefills the form; restored instance state takes
        /// priority over the stored user.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_login, container, false);

            loginModeGroup = view.FindViewById<RadioGroup>(Resource.Id.login_modegroup);
            username = view.FindViewById<EditText>(Resource.Id.login_username);
            password = view.FindViewById<EditText>(Resource.Id.login_password);
            vehicleIdentInputLayout = view.FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.login_vehicle_ident_inputlayout);
            vehicleIdent = view.FindViewById<EditText>(Resource.Id.login_vehicle_ident);
            buttonLogin = view.FindViewById<Android.Support.V7.Widget.AppCompatButton>(Resource.Id.login_login_button);
            loginProgress = view.FindViewById<ProgressBar>(Resource.Id.login_progress);
            // Stays hidden until StartLoading(true) shows it during a login attempt.
            loginProgress.Visibility = ViewStates.Invisible;

            // The hint comes from a resource id chosen by the container configuration.
            // LoginModeGroup_CheckedChange restores it when driver mode is picked again.
            string vehicleIdentSetting = GetString(Configuration.ContainerConfig.VehicleIdentTitle);
            vehicleIdentInputLayout.Hint = vehicleIdentSetting;

            loginModeGroup.CheckedChange += LoginModeGroup_CheckedChange;
            buttonLogin.Click += buttonLogin_Click;
            // Created before StartLogin, which reads the previous user from it.
            loginManager = new LoginManager();
            
            navFooter = view.FindViewById<TextView>(Resource.Id.login_nav_footer);
            navFooter.Text = Utils.GetApplicationVersion();
            navFooter.Click += NavFooter_Click;
            loginModeGroup.Visibility = ViewStates.Visible;
            
            // Runs after the handlers are attached, so a mode set by SetLoginMode also updates the
            // hint through the CheckedChange handler.
            StartLogin(LoadInstanceState(savedInstanceState));
            return view;
        }

        /// <summary>
        /// Keeps the three typed fields, including the password, across recreation. The selected
        /// mode is not written to the bundle.
        /// </summary>
        public override void OnSaveInstanceState(Android.OS.Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString("username", username.Text);
            outState.PutString("vehicleIdent", vehicleIdent.Text);
            outState.PutString("password", password.Text);
        }

        /// <summary>
        /// Returns null on first creation, which makes StartLogin fall back to the stored user.
        /// Otherwise it builds Credentials from the three keys written by OnSaveInstanceState.
        /// </summary>
        Credentials LoadInstanceState(Bundle savedInstanceState)
        {
            if (savedInstanceState == null)
            {
                return null;
            }
            Credentials cred = new Credentials();
            cred.UserName = savedInstanceState.GetString("username");
            cred.VehicleIdent = savedInstanceState.GetString("vehicleIdent");
            cred.Password = savedInstanceState.GetString("password");
            return cred;
        }

        /// <summary>
        /// Driver mode shows the configured vehicle ident title and loader mode shows the contract
        /// info title. Any other id leaves the hint unchanged.
        /// </summary>
        private void LoginModeGroup_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            if (e.CheckedId == Resource.Id.login_modegroup_driver)
            {
                string vehicleIdentSetting = GetString(Configuration.ContainerConfig.VehicleIdentTitle);
                vehicleIdentInputLayout.Hint = vehicleIdentSetting;
            }
            else if (e.CheckedId == Resource.Id.login_modegroup_loader)
            {
                vehicleIdentInputLayout.Hint = GetString(Resource.String.contract_info_title);
            }
        }

        private void NavFooter_Click(object sender, EventArgs e)
        {
            // The version footer also opens the logs screen.
            Activity.StartActivity(typeof(LogsActivity));
        }
        
        public override void OnResume()
        {
            Log(NLog.Level.DEBUG, "LoginFragment - OnResume");
            base.OnResume();

            // The as-cast yields null on any other host, and the next line would then throw, so
            // this fragment must be hosted by a LoginActivity.
            LoginActivity loginActivity = Activity as LoginActivity;
            loginActivity.Title = "Esimerkki Kuljetus Oy - Kuljettajan sovellus";
            loginActivity.ShowBackButton(false);
            // Hides the spinner and re-enables the button each time the fragment resumes, for
            // example after a successful login that left it disabled.
            StartLoading(false);
        }

        /// <summary>
        /// With forgetUser false, the stored credentials stay for the next prefill but the static
        /// login flag is still cleared. A temporary LoginManager is used when OnCreateView has not
        /// yet created one.
        /// </summary>
        public void Logout(bool forgetUser = true)
        {
            if(forgetUser)
            {
                if (loginManager != null)
                {
                    loginManager.ForgetUser();
                }
                else
                {
                    LoginManager lm = new LoginManager();
                    lm.ForgetUser();
                }
            }
            
            LoggedInToDriverSide = false;
        }

        /// <summary>
        /// A null previousUser means nothing was restored, so the stored user is fetched instead.
        /// Any exception is only logged, and the form is left as it was at that point.
        /// </summary>
        private void StartLogin(Credentials previousUser = null)
        {
            try
            {
                if (previousUser == null)
                {
                    previousUser = loginManager.GetPreviousUser();
                }

                if (previousUser != null)
                {
                    Log(NLog.Level.TRACE, "LoginFragment - Previous credentials found.");
                    username.Text = previousUser.UserName;
                    password.Text = previousUser.Password;
                    vehicleIdent.Text = previousUser.VehicleIdent;
                    var mode = previousUser.Mode;
                    SetLoginMode(mode);
                }
                else
                {
                    Log(NLog.Level.TRACE, "LoginFragment - No previous credentials.");
                    username.Text = "";
                    password.Text = "";
                    vehicleIdent.Text = "";
                    // Driver is the mode used when nothing is stored.
                    SetLoginMode(UserMode.Driver);
                }
            }
            catch (Exception e)
            {
                Log(NLog.Level.ERROR, "startLogin() - Exception: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Any mode other than Loader selects the driver button.
        /// </summary>
        private void SetLoginMode(UserMode mode)
        {
            if (mode == UserMode.Loader)
            {
                loginModeGroup.Check(Resource.Id.login_modegroup_loader);
            }
            else
            {
                loginModeGroup.Check(Resource.Id.login_modegroup_driver);
            }
        }

        /// <summary>
        /// No selection, or any id other than the loader button, counts as Driver, which matches
        /// SetLoginMode's fallback.
        /// </summary>
        private UserMode GetLoginMode()
        {
            int checkedId = loginModeGroup.CheckedRadioButtonId;

            if (checkedId == Resource.Id.login_modegroup_loader)
            {
                return UserMode.Loader;
            }

            return UserMode.Driver;
        }

        private void buttonLogin_Click(object sender, EventArgs e)
        {
            // Hides the soft keyboard through the button's window token before the login starts.
            Button btn = (Button)sender;
            var imm = (Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(btn.WindowToken, 0);
            DoLogin();
        }

        /// <summary>
        /// async void, so no exception can reach the caller and the outer catch is the last
        /// handler. Every failure branch ends with StartLoading(false). On success the button stays
        /// disabled until OnResume re-enables it.
        /// </summary>
        private async void DoLogin()
        {
            try
            {
                StartLoading(true);

                // Connectivity is checked first, so without a network no credential request is
                // made.
                if (Utils.IsNetworkConnection())
                {
                    // Only the username and password are required; an empty vehicle ident is still
                    // sent on.
                    if (username.Text.Length > 0 && password.Text.Length > 0)
                    {
                        Credentials credentials = new Credentials()
                        {
                            UserName = username.Text,
                            Password = password.Text,
                            VehicleIdent = vehicleIdent.Text,
                            Mode = GetLoginMode()
                        };

                        // The reply is a dictionary keyed by outcome: "success", "error" holding a
                        // JsonProblem, or "exception" holding text. Success is tested first.
                        var response = await loginManager.CheckCredentials(credentials);

                        if (response != null && response.ContainsKey("success"))
                        {
                            // The vehicle ident is sent only after the credentials are accepted. A
                            // false result means SendVehicle has already shown its dialog and
                            // reset loading.
                            bool vehicleSent = await SendVehicle(loginManager, credentials);
                            if (vehicleSent)
                            {
                                // The app-wide login state is recorded before the user is saved
                                // and before navigation, so the next screen sees it.
                                R2MSApp.LoggedIn(credentials);
                                R2MSApp.Instance.UpdateActiveWorkingTimes();
                                LoggedInToDriverSide = true;

                                Log(NLog.Level.TRACE, "DoLogin() - Login success");

                                // Saved only after both steps succeed, so a failed attempt never
                                // replaces the stored user.
                                loginManager.SaveUser(credentials);

                                // During a relogin the activity just finishes. Otherwise the
                                // chosen mode decides the next screen.
                                if (!ReLoginManager.ReloginOnTheWay)
                                {
                                    if (credentials.Mode == UserMode.Loader)
                                    {
                                        SelectLoadingRequestPlaceFragment.Show(FragmentManager);
                                    }
                                    else
                                    {
                                        OpenRoutesView();
                                    }
                                }
                                else
                                {
                                    Activity.Finish();
                                }
                            }
                        }
                        else
                        {
                            if (response != null && response.ContainsKey("error"))
                            {
                                LoggedInToDriverSide = false;

                                JsonProblem problem = (JsonProblem)response["error"];
                                string error = "Error in login: " + problem.Title + " with status: " + problem.Status;
                                Log(NLog.Level.ERROR, error);

                                // Both branches show the status and title on two lines; for
                                // example, status 417 with title T shows "417" and then "T".
                                switch(problem.Status)
                                {
                                    case 417:
                                        {
                                            ErrorDialogClass.ShowErrorDialog(Activity, problem.Status + "\n" + problem.Title);
                                            break;
                                        }

                                    default:
                                        ErrorDialogClass.ShowErrorDialog(Activity, problem.Status + "\n" + problem.Title);
                                        break;
                                }
                            }
                            else if (response.ContainsKey("exception"))
                            {
                                string exceptionString = response["exception"].ToString();
                                Log(NLog.Level.ERROR, exceptionString);

                                // The exact text "Internal Server Error" maps to the 500 dialog,
                                // and text containing the HttpRequestException type name maps to
                                // the request dialog. Anything else is shown as no network.
                                if (exceptionString.Equals("Internal Server Error"))
                                { 
                                    ErrorDialogClass.ShowErrorDialog(Activity, Error.Error500);
                                }
                                else if (exceptionString.Contains("System.Net.Http.HttpRequestException"))
                                {
                                    ErrorDialogClass.ShowErrorDialog(Activity, Error.ErrorRequestExcept);
                                }
                                else
                                {
                                    ErrorDialogClass.ShowErrorDialog(Activity, Error.ErrorNoNetwork);
                                }
                            }
                            else
                            {
                                Log(NLog.Level.ERROR, "DoLogin() - Generic error.");
                                ErrorDialogClass.ShowErrorDialog(Activity, Error.ErrorGeneric);                                
                            }

                            StartLoading(false);
                        }
                    }
                    else
                    {
                        Log(NLog.Level.ERROR, "DoLogin() - Credentials missing.");
                        ErrorDialogClass.ShowErrorDialog(Activity, Error.ErrorCredentialsMissing);                        
                        StartLoading(false);
                    }
                }
                else
                {
                    Log(NLog.Level.ERROR, "DoLogin() - Network error.");
                    ErrorDialogClass.ShowErrorDialog(Activity, Error.ErrorNoNetwork);
                    StartLoading(false);
                }
            }
            catch (Exception e)
            {
                Log(NLog.Level.ERROR, "DoLogin() - exception: " + e.ToString());
                // Any exception thrown during the attempt ends in the generic error dialog.
                ErrorDialogClass.ShowErrorDialog(Activity, Error.ErrorGeneric, "Onhan laitteesi verkossa?");
                StartLoading(false);
            }
        }
        
        /// <summary>
        /// Returns true only for status 200 or 204; other statuses show an error dialog, reset
        /// loading and return false.
        /// </summary>
        async Task<bool> SendVehicle(LoginManager loginManager, Credentials credentials)
        {
            try
            {
                // Casting to int makes the dialog show the numeric code; for example, NotFound
                // shows the vehicle-ident message followed by " 404".
                HttpStatusCode response = await loginManager.SendVehicleIdent(credentials);
                switch ((int)response)
                {
                    case 204:
                    case 200:
                        return true;

                    default:
                        ErrorDialogClass.ShowErrorDialog(Activity, GetString(Resource.String.message_vehicle_ident_not_found) + " " + (int)response);
                        StartLoading(false);
                        break;
                }
            }
            catch (BackendDictionaryException bex)
            {
                ProcessBackendDictionaryException(bex);
                StartLoading(false);
            }
            catch (Exception ex)
            {
                ErrorDialogClass.ShowErrorDialog(Activity, ex.Message);
                StartLoading(false);
            }

            return false;
        }

        /// <summary>
        /// The problem title is preferred. Otherwise, if the dictionary holds "__statusCode__", it
        /// shows the vehicle-ident message with that code and passes the "Message" entry as debug
        /// text when present. With neither, no dialog appears.
        /// </summary>
        void ProcessBackendDictionaryException(BackendDictionaryException e)
        {
            string statusCodeKeyName = "__statusCode__";
            string Message = "Message";
            if (e.ProblemTitle != null)
            {
                ErrorDialogClass.ShowErrorDialog(Activity, e.ProblemTitle);
            }
            else if (e.Problem.ContainsKey(statusCodeKeyName))
            {
                string reEnterInformation = GetString(Resource.String.message_vehicle_ident_not_found);

                if (!e.Problem.ContainsKey(Message))
                {
                    ErrorDialogClass.ShowErrorDialog(Activity, reEnterInformation + " " + e.Problem[statusCodeKeyName]);
                }
                else
                {
                    ErrorDialogClass.ShowErrorDialog(Activity, reEnterInformation + " " + e.Problem[statusCodeKeyName], e.Problem[Message]);
                }
            }
        }

        /// <summary>
        /// true shows the spinner and disables the button, which blocks a second concurrent login;
        /// false reverses both.
        /// </summary>
        void StartLoading(bool state)
        {
            if (state)
            {
                this.loginProgress.Visibility = ViewStates.Visible;
                this.buttonLogin.Enabled = false;
            }
            else
            {
                this.loginProgress.Visibility = ViewStates.Invisible;
                this.buttonLogin.Enabled = true;
            }
        }

        /// <summary>
        /// Starts MainActivity through the fragment's Context, with the boolean extra checkUpdate
        /// set to true.
        /// </summary>
        void OpenRoutesView()
        {
            var routesActivity = new Intent(Activity, typeof(MainActivity));
            routesActivity.PutExtra("checkUpdate", true);
            this.Context.StartActivity(routesActivity);
        }

        /// <summary>
        /// Clears only the static flag; the stored credentials and the form stay untouched.
        /// </summary>
        void NotAuthorized()
        {
            LoggedInToDriverSide = false;
        }
    }
}
