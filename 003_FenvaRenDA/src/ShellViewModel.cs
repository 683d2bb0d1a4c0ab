/*
 * Drives the main window of a WPF app built on Caliburn.Micro. As a conductor it holds one active
 * screen at a time (home page, My Books, available books or the book view) and swaps it in
 * response to menu commands and to messages arriving through the event aggregator. Sign-in state
 * controls which top-menu items show. A request for My Books while signed out stores the
 * destination in NavigateFromLoginToScreen and opens the login dialog. Reading-menu commands are
 * forwarded as ReadingMenuAction messages only while the book view is the active screen. The
 * constructor stores the aggregator in the static App.EventAggregator, which every later call and
 * every child screen relies on, so it must run before any of them.
 */
using Caliburn.Micro;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.DataClasses;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;
using FenvaRen.DA.Screens.AvailableBooks;
using FenvaRen.DA.Screens.BookView;
using FenvaRen.DA.Screens.HomePage;
using FenvaRen.DA.Screens.MyBooks;
using FenvaRen.DA.Screens.PopUpDialogs;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Diagnostics;
using System.Windows.Threading;

namespace FenvaRen.DA
{
    public class ShellViewModel 
        : Conductor<Screen>, IShell
        , IHandle<string>
        , IHandle<MyBooksEvent>
        , IHandle<AvailableBooksEvent>
        , IHandle<BookEvent>
        , IHandle<NavigateFromLoginToScreenEvent>
        , IHandle<BookForMenuItem_OpenBook_Event>
        , IHandle<CultureMenuItem_ChangeCulture_Event>
        , IHandle<HasUndoEvent>
        , IHandle<HasRedoEvent>
        , IHandle<CheckForUpdatesWindowVisibleEvent>
        , IHandle<IsWindowEnabledEvent>
    {
        /// <summary>
        /// Shows the login, update, about and post dialogs, and is handed on to the child screens
        /// that take it.
        /// </summary>
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Read once per instance. Profile, ChangePassword, Register, ContactUs and AboutUs append
        /// relative paths with no separator, so the configured value must already end with one.
        /// </summary>
        private string eReaderUrl = ConfigurationManager.AppSettings["eReaderWebApplicationUrl"]; 
        /// <summary>
        /// Cached login dialog. OpenLoginWindow creates it on demand and resets it to null once the
        /// modal call returns. HideLoginScreen also clears it.
        /// </summary>
        private LoginViewModel loginWindow = null;
        /// <summary>
        /// Set only while an update dialog is in use. CloseCheckForUpdatesScreen nulls it, so a
        /// second close request does nothing.
        /// </summary>
        private CheckForUpdatesViewModel _checkForUpdatesWindow = null;
        /// <summary>
        /// Screen to open after a successful login. MyBooks or a NavigateFromLoginToScreenEvent
        /// sets it, and OpenLoginWindow clears it after the dialog closes.
        /// </summary>
        private NavigateFromLoginToScreenParameter _navigateFromLoginToScreen;
        public LanguageResourcesManager LanguageResources { get { return LanguageResourcesManager.Instance; } }
        /// <summary>
        /// Raises no change notification, unlike the other properties, so bindings do not see
        /// updates to it.
        /// </summary>
        public NavigateFromLoginToScreenParameter NavigateFromLoginToScreen
        {
            get
            {
                return _navigateFromLoginToScreen;
            }
            set
            {
                _navigateFromLoginToScreen = value;
            }
        }

        private Visibility _registerLoginVisibility;
        private Visibility _profileVisibility;
        /// <summary>
        /// Both margin strings use the WPF Thickness text form "left,top,right,bottom".
        /// </summary>
        private string _searchTextFieldMargins;
        private string _registerMenuItemMargins;
        private int _availableBooksGridRow;
        private string _currentLoggedUser;
        private bool _openIsEnabled;
        private bool _openRecentIsEnabled;
        private bool _removeFromMyBooksIsEnabled;
        private bool _slideInMenuIsOpen;
        private bool _isEnabledSlidingMenu;
        private bool _isBookDetailsViewActiveItem;
        private Visibility _topMenuBarVisibility;
        private Visibility _secondTopMenuVisibility;
        private Visibility _searchVisibility;
        private IObservableCollection<BookForMenuItem> _recentBooks;
        private IObservableCollection<CultureMenuItem> _cultures;
        /// <summary>
        /// Starts true so the window accepts input before any IsWindowEnabledEvent arrives.
        /// </summary>
        private bool _isWindowEnabled = true;
        private string _searchText;
        /// <summary>
        /// True only between a FullScreenHandler call that entered full screen and the next exit.
        /// lastWindowState holds the state to restore on that exit.
        /// </summary>
        bool isFullscreen = false;
        public WindowState lastWindowState;
        private bool _searchTextFocus;
        private bool _isUndoEnabled;
        private bool _isRedoEnabled;
        private bool _languageIsSubmenuOpen;

        public Visibility RegisterLoginVisibility
        {
            get { return _registerLoginVisibility; }
            set
            {
                this._registerLoginVisibility = value;
                this.NotifyOfPropertyChange(() => RegisterLoginVisibility);
            }
        }
        /// <summary>
        /// Setting this also rearranges the top bar. Visible gives 3 grid rows and a search left
        /// margin of 400; any other value gives 2 rows and 280. The setter recomputes all of this
        /// on every assignment, even an unchanged one.
        /// </summary>
        public Visibility ProfileVisibility
        {
            get { return _profileVisibility; }
            set
            {
                _profileVisibility = value;
                NotifyOfPropertyChange(() => ProfileVisibility);

                if (value == Visibility.Visible)
                {
                    AvailableBooksGridRows = 3;
                    SearchTextFieldMargins = "400,-36,0,0";
                }
                else
                {
                    AvailableBooksGridRows = 2;
                    SearchTextFieldMargins = "280,-36,0,0";
                }

                // The register item gets a right margin of -30 only under en_US; every other
                // culture gets zero.
                RegisterMenuItemMargins = LanguageResources.GetCurrentCulture() == LanguageResourcesManager.Culture.en_US.CultureString
                    ? "0,0,-30,0"
                    : "0,0,0,0";
            }
        }
        public string SearchTextFieldMargins
        {
            get { return _searchTextFieldMargins; }
            set
            {
                _searchTextFieldMargins = value;
                NotifyOfPropertyChange(() => SearchTextFieldMargins);
            }            
        }
        public string RegisterMenuItemMargins
        {
            get { return _registerMenuItemMargins; }
            set
            {
                _registerMenuItemMargins = value;
                NotifyOfPropertyChange(() => RegisterMenuItemMargins);
            }
        }
        public int AvailableBooksGridRows
        {
            get { return _availableBooksGridRow; }
            set
            {
                _availableBooksGridRow = value;
                NotifyOfPropertyChange(() => AvailableBooksGridRows);
            }
        }
        /// <summary>
        /// Holds the signed-in email with each underscore doubled, as HideLoginScreen sets it.
        /// </summary>
        public string CurrentLoggedUser
        {
            get { return _currentLoggedUser; }
            set
            {
                _currentLoggedUser = value;
                NotifyOfPropertyChange(() => CurrentLoggedUser);
            }
        }
        public bool OpenIsEnabled
        {
            get { return _openIsEnabled; }
            set
            {
                _openIsEnabled = value;
                NotifyOfPropertyChange(() => OpenIsEnabled);
            }
        }
        public bool OpenRecentIsEnabled
        {
            get { return _openRecentIsEnabled; }
            set
            {
                _openRecentIsEnabled = value;
                NotifyOfPropertyChange(() => OpenRecentIsEnabled);
            }
        }
        public bool RemoveFromMyBooksIsEnabled
        {
            get { return _removeFromMyBooksIsEnabled; }
            set
            {
                _removeFromMyBooksIsEnabled = value;
                NotifyOfPropertyChange(() => RemoveFromMyBooksIsEnabled);
            }
        }
        public bool SlideInMenuIsOpen
        {
            get { return _slideInMenuIsOpen; }
            set
            {
                _slideInMenuIsOpen = value;
                NotifyOfPropertyChange(() => SlideInMenuIsOpen);
            }
        }
        public bool IsEnabledSlidingMenu
        {
            get
            {
                return _isEnabledSlidingMenu;
            }
            set
            {
                _isEnabledSlidingMenu = value;
                NotifyOfPropertyChange(() => IsEnabledSlidingMenu);
            }
        }
        public bool IsBookDetailsViewActiveItem
        {
            get
            {
                return _isBookDetailsViewActiveItem;
            }
            set
            {
                _isBookDetailsViewActiveItem = value;
                NotifyOfPropertyChange(() => IsBookDetailsViewActiveItem);
            }
        }
        public Visibility TopMenuBarVisibility
        {
            get
            {
                return _topMenuBarVisibility;
            }
            set
            {
                _topMenuBarVisibility = value;
                NotifyOfPropertyChange(() => TopMenuBarVisibility);
            }
        }
        public Visibility SecondTopMenuVisibility
        {
            get
            {
                return _secondTopMenuVisibility;
            }
            set
            {
                _secondTopMenuVisibility = value;
                NotifyOfPropertyChange(() => SecondTopMenuVisibility);
            }
        }
        public Visibility SearchVisibility
        {
            get
            {
                return _searchVisibility;
            }
            set
            {
                _searchVisibility = value;
                NotifyOfPropertyChange(() => SearchVisibility);
            }
        }
        public IObservableCollection<BookForMenuItem> RecentBooks
        {
            get
            {
                return _recentBooks;
            }
            set
            {
                _recentBooks = value;
                NotifyOfPropertyChange(() => RecentBooks);
            }
        }
        public IObservableCollection<CultureMenuItem> Cultures
        {
            get
            {
                return _cultures;
            }
            set
            {
                _cultures = value;
                NotifyOfPropertyChange(() => Cultures);
            }
        }        
        public bool IsWindowEnabled
        {
            get { return _isWindowEnabled; }
            set
            {
                _isWindowEnabled = value;
                NotifyOfPropertyChange(() => IsWindowEnabled);
            }
        }        
        /// <summary>
        /// Bound to the search box; SearchTitle reads it and the navigation methods reset it.
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
                NotifyOfPropertyChange(() => SearchText);
            }
        }
        public bool SearchTextFocus
        {
            get { return _searchTextFocus; }
            set
            {
                _searchTextFocus = value;
                NotifyOfPropertyChange(() => SearchTextFocus);
            }
        }
        public bool IsUndoEnabled
        {
            get
            {
                return _isUndoEnabled;
            }
            set
            {
                _isUndoEnabled = value;
                NotifyOfPropertyChange(() => IsUndoEnabled);
            }
        }
        public bool IsRedoEnabled
        {
            get
            {
                return _isRedoEnabled;
            }
            set
            {
                _isRedoEnabled = value;
                NotifyOfPropertyChange(() => IsRedoEnabled);
            }
        }
        public bool LanguageIsSubmenuOpen
        {
            get
            {
                return _languageIsSubmenuOpen;
            }
            set
            {
                _languageIsSubmenuOpen = value;
                NotifyOfPropertyChange(() => LanguageIsSubmenuOpen);
            }
        }

        #region Constructor - Logic

        /// <summary>
        /// Caliburn.Micro supplies both services. The aggregator is stored in App.EventAggregator
        /// before anything else, because HomePage and the child screens read it from there.
        /// Subscribe lets the Handle methods receive messages.
        /// </summary>
        public ShellViewModel(IWindowManager windowManager, IEventAggregator eventAggregator)
        {
            _windowManager = windowManager;
            App.EventAggregator = eventAggregator;
            eventAggregator.Subscribe(this);

            // Starts in the signed-out layout. Setting ProfileVisibility to Hidden also sets 2
            // grid rows and the narrow search margin.
            RegisterLoginVisibility = Visibility.Visible;
            ProfileVisibility = Visibility.Hidden;
            TopMenuBarVisibility = Visibility.Visible;
            SecondTopMenuVisibility = Visibility.Visible;
            SlideInMenuIsOpen = false;

            // A non-zero user ID already present at startup switches straight to the signed-in
            // layout.
            if (App.CurrentUser.UserInfo.ID != 0)
            {
                HideLoginScreen();
            }

            this.OpenIsEnabled = false;
            this.RemoveFromMyBooksIsEnabled = false;
            this.IsWindowEnabled = true;

            // The home page becomes the first active screen. It goes through the ActivateItem
            // override, so the reading and My Books menu flags start cleared.
            HomePage();

            // Open Recent is enabled only when the user is signed in and this list is non-empty.
            RecentBooks = new BindableCollection<BookForMenuItem>(GetRecentBooks());
            SetOpenRecentIsEnabled();

            // The saved culture defaults to en_US when no setting exists.
            string culture = ApplicationSettingUtils.GetWithDefaultValue(ApplicationSettingsKeys.SelectedCulture, LanguageResourcesManager.Culture.en_US.CultureString);
            this.Cultures = new BindableCollection<CultureMenuItem>(LanguageResourcesManager.GetCultures(culture));
            // en_US needs no change. Any other saved culture goes through the change handler,
            // which reloads resources, saves the setting again and notifies other screens.
            if (culture != LanguageResourcesManager.Culture.en_US.CultureString)
            {
                Handle(new CultureMenuItem_ChangeCulture_Event()
                {
                    Culture = culture
                });
            }
        }

        /// <summary>
        /// Builds the Open Recent menu entries, most recently read first. The books come from
        /// MyBookService. A single query on the account-book table, limited to the current account
        /// and those book IDs, then supplies each book's downloaded flag.
        /// </summary>
        private static IEnumerable<BookForMenuItem> GetRecentBooks()
        {
            IOrderedEnumerable<book> recentBooks;
            using (var myBookService = new Screens.MyBooks.MyBookService())
            {
                recentBooks = myBookService.GetBooks(getTypeEnum.RecentlyRead).OrderByDescending(x => x.DateLastRead);
            }

            

            // Materialised into a list so that Contains inside the Entity Framework query becomes
            // one SQL IN filter.
            List<int?> bookIds = recentBooks.Select(b => b.bookId).ToList();

            List<AccountBook> accountBooks;
            using (var context = new CALREVIODbContext())
            {
                accountBooks = context.AccountBooks
                .Where(ab =>
                    ab.AccountId == App.CurrentUser.UserInfo.ID &&
                    bookIds.Contains(ab.BookId))
                .ToList();
            }

            List<BookForMenuItem> booksForMenuItems = new List<BookForMenuItem>();
            foreach (var book in recentBooks)
            {
                // A book with no account-book row counts as not downloaded. If several rows match,
                // the first one decides.
                bool isDownloaded = accountBooks.Any(ab => ab.BookId == book.bookId) ? accountBooks.First(ab => ab.BookId == book.bookId).IsDownloaded : false;

                // bookId.Value throws if a recent book has a null ID. Books not downloaded get "
                // (Not downloaded)" added to their menu title.
                booksForMenuItems.Add(new BookForMenuItem()
                {
                    BookId = book.bookId.Value,
                    Title = book.title + (isDownloaded ? "" : " (Not downloaded)"),
                    IsDownloaded = isDownloaded
                });
            }

            return booksForMenuItems;
        }

        //Update recent books when File->Open Recent or any parent of that menu item receive focus or when Log in
        public void UpdateRecentBooks(object obj)
        {
            if (!App.CurrentUser.IsUserLoggedIn())
                return;

            // obj must be a HeaderedItemsControl or the cast throws. The headers are compared with
            // fixed English text.
            var mouseOverFileMenu = ((HeaderedItemsControl)obj).Header.ToString() == "File";
            var mouseOverOpenRecentMenu = ((HeaderedItemsControl)obj).Header.ToString() == "Open Recent";

            // Hovering Open Recent always reloads the list. Hovering File reloads it only while
            // Open Recent is disabled, so an empty list can become enabled once books appear.
            if ((mouseOverFileMenu && OpenRecentIsEnabled == false) || mouseOverOpenRecentMenu)
            {                
                RecentBooks = new BindableCollection<BookForMenuItem>(GetRecentBooks());
                SetOpenRecentIsEnabled();
            }
        }

        /// <summary>
        /// The order is reload strings, save the choice, tell other screens through
        /// LanguageResourcesUpdatedEvent, then rebuild the language menu with the new current
        /// culture.
        /// </summary>
        public void Handle(CultureMenuItem_ChangeCulture_Event message)
        {
            LanguageResources.Update(message.Culture);
            ApplicationSettingUtils.Set(ApplicationSettingsKeys.SelectedCulture, message.Culture);
            App.EventAggregator.PublishOnUIThread(new LanguageResourcesUpdatedEvent());
            this.Cultures = new BindableCollection<CultureMenuItem>(LanguageResourcesManager.GetCultures(message.Culture));

            //Refresh visibility of controls to change their culture
            ProfileVisibility = ProfileVisibility;
            // Blocks the calling thread for 200 ms before the language submenu is closed.
            System.Threading.Thread.Sleep(200);
            LanguageIsSubmenuOpen = false;
        }

        #endregion

        #region Top Menu File Item
        /// <summary>
        /// Acts only in the book view, where it returns to My Books. On any other screen it does
        /// nothing.
        /// </summary>
        public void Close()
        {
            if(IsBookDetailsViewActiveItem)
                MyBooks();
        }
        public void Exit()
        {
            System.Windows.Application.Current.Shutdown();
        }
        public void Login()
        {
            OpenLoginWindow();
        }
        /// <summary>
        /// While the cached dialog is active, further calls do nothing. A pending destination is
        /// published before the dialog opens, so subscribers already have it during login.
        /// ShowDialog blocks until the dialog closes, and only then are the cache and the pending
        /// destination cleared.
        /// </summary>
        private void OpenLoginWindow()
        {
            if (loginWindow == null)
                loginWindow = new LoginViewModel(App.EventAggregator, _windowManager);

            if(loginWindow != null 
                && loginWindow.IsActive == false)
            {
                if (NavigateFromLoginToScreen != null)
                {
                    App.EventAggregator.PublishOnCurrentThread(new NavigateFromLoginToScreenEvent(
                    NavigateFromLoginToScreen.ScreenToNavigateTo,
                    NavigateFromLoginToScreen.Book
                    ));
                }
                
                _windowManager.ShowDialog(loginWindow);
                loginWindow = null;
                NavigateFromLoginToScreen = null;
            }
        }
        /// <summary>
        /// Reached from the constructor and from the "HideLogin" message. Switches the top bar to
        /// the signed-in layout.
        /// </summary>
        public void HideLoginScreen()
        {
            loginWindow = null;
            // ... set the profile link
            this.CurrentLoggedUser = App.CurrentUser.UserInfo.Email;
            // WPF reads a single underscore in a label or menu header as an access-key marker.
            // Doubling it shows it literally, so "first_last" shows as typed instead of losing the
            // underscore.
            this.CurrentLoggedUser = this.CurrentLoggedUser.Replace("_", "__");
            this.RegisterLoginVisibility = Visibility.Hidden;
            this.ProfileVisibility = Visibility.Visible;

            SetOpenRecentIsEnabled();
        }
        /// <summary>
        /// A null or empty RecentBooks list disables Open Recent, as does being signed out.
        /// </summary>
        private void SetOpenRecentIsEnabled()
        {
            OpenRecentIsEnabled = 
                App.CurrentUser.IsUserLoggedIn() 
                && RecentBooks != null 
                && RecentBooks.Any();
        }
        /// <summary>
        /// After the ID is reset, the layout switches back to signed-out, Open Recent is recomputed
        /// and the home page becomes active.
        /// </summary>
        public void LogOut()
        {
            // The flag in the database is cleared before the in-memory token and ID, while the
            // account ID is still known.
            using var context = new CALREVIODbContext();
            var account = context.Accounts
                .Where(d => d.AccountId == App.CurrentUser.UserInfo.ID)
                .FirstOrDefault();
            if (account != null)
            {
                account.IsLogged = false;
                context.SaveChanges();
            }

            // The token and ID are cleared even when no account row was found.
            App.CurrentUser.UserInfo.AccessToken = null;
            App.CurrentUser.UserInfo.ID = 0;
            this.RegisterLoginVisibility = Visibility.Visible;
            this.ProfileVisibility = Visibility.Hidden;
            SetOpenRecentIsEnabled();
            HomePage();
        }
        
        public void Profile()
        {
            // A null email becomes an empty string. EscapeDataString keeps characters such as '+'
            // or '&' from breaking the query string.
            Process.Start(eReaderUrl + "Account/Profile?userName=" + Uri.EscapeDataString(App.CurrentUser.UserInfo.Email ?? ""));
        }
        public void ChangePassword()
        {
            Process.Start(eReaderUrl + "Account/ChangePassword?userName=" + Uri.EscapeDataString(App.CurrentUser.UserInfo.Email ?? ""));
        }
        public void Register()
        {
            Process.Start(eReaderUrl + "Account/Register");
        }
        /// <summary>
        /// Each toggle re-runs the connection check, so the menu content is enabled only if the
        /// machine was online at the moment it was opened or closed.
        /// </summary>
        public void SlideInMenu()
        {
            if (InternetConnectionHelper.IsConnectedOnInternet())
            {
                this.IsEnabledSlidingMenu = true;
            }
            else
            {
                this.IsEnabledSlidingMenu = false;
            }

            SlideInMenuIsOpen = !SlideInMenuIsOpen;
        }
        public void ContactUs()
        {
            // Passes the culture's first two letters, with the same en_US default as AboutUs when
            // no culture was saved.
            Process.Start(eReaderUrl + "Home/ContactUs?lang=" + ApplicationSettingUtils.GetWithDefaultValue(ApplicationSettingsKeys.SelectedCulture, LanguageResourcesManager.Culture.en_US.CultureString).Substring(0, 2));
            SlideInMenuIsOpen = false;
        }
        public void AboutUs()
        {
            // Unlike ContactUs, passes the whole culture string.
            Process.Start(eReaderUrl + "Home/About?lang=" + ApplicationSettingUtils.GetWithDefaultValue(ApplicationSettingsKeys.SelectedCulture, LanguageResourcesManager.Culture.en_US.CultureString));
            SlideInMenuIsOpen = false;
        }
        public void CommunityPages()
        {
            Process.Start("https://community.publisher.example/");
            SlideInMenuIsOpen = false;
        }
        /// <summary>
        /// Shows and empties the search box, then activates a fresh home page.
        /// </summary>
        public void HomePage()
        {
            SearchVisibility = Visibility.Visible;
            SearchText = "";
            ActivateItem(new HomePageViewModel(App.EventAggregator));
        }
        public void MyBooks()
        {
            // My Books needs a signed-in user: the login window opens first and goes on to My Books.
            if (!App.CurrentUser.IsUserLoggedIn())
            {
                NavigateFromLoginToScreen = new NavigateFromLoginToScreenParameter("MyBooks", null);
                OpenLoginWindow();
                return;
            }
            SearchVisibility = Visibility.Collapsed;
            SearchText = "";
            // A new screen instance is created on every navigation, so no state carries over from
            // an earlier visit.
            ActivateItem(new MyBooksViewModel(App.EventAggregator, _windowManager));
        }
        /// <summary>
        /// The defaults of 0, 0 and null give the unfiltered list. The search term is copied into
        /// SearchText so the box shows the active query.
        /// </summary>
        public void AvailableBooks(int? categoryId = 0, int? productId = 0, string search = null)
        {
            SearchVisibility = Visibility.Visible;
            SearchText = search;
            ActivateItem(new AvailableBooksViewModel(App.EventAggregator, _windowManager, categoryId, productId, search));
        }
        /// <summary>
        /// Hides the search box. ActivateItem then marks the book view active, which unlocks the
        /// reading-menu commands.
        /// </summary>
        public void BookView(int bookId)
        {
            SearchVisibility = Visibility.Collapsed;
            SearchText = "";
            ActivateItem(new MainBookViewModel(_windowManager, bookId));
        }
        #endregion

        #region Top Menu Search
        public void SearchTitle()
        {
            // Uses the bound SearchText and resets both filters to 0.
            AvailableBooks(0, 0, SearchText);
        }
        public void EnterSearchTitle(ActionExecutionContext context)
        {
            // Only the Return key starts a search, using the source TextBox's text. Other keys and
            // non-key events are ignored.
            var keyArgs = context.EventArgs as KeyEventArgs;            
            var textBox = context.Source as TextBox;

            if (keyArgs != null && keyArgs.Key == Key.Return)
            {
                AvailableBooks(0, 0, textBox.Text);
            }
        }
        #endregion

        #region Top Menu Reading View
        /// <summary>
        /// Every screen change clears undo and redo until the new screen sends HasUndoEvent or
        /// HasRedoEvent. Open and Remove stay as they are only when My Books is activated, where
        /// MyBooksEvent messages then drive them.
        /// </summary>
        public override void ActivateItem(Screen item)
        {
            IsBookDetailsViewActiveItem = (item is MainBookViewModel);

            IsUndoEnabled = false;
            IsRedoEnabled = false;

            if (item is MyBooksViewModel == false)
            {
                this.OpenIsEnabled = false;
                this.RemoveFromMyBooksIsEnabled = false;
            }

            base.ActivateItem(item);
        }

        /// <summary>
        /// Each reading command here does nothing outside the book view. Otherwise it publishes a
        /// ReadingMenuAction on the UI thread for the book view's handlers.
        /// </summary>
        public void CopyToClipboard()
        {
            if (IsBookDetailsViewActiveItem)
                App.EventAggregator.PublishOnUIThread(ReadingMenuAction.CopyToClipboard);
        }
        public void FullScreen()
        {
            if (IsBookDetailsViewActiveItem)
                FullScreenHandler();
        }
        public void AddBookmark()
        {
            if (IsBookDetailsViewActiveItem)
                App.EventAggregator.PublishOnUIThread(ReadingMenuAction.Bookmark);
        }
        public void AddHighlight()
        {
            if (IsBookDetailsViewActiveItem)
                App.EventAggregator.PublishOnUIThread(ReadingMenuAction.Highlight);
        }
        public void AddUnderline()
        {
            if (IsBookDetailsViewActiveItem)
                App.EventAggregator.PublishOnUIThread(ReadingMenuAction.Underline);
        }
        public void AnnotateWithHighlight()
        {
            if (IsBookDetailsViewActiveItem)
                App.EventAggregator.PublishOnUIThread(ReadingMenuAction.AnnotateWithHighlight);
        }
        public void AddNote()
        {
            if (IsBookDetailsViewActiveItem)
                App.EventAggregator.PublishOnUIThread(ReadingMenuAction.Note);
        }
        public void Previous()
        {
            if (IsBookDetailsViewActiveItem)
                App.EventAggregator.PublishOnUIThread(ReadingMenuAction.Previous);
        }
        public void Next()
        {
            if (IsBookDetailsViewActiveItem)
                App.EventAggregator.PublishOnUIThread(ReadingMenuAction.Next);
        }
        public void Undo()
        {
            if (IsBookDetailsViewActiveItem)
                App.EventAggregator.PublishOnUIThread(ReadingMenuAction.Undo);
        }
        public void Redo()
        {
            if (IsBookDetailsViewActiveItem)
                App.EventAggregator.PublishOnUIThread(ReadingMenuAction.Redo);
        }
        #endregion

        /// <summary>
        /// Toggles full screen. Entering saves the window state, removes the border and maximises.
        /// Leaving restores the border and the saved state. Each switch publishes "FullScreen" or
        /// "ExitFullScreen". This class's own string handler has no branch for those two messages,
        /// so they are for other subscribers.
        /// </summary>
        void FullScreenHandler()
        {
            Window mainWindow = System.Windows.Application.Current.MainWindow;
            if (isFullscreen)
            {
                mainWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                mainWindow.WindowState = lastWindowState;
                isFullscreen = false;
                App.EventAggregator.PublishOnCurrentThread("ExitFullScreen");
            }
            else
            {
                lastWindowState = mainWindow.WindowState;
                mainWindow.WindowStyle = WindowStyle.None;
                // If the window is already maximised, it is first minimised so that the next
                // assignment is a real state change rather than setting the same value again.
                if (mainWindow.WindowState == WindowState.Maximized)
                    mainWindow.WindowState = WindowState.Minimized;
                mainWindow.WindowState = WindowState.Maximized;
                isFullscreen = true;
                App.EventAggregator.PublishOnCurrentThread("FullScreen");
            }

            //Bring top menu back when it's fullscreen
            if (SecondTopMenuVisibility == Visibility.Visible || TopMenuBarVisibility == Visibility.Visible)
            {
                SecondTopMenuVisibility = TopMenuBarVisibility = Visibility.Collapsed;
            }
            else
            {
                SecondTopMenuVisibility = TopMenuBarVisibility = Visibility.Visible;
            }
        }
        public void EscFullScreen()
        {
            // Unlike FullScreenHandler, this only acts while in full screen.
            Window mainWindow = System.Windows.Application.Current.MainWindow;

            if (isFullscreen)
            {
                mainWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                mainWindow.WindowState = lastWindowState;
                isFullscreen = false;
                App.EventAggregator.PublishOnCurrentThread("ExitFullScreen");

                //Bring top menu back when it's fullscreen
                if (SecondTopMenuVisibility == Visibility.Visible || TopMenuBarVisibility == Visibility.Visible)
                {
                    SecondTopMenuVisibility = TopMenuBarVisibility = Visibility.Collapsed;
                }
                else
                {
                    SecondTopMenuVisibility = TopMenuBarVisibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// These two publish string messages that this class's Handle(string) does not match, so
        /// only other subscribers act on them.
        /// </summary>
        public void OpenBook()
        {
            App.EventAggregator.PublishOnCurrentThread("ShellView_OpenBook");
        }
        public void RemoveFromMyBooks()
        {
            App.EventAggregator.PublishOnCurrentThread("ShellView_RemoveFromMyBooks");
        }

        #region Top Menu Robot

        #region Child Windows
        public void CloseAllPopUps()
        {
            //Close all pop-ups if any is opened (e.g. Highlight annotation)
            foreach (Window w in System.Windows.Application.Current.Windows)
            {
                // Matches by full type name string, so renaming or moving that popup type stops it
                // from being closed here.
                if(w.GetType().FullName == "FenvaRen.DA.Screens.BookView.PopupView")
                {
                    w.Close();
                }
            }
        }
        public void AboutZENRATORReader()
        {
            // Modal: the call returns only after the about dialog closes.
            _windowManager.ShowDialog(new AboutZENRATORReaderViewModel());
        }

        #endregion

        public void Image()
        {
        }
        #endregion

        #region Top Menu Help
        public void UserGuide()
        {
            // The URL comes straight from app settings and is opened with the system's default
            // handler.
            System.Diagnostics.Process.Start(ConfigurationManager.AppSettings["UserGuideUrl"]);
        }
        #endregion

        #region Top Menu Actions
        /// <summary>
        /// Makes a new dialog instance on each call, replacing any earlier reference.
        /// Dispatcher.Invoke runs it on the UI thread, so it can be called from another thread, and
        /// it returns only after the modal dialog closes.
        /// </summary>
        public void OpenCheckForUpdatesWindow()
        {
            _checkForUpdatesWindow = new CheckForUpdatesViewModel(_windowManager, App.EventAggregator);

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { _windowManager.ShowDialog(_checkForUpdatesWindow); }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Marshalled to the UI thread. The null check turns a close with no open dialog into a
        /// no-op.
        /// </summary>
        private void CloseCheckForUpdatesScreen()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (_checkForUpdatesWindow != null)
                {
                    _checkForUpdatesWindow.Close();
                    _checkForUpdatesWindow = null;
                }
            }), DispatcherPriority.Normal);
        }
        #endregion

        #region IHandle
        /// <summary>
        /// Commands sent as plain strings. The "facebook" test matches the word anywhere in the
        /// message and sits outside the else-if chain. A null message throws at IndexOf.
        /// </summary>
        public void Handle(string message)
        {
            if (message.IndexOf("facebook") > -1)
            {
                _windowManager.ShowWindow(new PostToFacebookViewModel(App.EventAggregator, message), null);
            }
            // Clears Remove before showing the unfiltered list. ActivateItem would clear it as
            // well.
            if (message == "AvailableBooks")
            {
                RemoveFromMyBooksIsEnabled = false;
                AvailableBooks();
            }
            else if(message == "MyBooks")
                MyBooks();
            else if (message == "ShowLogin")
                OpenLoginWindow();
            else if (message == "HideLogin")
                HideLoginScreen();
            else if (message == "FullScreenView")
                FullScreenHandler();
            else if (message == "CloseAllPopUps")
                CloseAllPopUps();
            else if (message == "LogoutUser")
                LogOut();
        }
        public void Handle(AvailableBooksEvent availableBookEvent)
        {
            var book = availableBookEvent.Book;
            // Filters the list by the category and product of the book carried by the event.
            AvailableBooks(categoryId: book.CategoryId, productId: book.ProductId);
        }
        public void Handle(BookEvent bookEvent)
        {
            var book = bookEvent.Book;

            // Opens the book view only when ViewDetails is exactly true; false or null does
            // nothing.
            if (book.ViewDetails == true)
            {
                BookView(book.Id);
            }
        }
        public void Handle(BookForMenuItem_OpenBook_Event openBookEvent)
        {
            BookView(openBookEvent.BookId);
        }
        public void Handle(NavigateFromLoginToScreenEvent message)
        {
            // Also receives the event that OpenLoginWindow publishes for itself, setting the same
            // value again just before the dialog opens.
            NavigateFromLoginToScreen = message.NavigateFromLoginToScreen;
        }
        public void Handle(MyBooksEvent message)
        {
            // Any other MyBooksEvent value leaves the Open and Remove flags unchanged.
            if (message == MyBooksEvent.DownloadedBook_Selected)
            {
                OpenIsEnabled = true;
                RemoveFromMyBooksIsEnabled = true;
            }
            else if (message == MyBooksEvent.DownloadedBook_Unselected)
            {
                OpenIsEnabled = false;
                RemoveFromMyBooksIsEnabled = false;
            }
        }
        public void Handle(IsWindowEnabledEvent message)
        {
            IsWindowEnabled = message.IsWindowEnabled;
        }
        public void Handle(HasUndoEvent hasUndoEvent)
        {
            IsUndoEnabled = hasUndoEvent.Value;
        }
        public void Handle(HasRedoEvent hasRedoEvent)
        {
            IsRedoEnabled = hasRedoEvent.Value;
        }
        public void Handle(CheckForUpdatesWindowVisibleEvent message)
        {
            // True opens a new update dialog; false closes the current one if there is one.
            if (message.IsWindowVisible == true)
            {
                OpenCheckForUpdatesWindow();
            }
            else
            {
                CloseCheckForUpdatesScreen();
            }
        }
        #endregion
    }
}
