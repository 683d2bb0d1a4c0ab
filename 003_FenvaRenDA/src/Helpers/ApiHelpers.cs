/*
 * Wraps API GET and POST calls so that a 401 Unauthorized reply leads to one re-login attempt and,
 * if it succeeds, one retry of the same request. The public methods build a delegate that takes a
 * token and hand it to ProcessAsyncResult, which calls CheckLoginStatus on a 401. CheckLoginStatus
 * signs the stored account for App.CurrentUser in again, or falls back to the login window.
 */
using FenvaRen.Core.MainCommon.API;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.DataClasses;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Caliburn.Micro;
using System.Data.Entity;

namespace FenvaRen.DA.Helpers
{
    public class ApiHelpers
    {
        private static ApiHelpers _instance;
        /// <summary>
        /// Created on first read and reused on every later read.
        /// </summary>
        public static ApiHelpers Instance => _instance ?? (_instance = new ApiHelpers());

        /// <summary>
        /// Returns true when a stored account for the current user signs in again; a failed
        /// sign-in publishes "ShowLogin" and returns true only when the user signs in there.
        /// </summary>
        private async Task<bool> CheckLoginStatus<T>(IEventAggregator eventAggregator, T result) where T : IApiResult
        {
            // Any other status, or a null aggregator, ends in false, so the caller returns the
            // original result.
            if (result.StatusCode == HttpStatusCode.Unauthorized && eventAggregator != null)
            {
                using (var dbContext = new CALREVIODbContext())
                {
                    // No match gives null and so false; SingleOrDefault throws if more than one
                    // account has this ID.
                    var user = dbContext.Accounts.SingleOrDefault(a => a.AccountId == App.CurrentUser.UserInfo.ID);

                    if (user != null)
                    {
                        // Kept so the check after the login window can tell whether a new token
                        // was issued.
                        var oldToken = App.CurrentUser.UserInfo.AccessToken;
                        LoginStatus loginStatus = await new AccountHelpers().LoginUserOnApi(user);

                        if (loginStatus != LoginStatus.Success)
                        {
                            eventAggregator?.PublishOnCurrentThread("ShowLogin");

                            // The login window is modal: a sign-in made there gives a new token.
                            return App.CurrentUser.IsUserLoggedIn() && App.CurrentUser.UserInfo.AccessToken != oldToken;
                        }
                        else
                        {
                            // Persists any changes the context tracks on the account after the
                            // sign-in.
                            dbContext.SaveChanges();

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private async Task<T> ProcessAsyncResult<T>(IEventAggregator eventAggregator, Func<string, Task<T>> request, string authToken) where T : IApiResult
        {
            // The first try uses the caller's token, which defaults to null.
            T result = await request(authToken);

            // A failure with any other status is returned without a re-login.
            if (result.IsSuccess || result.StatusCode != HttpStatusCode.Unauthorized)
            {
                return result;
            }

            if (await CheckLoginStatus(eventAggregator, result))
            {
                // The request is made again with the token of the new login.
                return await request(App.CurrentUser.UserInfo.AccessToken);
            }

            // Here the re-login failed, so the original 401 is returned; the retry above runs at
            // most once, and its result is returned even if it is another 401.
            return result;
        }

        public async Task<T> ProcessGetAsyncResult<T>(IEventAggregator eventAggregator, string action, string authToken = null) where T : IApiResult
        {
            return await ProcessAsyncResult(eventAggregator, token => ZENRATORApi.Instance.GetAsync<T>(action, LanguageResourcesManager.Instance.GetCurrentCulture(), token), authToken);
        }

        public async Task<T> ProcessPostAsyncResult<T, M>(IEventAggregator eventAggregator, string action, M data, string authToken = null) where T : IApiResult
        {
            return await ProcessAsyncResult(eventAggregator, token => ZENRATORApi.Instance.PostAsync<T, M>(action, data, LanguageResourcesManager.Instance.GetCurrentCulture(), token), authToken);
        }
    }
}
