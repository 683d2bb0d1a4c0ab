/*
 * Starts the WPF reader application and holds its app-wide static state. On startup it hooks
 * exception logging, copies a template SQLite database into the user's AppData folder if none
 * exists, runs numbered SQL upgrade scripts until the stored database version matches the
 * configured one, registers AutoMapper maps, restores the logged-in or remembered account and runs
 * one blocking synchronization. It then leaves three recurring jobs running: a sync loop every
 * minute, a history trim every ten minutes and an update check once a day. The two timed jobs use
 * one-shot timers that their BackgroundWorker restarts when it finishes, so runs of the same timer
 * do not overlap.
 */
using Caliburn.Micro;
using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.Core.MainCommon.Db;
using FenvaRen.Core.MainCommon.Models;
using FenvaRen.Core.MainCommon.Utilities;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.DataClasses;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;
using FenvaRen.DA.Screens.BookView;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel;
using AutoMapper;
using System.Timers;
using System.Windows.Threading;

namespace FenvaRen.DA
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string DatabaseName = "FenvaRen.db";
        /// <summary>
        /// Ends with a backslash, so the paths below are built by plain string concatenation; the
        /// database itself lives in a "Database" subfolder of this directory.
        /// </summary>
        public static string UserDataDirectoryLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + $@"\ePubReader\";
        public static string BooksUserDataDirectoryPath = UserDataDirectoryLocation + $@"Books.{{2559a1f2-21d7-11d4-bdaf-00c04f60b9f0}}\";
        public static int ActiveBookId;
        /// <summary>
        /// Filled from the logged-in account at startup, or given only the remembered email and
        /// flag when nobody is logged in.
        /// </summary>
        public static UserAccount CurrentUser = new UserAccount();
        public static bool MyBooks_IsListViewSelected = true;
        public static int MyBooks_SelectedSortByOption = 0;
        public static int AvailableBooks_SelectedSortByOption = 0;
        public static readonly IEnumerable<string> AudioVideoFileExtensionsToConvert = new List<string>() { ".mp4", ".m4a", ".m4p", ".m4b", ".m4r", ".m4v", ".mp3", ".avi", ".mkv" };
        public static string FilePath;
        public static string SearchText;
        public static bool ToolBarVisibility;
        public static IEventAggregator EventAggregator;
        public static MainBookViewModel activeMainBookModel;

        /// <summary>
        /// Read from appSettings on every access and sent as the version query parameter of the
        /// update check; it is null if the key is missing.
        /// </summary>
        public static string Version
        {
            get
            {
                return ConfigurationManager.AppSettings.Get("Version");
            }
        }
        public static Guid? ActiveInstanceId { get; set; }
        public static List<Helpers.TableOfContentTreeItem> ActiveBookTOCList;
        public static Dictionary<string, object> JsObjects;

        public static readonly string ScreensRelativePath = string.Empty;

        public static Dictionary<int, List<int>> BooksDownloadInProgressByAccount { get; set; }

        /// <summary>
        /// True only when the "CefShowDevTools" setting is "true" in any letter case; a missing key
        /// gives false.
        /// </summary>
        public static bool ShowDevTools
        {
            get
            {
                string strVal = ConfigurationManager.AppSettings.Get("CefShowDevTools");
                return strVal != null && strVal.ToLower() == "true";
            }
        }

        /// <summary>
        /// bool.TryParse ignores case and leaves false on a missing or unparsable value, so the
        /// feature stays off unless the setting holds a valid true.
        /// </summary>
        public static bool EnableForceSync
        {
            get
            {
                bool returnValue = false;
                bool.TryParse(ConfigurationManager.AppSettings.Get("EnableForceSync"), out returnValue);
                return returnValue;
            }
        }
        public static int NumPopups = 0;

        /// <summary>
        /// One-shot timers (AutoReset is false); each is restarted by its worker's
        /// RunWorkerCompleted, so the interval counts from the end of one run to the start of the
        /// next.
        /// </summary>
        private Timer _deleteHistoryTimer;
        private Timer _checkForUpdatesTimer;

        /// <summary>
        /// Shared by the blocking sync in OnStartup and the PeriodicSyncAsync loop; its
        /// JumpTheWaithingForNextSyncOperation flag lets the loop skip its wait.
        /// </summary>
        public static Synchronizer _synchonizer = new Synchronizer();
        private BackgroundWorker _deleteHistoryWorker = new BackgroundWorker();
        private BackgroundWorker _checkForUpdatesWorker = new BackgroundWorker();

        private void InitializeDatabase()
        {
            string databaseFilePath = Path.Combine(UserDataDirectoryLocation, "Database", DatabaseName);
            // On first run the database shipped in the install folder's "OriginalDatabase"
            // directory is copied in; an existing file is never overwritten.
            if (!File.Exists(databaseFilePath))
            {
                Directory.CreateDirectory(Path.Combine(UserDataDirectoryLocation, "Database"));
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OriginalDatabase", DatabaseName), databaseFilePath);
            }
            // Runs on every start, including right after a fresh copy, so the copied file's own
            // stored version decides which scripts still apply.
            UpdateDbToVersion();
        }

        private void UpdateDbToVersion()
        {
            var currentDbVersion = 0;
            int latestDbVersion;
            // A missing key gives null, which Convert.ToInt32 turns into 0, so at most
            // dbScript-0.txt could then run.
            string latestDbVersionStr = ConfigurationManager.AppSettings["databaseVersion"];
            latestDbVersion = Convert.ToInt32(latestDbVersionStr); // If database version is not an int it will throw an exception. This will help find wrong database versions very quickly

            using (var db = new CALREVIODbContext())
            {
                // Any failure here, whether the table is missing or it has no row so
                // FirstOrDefault returns null, lands in the catch and marks the database as -1.
                try
                {
                    // If app version was installed prior v2.0.0.0
                    // In version v2.0.0.0 was added a general settings table
                    currentDbVersion = db.AppSettings.OrderBy(c => c.LastCheckForUpdatesDate).FirstOrDefault().DatabaseVersion;
                }
                catch (Exception)
                {
                    currentDbVersion = -1; //Current user database version has no Settings table. Needs to Execute dbScript-0.txt
                }
                // An equal or higher stored version skips the upgrade entirely; scripts never run
                // downward.
                if (currentDbVersion < latestDbVersion)
                {
                    // Updates to new version
                    ExecuteDbScripts(currentDbVersion, latestDbVersion, db);
                }
            }
        }

        /// <summary>
        /// Returns false if any executed script failed; later scripts still run, but the new
        /// version number is stored only when every one succeeded. Example: stored 3 and configured
        /// 5 runs dbScript-4.txt and then dbScript-5.txt.
        /// </summary>
        private bool ExecuteDbScripts(int currentVersion, int latestVersion, CALREVIODbContext db)
        {
            bool queriesExecutedSuccessfully = true;
            string databaseScriptsDirectoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DbScripts");

            // Without a DbScripts folder nothing runs and true is returned, leaving the stored
            // version unchanged.
            if (Directory.Exists(databaseScriptsDirectoryPath))
            {
                var dbScriptFiles = Directory.GetFiles(databaseScriptsDirectoryPath);
                // Scripts run on their own SQLiteConnection built from the
                // "SQLiteDbConnectionString" setting; the EF context passed in is used only to
                // read and write the version.
                using (SQLiteConnection connection = new SQLiteConnection(ConfigurationManager.ConnectionStrings["SQLiteDbConnectionString"].ConnectionString))
                {
                    connection.Open();
                    if (currentVersion == -1) //Database version v1.0.0.0 which means AppSettings table doesn't exist so we need to execute dbScript-0.txt
                    {
                        // dbScript-0.txt runs in the statement-by-statement mode, and the version
                        // it writes into the new AppSettings table becomes the starting point for
                        // the numbered scripts.
                        var updateFile = dbScriptFiles.FirstOrDefault(x => x.Contains("dbScript-0.txt"));
                        queriesExecutedSuccessfully = ExecuteScriptsInFile(true, queriesExecutedSuccessfully, connection, updateFile);

                        if (queriesExecutedSuccessfully)
                        {
                            currentVersion = db.AppSettings.FirstOrDefault().DatabaseVersion; // We set new db verison from dbScript-0.txt -> Update AppSettings Table
                        }
                    }
                    // If dbScript-0.txt failed, currentVersion is still -1 and the numbered
                    // scripts are skipped.
                    if (currentVersion != -1)
                    {
                        for (int i = currentVersion + 1; i <= latestVersion; i++)
                        {
                            // Files are matched by substring of their full path; a number with no
                            // file yields null, which ExecuteScriptsInFile skips without changing
                            // the result.
                            var updateFile = dbScriptFiles.FirstOrDefault(x => x.Contains("dbScript-" + i + ".txt"));
                            queriesExecutedSuccessfully = ExecuteScriptsInFile(false, queriesExecutedSuccessfully, connection, updateFile);
                        }
                    }
                    connection.Close();

                    if (queriesExecutedSuccessfully)
                    {
                        // Writes the configured version even if some numbers had no script file.
                        db.AppSettings.FirstOrDefault().DatabaseVersion = latestVersion;
                        db.SaveChanges();
                    }
                }
            }

            return queriesExecutedSuccessfully;
        }

        /// <summary>
        /// The incoming flag is returned unchanged unless this file's run fails, so once false it
        /// stays false across the chain of calls.
        /// </summary>
        private bool ExecuteScriptsInFile(bool changesToAppSettings, bool queriesExecutedSuccessfully, SQLiteConnection connection, string updateFile)
        {
            if (updateFile != null)
            {
                var updateQueries = "";
                using (StreamReader streamReader = new StreamReader(updateFile))
                {
                    updateQueries = streamReader.ReadToEnd();
                }
                Exception exception = null;
                using SQLiteCommand command = connection.CreateCommand();
                // In this mode the text is split on ';' and each piece runs as its own command. A
                // failure at an even index (0, 2, 4) is recorded and stops the file; one at an odd
                // index is passed over. Example: "A;B;C" gives A, B, C, and if B (index 1) fails,
                // C still runs.
                if (changesToAppSettings)
                {
                    int queryIndex = 0;
                    string[] queries = updateQueries.Split(';');
                    while (queryIndex < queries.Count())
                    {
                        command.CommandText = queries[queryIndex];
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (Exception exc)
                        {
                            int reminder;
                            Math.DivRem(queryIndex, 2, out reminder);
                            if (reminder == 0)
                            {
                                exception = exc;
                                break;
                            }
                        }
                        queryIndex += 1; //Moving to next query
                    }
                }

                else
                {
                    // Otherwise the whole file is sent as one command text, and any error marks
                    // the file as failed.
                    command.CommandText = updateQueries;
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception exc)
                    {
                        exception = exc;
                    }
                }

                if (exception != null)
                {
                    // Only the message and inner exception are logged; the caller learns of the
                    // failure through the returned false.
                    LoggerDA.LogMessage($"Update for version Exception message: {exception.Message}----- Inner exception: {exception.InnerException}");
                    queriesExecutedSuccessfully = false;
                }
            }

            return queriesExecutedSuccessfully;
        }

        /// <summary>
        /// Builds the static AutoMapper configuration once; members not named in a ForMember are
        /// matched by name.
        /// </summary>
        private void InitializeAutoMapper()
        {
            Mapper.Initialize(cfg =>
            {
            // DTO Objects -> DataModel conversion
            cfg.CreateMap<account, Account>()
                .ForMember(dest => dest.AccountId, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.FirstName, opt => opt.MapFrom(src => src.GivenName))
                .ForMember(dest => dest.LastName, opt => opt.MapFrom(src => src.Surname));
            // Reverse of the map above, renaming the id and both names the same way back.
            cfg.CreateMap<Account, account>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.AccountId))
                .ForMember(dest => dest.GivenName, opt => opt.MapFrom(src => src.FirstName))
                .ForMember(dest => dest.Surname, opt => opt.MapFrom(src => src.LastName));
            // parent arrives as a string and is parsed with int.Parse, so a null or non-numeric
            // value makes this map fail.
            cfg.CreateMap<book, Book>()
                .ForMember(dest => dest.ProductId, opt => opt.MapFrom(src => src.id))
                .ForMember(dest => dest.Version, opt => opt.MapFrom(src => src.bookVersion))
                .ForMember(dest => dest.Parent, opt => opt.MapFrom(src => int.Parse(src.parent)));
            cfg.CreateMap<FenvaRen.Core.MainCommon.Db.BookHtmlPage, Core.DAL.Models.BookHtmlPage>() // Conversion from class in common project to main project
                .ForMember(dest => dest.BookHtmlPageId, opt => opt.MapFrom(src => src.Id));
            cfg.CreateMap<FenvaRen.Core.MainCommon.Db.BookStyleSheet, Core.DAL.Models.BookStyleSheet>() // Conversion from class in common project to main project
                .ForMember(dest => dest.BookStyleSheetId, opt => opt.MapFrom(src => src.Id));
            cfg.CreateMap<popupSettings, EPubPopupSetting>();

            // Renames the character indexes, version, outer HTML and group id; the reverse map
            // below undoes the same renames.
            cfg.CreateMap<position, Marking>()
                 .ForMember(dest => dest.CharIndexStart, opt => opt.MapFrom(src => src.startIndex))
                 .ForMember(dest => dest.CharIndexEnd, opt => opt.MapFrom(src => src.endIndex))
                 .ForMember(dest => dest.ProductVersion, opt => opt.MapFrom(src => src.version))
                 .ForMember(dest => dest.SelectionParentOuterHtml, opt => opt.MapFrom(src => src.selectionParentOuterHtml))
                 .ForMember(dest => dest.GroupId, opt => opt.MapFrom(src => src.groupId));

            cfg.CreateMap<Marking, position>()
                 .ForMember(dest => dest.startIndex, opt => opt.MapFrom(src => src.CharIndexStart))
                 .ForMember(dest => dest.endIndex, opt => opt.MapFrom(src => src.CharIndexEnd))
                 .ForMember(dest => dest.version, opt => opt.MapFrom(src => src.ProductVersion))
                 .ForMember(dest => dest.selectionParentOuterHtml, opt => opt.MapFrom(src => src.SelectionParentOuterHtml))
                 .ForMember(dest => dest.groupId, opt => opt.MapFrom(src => src.GroupId));

            // These two maps rely on matching member names alone.
            cfg.CreateMap<position, EPubActivityHistory>();
            cfg.CreateMap<EPubActivityHistory, position>();

            cfg.CreateMap<EPubPopupSetting, popupSettings>();

            // Only id is named here; the other members of book are filled by matching names.
            cfg.CreateMap<Book, book>()
                 .ForMember(dest => dest.id, opt => opt.MapFrom(src => src.ProductId));
            });
        }

        /// <summary>
        /// Wires the handlers once; the timer's Elapsed handler starts this worker and its
        /// completion restarts the timer.
        /// </summary>
        private void InitializeDeleteHistoryBackgroundWorker()
        {
            _deleteHistoryWorker.WorkerSupportsCancellation = true;
            _deleteHistoryWorker.DoWork += DeleteHistoryWorker_DoWork;
            _deleteHistoryWorker.RunWorkerCompleted += DeleteHistory_RunWorkerCompleted;
        }

        private void InitializeCheckForUpdatesBackgroundWorker()
        {
            _checkForUpdatesWorker.WorkerSupportsCancellation = false;
            _checkForUpdatesWorker.DoWork += CheckForUpdatesWorker_DoWork;
            _checkForUpdatesWorker.RunWorkerCompleted += CheckForUpdates_RunWorkerCompleted;
        }

        private void InitializeDeleteHistoryTimer()
        {
            // Ten minutes until the first trim, and ten minutes after each trim ends, since the
            // completed handler restarts this one-shot timer.
            int interval = 600000; // in milliseconds which means 600000 == 10 mins
            _deleteHistoryTimer = new System.Timers.Timer(interval);
            _deleteHistoryTimer.Elapsed += DeleteHistoryTimer_Elapsed;
            _deleteHistoryTimer.AutoReset = false;
            _deleteHistoryTimer.Start();
        }

        private void InitializeCheckForUpdatesTimer()
        {
            // One day; CheckForUpdates also checks the stored date, so a run within 24 hours of
            // the last check does nothing.
            int interval = 86400000; // in milliseconds which means 86400000 == 1 day
            _checkForUpdatesTimer = new Timer(interval);
            _checkForUpdatesTimer.Elapsed += CheckForUpdatesTimer_Elapsed;
            _checkForUpdatesTimer.AutoReset = false;
            _checkForUpdatesTimer.Start();
        }

        /// <summary>
        /// Without an internet connection nothing happens and the stored date is untouched; First()
        /// throws if AppSettings has no row.
        /// </summary>
        private async Task CheckForUpdates()
        {
            if (Helpers.InternetConnectionHelper.IsConnectedOnInternet())
            {
                using (var db = new CALREVIODbContext())
                {
                    AppSetting appSetting = db.AppSettings.First();
                    // Example: last checked at 10:00 UTC yesterday, a run at 09:59 today is
                    // skipped and one after 10:00 goes ahead. The date is stored even when the
                    // call fails, so a failed check also waits another day.
                    if (appSetting.LastCheckForUpdatesDate == null || (appSetting.LastCheckForUpdatesDate != null && DateTime.UtcNow > appSetting.LastCheckForUpdatesDate.Value.AddDays(1))) // If last time we checked for updates was more than 1 day ago
                    {
                        ApiResult<CheckForUpdatesModel> result = await ApiHelpers.Instance.ProcessGetAsyncResult<ApiResult<CheckForUpdatesModel>>(EventAggregator, $"Updater/CheckForUpdates?version={Version}");
                        appSetting.LastCheckForUpdatesDate = DateTime.UtcNow;
                        await db.SaveChangesAsync();


                        if (result.IsSuccess && result.Result != null && result.Result.UpdateAvailable)
                        {
                            EventAggregator.PublishOnCurrentThread(new CheckForUpdatesWindowVisibleEvent(false));
                            EventAggregator.PublishOnCurrentThread(new CheckForUpdatesWindowVisibleEvent(true));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Never returns; it is started without await in OnStartup and runs for the life of the
        /// process. Each pass waits 60 seconds unless the synchronizer's flag asks to run at once,
        /// clears the flag, then synchronizes.
        /// </summary>
        public async Task PeriodicSyncAsync()
        {
            int delay = 60000;
            LoggerDA.LogMessage("App.PeriodicSyncAsync: _synchonizer.JumpTheWaithingForNextSyncOperation " + $"{_synchonizer.JumpTheWaithingForNextSyncOperation}");
            while (true)
            {
                LoggerDA.LogMessage("App.PeriodicSyncAsync: _synchonizer.JumpTheWaithingForNextSyncOperation " + $"{_synchonizer.JumpTheWaithingForNextSyncOperation}");
                if (!_synchonizer.JumpTheWaithingForNextSyncOperation)
                {
                    LoggerDA.LogMessage("App.PeriodicSyncAsync: waiting " + $"{delay / 1000} sec");
                    await Task.Delay(delay);
                }
                // Cleared before Synchronize, so a request set during the sync makes the next pass
                // skip its wait.
                _synchonizer.JumpTheWaithingForNextSyncOperation = false;
                LoggerDA.LogMessage("App.PeriodicSyncAsync: Running Synchronize");
                SyncStatus result = await _synchonizer.Synchronize();
                // The logout is published as the plain string "LogoutUser"; the ?. skips it if no
                // aggregator has been set.
                if (result == SyncStatus.NotAuthenticated)
                {
                    LoggerDA.LogMessage("App.PeriodicSyncAsync: SyncStatus.NotAuthenticated -> logging out");
                    App.EventAggregator?.PublishOnCurrentThread("LogoutUser");
                }
            }
        }

        private void DeleteHistoryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread. Because the timer is one-shot and restarted only after
            // the worker completes, the worker is not busy here, which RunWorkerAsync would
            // otherwise reject with an exception.
            _deleteHistoryWorker.RunWorkerAsync();
        }

        private void DeleteHistory_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _deleteHistoryTimer.Start();
        }

        /// <summary>
        /// Trims only the current user's history, per book and newest first: keep 30 LastPageRead
        /// and 1 BookmarkAdded, leaving other action types alone. Example: a book with 45
        /// LastPageRead entries loses its 15 oldest. Errors are logged and the timer is still
        /// restarted.
        /// </summary>
        private void DeleteHistoryWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                int lastPageReadEntriesToKeep = 30;
                int bookmarkAddedEntriesToKeep = 1;

                using (var db = new CALREVIODbContext())
                {
                    // Keep only the most recent items of the current user per book.
                    var userGroupedHistory = db.EPubActivityHistories.Where(h => h.AccountId == CurrentUser.UserInfo.ID).GroupBy(h => h.BookId).Select(g => g.OrderByDescending(h => h.Timestamp)).ToList();

                    List<EPubActivityHistory> userHistoryToDelete = new List<EPubActivityHistory>();
                    userGroupedHistory.ForEach(g =>
                    {
                        // LastPageRead --> keep 30
                        userHistoryToDelete.AddRange(g.Where(x => x.ActionType == (int)Enums.EPubHistoryActionTypes.LastPageRead).Skip(lastPageReadEntriesToKeep).ToList());
                        // BookmarkAdded --> keep 1
                        userHistoryToDelete.AddRange(g.Where(x => x.ActionType == (int)Enums.EPubHistoryActionTypes.BookmarkAdded).Skip(bookmarkAddedEntriesToKeep).ToList());
                    });

                    // SaveChanges is skipped when nothing exceeds the limits.
                    if (userHistoryToDelete.Count() > 0)
                    {
                        db.EPubActivityHistories.RemoveRange(userHistoryToDelete);
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception exc)
            {
                LoggerDA.LogMessage($"DeleteHistoryWorker Exception ----- MESSAGE: {exc.Message} ---------- INNER EXCEPTION: {exc.InnerException}");
            }
        }

        private void CheckForUpdatesTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Same one-shot pattern as the history timer: the next check is scheduled only when
            // this run completes.
            _checkForUpdatesWorker.RunWorkerAsync();
        }

        private void CheckForUpdates_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _checkForUpdatesTimer.Start();
        }

        /// <summary>
        /// The check runs to its end on the worker's thread, so RunWorkerCompleted and the timer
        /// restart follow it, and an exception goes to the worker instead of ending the program.
        /// </summary>
        private void CheckForUpdatesWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            CheckForUpdates().GetAwaiter().GetResult();
        }

        /// <summary>
        /// The order matters here. Exception hooks are set first so that startup failures get
        /// logged. DataDirectory must be set before any CALREVIODbContext is created. The database
        /// must be upgraded before it is queried, and the mappings must exist before the first
        /// Synchronize.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            SetUnhandledExceptionsEvents();
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(UserDataDirectoryLocation, "Database"));
            InitializeDatabase();
            InitializeAutoMapper();

            // Either branch leaves a new empty dictionary, so download state starts empty on every
            // startup.
            if (BooksDownloadInProgressByAccount == null)
            {
                BooksDownloadInProgressByAccount = new Dictionary<int, List<int>>();
            }
            else
            {
                BooksDownloadInProgressByAccount = new Dictionary<int, List<int>>();
            }

            JsObjects = new Dictionary<string, object>();

            // Check for user logged in and if RememberMe was clicked --> if clicked and user is logged do a device register (if user had registered site previously). If user is not logged and RememberMe is true, populate CurrentUser.Email (this is used to populate Login email field)
            using (var db = new CALREVIODbContext())
            {
                // Only the first account marked IsLogged is restored.
                var userLoggedIn = db.Accounts.FirstOrDefault(d => d.IsLogged == true);
                if (userLoggedIn != null)
                {
                    new AccountHelpers().SetAppCurrentUser(userLoggedIn);

                    // Example: with RememberMe off, a last login 13 days ago still qualifies,
                    // while one 15 days ago does not.
                    if (userLoggedIn.RememberMe || userLoggedIn.LastLoginTimestamp.AddDays(14) > DateTime.UtcNow) // if user RememberMe was selected = true, register device.
                    {
                        // Only an account whose AccountApplicationId is 0 goes through
                        // RegisterDevice, and the call blocks startup until it finishes.
                        if (userLoggedIn.AccountApplicationId == 0) // This is a new version, and probably was upgrade -> register device 
                        {
                            // Register device 
                            AsyncHelpers.RunSync(() => new AccountHelpers().RegisterDevice(userLoggedIn));

                            // Save device register (AccountApplicationId) 
                            try
                            {
                                // Persists whatever RegisterDevice changed on the tracked account;
                                // a failure is logged and startup goes on.
                                db.SaveChanges();
                            }
                            catch (Exception exc)
                            {
                                LoggerDA.LogMessage($"Device was not successfully registered ====== Message: {exc.Message}   Inner Exception:{exc.InnerException}");
                            }
                        }
                    }
                }
                else
                {
                    // The most recently logged-in remembered account supplies only the email and
                    // flag; nobody is marked as logged in.
                    var userNotLoggedButRememberMeWasSelected = db.Accounts.Where(d => d.RememberMe == true).OrderByDescending(c => c.LastLoginTimestamp).FirstOrDefault();
                    if (userNotLoggedButRememberMeWasSelected != null)
                    {
                        CurrentUser.UserInfo.Email = userNotLoggedButRememberMeWasSelected.Email;
                        CurrentUser.UserInfo.RemeberMe = true;
                    }
                }
            }

            // Blocks startup until the first synchronization ends; NotAuthenticated is handled as
            // in the periodic loop.
            AsyncHelpers.RunSync(async () =>
            {
                LoggerDA.LogMessage("App.OnStartup: Running Synchronize");
                SyncStatus result = await _synchonizer.Synchronize();
                if (result == SyncStatus.NotAuthenticated)
                {
                    LoggerDA.LogMessage("App.OnStartup: SyncStatus.NotAuthenticated -> logging out");
                    App.EventAggregator?.PublishOnCurrentThread("LogoutUser");
                }
            });
            
            // Workers are wired before their timers start; PeriodicSyncAsync and CheckForUpdates
            // are started without await, so startup continues while they run.
            InitializeDeleteHistoryBackgroundWorker();
            InitializeCheckForUpdatesBackgroundWorker();
            PeriodicSyncAsync();
            InitializeDeleteHistoryTimer();
            InitializeCheckForUpdatesTimer();
            CheckForUpdates();

            base.OnStartup(e);
        }
        /// <summary>
        /// Logs only the message and inner exception, tagged with the name of the event that
        /// reported it.
        /// </summary>
        private void LogUnhandledException(Exception exception, string @event)
        {
            LoggerDA.LogMessage($"An unhandled exception just occurred from {@event}. Message: {exception.Message} ----   InnerException:  {exception.InnerException}");
        }
        /// <summary>
        /// Logs from three sources: exceptions on any thread, on the WPF dispatcher and in faulted
        /// tasks nobody observed. The handlers only log; the dispatcher's Handled is left false, so
        /// default handling follows.
        /// </summary>
        private void SetUnhandledExceptionsEvents()
        {
            AppDomain.CurrentDomain.UnhandledException += (object sender, UnhandledExceptionEventArgs args) =>
            {
                LogUnhandledException((Exception)args.ExceptionObject, "AppDomain.CurrentDomain.UnhandledException");
            };
            this.DispatcherUnhandledException += (object sender, DispatcherUnhandledExceptionEventArgs args) =>
            {
                LogUnhandledException(args.Exception, "Application.Current.DispatcherUnhandledException");
            };
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs args) =>
            {
                LogUnhandledException(args.Exception, "TaskScheduler.UnobservedTaskException");
            };
        }
    }
}
