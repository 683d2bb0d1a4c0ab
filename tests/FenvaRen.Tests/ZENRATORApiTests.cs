/*
 * Tests the shared ZENRATORApi client by opening an HttpListener on its base URL, letting the
 * client send one request, recording what arrived and answering with a set status and JSON body.
 * Each test starts the client call before the listener accepts, so the two run together, and the
 * test waits for the call only after the response is closed. The checks cover the method, path,
 * headers and body that were sent, how the JSON reply is read into ApiResult, that credentials
 * stay out of the sync body, failed statuses and overlong cultures.
 */
using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.Core.MainCommon.Models;
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace FenvaRen.Tests
{
    /// <summary>
    /// The API client against a local listener at the address that the test's app.config gives as ZENRATORApiUrl.
    /// </summary>
    public class ZENRATORApiTests
    {
        /// <summary>
        /// Holds the request parts that ServeOnce reads off the listener context, so a test can
        /// assert on them after the response has been sent.
        /// </summary>
        private class ReceivedRequest
        {
            public string Method, Path, Authorization, AcceptLanguage, Body;
        }

        /// <summary>
        /// The prefix is added and the listener started before call() runs, so the client's request
        /// has somewhere to land. Only one context is accepted, so a call that sends a second
        /// request gets no answer. Disposing the listener at the end frees the address for the next
        /// test.
        /// </summary>
        private static async Task<ReceivedRequest> ServeOnce(int status, string json, Func<Task> call)
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(ZENRATORApi.APIUrl);
                listener.Start();
                // The call is started but not awaited here, because it can only finish once the
                // response below has been written.
                Task callTask = call();
                HttpListenerContext context = await listener.GetContextAsync();
                var received = new ReceivedRequest
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Authorization = context.Request.Headers["Authorization"],
                    AcceptLanguage = context.Request.Headers["Accept-Language"],
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd(),
                };
                context.Response.StatusCode = status;
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response lets the client's await finish. Awaiting callTask
                // afterwards passes any exception from the call on to the test.
                context.Response.Close();
                await callTask;
                return received;
            }
        }

        [Fact]
        public async Task GetAsyncSendsTokenAndCultureAndReadsTheResult()
        {
            ApiResult<CheckForUpdatesModel> result = null;
            var request = await ServeOnce(200, "{\"Result\":{\"UpdateAvailable\":true,\"UpdateVersion\":\"2.1\"},\"Errors\":{\"ErrorsNumber\":0}}",
                async () => result = await ZENRATORApi.Instance.GetAsync<ApiResult<CheckForUpdatesModel>>("Updater/CheckForUpdates?version=2.0", "hr-HR", "token-1"));

            Assert.Equal("GET", request.Method);
            // AbsolutePath drops the query string, so only the path with its api prefix is
            // compared.
            Assert.Equal("/api/Updater/CheckForUpdates", request.Path);
            Assert.Equal("Bearer token-1", request.Authorization);
            Assert.Equal("hr-HR", request.AcceptLanguage);
            Assert.True(result.IsSuccess);
            Assert.True(result.Result.UpdateAvailable);
            Assert.Equal("2.1", result.Result.UpdateVersion);
        }

        [Fact]
        public async Task PostAsyncSendsTheModelAsJson()
        {
            ApiResult<TokenModel> result = null;
            var request = await ServeOnce(200, "{\"Result\":{\"access_token\":\"abc\",\"userId\":7}}",
                async () => result = await ZENRATORApi.Instance.PostAsync<ApiResult<TokenModel>, RedeemCodeModel>("codes/codeRedeemApp16", new RedeemCodeModel { Code = "X1", ProductId = 3 }, "en-US"));

            Assert.Equal("POST", request.Method);
            // No token is passed to PostAsync, so no Authorization header is expected.
            Assert.Null(request.Authorization);
            Assert.Contains("\"Code\":\"X1\"", request.Body);
            Assert.Contains("\"ProductId\":3", request.Body);
            // The reply's access_token and userId keys have to end up in AccessToken and UserId.
            Assert.Equal("abc", result.Result.AccessToken);
            Assert.Equal(7, result.Result.UserId);
        }

        /// <summary>
        /// The sync sends the account mapped from the local row, whose PasswordHash holds the
        /// stored password: neither it nor the security stamp goes out.
        /// </summary>
        [Fact]
        public async Task SyncPostLeavesOutTheAccountsCredentials()
        {
            var model = new SynchronizationModel { Account = new account { Id = 5, PasswordHash = "stored-password", SecurityStamp = "stamp-1" } };
            var request = await ServeOnce(200, "{}",
                () => ZENRATORApi.Instance.PostAsync<ApiResult<SynchronizationModel>, SynchronizationModel>("synchronization/synchronize", model, "en-US", "token-1"));

            // The account's Id of 5 shows up in the body under the name AccountId.
            Assert.Contains("\"AccountId\":5", request.Body);
            Assert.DoesNotContain("stored-password", request.Body);
            Assert.DoesNotContain("stamp-1", request.Body);
        }

        [Fact]
        public void PositionNotRemovedSerializesWithTheDataContractSerializer()
        {
            using (var stream = new MemoryStream())
            {
                // syncIsRemoved is never set, so its default of false must still be written.
                new DataContractJsonSerializer(typeof(position)).WriteObject(stream, new position { id = 1 });

                Assert.Contains("\"syncIsRemoved\":false", Encoding.UTF8.GetString(stream.ToArray()));
            }
        }

        /// <summary>
        /// Each row pairs a served status with the StatusCode that the unsuccessful result should
        /// carry.
        /// </summary>
        [Theory]
        [InlineData(401, HttpStatusCode.Unauthorized)]
        [InlineData(404, HttpStatusCode.InternalServerError)]
        public async Task FailedStatusComesBackAsAnUnsuccessfulResult(int status, HttpStatusCode expected)
        {
            ApiResult<TokenModel> result = null;
            await ServeOnce(status, "{}", async () => result = await ZENRATORApi.Instance.GetAsync<ApiResult<TokenModel>>("Account/Profile", "en-US", "expired"));

            Assert.False(result.IsSuccess);
            Assert.Equal(expected, result.StatusCode);
        }

        [Fact]
        public async Task CultureLongerThanFiveCharactersIsRefused()
        {
            // The culture "en-US-x" is seven characters long. No listener is started, so these
            // asserts pass only if both methods throw ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => ZENRATORApi.Instance.GetAsync<ApiResult<TokenModel>>("Account/Profile", "en-US-x"));
            await Assert.ThrowsAsync<ArgumentException>(() => ZENRATORApi.Instance.PostAsync<ApiResult<TokenModel>, RedeemCodeModel>("codes/codeRedeemApp16", new RedeemCodeModel(), "en-US-x"));
        }
    }
}
