using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;

using Android.Content;
using Android.App;
using System.Text;
using Newtonsoft.Json;
using System.Net.Http.Headers;

using VallaNix.NLog;
using Android.Widget;
using Android.Security.Keystore;

namespace VallaNix
{
    // Credentials for logging in
    internal class Credentials
    {
        public string UserName { get; set; }
        public string VehicleIdent { get; set; }
        public UserMode Mode { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Authorize app user by sending new authentication request
    /// with username&amp;password.
    /// </summary>
    internal class LoginManager : LoggerClass
    {
        const string UserModeKey = "userMode";
        const string PasswordKeyAlias = "userPassword";
        const string PasswordTransformation = "AES/GCM/NoPadding";

        /// <summary>
        /// Use user and password to send authorization request to the portals.
        /// Response contains Bearer token and Device token, store them to SharedPreferences.
        /// </summary>
        /// 
        /// <returns>
        /// Return status result for authorization request
        /// </returns>
        public async Task<Dictionary<string, object>> CheckCredentials(Credentials credentials)
        {
            var prefs = Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
            string tempStr = prefs.GetString("deviceToken", null);
            if (tempStr == null)
            {
                tempStr = "";
            }

            var result = await RequestAuthorizeForUser(credentials.UserName, credentials.Password, tempStr);


            if (result != null && result.ContainsKey("success"))
            {
                CheckForReceivedBearerTokenFormat(result);
                // Save bearer token and device token            
                var editor = prefs.Edit();
                editor.PutString("bearerToken", (string)result["bearerToken"]);
                editor.PutString("deviceToken", (string)result["deviceToken"]);
                editor.Commit();
            }
            return result;
        }

        private bool CheckForReceivedBearerTokenFormat(Dictionary<string, object> receivedResult)
        {
            // Make sure received bearer token is not zero length
            string tok = (string)receivedResult["bearerToken"];
            if ((tok == "") || (tok == null))
            {
                Log(Level.WARN, "Received zero length or null bearer token", new object[] { });
                return false;
            }
            return true;
        }

        public Task<HttpStatusCode> SendVehicleIdent(Credentials credentials)
        {
            if (credentials.Mode == UserMode.Loader)
            {
                return Backend.PostLoaderAsync(credentials.VehicleIdent);
            }
            return Backend.PostVehicleAsync(credentials.VehicleIdent);
        }


        public Credentials GetPreviousUser()
        {
            var prefs = Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
            Credentials credentials = new Credentials
            {
                UserName = prefs.GetString("userIdent", null),
                Password = DecryptPassword(prefs.GetString("userPassword", null)),
                VehicleIdent = prefs.GetString("vehicleIdent", null),
                Mode = (UserMode) prefs.GetInt(UserModeKey, (int) UserMode.Driver)
            };

            if (credentials.Password == null || credentials.UserName == null)
            {
                return null;
            }
            else
            {
                return credentials;
            }

        }

        public void ForgetUser()
        {
            var prefs = Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
            var editor = prefs.Edit();
            editor.PutString("userIdent", "");
            editor.PutString("userPassword", "");
            editor.PutString("vehicleIdent", "");
            // Reset bearer token so that user must use new password
            editor.PutString("bearerToken", "");
            editor.Commit();
        }

        public void SaveUser(string ident, string password, string vehicleIdent)
        {
            var prefs = Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
            var editor = prefs.Edit();
            editor.PutString("userIdent", ident);
            editor.PutString("userPassword", EncryptPassword(password));
            editor.PutString("vehicleIdent", vehicleIdent);
            editor.Commit();
        }

        public void SaveUser(Credentials credentials)
        {
            var prefs = Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
            var editor = prefs.Edit();
            editor.PutString("userIdent", credentials.UserName);
            editor.PutString("userPassword", EncryptPassword(credentials.Password));
            editor.PutString("vehicleIdent", credentials.VehicleIdent);
            editor.PutInt(UserModeKey, (int) credentials.Mode);
            editor.Commit();
        }

        /// <summary>
        /// The password is kept encrypted with an AES key that stays in the Android Keystore, so
        /// the preferences hold no plain text: the IV and the cipher text in Base64, joined by a
        /// colon.
        /// </summary>
        static string EncryptPassword(string password)
        {
            var cipher = Javax.Crypto.Cipher.GetInstance(PasswordTransformation);
            cipher.Init(Javax.Crypto.CipherMode.EncryptMode, GetPasswordKey());
            byte[] encrypted = cipher.DoFinal(Encoding.UTF8.GetBytes(password));
            return Convert.ToBase64String(cipher.GetIV()) + ":" + Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// A forgotten user's empty password, or none at all, is returned as it is.
        /// </summary>
        static string DecryptPassword(string stored)
        {
            if (string.IsNullOrEmpty(stored))
            {
                return stored;
            }
            string[] parts = stored.Split(':');
            var cipher = Javax.Crypto.Cipher.GetInstance(PasswordTransformation);
            cipher.Init(Javax.Crypto.CipherMode.DecryptMode, GetPasswordKey(), new Javax.Crypto.Spec.GCMParameterSpec(128, Convert.FromBase64String(parts[0])));
            return Encoding.UTF8.GetString(cipher.DoFinal(Convert.FromBase64String(parts[1])));
        }

        /// <summary>
        /// The password's key, made in the Android Keystore the first time it is needed.
        /// </summary>
        static Java.Security.IKey GetPasswordKey()
        {
            var keyStore = Java.Security.KeyStore.GetInstance("AndroidKeyStore");
            keyStore.Load(null);
            if (!keyStore.ContainsAlias(PasswordKeyAlias))
            {
                var keyGenerator = Javax.Crypto.KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, "AndroidKeyStore");
                keyGenerator.Init(new KeyGenParameterSpec.Builder(PasswordKeyAlias, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                    .SetBlockModes(KeyProperties.BlockModeGcm)
                    .SetEncryptionPaddings(KeyProperties.EncryptionPaddingNone)
                    .Build());
                keyGenerator.GenerateKey();
            }
            return keyStore.GetKey(PasswordKeyAlias, null);
        }

        public static string GetVehicleIdent()
        {
            var prefs = Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
            return prefs.GetString("vehicleIdent", null);
        }

        /// <summary>
        /// Send authentication request for the user to the portal.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        /// <param name="token"></param>
        async Task<Dictionary<string, object>> RequestAuthorizeForUser(string user, string pass, string token)
        {
            Dictionary<string, object> result = null;
            var authClient = new RequestAuthorizeUser(user, pass, token);
            result = await authClient.RequestUserAuthToken();

            return result;
        }

        /// <summary>
        /// NOT IN USE.
        /// Returns Success and dummy headers for authorization without contacting the portal.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        /// <param name="token"></param>
        async Task<Dictionary<string, object>> BypassAuthorizeForDriver(string user, string pass, string token)
        {
            await Task.Delay(10);
            var result = new Dictionary<string, object>();
            result.Add("success", new Object());
            result["bearerToken"] = "dummyBearer";
            result["deviceToken"] = "dummyDevice";
            result["isDriver"] = true;
            result["isTerminalUser"] = true;
            return result;
        }
    }
}
