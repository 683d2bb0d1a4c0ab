/*
 * Copies a stored account onto the app-wide App.CurrentUser and talks to the server for that
 * account. SetAppCurrentUser fills in the identity fields first, then the display settings, and
 * substitutes defaults for settings that are unset. LoginUserOnApi decrypts the stored password,
 * logs in, and puts the new access token on both the account and the current user. RegisterDevice
 * then uses that token to get an application id, so it needs the token a login provides.
 */
using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.Models;
using FenvaRen.Core.MainCommon.Utilities;
using static FenvaRen.Core.MainCommon.Utilities.Helpers;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.DataClasses;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace FenvaRen.DA.Helpers
{
    class AccountHelpers
    {
        internal void SetAppCurrentUser(Account accountFromDb)
        {
            SetUserInfo(accountFromDb);
            SetUserPageSettings(accountFromDb);
        }

        /// <summary>
        /// Overwrites every identity field of the shared user, so no value from a previously loaded
        /// account survives; FirstName and LastName map to Name and Surname.
        /// </summary>
        private static void SetUserInfo(Account accountFromDb)
        {
            App.CurrentUser.UserInfo.AccountApplicationId = accountFromDb.AccountApplicationId;
            App.CurrentUser.UserInfo.AccessToken = accountFromDb.AccessToken;
            App.CurrentUser.UserInfo.Email = accountFromDb.Email;
            App.CurrentUser.UserInfo.ID = accountFromDb.AccountId;
            App.CurrentUser.UserInfo.Name = accountFromDb.FirstName;
            App.CurrentUser.UserInfo.Surname = accountFromDb.LastName;
            App.CurrentUser.UserInfo.RemeberMe = accountFromDb.RememberMe;
            App.CurrentUser.UserInfo.LastSyncTimestamp = accountFromDb.LastSync;
        }

        internal void SetUserPageSettings(Account accountFromDb)
        {
            // A stored size of 0 counts as unset and becomes 12, which FontSizePx then renders as
            // "12px"; the pixel string must be built after this line so it reflects the default.
            App.CurrentUser.UserSettings.FontSize = accountFromDb.FontSize == 0 ? 12 : accountFromDb.FontSize;
            App.CurrentUser.UserSettings.FontSizePx = App.CurrentUser.UserSettings.FontSize + "px";
            // Unset colors fall back to a white background and black text; an empty string is not
            // null and is kept as it is.
            App.CurrentUser.UserSettings.BackgroundColor = accountFromDb.BackgroundColor == null ? "#FFFFFF" : accountFromDb.BackgroundColor;
            App.CurrentUser.UserSettings.FontColor = accountFromDb.FontColor == null ? "#000000" : accountFromDb.FontColor;
            // A null page view falls back to PageView.Wide, cast to byte? so both branches share
            // one type.
            App.CurrentUser.UserSettings.PageView = (accountFromDb.PageView == null ? (byte?)PageView.Wide : accountFromDb.PageView);
            // Panel widths have no default and are copied unchanged.
            App.CurrentUser.UserSettings.ReferenceMapWidth = accountFromDb.ReferenceMapWidth;
            App.CurrentUser.UserSettings.TableOfContentWidth = accountFromDb.TableOfContentWidth;
            App.CurrentUser.UserSettings.SearchResultWidth = accountFromDb.SearchResultWidth;
        }

        public async Task<LoginStatus> LoginUserOnApi(Account accountFromDb)
        {
            try
            {
                var model = new LoginModel();
                model.Username = accountFromDb.Email;
                // Decrypt reverses the Encrypt used to store this value; if it throws, the catch
                // below turns that into Fail.
                model.Password = new Cryptography().Decrypt(accountFromDb.PasswordHash);
                model.RememberMe = accountFromDb.RememberMe;

                var resultFromApi = await ZENRATORApi.Instance.PostAsync<ApiResult<TokenModel>, LoginModel>("Account/Login", model, LanguageResourcesManager.Instance.GetCurrentCulture());

                if (resultFromApi.IsSuccess)
                {
                    // The new token also goes on the account entity so a caller that persists the
                    // account keeps it; this method itself does not save it.
                    accountFromDb.AccessToken = resultFromApi.Result.AccessToken;
                    App.CurrentUser.UserInfo.AccessToken = accountFromDb.AccessToken;
                    // Server time is stored in the invariant culture so it reads back the same
                    // whatever UI culture is selected.
                    ApplicationSettingUtils.Set(ApplicationSettingsKeys.ServerDateTime,
                        resultFromApi.Result.ServerDateTime.ToString(CultureInfo.InvariantCulture));

                    return LoginStatus.Success;
                }
                // Only this exact message text maps to bad credentials; any other failure, or this
                // message worded differently, returns Fail.
                if (resultFromApi.Errors.MessagesString == "Invalid email or password")
                {
                    return LoginStatus.UsernameOrPasswordNotValid;
                }
                return LoginStatus.Fail;
            }
            catch (Exception ex)
            {
                // Any exception, whether from decryption, the network call or a null Result, is
                // logged with its inner message and reported as Fail instead of being thrown.
                LoggerDA.LogMessage("LoginUserOnApi exception: " + ex.Message + " ----------------------Inner Exception: " + ex.InnerException?.Message);
                return LoginStatus.Fail;
            }
        }

        public async Task RegisterDevice(Account loggedInUser)
        {
            // Zero means the device has no application id yet; an account that already has one
            // makes no call.
            if (loggedInUser.AccountApplicationId == 0)
            {
                var resultFromApi =
                    await
                        ApiHelpers.Instance.ProcessPostAsyncResult<ApiResult<int>, SynchronizationModel>(App.EventAggregator, "synchronization/registerDevice",
                            new SynchronizationModel(ApplicationTypes.DESKTOP_WINDOWS), loggedInUser.AccessToken);

                // A zero id from the server also counts as failure, so the account stays
                // unregistered and the next call tries again.
                if (resultFromApi != null && resultFromApi.IsSuccess && resultFromApi.Result != 0)
                {
                    loggedInUser.AccountApplicationId = resultFromApi.Result;
                    App.CurrentUser.UserInfo.AccountApplicationId = resultFromApi.Result;
                }
                else
                {
                    // The null-conditional access keeps logging working when the call returned no
                    // result at all.
                    LoggerDA.LogMessage("Device was not successfully registered ====== Messages: " + resultFromApi?.Errors?.MessagesString);
                }
            }
        }
    }
}
