using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace VallaNix
{
    /// <summary>
    /// Base of the REST clients: an HttpClient that sends the stored bearer token, and the
    /// handling of failed replies.
    /// </summary>
    class RestAPIClientBase
    {
        /// <summary>
        /// One handler for all clients, so connections are pooled across the per-call clients.
        /// </summary>
        private static readonly HttpClientHandler sharedHandler = new HttpClientHandler();

        /// <summary>
        /// Built once per instance by the constructor, so the bearer header it carries is the token
        /// that was stored when this object was created; a later login does not change it.
        /// </summary>
        protected HttpClient httpClient;

        public RestAPIClientBase()
        {
            httpClient = InitalizeStatic();
        }

        /// <summary>
        /// A client with the app's user agent, the timeout of Constants and the bearer token the
        /// last login stored (none before the first login).
        /// </summary>
        public static HttpClient InitalizeStatic()
        {
            // Passing false keeps the shared handler alive when this client is disposed, since
            // every client built here reuses that same handler.
            var client = new HttpClient(sharedHandler, false);
            client.Timeout = TimeSpan.FromSeconds(Constants.HttpClientTimeoutInSeconds);
            client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("R2MSApp", Utils.GetApplicationVersion()));

            // The token is read from the app's private "R2MS" preferences at the moment the client
            // is built, not on each request.
            var prefs = Android.App.Application.Context.GetSharedPreferences("R2MS", Android.Content.FileCreationMode.Private);
            string bearerToken = prefs.GetString("bearerToken", null);
            // With no stored or an empty token, no Authorization header is set and requests go out
            // unauthenticated.
            if (!string.IsNullOrEmpty(bearerToken))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            }
            return client;
        }

        /// <summary>
        /// The backend no longer accepts the session: the user is taken back to the login screen.
        /// </summary>
        public static Task HandleUnauthorized()
        {
            // Relogin runs synchronously here; the completed task only lets callers await this
            // like any other step.
            ReLoginManager.Relogin();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Puts the failed reply under the key "error" as a JsonProblem: the problem body when it
        /// is JSON, else the reason phrase; the status is the reply's unless the body names one.
        /// </summary>
        protected async Task<Dictionary<string, object>> HandleFailure(HttpResponseMessage response)
        {
            JsonProblem problem = null;
            // A reply without content gives a null body, which then skips the JSON branch below
            // just as an empty body does.
            string body = response.Content != null ? await response.Content.ReadAsStringAsync() : null;
            // GetContentType returns an empty string instead of null, so the Equals calls below
            // cannot fail on a reply without a Content-Type header.
            string contentType = GenericRestAPIClient.GetContentType(response);

            if (!string.IsNullOrWhiteSpace(body) && (contentType.Equals(Constants.PROBLEM, StringComparison.InvariantCultureIgnoreCase) || contentType.Equals(Constants.JSON, StringComparison.InvariantCultureIgnoreCase)))
            {
                try
                {
                    // A body that cannot be parsed is logged and left null, so the fallback below
                    // still builds a problem from the reply itself.
                    problem = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonProblem>(body);
                }
                catch (Newtonsoft.Json.JsonException ex)
                {
                    Utils.AutoLog(ex);
                }
            }

            // Example: a 404 with a text/html body gives a new JsonProblem titled with the reason
            // phrase, such as "Not Found", and Status 404; a JSON body with a title but no status
            // keeps that title and gets Status 404.
            problem = problem ?? new JsonProblem();
            problem.Title = problem.Title ?? response.ReasonPhrase;
            if (problem.Status == 0)
            {
                problem.Status = (int)response.StatusCode;
            }

            var result = new Dictionary<string, object>();
            result.Add(Constants.ERROR, problem);
            return result;
        }
    }

    /// <summary>
    /// Carries the reply's status, the typed body and the URI of the request message; only the
    /// status can be changed after construction.
    /// </summary>
    public class RestApiClientResult<O> where O : ResponseDtoBase
    {
        public RestApiClientResult(HttpStatusCode statusCode, O responseDto, Uri requestUri)
        {
            HttpStatusCode = statusCode;
            ResponseDto = responseDto;
            RequestUri = requestUri;
        }

        public HttpStatusCode HttpStatusCode { get; set; }

        public O ResponseDto { get; private set; }

        public Uri RequestUri { get; private set; }
    }

    /// <summary>
    /// Used as the reply type by the overloads that take no reply type; a JSON success body is
    /// still deserialized into it.
    /// </summary>
    public class NoContentResponseDto : ResponseDtoBase
    {
        public NoContentResponseDto()
        {
        }
    }

    /// <summary>
    /// Every request method reads the reply the same way: a success with a JSON media type is
    /// deserialized into the reply type, a success of any other type yields an empty reply object
    /// carrying the status, and a failure status goes to HandleErrorAsync, which throws.
    /// </summary>
    class GenericRestAPIClient : RestAPIClientBase
    {
        public GenericRestAPIClient()
        {
        }


        /// <summary>
        /// Suited to calls whose reply body is not needed; the status still comes back in the
        /// result.
        /// </summary>
        public async Task<RestApiClientResult<NoContentResponseDto>> GetAsync(string url)
        {
            var result = await GetAsync<NoContentResponseDto>(url);

            return result;
        }

        public async Task<RestApiClientResult<O>> GetAsync<O>(string url) where O : ResponseDtoBase, new()
        {
            O responseModel = null;
            // Replaced by the reply's status before it is read.
            HttpStatusCode statusCode = HttpStatusCode.MultipleChoices;

            // The client has no BaseAddress, so url must be an absolute URI; new Uri throws on a
            // relative one before any request is sent.
            using (HttpResponseMessage response = await httpClient.GetAsync(new Uri(url)))
            {
                statusCode = response.StatusCode;
                Uri requestUri = response.RequestMessage.RequestUri;

                // MediaType excludes parameters, so "application/json; charset=utf-8" matches. A
                // success sent as application/problem+json is not parsed here and falls to the
                // empty-object case.
                if (response.IsSuccessStatusCode && GetContentType(response).Equals(@"application/json", StringComparison.InvariantCultureIgnoreCase))
                {
                    string responseBody = await response.Content.ReadAsStringAsync();

                    // A body of "null" deserializes to null, so ResponseDto can be null even on a
                    // success; the check below avoids setting HttpError on it.
                    responseModel = Newtonsoft.Json.JsonConvert.DeserializeObject<O>(responseBody);

                    if (responseModel != null)
                    {
                        responseModel.HttpError = statusCode;
                    }
                }
                else
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // Example: a 204 with no content has an empty media type, so the caller
                        // gets a new O whose HttpError is 204.
                        responseModel = new O() { HttpError = statusCode };
                    }
                    else
                    {
                        // HandleErrorAsync throws on every path, so a failure status never reaches
                        // the result below; callers see an exception instead.
                        await HandleErrorAsync(statusCode, response);
                    }
                }

                // Built inside the using block from values copied out of the reply, so nothing in
                // the result depends on the disposed response.
                RestApiClientResult<O> result = new RestApiClientResult<O>(statusCode, responseModel, requestUri);

                return result;
            }
        }

        /// <summary>
        /// Same as the typed overload with NoContentResponseDto as the reply type.
        /// </summary>
        public async Task<RestApiClientResult<NoContentResponseDto>> PostAsync<I>(string url, I postObject)
        {
            var result = await PostAsync<I, NoContentResponseDto>(url, postObject);

            return result;
        }

        public async Task<RestApiClientResult<O>> PostAsync<I, O>(string url, I postObject) where O : ResponseDtoBase, new()
        {
            O responseModel = null;
            // The object is serialized before the simulation check, so a value Newtonsoft cannot
            // serialize fails even when no request is sent.
            string bodyData = Newtonsoft.Json.JsonConvert.SerializeObject(postObject);

            //Debug
            if (Constants.DEV_SimulateBackendOKResponses)
            {
                // With the simulation constant on, no request is made: the caller gets status 200,
                // an empty reply object and the given url as the request URI.
                responseModel = new O();
                if (responseModel != null)
                {
                    responseModel.HttpError = HttpStatusCode.OK;
                }
                RestApiClientResult<O> debugResult = new RestApiClientResult<O>(HttpStatusCode.OK, responseModel, new Uri(url));

                return debugResult;
            }

            // The body is sent as UTF-8 with media type application/json.
            StringContent stringContent = new StringContent(bodyData, UnicodeEncoding.UTF8, @"application/json");
            HttpStatusCode statusCode;
            Uri requestUri;

            using (HttpResponseMessage response = await httpClient.PostAsync(new Uri(url), stringContent))
            {
                statusCode = response.StatusCode;
                requestUri = response.RequestMessage.RequestUri;

                if (response.IsSuccessStatusCode && GetContentType(response).Equals(@"application/json", StringComparison.InvariantCultureIgnoreCase))
                {
                    string responseBody = await response.Content.ReadAsStringAsync();

                    responseModel = Newtonsoft.Json.JsonConvert.DeserializeObject<O>(responseBody);

                    if (responseModel != null)
                    {
                        responseModel.HttpError = statusCode;
                    }
                }
                else
                {
                    if (response.IsSuccessStatusCode)
                    {
                        responseModel = new O() { HttpError = statusCode };
                    }
                    else
                    {
                        await HandleErrorAsync(statusCode, response);
                    }
                }
            }

            // Reached only on success, because failures throw inside the using block.
            RestApiClientResult<O> result = new RestApiClientResult<O>(statusCode, responseModel, requestUri);

            return result;
        }

        /// <summary>
        /// The caller supplies ready JSON text, which is sent as is. This overload does not check
        /// DEV_SimulateBackendOKResponses, so it always sends the request.
        /// </summary>
        public async Task<RestApiClientResult<O>> PostAsync<O>(string url, string postBody) where O : ResponseDtoBase, new()
        {
            O responseModel = null;

            StringContent stringContent = new StringContent(postBody, UnicodeEncoding.UTF8, @"application/json");
            HttpStatusCode statusCode;
            Uri requestUri;

            using (HttpResponseMessage response = await httpClient.PostAsync(new Uri(url), stringContent))
            {
                statusCode = response.StatusCode;
                requestUri = response.RequestMessage.RequestUri;

                if (response.IsSuccessStatusCode && GetContentType(response).Equals(@"application/json", StringComparison.InvariantCultureIgnoreCase))
                {
                    string responseBody = await response.Content.ReadAsStringAsync();

                    responseModel = Newtonsoft.Json.JsonConvert.DeserializeObject<O>(responseBody);

                    if (responseModel != null)
                    {
                        responseModel.HttpError = statusCode;
                    }
                }
                else
                {
                    if (response.IsSuccessStatusCode)
                    {
                        responseModel = new O() { HttpError = statusCode };
                    }
                    else
                    {
                        await HandleErrorAsync(statusCode, response);
                    }
                }
            }

            RestApiClientResult<O> result = new RestApiClientResult<O>(statusCode, responseModel, requestUri);

            return result;
        }

        /// <summary>
        /// Same as the typed PUT with NoContentResponseDto as the reply type.
        /// </summary>
        public async Task<RestApiClientResult<NoContentResponseDto>> PutAsync<TRequest>(string url, TRequest postObject)
        {
            var result = await PutAsync<TRequest, NoContentResponseDto>(url, postObject);

            return result;
        }

        public async Task<RestApiClientResult<TResponse>> PutAsync<TRequest, TResponse>(string url, TRequest putObject) where TResponse : ResponseDtoBase, new()
        {
            TResponse responseModel = null;
            string bodyData = Newtonsoft.Json.JsonConvert.SerializeObject(putObject);

            //Debug
            if (Constants.DEV_SimulateBackendOKResponses)
            {
                // Mirrors the POST simulation: a 200 result with an empty reply object and no
                // network call.
                responseModel = new TResponse();
                if (responseModel != null)
                {
                    responseModel.HttpError = HttpStatusCode.OK;
                }
                RestApiClientResult<TResponse> debugResult = new RestApiClientResult<TResponse>(HttpStatusCode.OK, responseModel, new Uri(url));

                return debugResult;
            }

            StringContent stringContent = new StringContent(bodyData, UnicodeEncoding.UTF8, @"application/json");
            HttpStatusCode statusCode;
            Uri requestUri;

            // Apart from using PUT, handles the reply exactly like the object POST.
            using (HttpResponseMessage response = await httpClient.PutAsync(new Uri(url), stringContent))
            {
                statusCode = response.StatusCode;
                requestUri = response.RequestMessage.RequestUri;

                if (response.IsSuccessStatusCode && GetContentType(response).Equals(@"application/json", StringComparison.InvariantCultureIgnoreCase))
                {
                    string responseBody = await response.Content.ReadAsStringAsync();

                    responseModel = Newtonsoft.Json.JsonConvert.DeserializeObject<TResponse>(responseBody);

                    if (responseModel != null)
                    {
                        responseModel.HttpError = statusCode;
                    }
                }
                else
                {
                    if (response.IsSuccessStatusCode)
                    {
                        responseModel = new TResponse() { HttpError = statusCode };
                    }
                    else
                    {
                        await HandleErrorAsync(statusCode, response);
                    }
                }
            }

            RestApiClientResult<TResponse> result = new RestApiClientResult<TResponse>(statusCode, responseModel, requestUri);

            return result;
        }

        /// <summary>
        /// Upload a file to the server and return its URI.
        /// </summary>
        /// <returns>Uploaded file URI</returns>
        public static async Task<RestApiClientResult<NewFileResponseDto>> PostFileAsync(string uri, string contentType, string contentBase64)
        {
            // Decodes the text to raw bytes first; text that is not valid base64 makes
            // FromBase64String throw before anything is sent.
            var content = System.Convert.FromBase64String(contentBase64);
            var result = await PostFileAsync(uri, contentType, content);
            return result;
        }

        public static async Task<RestApiClientResult<NewFileResponseDto>> PostFileAsync(string uri, string contentType, byte[] byteArray)
        {
            // The bytes are sent as they are, with the given contentType as the request's
            // Content-Type instead of JSON.
            var streamContent = new ByteArrayContent(byteArray);
            streamContent.Headers.Add("Content-Type", contentType);
            // Being static, this builds a fresh client, so it sends whatever token is stored at
            // the moment of the call.
            var client = RestAPIClientBase.InitalizeStatic();

            // Created before the request, so a success returns this object with FileUri filled in
            // rather than a deserialized body.
            NewFileResponseDto responseModel = new NewFileResponseDto();
            HttpStatusCode statusCode;
            Uri requestUri;

            using (HttpResponseMessage response = await client.PostAsync(uri, streamContent))
            {
                statusCode = response.StatusCode;
                requestUri = response.RequestMessage.RequestUri;

                if (response.IsSuccessStatusCode)
                {
                    // The server reports the new file's location in the Location header; the first
                    // value is taken as the file URI, and the reply body is not read.
                    string fileUri = response.Headers.GetValues("Location").First();
                    responseModel.FileUri = fileUri;

                    if (responseModel != null)
                    {
                        responseModel.HttpError = statusCode;
                    }
                }
                else
                {
                    // As in the other methods, a failure status throws from here, so the result
                    // below is built only after a success.
                    await HandleErrorAsync(statusCode, response);
                }
            }

            RestApiClientResult<NewFileResponseDto> result = new RestApiClientResult<NewFileResponseDto>(statusCode, responseModel, requestUri);

            return result;
        }

        /// <summary>
        /// Returns the response undisposed so the caller can read the file's content; the caller
        /// owns it and must dispose it.
        /// </summary>
        public static async Task<HttpResponseMessage> GetFileAsync(Uri uri)
        {
            var client = RestAPIClientBase.InitalizeStatic();

            var response = await client.GetAsync(uri);

            if (response.IsSuccessStatusCode)
            {
                return response;
            }
            else
            {
                // Throws for failure statuses; a 401 first starts the re-login.
                await HandleErrorAsync(response.StatusCode, response);
                return null;
            }
        }

        /// <summary>
        /// Turns a failed reply into an exception: a JSON or problem+json body becomes a
        /// BackendDictionaryException holding the body's top-level string values, any other body
        /// becomes one with that text under "Message", and BackendException carries only the
        /// status.
        /// </summary>
        private static async Task HandleErrorAsync(HttpStatusCode statusCode, HttpResponseMessage response)
        {
            // A 401 triggers HandleUnauthorized before the exception is thrown, whatever the body,
            // so that reaction runs even though the caller then sees the failure.
            if (statusCode == HttpStatusCode.Unauthorized)
            {
                await HandleUnauthorized();
            }
            // The body is read even after a 401, so the thrown exception keeps whatever detail the
            // server sent.
            string rawResponse = await response.Content.ReadAsStringAsync();
            if (rawResponse != null)
            {
                string contentType = GetContentType(response);
                if (contentType.Equals(@"application/problem+json", StringComparison.InvariantCultureIgnoreCase)
                    ||
                    contentType.Equals(@"application/json", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Example: {"title":"Bad Request","detail":"Name missing"} becomes a two-entry
                    // dictionary thrown with status 400.
                    Dictionary<string, string> bodyValues = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(rawResponse);
                    throw new BackendDictionaryException(bodyValues, statusCode);
                }
                else
                {
                    // Example: a 500 with text/plain body "Server error" is thrown as {"Message":
                    // "Server error"} with status 500.
                    Dictionary<string, string> body = new Dictionary<string, string>();
                    body.Add(@"Message", rawResponse);
                    throw new BackendDictionaryException(body, statusCode);
                }
            }

            // The message joins the numeric code and the enum name, such as "503
            // ServiceUnavailable" for 503.
            throw new BackendException(statusCode, ((int)statusCode) + @" " + statusCode.ToString());
        }

        public static string GetContentType(HttpResponseMessage hrm)
        {
            // Each step is null-checked, so a null reply, no content or no Content-Type header all
            // give an empty string, which matches no media type.
            string contentType = hrm?.Content?.Headers?.ContentType?.MediaType;
            return contentType ?? @"";
        }

        /// <summary>
        /// Reply type for file uploads; FileUri comes from the Location header, not from a JSON
        /// body.
        /// </summary>
        public class NewFileResponseDto : ResponseDtoBase
        {
            /// <summary>
            /// URI of created file.
            /// </summary>
            public string FileUri { get; set; }
        }
    }
}
