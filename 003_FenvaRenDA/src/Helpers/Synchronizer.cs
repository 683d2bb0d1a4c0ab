/*
 * Two-way sync of the signed-in account's local database with the server API. Synchronize gates a
 * run on connectivity, API reachability and a nonzero user ID, then holds an in-progress flag
 * while PerformSync runs. PerformSync checks the access token and gathers local data stamped
 * before a new timestamp, posting the parts changed since the last sync. It then merges the reply
 * into books, markings, reading history, popup settings and account settings, and saves them all
 * at once. The new timestamp is stored on the current user only after that save, so a run that
 * fails sends the same window again next time.
 */
using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.Core.MainCommon.Models;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.Core.MainCommon.Utilities;

using Caliburn.Micro;

using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace FenvaRen.DA.Helpers {
    public class Synchronizer {
        /// <summary>
        /// Set only around the awaited PerformSync. A call made while a run is awaiting returns
        /// InProgress instead of starting a second run.
        /// </summary>
        public bool IsSyncInProgress { get; private set; }
        public bool JumpTheWaithingForNextSyncOperation { get; set; }
       
        public async Task<SyncStatus> Synchronize()
        {
            // The preconditions are checked before the flag, so a call made while offline returns
            // Error even if a run is already in progress.
            if (!CanSyncBePerformed()) {
                return SyncStatus.Error;
            }

            if (IsSyncInProgress) {
                return SyncStatus.InProgress;
            }

            IsSyncInProgress = true;
            var syncResult = await PerformSync();
            IsSyncInProgress = false;

            return syncResult;
        }

        /// <summary>
        /// Each failing check logs its own reason and skips the rest. The API request is not sent
        /// unless the DNS lookup has succeeded.
        /// </summary>
        private bool CanSyncBePerformed()
        {
            if (!InternetConnectionHelper.IsConnectedOnInternet()) {
                LoggerDA.LogMessage("Synchronization message: No internet connection");
                return false;
            }

            if (!InternetConnectionHelper.IsAPIAvailable()) {
                LoggerDA.LogMessage("Synchronization message: API unavailable");
                return false;
            }

            // An ID of 0 is treated as having no usable account, and the sync is refused.
            if (App.CurrentUser.UserInfo.ID == 0) {
                LoggerDA.LogMessage("Synchronization message: App.CurrentUser.UserInfo.ID = 0");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts as Success and changes only where a step below sets another status. The early
        /// returns inside the try skip the logging at the end.
        /// </summary>
        async Task<SyncStatus> PerformSync()
        {
            var logMessage = string.Empty;
            var refreshPageSettings = false;
            // The ID is captured before the first await, so the check after the token call and
            // every query below use the account that started this run.
            var accountId = App.CurrentUser.UserInfo.ID;
            var result = SyncStatus.Success;

            try {
                var authorizeResult = await ApiHelpers.Instance.ProcessGetAsyncResult<ApiResult<bool>>(App.EventAggregator, "account/isauthenticated", App.CurrentUser.UserInfo.AccessToken);
                // A sign-in as another account during that call ends this sync; that login syncs itself.
                if (App.CurrentUser.UserInfo.ID != accountId) {
                    return SyncStatus.Error;
                }
                // Unauthorized maps to NotAuthenticated. Any other failed token check is a plain
                // Error.
                if (authorizeResult.StatusCode == HttpStatusCode.Unauthorized) {
                    return SyncStatus.NotAuthenticated;
                }

                if (!authorizeResult.IsSuccess) {
                    return SyncStatus.Error;
                }

                using (var dbContext = new CALREVIODbContext()) {
                    // This is the exclusive upper bound of the run's window. Rows stamped at or
                    // after it are left for the next sync, and it becomes LastSyncTimestamp when
                    // the run succeeds.
                    DateTime newSyncTimestamp = DateTime.UtcNow;
                    var lastSyncTimestamp = App.CurrentUser.UserInfo.LastSyncTimestamp;
                    // With no previous sync recorded, the window starts at a fixed early date, so
                    // the first run posts every change stamped since then.
                    if (lastSyncTimestamp == default(DateTime)) {
                        lastSyncTimestamp = new DateTime(2016, 1, 1);
                    }

                    var account = dbContext.Accounts.SingleOrDefault(a => a.AccountId == accountId);
                    // The account is posted only when its Timestamp falls in the window from the
                    // last sync (inclusive) to the new timestamp (exclusive). Otherwise null is
                    // posted in its place.
                    var changedAccount = account != null && account.Timestamp >= lastSyncTimestamp && account.Timestamp < newSyncTimestamp ? 
                                       AutoMapper.Mapper.Map<Account, account>(account) : null;
                    // All markings before the new timestamp are loaded, not just changed ones. The
                    // full list is needed below to tell server markings that exist locally from
                    // those only on the server. Only markings stamped since the last sync are
                    // posted.
                    var desktopMarkings = AutoMapper.Mapper.Map<List<Marking>, List<position>>(dbContext.Markings.Where(m => m.AccountId == accountId && m.Timestamp < newSyncTimestamp).ToList());
                    // History is posted in full up to the new timestamp. The entity list is kept
                    // so that flagged rows can be removed later.
                    var desktopHistory = dbContext.EPubActivityHistories.Where(h => h.AccountId == accountId && h.Timestamp < newSyncTimestamp).ToList();
                    var desktopHistoryPosition = AutoMapper.Mapper.Map<List<EPubActivityHistory>, List<position>>(desktopHistory);                                        
                    // Popup settings are posted only if stamped within the window. SingleOrDefault
                    // throws if the account has more than one matching row, and the outer catch
                    // turns that into Error.
                    var popupSettings = AutoMapper.Mapper.Map<EPubPopupSetting, popupSettings>(dbContext.EPubPopupSettings
                                                                                                    .SingleOrDefault(m => m.AccountId == accountId &&
                                                                                                                            m.Timestamp >= lastSyncTimestamp && m.Timestamp < newSyncTimestamp));

                    var actionResult = await ApiHelpers.Instance.ProcessPostAsyncResult<ApiResult<SynchronizationModel>, SynchronizationModel>(App.EventAggregator, "synchronization/synchronize",
                                                                                                       new SynchronizationModel(changedAccount,
                                                                                                                                App.CurrentUser.UserInfo.AccountApplicationId,
                                                                                                                                desktopMarkings.Where(dm => dm.timestamp >= lastSyncTimestamp).ToList(),
                                                                                                                                desktopHistoryPosition,
                                                                                                                                popupSettings,
                                                                                                                                lastSyncTimestamp,
                                                                                                                                newSyncTimestamp),
                                                                                                       App.CurrentUser.UserInfo.AccessToken);
                    // A null or failed response skips the whole merge. A successful response with
                    // a null Result changes nothing and leaves LastSyncTimestamp as it was, so the
                    // same window is posted again.
                    if (actionResult != null && actionResult.IsSuccess) {
                        var syncModel = actionResult.Result;
                        if (syncModel != null) {
                            LoggerDA.LogMessage("Synchronize() synchronization/synchronize, syncModel != null");

                            //fetch books from server
                            if (syncModel.Books != null && syncModel.Books.Count > 0) {
                                new BookHelpers().AddUserBooks(dbContext, accountId, syncModel.Books, false, true);
                            }

                            //update account books
                            if (syncModel.AccountCodes != null && syncModel.AccountCodes.Count > 0) {
                                new BookHelpers().UpdateAccountBooks(dbContext, accountId, syncModel.AccountCodes);
                            }

                            //update markings
                            var serverMarkings = syncModel.Markings;
                            if (serverMarkings != null) {
                                LoggerDA.LogMessage($"Synchronize() synchronization/synchronize, serverMarkings = {serverMarkings.Count}");

                                //checking for serverMarkings for update (positions that are not only on server, but exists on desktop too and serverMarkings != desktopMarkings )
                                var serverMarkingsToCheck = serverMarkings.Where(m => !m.syncIsRemoved).ToList();
                                // Server markings flagged as removed are not added or updated
                                // here; the removal step below handles them. Intersect returns
                                // elements of the server list, so the updates below carry the
                                // server's values.
                                var serverMarkingsForUpdate = serverMarkingsToCheck.Intersect(desktopMarkings, new PositionSyncTimestampModelComparer()).ToList();
                                // A server marking counts as server-only when its syncGuid matches
                                // none of the local markings loaded above. AddOrUpdate keyed on
                                // SyncGuid inserts it, or overwrites a row that already has that
                                // guid.
                                var markingsOnlyOnServer = AutoMapper.Mapper.Map<List<position>, List<Marking>>(serverMarkingsToCheck.Where(m => !desktopMarkings.Select(sm => sm.syncGuid).Contains(m.syncGuid)).ToList());
                                if (markingsOnlyOnServer.Count > 0) {
                                    dbContext.Markings.AddOrUpdate(m => m.SyncGuid, markingsOnlyOnServer.ToArray());
                                }

                                //update desktop markings with changes from server
                                foreach (var serverMarking in serverMarkingsForUpdate) {
                                    // The local Note decides which fields change. A marking with a
                                    // note takes only the server's note, while one without a note
                                    // takes the server's range, content, parent HTML and group.
                                    // Color and Timestamp are copied in both cases. For example, a
                                    // local marking with a note gets the server's note, color and
                                    // time but keeps its own start and end indexes.
                                    var markingForUpdate = dbContext.Markings.SingleOrDefault(m => m.SyncGuid == serverMarking.syncGuid && m.AccountId == accountId);
                                    if (!String.IsNullOrWhiteSpace(markingForUpdate.Note)) {
                                        markingForUpdate.Note = serverMarking.note;
                                    } else {
                                        markingForUpdate.CharIndexStart = serverMarking.startIndex ?? 0;
                                        markingForUpdate.CharIndexEnd = serverMarking.endIndex ?? 0;
                                        markingForUpdate.Content = serverMarking.content;
                                        markingForUpdate.SelectionParentOuterHtml = serverMarking.selectionParentOuterHtml;
                                        markingForUpdate.GroupId = serverMarking.groupId;
                                    }
                                    markingForUpdate.Color = serverMarking.color;
                                    markingForUpdate.Timestamp = serverMarking.timestamp;
                                }

                                //if marking was removed on server it isn't synchronized back in serverMarkings - remove markings marked for removal on desktop too
                                var guidsToRemoveFromDesktop = serverMarkings.Where(sm => sm.syncIsRemoved).Select(sm => sm.syncGuid);
                                // Of this account's markings, this removes local soft-deleted
                                // markings that are not pending deletion, plus any marking the
                                // server reports as removed.
                                var markingToRemove = dbContext.Markings.Where(m => m.AccountId == accountId && (m.SyncIsRemoved && !m.IsMarkedForDeletion && m.Timestamp < newSyncTimestamp || guidsToRemoveFromDesktop.Contains(m.SyncGuid))).ToList();
                                // The Timestamp bound keeps soft deletions made during this run
                                // for the next sync. Soft-deleted rows stamped earlier were part
                                // of the marking list loaded above.
                                if (markingToRemove.Count > 0) {
                                    dbContext.Markings.RemoveRange(markingToRemove);
                                }
                            }

                            //update history
                            var serverHistory = syncModel.EPubHistoryActivities;
                            // Local history rows flagged as removed are dropped whether or not the
                            // server returned any history.
                            var desktopMarkedForRemovalHistory = desktopHistory.Where(dh => dh.SyncIsRemoved).ToList();
                            if (serverHistory != null && serverHistory.Count > 0) {
                                // With PositionModelComparer, local history missing from the
                                // server's list is removed locally, and server history missing
                                // locally is added by SyncGuid. When the server sends no history,
                                // only rows flagged as removed are dropped.
                                var desktopHistoryToRemoveGuids = desktopHistoryPosition.Except(serverHistory, new PositionModelComparer()).Select(h => h.syncGuid).ToList();
                                desktopMarkedForRemovalHistory = desktopMarkedForRemovalHistory.Union(dbContext.EPubActivityHistories.Where(dh => desktopHistoryToRemoveGuids.Contains(dh.SyncGuid))).ToList();
                                var serverHistoryForDesktop = AutoMapper.Mapper.Map<List<position>, List<EPubActivityHistory>>(serverHistory.Except(desktopHistoryPosition, new PositionModelComparer()).ToList());
                                if (serverHistoryForDesktop.Count > 0) {
                                    dbContext.EPubActivityHistories.AddOrUpdate(h => h.SyncGuid, serverHistoryForDesktop.ToArray());
                                }
                            }
                            if (desktopMarkedForRemovalHistory != null && desktopMarkedForRemovalHistory.Count > 0) {
                                dbContext.EPubActivityHistories.RemoveRange(desktopMarkedForRemovalHistory);
                            }

                            //update popup settings
                            var userPopupSettings = syncModel.PopupSettings;
                            if (userPopupSettings != null) {
                                // Popup settings are matched by the server's setting ID, not by
                                // account. If no local row matches, the server's values are
                                // discarded.
                                var popupToUpdate = dbContext.EPubPopupSettings.Where(p => p.EPubPopupSettingId == userPopupSettings.EPubPopupSettingId).SingleOrDefault();
                                if (popupToUpdate != null) {
                                    popupToUpdate.Height = userPopupSettings.Height;
                                    popupToUpdate.Width = userPopupSettings.Width;
                                    popupToUpdate.Top = userPopupSettings.Top;
                                    popupToUpdate.Left = userPopupSettings.Left;
                                    popupToUpdate.Timestamp = userPopupSettings.Timestamp;
                                }
                            }

                            //update user page settings
                            if (account != null) {
                                var serverSettings = syncModel.Account;
                                // Server account values win only when strictly newer than the
                                // local Timestamp; a tie keeps the local values. A null FontSize
                                // becomes 0. LastSync is set in both cases.
                                if (serverSettings != null && serverSettings.Timestamp > account.Timestamp) {
                                    account.BackgroundColor = serverSettings.BackgroundColor;
                                    account.FirstName = serverSettings.GivenName;
                                    account.FontColor = serverSettings.FontColor;
                                    account.FontSize = serverSettings.FontSize ?? 0;
                                    account.LastName = serverSettings.Surname;
                                    account.PageView = serverSettings.PageView;
                                    account.Timestamp = serverSettings.Timestamp;
                                    refreshPageSettings = true;
                                }
                                account.LastSync = newSyncTimestamp;
                            }

                            // This single save commits every change above together. If it throws,
                            // the catch returns Error and neither the server time nor
                            // LastSyncTimestamp is updated.
                            await dbContext.SaveChangesAsync();
                            LoggerDA.LogMessage($"Synchronize() synchronization/synchronize, dbContext.Markings.Count() = {dbContext.Markings.Count()}");
                            // The server time is written in the invariant culture, so the stored
                            // text does not depend on the user's locale.
                            ApplicationSettingUtils.Set(ApplicationSettingsKeys.ServerDateTime, syncModel.ServerDateTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            App.CurrentUser.UserInfo.LastSyncTimestamp = newSyncTimestamp;

                            // Page settings are reapplied and UpdateUserSettings is published only
                            // when server account values were taken, and only after the save.
                            if (refreshPageSettings) {
                                new AccountHelpers().SetUserPageSettings(account);
                                App.EventAggregator?.PublishOnCurrentThread("UpdateUserSettings");
                            }
                        }
                    } else {
                        logMessage = "Synchronization message: sync result null or not success";
                        // A failed post whose status is OK or Unauthorized is reported as
                        // NotAuthenticated. Any other status, or a null response, is reported as
                        // Error.
                        if (actionResult?.StatusCode == HttpStatusCode.OK || actionResult?.StatusCode == HttpStatusCode.Unauthorized) {
                            result = SyncStatus.NotAuthenticated;    
                        } else {
                            result = SyncStatus.Error;
                        }
                    }
                }
            } catch (Exception ex) {
                // Any exception above, including one from an API call, becomes Error, and its
                // message and inner exception are logged. Changes not yet saved are dropped along
                // with the context.
                logMessage = "Synchronization error: " + ex.Message + "Synchronization inner exception: " + ex.InnerException;
                result = SyncStatus.Error;
            }

            if (!string.IsNullOrWhiteSpace(logMessage)) {
                LoggerDA.LogMessage(logMessage);
            }

            return result;
        }
    }
}
