/*
 * Drives the login dialog. It checks the typed email and password, then signs the user in against
 * a cached local account row or through the remote Account/Login endpoint. When no local row
 * exists, it creates one from downloaded initial content. A NavigateFromLoginToScreenEvent sets
 * Book and NavigateTo beforehand, and after a successful login LoginClick uses them to open the
 * redeem-code dialog or publish a "MyBooks" message. All database work goes through one context
 * field, which LoginClick saves once, after the current user is set and the device is registered.
 */
using AutoMapper;
using Caliburn.Micro;
using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.Core.MainCommon.Models;
using FenvaRen.Core.MainCommon.Utilities;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.DataClasses;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;
using System;
using System.Configuration;
using System.Data.Entity;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using FenvaRen.DA.Screens.PopUpDialogs;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    class LoginViewModel : BaseDialogViewModel, IHandle<NavigateFromLoginToScreenEvent>
    {
        #region Private Fields
        private readonly IEventAggregator _eventAggregator;
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// One context for the dialog's lifetime. Entities that LoginClick adds or changes stay
        /// tracked here until its single SaveChanges call, and the AccountBooks check after closing
        /// also reads through it.
        /// </summary>
        private readonly CALREVIODbContext _daDbContext = new CALREVIODbContext();
        BaseDialogViewModel _baseDialogViewModel;
        /// <summary>
        /// Base web address read from app settings. ForgotPassword and RegisterNewUser append a
        /// relative path to it by plain concatenation, so the setting needs a trailing slash for
        /// the joined address to be well formed.
        /// </summary>
        readonly string eReaderUrl = ConfigurationManager.AppSettings["eReaderWebApplicationUrl"];
        RedeemCodeViewModel _redeemCodePopupDialog;
        private BookParameter _book;
        /// <summary>
        /// Set only by Handle. LoginClick compares it with "RedeemCode" and "MyBooks", and any
        /// other value, including null, means no navigation after login.
        /// </summary>
        private string _navigateTo;
        private string _userEmail;
        private string _password;
        private string _errorMessage;
        private bool _rememberMe;
        private string _loginTitle;
        private Visibility _emailValidationVisibility;
        private Visibility _passValidationVisibility;
        #endregion

        #region Public Fields
        public BookParameter Book
        {
            get => _book;
            set
            {
                _book = value;
                NotifyOfPropertyChange(() => Book);
            }
        }
        public string NavigateTo
        {
            get => _navigateTo;
            set
            {
                _navigateTo = value;
            }
        }
        public string UserEmail
        {
            get => _userEmail;
            set
            {
                _userEmail = value;
                NotifyOfPropertyChange(() => UserEmail);
                // Typing again hides the email required-field marker that LoginClick shows when
                // the field was empty.
                EmailValidationVisibility = Visibility.Hidden;
            }
        }
        public string UserPassword
        {
            get => _password;
            set
            {
                _password = value;
                NotifyOfPropertyChange(() => UserPassword);
                // Typing again hides the password required-field marker that LoginClick shows when
                // the field was empty.
                PassValidationVisibility = Visibility.Hidden;
            }
        }
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }
        /// <summary>
        /// Copied into the API login request and, through SetAccountObjectFlags, into the stored
        /// account. The two-argument constructor reads the stored flag back to decide whether to
        /// prefill the email.
        /// </summary>
        public bool RemeberMe
        {
            get => _rememberMe;
            set
            {
                _rememberMe = value;
                NotifyOfPropertyChange(() => RemeberMe);
            }
        }
        public string LoginTitle
        {
            get => _loginTitle;
            set
            {
                _loginTitle = value;
                NotifyOfPropertyChange(() => LoginTitle);
            }
        }
        public Visibility EmailValidationVisibility
        {
            get => _emailValidationVisibility;
            set
            {
                _emailValidationVisibility = value;
                NotifyOfPropertyChange(() => EmailValidationVisibility);
            }
        }
        public Visibility PassValidationVisibility
        {
            get => _passValidationVisibility;
            set
            {
                _passValidationVisibility = value;
                NotifyOfPropertyChange(() => PassValidationVisibility);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Sets neither a window manager nor the email, and does not subscribe to the aggregator
        /// here; subscription happens only in OnActivate.
        /// </summary>
        public LoginViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            LoginTitle = LanguageResources.LogInTitle;
            LoginButtonEnabled = true;
            PassValidationVisibility = Visibility.Hidden;
            EmailValidationVisibility = Visibility.Hidden;
        }

        public LoginViewModel(IEventAggregator eventAggregator, IWindowManager windowManager)
        {
            LoginTitle = LanguageResources.LogInTitle;
            LoginButtonEnabled = true;
            // Set the user email if found in the account's table and the Remember me flag is checked
            if ((!string.IsNullOrEmpty(App.CurrentUser.UserInfo.Email)) && (App.CurrentUser.UserInfo.RemeberMe == true))
            {
                UserEmail = App.CurrentUser.UserInfo.Email;
                RemeberMe = true;
            }
            else
                UserEmail = string.Empty;
            PassValidationVisibility = Visibility.Hidden;
            EmailValidationVisibility = Visibility.Hidden;
            _eventAggregator = eventAggregator;
            // Subscribing here as well as in OnActivate lets Handle receive the navigation event
            // before the dialog is shown.
            _eventAggregator.Subscribe(this);
            _windowManager = windowManager;
        }
        #endregion

        #region Event Handlers      

        protected override void OnActivate()
        {
            _eventAggregator.Subscribe(this);
            base.OnActivate();
        }
        protected override void OnDeactivate(bool close)
        {
            // Unsubscribing on deactivation stops Handle from overwriting Book and NavigateTo
            // while the dialog is inactive.
            _eventAggregator.Unsubscribe(this);
            base.OnDeactivate(close);
        }
        #endregion
        private bool _loginButtonEnabled;
        public bool LoginButtonEnabled
        {
            get => _loginButtonEnabled;
            set
            {
                _loginButtonEnabled = value;
                NotifyOfPropertyChange(() => LoginButtonEnabled);
            }
        }

        /// <summary>
        /// Called on every early return of LoginClick and once at its end, including after a caught
        /// exception.
        /// </summary>
        public void EnabledLoginButton()
        {
            LoginButtonEnabled = true;            
        }

        /// <summary>
        /// Disables the button for the whole attempt, so a second click cannot start an overlapping
        /// login. The three checks below run before any database or network access, and each
        /// failure shows a message and returns.
        /// </summary>
        public async void LoginClick()
        {
            LoginButtonEnabled = false;

            ErrorMessage = string.Empty;
            bool passwordsDoNotMatch = false;

            if (string.IsNullOrEmpty(UserEmail))
            {
                ErrorMessage = string.Empty;
                ErrorMessage = LanguageResources.MarkedRequiredFieldsAreMissing;
                EmailValidationVisibility = Visibility.Visible;
                EnabledLoginButton();
                return;
            }
            
            // The pattern requires a letter at the start of the address and at the start and end
            // of the final dot-separated part, and a letter or digit on each side of the @. A
            // failing address gets the generic invalid email or password message without marking a
            // field.
            if (!Regex.IsMatch(UserEmail, @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$"))
            {
                ErrorMessage = string.Empty;
                ErrorMessage = LanguageResources.InvalidEmailOrPassword;
                EnabledLoginButton();
                return;
            }
            if (string.IsNullOrEmpty(UserPassword))
            {
                ErrorMessage = string.Empty;
                ErrorMessage = LanguageResources.MarkedRequiredFieldsAreMissing;
                PassValidationVisibility = Visibility.Visible;
                EnabledLoginButton();
                return;
            }

            try
            {
                // The email match is case-insensitive through ToLower on both sides.
                // SingleOrDefault throws if two rows match, which lands in the catch block and
                // shows the exception message.
                Account accountFromDb = _daDbContext.Accounts.SingleOrDefault(a => a.Email.ToLower() == UserEmail.ToLower());

                if (accountFromDb != null)
                {
                    // The typed password is encrypted and compared with the stored value. A
                    // mismatch does not reject the login; it sets passwordsDoNotMatch so the
                    // online login below decides, and on success the stored value is replaced.
                    if (accountFromDb.PasswordHash == new Cryptography().Encrypt(UserPassword))
                    {
                        // A fresh token is requested only when the account is not flagged as
                        // logged in and the API is reachable. Otherwise the cached account is used
                        // as is, which lets a known user sign in offline. A failed API result here
                        // is ignored, and the login proceeds with the existing token.
                        if ((!accountFromDb.IsLogged) && (InternetConnectionHelper.IsConnectedOnInternetAndAPIAvailable()))
                        {
                            LoginModel loginModel = new LoginModel()
                            {
                                Username = UserEmail,
                                Password = UserPassword,
                                RememberMe = this.RemeberMe
                            };
                            var loginResult = await ZENRATORApi.Instance.PostAsync<ApiResult<TokenModel>, LoginModel>("Account/Login", loginModel, LanguageResourcesManager.Instance.GetCurrentCulture());
                            if (loginResult.IsSuccess)
                            {
                                accountFromDb.AccessToken = loginResult.Result.AccessToken;
                                // Save the app Server's local time for calculation of token expiration
                                ApplicationSettingUtils.Set(ApplicationSettingsKeys.ServerDateTime, loginResult.Result.ServerDateTime.ToString(CultureInfo.InvariantCulture));
                            }
                        }
                        // Runs whether or not the API call happened, stamping the login time and
                        // the remember flag on the tracked entity.
                        SetAccountObjectFlags(accountFromDb);
                    }
                    else
                    {
                        passwordsDoNotMatch = true;
                    }
                }
                // Reached for an unknown email or a wrong cached password. Both cases need the
                // server, so without a connection the attempt ends with a message.
                if ((accountFromDb == null) || (passwordsDoNotMatch == true))
                {
                    if (InternetConnectionHelper.IsConnectedOnInternetAndAPIAvailable())
                    {
                        LoginModel loginModel = new LoginModel()
                        {
                            Username = UserEmail,
                            Password = UserPassword,
                            RememberMe = this.RemeberMe
                        };
                        var loginResult = await ZENRATORApi.Instance.PostAsync<ApiResult<TokenModel>, LoginModel>("Account/Login", loginModel, LanguageResourcesManager.Instance.GetCurrentCulture());
                        
                        // For an unknown email this is the only password check, so the server's
                        // error messages are shown as received.
                        if (!loginResult.IsSuccess)
                        {
                            //login failed, stop right away and display errors.
                            ErrorMessage = string.Empty;
                            ErrorMessage = loginResult.Errors.MessagesString;
                            EnabledLoginButton();
                            return;
                        }
                        else
                        {
                            // Save the app Server's local time for calculation of token expiration
                            ApplicationSettingUtils.Set(ApplicationSettingsKeys.ServerDateTime, loginResult.Result.ServerDateTime.ToString(CultureInfo.InvariantCulture));
                        }

                        // A wrong cached password that the server accepted: the local row is kept
                        // and its stored hash and token are replaced, so the next offline login
                        // with this password succeeds.
                        if (passwordsDoNotMatch)
                        {
                            // Update user's cache password                           
                            accountFromDb.PasswordHash = new Cryptography().Encrypt(UserPassword);
                            accountFromDb.AccessToken = loginResult.Result.AccessToken;
                            SetAccountObjectFlags(accountFromDb);
                        }
                        else
                        {
                            // Brand New User login, get evertything
                            var content = await ApiHelpers.Instance.ProcessGetAsyncResult<ApiResult<SynchronizationModel>>(_eventAggregator, $"synchronization/downloadInitialContent?applicationType={FenvaRen.Core.MainCommon.Utilities.Helpers.ApplicationTypes.DESKTOP_WINDOWS}", loginResult.Result.AccessToken);

                            // All three must hold before any entity is created. Otherwise the else
                            // branch ends the login with the server's message or a fixed fallback
                            // text.
                            if ((content != null) && (content.IsSuccess) && (content.Result != null))
                            {
                                // Mapping builds a new entity from the downloaded account. The
                                // application id, token and hash are filled in afterwards because
                                // they come from other parts of the response or from the typed
                                // password.
                                accountFromDb = Mapper.Map<FenvaRen.Core.MainCommon.API.Objects.account, Account>(content.Result.Account);
                                accountFromDb.AccountApplicationId = content.Result.AccountApplicationId;
                                accountFromDb.AccessToken = loginResult.Result.AccessToken;
                                // Stored in the form the offline login and LoginUserOnApi read.
                                accountFromDb.PasswordHash = new Cryptography().Encrypt(UserPassword);
                                SetAccountObjectFlags(accountFromDb);
                                // Setting the LastSync value in order for the PDF annotation to be downloaded.
                                accountFromDb.LastSync = DateTime.UtcNow;
                                // Added to the context only. Nothing reaches the database until
                                // SaveChanges runs after device registration.
                                _daDbContext.Accounts.Add(accountFromDb);

                                EPubPopupSetting downloadedPopupSettings = Mapper.Map<popupSettings, EPubPopupSetting>(content.Result.PopupSettings);
                                // Popup settings are matched by account id, so an existing row for
                                // this account is updated field by field instead of getting a
                                // duplicate.
                                EPubPopupSetting storedPopupSettings = _daDbContext.EPubPopupSettings.FirstOrDefault(x => x.AccountId == downloadedPopupSettings.AccountId);

                                if (storedPopupSettings == null)
                                {
                                    _daDbContext.EPubPopupSettings.Add(downloadedPopupSettings);
                                }
                                else
                                {
                                    storedPopupSettings.Height = downloadedPopupSettings.Height;
                                    storedPopupSettings.Left = downloadedPopupSettings.Left;
                                    storedPopupSettings.Top = downloadedPopupSettings.Top;
                                    storedPopupSettings.Timestamp = downloadedPopupSettings.Timestamp;
                                    storedPopupSettings.Width = downloadedPopupSettings.Width;
                                }

                                BookHelpers bookHelpers = new BookHelpers();
                                // The helper receives this same context, the new account id and
                                // the downloaded books, with both of its flags passed as true.
                                bookHelpers.AddUserBooks(_daDbContext, accountFromDb.AccountId, content.Result.Books, true, true);
                            }
                            else
                            {
                                // Without the initial content there is no account to sign in.
                                ErrorMessage = string.Empty;
                                ErrorMessage = string.IsNullOrEmpty(content?.Errors?.MessagesString) ? "The account could not be loaded. Please try again." : content.Errors.MessagesString;
                                EnabledLoginButton();
                                return;
                            }
                        }
                    }
                    else
                    {
                        ErrorMessage = string.Empty;
                        ErrorMessage = "The user does not exist locally. Please check your internet connection.";
                        EnabledLoginButton();
                        return;
                    }
                }
                // Set the current user and register the device
                AccountHelpers accountHelper = new AccountHelpers();
                // The current user is set before device registration and before saving. If either
                // call throws, the catch block shows the message and SaveChanges is skipped,
                // leaving the new or updated account unsaved.
                accountHelper.SetAppCurrentUser(accountFromDb);
                await accountHelper.RegisterDevice(accountFromDb);

                _daDbContext.SaveChanges();

                // When a sync is already running, no second one is started; the synchronizer's
                // JumpTheWaithingForNextSyncOperation flag is set instead.
                if (!App._synchonizer.IsSyncInProgress)
                {
                    LoggerDA.LogMessage("Starting sync after successful login.");
                    LoggerDA.LogMessage("LoginViewModel.LoginClick: Running Synchronize");
                    var syncStatus = await App._synchonizer.Synchronize();
                    // A NotAuthenticated result is only logged; the login still completes and the
                    // dialog closes.
                    if (syncStatus == SyncStatus.NotAuthenticated)
                    {
                        LoggerDA.LogMessage("LoginViewModel.LoginClick: SyncStatus.NotAuthenticated");
                    }
                }
                else
                    App._synchonizer.JumpTheWaithingForNextSyncOperation = true;


                // Published before closing. The navigation below runs after TryClose and uses
                // fields this instance still holds.
                _eventAggregator.PublishOnCurrentThread("HideLogin");

                TryClose(true);
                // Navigation data comes from Handle. A RedeemCode target without a book does
                // nothing.
                if ((NavigateTo == "RedeemCode") && (Book != null))
                {
                    // The redeem dialog opens only when the AccountBooks table has no row linking
                    // the current user's id to this book.
                    if (!_daDbContext.AccountBooks.Any(ab => ab.AccountId == App.CurrentUser.UserInfo.ID && ab.BookId == Book.Id))
                    {
                        // The helper dialog model is created once and reused. Its PublishEvents is
                        // set to PublishRedeemCodeEvent, which publishes a BookEvent for Book.
                        if (_baseDialogViewModel == null)
                        {
                            _baseDialogViewModel = new BaseDialogViewModel(_eventAggregator, _windowManager);
                            _baseDialogViewModel.PublishEvents = PublishRedeemCodeEvent;
                        }
                        // The previous dialog instance is passed in and the returned one is
                        // stored, so repeat calls hand the same field back.
                        _redeemCodePopupDialog = _baseDialogViewModel.ShowDialogWindow<RedeemCodeViewModel>(_redeemCodePopupDialog);
                    }
                }
                else if (NavigateTo == "MyBooks")
                {                    
                    _eventAggregator.PublishOnCurrentThread("MyBooks");
                }


            }
            catch (Exception ex)
            {
                // Any failure, including database or network exceptions, is shown as the raw
                // exception message and logged with its inner exception. The button is then
                // re-enabled below.
                ErrorMessage = ex.Message;
                LoggerDA.LogMessage($"An unhandled exception occurred during login: Message: {ex.Message}   ----   InnerException: {ex.InnerException}");
            }
            EnabledLoginButton();
        }

        /// <summary>
        /// IsLogged is checked by the cached-login branch, so once it is set, later logins of this
        /// account skip requesting a new token.
        /// </summary>
        private void SetAccountObjectFlags(Account accountFromDb)
        {
            accountFromDb.LastLoginTimestamp = DateTime.UtcNow;
            accountFromDb.RememberMe = this.RemeberMe;
            accountFromDb.IsLogged = true;
        }
        public void ForgotPassword()
        {
            // Opens the joined address with the shell's default handler.
            Process.Start(eReaderUrl + "Account/ForgotPassword");
        }

        public void RegisterNewUser()
        {
            Process.Start(eReaderUrl + "Account/Register");
        }

        /// <summary>
        /// Reads Book when it runs, so as the redeem dialog's callback it sends whatever book the
        /// latest navigation event set.
        /// </summary>
        public void PublishRedeemCodeEvent()
        {
            _eventAggregator.PublishOnCurrentThread(new BookEvent(Book));
        }

        /// <summary>
        /// Publishes the same "MyBooks" string message that LoginClick uses for the MyBooks target.
        /// </summary>
        public void PublishFreeBookEvent()
        {
            _eventAggregator.PublishOnCurrentThread("MyBooks");
        }

        /// <summary>
        /// Only stores the target; nothing happens until the next successful LoginClick reads Book
        /// and NavigateTo.
        /// </summary>
        public void Handle(NavigateFromLoginToScreenEvent message)
        {
            Book = message.NavigateFromLoginToScreen.Book;
            NavigateTo = message.NavigateFromLoginToScreen.ScreenToNavigateTo;
        }
    }
}
