/*
 * Posts a user's ident, password and device token as JSON to the authentication endpoint and turns
 * the reply into a string-keyed dictionary. A 2xx reply gives "success", "bearerToken" and
 * "deviceToken" entries. Other replies give whatever HandleFailure builds. A thrown exception
 * gives a single "exception" entry. Callers construct an instance and then await
 * RequestUserAuthToken.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Realms;

using VallaNix.NLog;

namespace VallaNix
{
    internal class RequestAuthorizeUser : RestAPIClientBase
    {
        string userIdent;
        string userPassword;
        string deviceToken;
        string vehicleIdent;

        /// <summary>
        /// Built once per instance from the shared remote address and the authentication endpoint
        /// path.
        /// </summary>
        string uri = Constants.RemoteAddress + Constants.EndpointAuthenticateUser;

        public RequestAuthorizeUser(string userIdent, string userPass, string deviceToken, string vehicleIdent)
        { 
            this.userIdent = userIdent;
            this.userPassword = userPass;
            this.deviceToken = deviceToken;
            this.vehicleIdent = vehicleIdent;
        }

        /// <summary>
        /// LoginManager uses this form, so vehicleIdent stays null.
        /// </summary>
        public RequestAuthorizeUser(string userIdent, string userPass, string deviceToken)
        {
            this.userIdent = userIdent;
            this.userPassword = userPass;
            this.deviceToken = deviceToken;
        }

        /// <summary>
        /// Target for the success body; a field missing from the JSON stays null.
        /// </summary>
        internal class AuthResponse
        {
            [JsonProperty("bearerToken")]
            public string BearerToken { get; set; }

            [JsonProperty("deviceToken")]
            public string DeviceToken { get; set; }
        }

        /// <summary>
        /// Each call creates a new HttpClient in the inherited httpClient field and adds a user
        /// agent made of R2MSApp and the application version.
        /// </summary>
        public async Task<Dictionary<string, object>> RequestUserAuthToken()
        {
            // Return success or failure
            Dictionary<string, object> result = new Dictionary<string, object>();

            // Post the JSON as Http request content
            // Return failure information or the Bearer token and Device token.

            httpClient = new HttpClient();
            // Set headers
            httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("R2MSApp", Utils.GetApplicationVersion()));

            // If sending, reading, parsing or HandleFailure throws, the result never gets a
            // "success" key, so LoginManager.CheckCredentials stores no tokens.
            try
            {
                // Response => header and content
                using (HttpResponseMessage response = await httpClient.PostAsync(new Uri(uri), CreateRequestContent()))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        string returnedContent = await response.Content.ReadAsStringAsync();
                        // A body of JSON null deserializes to null, and ParseResponse then throws
                        // into the catch below.
                        result = ParseResponse(JsonConvert.DeserializeObject<AuthResponse>(returnedContent));
                    }
                    else 
                    { 
                        // For a non-2xx status, the dictionary from HandleFailure is returned
                        // unchanged.
                        result = await HandleFailure(response);
                    }
                }
            }
            catch (Exception e)
            {
                string message = "RequestAuthorizeUser - RequestDriverAuthToken(): Exception: " + e.ToString();
                result.Add("exception", message);
            }
            return result;
        }

        /// <summary>
        /// Create a request content to sent in a HTTP request to user authentication service.
        /// </summary>
        private HttpContent CreateRequestContent()
        {
            // The keys are the JSON field names sent to the endpoint; Newtonsoft writes a null
            // value as JSON null.
            Dictionary<string, string> requestContentJson = new Dictionary<string, string>();

            requestContentJson.Add("userIdent", userIdent);
            requestContentJson.Add("userPassword", userPassword);
            requestContentJson.Add("deviceToken", deviceToken);

            // Serialize Dictionary to string
            string jsonString = JsonConvert.SerializeObject(requestContentJson);
            string contentType = "application/json";
            // requestContent
            var content = new StringContent(jsonString, System.Text.Encoding.UTF8, contentType);

            return content;
        }

        /// <summary>
        /// "success" is always true here, but either token may be null.
        /// LoginManager.CheckCredentials logs an empty or null bearer token and still saves it.
        /// </summary>
        private Dictionary<string, object> ParseResponse(AuthResponse httpResponse)
        {
            var result = new Dictionary<string, object>();
            result.Add("success", true);
            result.Add("bearerToken", httpResponse.BearerToken);
            result.Add("deviceToken", httpResponse.DeviceToken);

            return result;
        }
    }
}
