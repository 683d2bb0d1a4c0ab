/*
 * Exception that carries the details of a failed API call: the HTTP status, the raw JSON body, the
 * action name and, optionally, the bearer token. The four-argument constructor chains to the
 * three-argument one and then sets the token.
 */
using System;
using System.Net;

namespace FenvaRen.Core.MainCommon.API
{
    [Serializable]
    public class ApiException : Exception
    {
        public HttpStatusCode StatusCode { get; private set; }

        public string JsonData { get; private set; }

        public string ActionName { get; private set; }

        public string AuthToken { get; private set; }

        public ApiException() {}

        public ApiException(HttpStatusCode statusCode, string jsonData, string actionName)
        {
            StatusCode = statusCode;
            JsonData = jsonData;
            ActionName = actionName;
        }

        /// <summary>
        /// The token is the only extra value here; status, body and action name are filled in by
        /// the chained constructor before this body runs.
        /// </summary>
        public ApiException(HttpStatusCode statusCode, string jsonData, string actionName, string authToken) : this(statusCode, jsonData, actionName)
        {
            AuthToken = authToken;
        }

    }
}
