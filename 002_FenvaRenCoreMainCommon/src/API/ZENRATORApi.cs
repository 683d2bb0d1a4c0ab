using FenvaRen.Core.MainCommon.Utilities;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace FenvaRen.Core.MainCommon.API
{
    /// <summary>
    /// Lazily created client for the reader's web service; every request uses a new HttpClient.
    /// </summary>
    public class ZENRATORApi
    {
        private ZENRATORApi(string baseUri)
        {
            this.WebAPIUrl = baseUri;
        }

        private static ZENRATORApi _instance;
        /// <summary>
        /// Not thread-safe: two first calls at the same moment can each build an instance, and the
        /// last one assigned wins.
        /// </summary>
        public static ZENRATORApi Instance => _instance ?? (_instance = new ZENRATORApi(APIUrl));

        public string WebAPIUrl { get; set; }

        private static string _apiUrl;
        /// <summary>
        /// _apiUrl is never assigned, so every read goes back to the ZENRATORApiUrl appSetting.
        /// </summary>
        public static string APIUrl => Utilities.Utilities.GetAppSettingsKeyProperty(_apiUrl, "ZENRATORApiUrl");

        /// <summary>
        /// Value in minutes; 30 becomes TimeSpan.FromMinutes(30) on each client.
        /// </summary>
        private const int httpClientTimeout = 30;//In minutes

        private string BuildActionUri(string action)
        {
            return $"{this.WebAPIUrl}api/{action}";
        }

        private void AddAuthorizationHeader(string authToken, HttpClient client)
        {
            // With a null or blank token, no Authorization header is sent.
            if (!string.IsNullOrWhiteSpace(authToken))
            {
                // Authorization Header for Web API method.
                client.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse($"Bearer {authToken}");
            }
        }

        private void AddAcceptLanguageHeader(HttpClient client, string culture)
        {
            // culture is passed as given; callers have already checked it is at most 5 characters
            // long.
            client.DefaultRequestHeaders.Add("Accept-Language", culture);
        }

        /// <summary>
        /// Wrapper method
        /// </summary>
        /// <typeparam name="T"> Returned by Web Api action type is wrapped in the generic class ApiResult -- <typeparamref name="ApiResult"/></typeparam>
        /// <param name="result"></param>
        /// <returns></returns>
        private static async Task<T> GetReturnObjectFromJson<T>(HttpResponseMessage result) where T : IApiResult
        {

            // returns T which type is generic class defined in the action method of the Web Api  decorated with the ApiResultWrapperExceptionFilter
            if (result.IsSuccessStatusCode)
            {
                // Deserializes the giant json string to the object of type T
                string json = await result.Content.ReadAsStringAsync();
                try
                {
                    // A body that does not match T is rethrown as a plain Exception with the
                    // status code added.
                    return JsonConvert.DeserializeObject<T>(json);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Api Exception {result.StatusCode} {ex.Message} {ex.StackTrace}");
                }
            }

            // A 401 keeps its own status, so callers can tell an expired sign-in from other
            // failures.
            if (result.StatusCode == HttpStatusCode.Unauthorized)
            {
                //Creates an object of Type ApiResult<T> with the ErrorModel argument and HttpStatusCode enum argument
                return (T)Activator.CreateInstance(
                  typeof(T),
                  new object[] { new ErrorModel("401 Unauthorized The request requires user authentication."), HttpStatusCode.Unauthorized }
                  );
            }

            // Every other non-success status is reported as a 500 result.
            //Creates an object of Type ApiResult<T> with the ErrorModel argument and HttpStatusCode enum argument
            return (T)Activator.CreateInstance(
                  typeof(T),
                  new object[] { new ErrorModel("500 Server error."), HttpStatusCode.InternalServerError }
                  );
        }

        /// <summary>
        /// GET method for Web API method calls.
        /// </summary>
        /// <typeparam name="T">"T Return generic type declared in Web Api action of Type ApiResult"</typeparam>
        /// <returns>Deserialized returned value from Web Api call as an instance of ApiResult</returns>
        public async Task<T> GetAsync<T>(string action, string culture, string authToken = null) where T : IApiResult
        {
            // A null culture throws NullReferenceException here, before any request is made.
            if (culture.Length > 5)
            {
                throw new ArgumentException("culture should be maximu 5 characters long. culture = " + culture);
            }

            // A new client is created and disposed for every call.
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(httpClientTimeout);

                this.AddAuthorizationHeader(authToken, client);

                this.AddAcceptLanguageHeader(client, culture);

                // Invokes the server's API method action and reads the result
                try
                { 
                    // These ServicePointManager settings are process-wide and apply to every later
                    // connection as well.
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    HttpResponseMessage result = await client.GetAsync(this.BuildActionUri(action));

                    return await GetReturnObjectFromJson<T>(result);
                }
                catch (Exception)
                {
                    // Any exception, including a timeout, comes back as a 500 result instead of
                    // being thrown.
                    return (T)Activator.CreateInstance(
                          typeof(T),
                          new object[] { new ErrorModel("500 Server error."), HttpStatusCode.InternalServerError }
                          );
                }
            }

        }

        /// <summary>
        /// GET method for Web API method calls.
        /// </summary>
        /// <returns>The raw response of the Web Api call</returns>
        public async Task<HttpResponseMessage> GetAsync(string action, string culture, string authToken = null)
        {
            if (culture.Length > 5)
            {
                throw new ArgumentException("culture should be maximu 5 characters long. culture = " + culture);
            }


            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(httpClientTimeout);

                this.AddAuthorizationHeader(authToken, client);

                this.AddAcceptLanguageHeader(client, culture);

                // Invokes the server's API method action and reads the result
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The response is returned after its client has been disposed; only the response
                // itself belongs to the caller.
                return await client.GetAsync(this.BuildActionUri(action));
            }
        }

        /// <summary>
        /// POST method for Web API method calls. 
        /// </summary>
        /// <typeparam name="T">Returned by Web Api action type is wrapped in the generic class <typeparamref name="ApiResult"/></typeparam>
        /// <typeparam name="M">POST request input parameter type</typeparam>
        /// <param name="action">Web Api action name in the Controller class</param>
        /// <param name="data">POST request input parameter</param>
        /// <param name="culture">Sets the flag in the header for the Web Api method </param>
        /// <param name="authToken">Authentication token</param>
        /// <returns>Deserialized returned value from Web Api call as an instance of ApiResult</returns>
        public async Task<T> PostAsync<T, M>(string action, M data, string culture, string authToken = null) where T : IApiResult
        {
            if (culture.Length > 5)
            {
                throw new ArgumentException("culture should be maximu 5 characters long. culture = " + culture);
            }

            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(httpClientTimeout);

                this.AddAuthorizationHeader(authToken, client);

                this.AddAcceptLanguageHeader(client, culture);

                // When the Version key is missing, the agent string simply ends with the slash.
                client.DefaultRequestHeaders.Add("User-Agent", "ZENRATOR Reader /" + ConfigurationManager.AppSettings["Version"]);

                // Invokes the server's API method action and reads the result
                try
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // PostAsJsonAsync comes from System.Net.Http.Formatting and serializes data as
                    // JSON.
                    var result = await client.PostAsJsonAsync(this.BuildActionUri(action), data);
                    return await GetReturnObjectFromJson<T>(result);
                }
                catch (Exception)
                {
                    return (T)Activator.CreateInstance(
                          typeof(T),
                          new object[] { new ErrorModel("500 Server error."), HttpStatusCode.InternalServerError }
                          );
                }
            }           
        }
    }
}
