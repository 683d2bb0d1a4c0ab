/*
 * Runs a book reading screen whose content is an HTML page in an embedded Chromium browser.
 * Toolbar and menu actions become JavaScript calls on that page, and events from the event
 * aggregator open popup, image and note windows or update button state. Three classes stack:
 * CefScreen holds the browser and reloads it when language resources change,
 * CefAndHighlightsScreen adds an instance id, highlight and annotation palettes and sharing
 * commands, and BookDetailsViewModel adds history, font size, search and popup handling for one
 * book. Much state is shared through static App members such as ActiveBookId, ActiveInstanceId,
 * NumPopups and SearchText. The view must hand the browser in through Loaded before any page call
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net.NetworkInformation;
using Caliburn.Micro;
using FenvaRen.DA.Core;
using CefSharp;
using CefSharp.Wpf;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;
using System.ComponentModel;
using FenvaRen.DA.Screens.PopUpDialogs;

using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using Newtonsoft.Json;
using System.Security.Principal;
using System.Runtime.Remoting.Channels;

namespace FenvaRen.DA.Screens.BookView
{
    using System.IO;
    using FenvaRen.DA.Core;
    using FenvaRen.DA.Core.DAL;
    using FenvaRen.DA.Core.DAL.Models;
    using FenvaRen.DA.Events;
    using FenvaRen.DA.Helpers;
    using FenvaRen.DA.Screens.PopUpDialogs;

    using Caliburn.Micro;
    using CefSharp;
    using CefSharp.Wpf;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Screen for one open book. Its event subscriptions exist only between OnActivate and
    /// OnDeactivate, and reading menu actions are acted on only when App.ActiveInstanceId matches
    /// this screen's InstanceId, so with several screens open they go to the one activated last.
    /// </summary>
    public class BookDetailsViewModel : CefAndHighlightsScreen, IHandle<string>, IHandle<SetPreviousNextButtonEvent>, IHandle<ReadingMenuAction>, IHandle<DockPopupEvent>, IHandle<ShowPopupWindowEvent>, IHandle<ShowImageWindowEvent>, IHandle<AdvancedSearchEvent>, IHandle<LanguageResourcesUpdatedEvent>
    {
        /// <summary>
        /// Full path of the page the browser shows, built in the constructor from the application
        /// base directory, App.ScreensRelativePath and Screens/BookView/Details.html.
        /// </summary>
        public string BookViewDetailsPath { get; set; }

        #region Members
        /// <summary>
        /// Holds the settings dialog most recently opened by Settings.
        /// </summary>
        private UserSettingsViewModel userSettingsWindow;
        /// <summary>
        /// Nullable size that the A+ and A- actions send to the page. The steps have no lower or
        /// upper bound: 14 becomes 13 and then 12 after two decreases.
        /// </summary>
        private int? _currentFontSize;

        #region HistoryPrevEnabled
        private bool _historyPrevEnabled;
        /// <summary>
        /// Besides storing the flag, the setter sets HistoryPrevColor to Black when enabled and
        /// LightGray when disabled, so flag and color always change together.
        /// </summary>
        public bool HistoryPrevEnabled
        {
            get { return _historyPrevEnabled; }
            set
            {
                _historyPrevEnabled = value;
                HistoryPrevColor = _historyPrevEnabled ? "Black" : "LightGray";
                NotifyOfPropertyChange(() => HistoryPrevEnabled);
            }
        }
        #endregion

        #region HistoryNextEnabled
        private bool _historyNextEnabled;
        /// <summary>
        /// Works like HistoryPrevEnabled for the forward button, keeping HistoryNextColor in step.
        /// </summary>
        public bool HistoryNextEnabled
        {
            get { return _historyNextEnabled; }
            set
            {
                _historyNextEnabled = value;
                HistoryNextColor = _historyNextEnabled ? "Black" : "LightGray";
                NotifyOfPropertyChange(() => HistoryNextEnabled);
            }
        }
        #endregion

        #region HistoryPrevColor
        private string _historyPrevColor;
        public string HistoryPrevColor
        {
            get { return _historyPrevColor; }
            set
            {
                _historyPrevColor = value;
                NotifyOfPropertyChange(() => HistoryPrevColor);
            }
        }
        #endregion

        #region HistoryNextColor
        private string _historyNextColor;
        public string HistoryNextColor
        {
            get { return _historyNextColor; }
            set
            {
                _historyNextColor = value;
                NotifyOfPropertyChange(() => HistoryNextColor);
            }
        }
        #endregion

        #region PageCount
        private int _pageCount;
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                NotifyOfPropertyChange(() => PageCount);
            }
        }
        #endregion

        #region BookContentSearch
        private string _bookContentSearch;
        /// <summary>
        /// Text of the search box, read by SearchBookButton.
        /// </summary>
        public string BookContentSearch
        {
            get { return _bookContentSearch; }
            set
            {
                _bookContentSearch = value;
                NotifyOfPropertyChange(() => BookContentSearch);
            }
        }
        #endregion

        #region NotesIncluded
        private bool _notesIncluded;
        /// <summary>
        /// Whether a content search also covers notes; it is sent to the page as the second
        /// argument of desktop.bookContentSearch.
        /// </summary>
        public bool NotesIncluded
        {
            get { return _notesIncluded; }
            set
            {
                _notesIncluded = value;
                NotifyOfPropertyChange(() => NotesIncluded);
            }
        }
        #endregion

        #region ShowClose
        private Visibility _showClose;
        public Visibility ShowClose
        {
            get { return _showClose; }
            set
            {
                _showClose = value;
                NotifyOfPropertyChange(() => ShowClose);
            }
        } 
        #endregion

        #region FullScreenTooltip
        /// <summary>
        /// Besides being shown, this text acts as the full-screen state: FullScreen compares it
        /// with LanguageResources.FullScreen to decide which text comes next.
        /// </summary>
        private string _fullScreenTooltip;
        public string FullScreenTooltip
        {
            get { return _fullScreenTooltip; }
            set
            {
                _fullScreenTooltip = value;
                NotifyOfPropertyChange(() => FullScreenTooltip);
            }
        } 
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// The base constructor runs first and creates InstanceId, so the id is ready here for the
        /// script-visible object below.
        /// </summary>
        public BookDetailsViewModel(IEventAggregator eventAggregator, IWindowManager windowManager, int bookId) : base(eventAggregator, windowManager)
        {
            // Set before the table of contents is extracted below, since that extraction is built
            // for App.ActiveBookId.
            App.ActiveBookId = bookId;
            App.NumPopups = 0;

            // Font size starts from the user's saved setting, taken over again when the settings
            // are applied. Later changes only move this local value up or down by one and send it
            // to the page. Nothing here writes it back to the settings.
            _currentFontSize = App.CurrentUser.UserSettings.FontSize;

            // Stores this instance's id under a fixed key of App.JsObjects, replacing any earlier
            // screen's value, so the id held there is the last-constructed book screen's. Add
            // would throw on a duplicate key, which is why the existing key is overwritten
            // instead.
            if (!App.JsObjects.ContainsKey("bookDetailsViewModelInstanceId"))
            {
                App.JsObjects.Add("bookDetailsViewModelInstanceId", new JsUtils<string>(InstanceId.ToString()));
            }
            else
            {
                App.JsObjects["bookDetailsViewModelInstanceId"] = new JsUtils<string>(InstanceId.ToString());
            }

            BookViewDetailsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, App.ScreensRelativePath, "Screens", "BookView", "Details.html");

            // Starting history state is back enabled and forward disabled, until a
            // SetPreviousNextButtonEvent says otherwise.
            HistoryPrevEnabled = true;
            HistoryNextEnabled = false;
            NotesIncluded = false;
            FullScreenTooltip = LanguageResources.FullScreen;

            InitHighlightPalettes();

            App.ActiveBookTOCList = new TableOfContentExtractor(App.ActiveBookId).GetActiveBookTOCList();

            // Single throws unless the current account has exactly one AccountBook row for this
            // book, so construction fails in both the missing and the duplicate case.
            using (CALREVIODbContext context = new CALREVIODbContext())
            {
                AccountBook accountBook = context.AccountBooks.Single(ab => ab.AccountId == App.CurrentUser.UserInfo.ID && ab.BookId == bookId);
                // Marks a renewed book as opened once. If DateRenewed is set and the flag is
                // false, the flag becomes true and is saved. On the next open the condition fails
                // and nothing is written.
                if (accountBook.DateRenewed != null && accountBook.IsOpenedAfterDateRenewed == false)
                {
                    accountBook.IsOpenedAfterDateRenewed = true;
                    context.SaveChanges();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Subscribes on each activation, so the Handle methods run only while the screen is
        /// active.
        /// </summary>
        protected override void OnActivate()
        {
            _eventAggregator.Subscribe(this);
            base.OnActivate();
        }
        protected override void OnDeactivate(bool close)
        {
            //To make sure that the program is not holding the popups when the user switches books.
            _eventAggregator.PublishOnCurrentThread("CloseAllPopUps");
            // The count is reset along with the close request, so the popup limit in
            // Handle(ShowPopupWindowEvent) starts again from zero.
            App.NumPopups = 0;
            _eventAggregator.Unsubscribe(this);
            // Asks the page to store its sidebar size before the screen is deactivated. The script
            // is queued and not awaited.
            WebBrowser.ExecuteScriptAsync("desktop.saveSidebarDimensions()");
            base.OnDeactivate(close);
        }

        #endregion

        #region Events

        /// <summary>
        /// Makes this screen the target of reading menu actions, which Handle(ReadingMenuAction)
        /// drops for other instances, and asks the page to check its undo state.
        /// </summary>
        public void WindowActivated()
        {
            App.ActiveInstanceId = InstanceId;
            WebBrowser.ExecuteScriptAsync("utils.checkUndoManager()");
        }

        /// <summary>
        /// Receives the browser control from the view. Every page call in this screen goes through
        /// WebBrowser, so this must have run first. It also sets PageCount to 100 and clears the
        /// notes option each time it runs.
        /// </summary>
        public void Loaded(ChromiumWebBrowser webBrowser)
        {
            WebBrowser = webBrowser;
            PageCount = 100;            
            NotesIncluded = false;
        }

        public void HistoryPrev()
        {
            WebBrowser.ExecuteScriptAsync("desktop.callHistoryPrev()");
        }

        public void HistoryNext()
        {
            WebBrowser.ExecuteScriptAsync("desktop.callHistoryNext()");
        }

        public void ReloadFrame()
        {
            // Reloads the whole page through the browser control rather than through a page
            // script.
            WebBrowser.Reload();
        }

        public void DecreaseFontSize()
        {
            // With a null size the lifted arithmetic stays null, and the script becomes
            // utils.changeFontSize() with no argument.
            _currentFontSize = _currentFontSize - 1;
            WebBrowser.ExecuteScriptAsync(string.Format("utils.changeFontSize({0})", _currentFontSize));
        }

        public void IncreaseFontSize()
        {
            _currentFontSize = _currentFontSize + 1;
            WebBrowser.ExecuteScriptAsync(string.Format("utils.changeFontSize({0})", _currentFontSize));
        }

        public void Bookmark()
        {
            WebBrowser.ExecuteScriptAsync("desktop.bookmark()");
        }

        /// <summary>
        /// Clears SetDefault on the current user's settings, then shows the settings dialog
        /// modally; ShowDialog blocks until the dialog closes.
        /// </summary>
        public void Settings()
        {
            App.CurrentUser.UserSettings.SetDefault = null;
            userSettingsWindow = new UserSettingsViewModel(_eventAggregator);
            _windowManager.ShowDialog(userSettingsWindow);                
        }

        /// <summary>
        /// Flips the tooltip between its two texts, for example from FullScreen to ExitFullScreen,
        /// and then publishes FullScreenView for the aggregator's other subscribers.
        /// </summary>
        public void FullScreen()
        {
            if (FullScreenTooltip == LanguageResources.FullScreen)
            {
                FullScreenTooltip = LanguageResources.ExitFullScreen;
            }
            else
            {
                FullScreenTooltip = LanguageResources.FullScreen;
            }

            _eventAggregator.PublishOnCurrentThread("FullScreenView");
        }

        public void TableOfContents()
        {
            // Clears App.SearchText before toggling the table-of-contents panel; ReferenceMap does
            // the same for its panel.
            App.SearchText = "";
            WebBrowser.ExecuteScriptAsync("ZENRATOR.showHideTableofContent()");
        }

        public void ReferenceMap()
        {
            App.SearchText = "";
            WebBrowser.ExecuteScriptAsync("ZENRATOR.showHideReferenceMap()");
        }

        /// <summary>
        /// Bound to key events of the search box, and only Enter starts a search. The box text is
        /// copied into BookContentSearch first because SearchBookButton reads only that property.
        /// </summary>
        public void EnterSearchTitle(Caliburn.Micro.ActionExecutionContext context)
        {
            KeyEventArgs keyEventArgs = context.EventArgs as KeyEventArgs;
            TextBox textBox = context.Source as TextBox;
            if (keyEventArgs != null && keyEventArgs.Key == Key.Enter)
            {
                BookContentSearch = textBox.Text;
                SearchBookButton();
            }
        }

        /// <summary>
        /// Stores the text in App.SearchText, then JSON-serializes both values so they become valid
        /// JavaScript literals and quotes in the text cannot break the script. The text a"b becomes
        /// "a\"b", and with notes off the script is desktop.bookContentSearch("a\"b",false).
        /// </summary>
        public void SearchBookButton()
        {
            App.SearchText = BookContentSearch;
            var jsonBookContentSearch = JsonConvert.SerializeObject(BookContentSearch);
            var jsonNotesIncluded = JsonConvert.SerializeObject(NotesIncluded);
            var scriptToEvaluateInDetails = string.Format("desktop.bookContentSearch({0},{1})", jsonBookContentSearch, jsonNotesIncluded);

            WebBrowser.ExecuteScriptAsync(scriptToEvaluateInDetails);
        }

        public void Previous()
        {
            WebBrowser.ExecuteScriptAsync("ZENRATOR.prevClickHandler()");
        }

        public void Next()
        {
            WebBrowser.ExecuteScriptAsync("ZENRATOR.nextClickHandler()");
        }

        /// <summary>
        /// Takes the font size from the saved settings again so later A+ and A- steps start from
        /// it. It then applies the settings in the page and publishes UpdateUserSettingsInPopup for
        /// other subscribers.
        /// </summary>
        public void ApplyUserSettings()
        {
            _currentFontSize = App.CurrentUser.UserSettings.FontSize;
            WebBrowser.ExecuteScriptAsync("ZENRATOR.applyUserSettings()");
            _eventAggregator.PublishOnCurrentThread("UpdateUserSettingsInPopup");
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Each known message is checked separately, and any other string is ignored here,
        /// including CloseAllPopUps and FullScreenView. ExitFullScreen and FullScreen set the
        /// tooltip directly, whatever it was before.
        /// </summary>
        public void Handle(string message)
        {
            if (message == "UpdateUserSettings")
            {
                ApplyUserSettings();
            }

            if (message == "ExitFullScreen")
            {
                FullScreenTooltip = LanguageResources.FullScreen;
            }

            if (message == "FullScreen")
            {
                FullScreenTooltip = LanguageResources.ExitFullScreen;
            }
        }

        public void Handle(ShowPopupWindowEvent eventData)
        {
            // Only file names containing html or png as a substring anywhere, with case counting,
            // open a popup. All others are ignored without a message.
            if ((eventData.FileName.IndexOf("html") > -1) || (eventData.FileName.IndexOf("png") > -1))
            {
                // The limit is ten popups. With NumPopups at 9 the tenth window opens and the
                // count becomes 10, and the next request shows the message box instead. The count
                // goes back to zero in the constructor and in OnDeactivate.
                if (App.NumPopups < 10)
                {
                    App.NumPopups = App.NumPopups + 1;
                    _windowManager.ShowWindow(new PopupViewModel(_eventAggregator, _windowManager, WebBrowser, eventData.FileName, eventData.SearchData));
                }
                else
                {
                    MessageBox.Show("You have reached the maximum number of allowed open popups", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        public void Handle(ShowImageWindowEvent eventData)
        {
            // Opens an image window for the event's URL. Unlike HTML popups, it has no count limit
            // and no name check.
            _windowManager.ShowWindow(new Screens.BookView.ImagePopup.ImageViewModel(_eventAggregator, eventData.ImageUrl));
        }

        public void Handle(SetPreviousNextButtonEvent message)
        {
            // Both flags are nullable, and a null value leaves that button as it is, so one event
            // can change one or both buttons.
            if (message.HistoryNextEnabled.HasValue)
            {
                HistoryNextEnabled = message.HistoryNextEnabled.Value;
            }
            if (message.HistoryPrevEnabled.HasValue)
            {
                HistoryPrevEnabled = message.HistoryPrevEnabled.Value;
            }
        }

        public void Handle(ReadingMenuAction action)
        {
            // The action is ignored unless this screen is the active instance set by
            // WindowActivated or by construction.
            if (App.ActiveInstanceId == null || App.ActiveInstanceId != InstanceId)
            {
                return;
            }

            switch (action)
            {
                case ReadingMenuAction.CopyToClipboard:
                    CopyToClipboard();
                    break;

                case ReadingMenuAction.Bookmark:
                    Bookmark();
                    break;

                case ReadingMenuAction.Highlight:
                    HighlightMain();
                    break;

                case ReadingMenuAction.Note:
                    Note();
                    break;

                case ReadingMenuAction.AnnotateWithHighlight:
                    AnnotateWithHighlightMain();
                    break;

                case ReadingMenuAction.Underline:
                    Underline();
                    break;

                case ReadingMenuAction.Previous:
                    Previous();
                    break;

                case ReadingMenuAction.Next:
                    Next();
                    break;

                case ReadingMenuAction.Undo:
                    Undo();
                    break;

                case ReadingMenuAction.Redo:
                    Redo();
                    break;

                // Any other action is ignored.
                default:
                    break;
            }
        }

        public void Handle(DockPopupEvent dockPopupEvent)
        {
            // Docking is passed on to App.activeMainBookModel.
            App.activeMainBookModel.DockThePopup(dockPopupEvent);
        }

        public void AdvancedSearch()
        {
            // Shows the advanced search dialog modally. The search itself runs in
            // Handle(AdvancedSearchEvent).
            _windowManager.ShowDialog(new AdvancedSearchViewModel(_eventAggregator));
        }

        public void Handle(AdvancedSearchEvent advancedSearchEvent)
        {
            // Records the text in App.SearchText. A whole-book search builds exactly the script
            // SearchBookButton builds, and otherwise the JSON of ChapterId is added as a third
            // argument to desktop.bookContentSearchAdvanced.
            App.SearchText = advancedSearchEvent.SearchText;

            var jsonSearchText = JsonConvert.SerializeObject(advancedSearchEvent.SearchText);
            var jsonIncludeNotes = JsonConvert.SerializeObject(advancedSearchEvent.IncludeNotes);
            string scriptToEvaluateInDetails;

            if (advancedSearchEvent.SearchWholeBook)
            {
                scriptToEvaluateInDetails = string.Format("desktop.bookContentSearch({0},{1})", jsonSearchText, jsonIncludeNotes);
            }
            else
            {
                var jsonChapterId = JsonConvert.SerializeObject(advancedSearchEvent.ChapterId);
                scriptToEvaluateInDetails = string.Format("desktop.bookContentSearchAdvanced({0},{1},{2})", jsonSearchText, jsonIncludeNotes, jsonChapterId);
            }

            WebBrowser.ExecuteScriptAsync(scriptToEvaluateInDetails);
        }

        #endregion

        /// <summary>
        /// The class lists IHandle&lt;LanguageResourcesUpdatedEvent&gt; again, so calls through
        /// that interface reach this method rather than CefScreen's. It calls base.Handle to keep
        /// the page reload and display name update, then resets the tooltip to the new language's
        /// full-screen text.
        /// </summary>
        public void Handle(LanguageResourcesUpdatedEvent message)
        {
            base.Handle(message);
            // The reloaded page comes back at the saved font size, so A+/A- step from it.
            _currentFontSize = App.CurrentUser.UserSettings.FontSize;
            FullScreenTooltip = LanguageResources.FullScreen;
        }
    }

    /// <summary>
    /// Base for screens that show a page with highlighting, notes and sharing. Each instance gets
    /// its own InstanceId, and each of the two palettes keeps a selected id from 0 to 8 plus the
    /// matching hex color for the view.
    /// </summary>
    public class CefAndHighlightsScreen : CefScreen, IHandle<ShowNotePopupEvent>, ICSAScreen
    {
        #region Properties

        #region HighlightSelectedColor

        private string _highlightSelectedColor;
        public string HighlightSelectedColor
        {
            get { return _highlightSelectedColor; }
            set
            {
                _highlightSelectedColor = value;
                NotifyOfPropertyChange(() => HighlightSelectedColor);
            }
        }

        #endregion

        #region HighlightSelectedColorId

        /// <summary>
        /// Selected highlight id. Zero means the last action removed a highlight, so HighlightMain
        /// removes again instead of highlighting.
        /// </summary>
        public int HighlightSelectedColorId { get; set; }

        #endregion

        #region AnnotateWithHighlightSelectedColor
        private string _annotateWithHighlightSelectedColor;
        public string AnnotateWithHighlightSelectedColor
        {
            get { return _annotateWithHighlightSelectedColor; }
            set
            {
                _annotateWithHighlightSelectedColor = value;
                NotifyOfPropertyChange(() => AnnotateWithHighlightSelectedColor);
            }
        }
        #endregion

        #region AnnotateWithHighlightSelectedColorId
        /// <summary>
        /// Plays the same role as HighlightSelectedColorId for the annotate-with-highlight palette.
        /// </summary>
        public int AnnotateWithHighlightSelectedColorId { get; set; }
        #endregion

        #region IsHighlightPaletteOpen

        private bool _isHighlightPaletteOpen;
        public bool IsHighlightPaletteOpen
        {
            get { return _isHighlightPaletteOpen; }
            set
            {
                _isHighlightPaletteOpen = value;
                NotifyOfPropertyChange(() => IsHighlightPaletteOpen);
            }
        }

        #endregion

        #region IsAnnotateWithHighlightPalettePaletteOpen

        private bool _isAnnotateWithHighlightPalettePaletteOpen;
        public bool IsAnnotateWithHighlightPalettePaletteOpen
        {
            get { return _isAnnotateWithHighlightPalettePaletteOpen; }
            set
            {
                _isAnnotateWithHighlightPalettePaletteOpen = value;
                NotifyOfPropertyChange(() => IsAnnotateWithHighlightPalettePaletteOpen);
            }
        }

        #endregion

        #region ErrorMessage

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }
        #endregion

        #region InstanceId
        /// <summary>
        /// Random per instance, and compared with App.ActiveInstanceId and
        /// ShowNotePopupEvent.InstanceId to tell screens apart.
        /// </summary>
        public Guid InstanceId { get; set; }
        #endregion

        #endregion

        #region Services

        protected readonly IEventAggregator _eventAggregator;
        protected readonly IWindowManager _windowManager;

        #endregion

        #region Constructor

        public CefAndHighlightsScreen(IEventAggregator eventAggregator, IWindowManager windowManager)
        {
            _eventAggregator = eventAggregator;
            _windowManager = windowManager;
            InstanceId = Guid.NewGuid();
            // Constructing a screen makes it the active instance before any window activation.
            App.ActiveInstanceId = InstanceId;
            ErrorMessage = string.Empty;
        }

        #endregion

        #region Handlers

        public void Handle(ShowNotePopupEvent message)
        {
            // Several screens may be subscribed at once. Only the one whose InstanceId the event
            // carries opens the note window, and it passes its own browser.
            if (message.InstanceId == InstanceId)
            {
                _windowManager.ShowWindow(new NoteViewModel(_eventAggregator, message.Note, WebBrowser, message.IsNew, message.ColorHexValue));
            }
        }
        #endregion

        #region Calls to java scripts within html text

        public void Underline()
        {
            WebBrowser.ExecuteScriptAsync("desktop.callUnderLine()");
        }

        public void Note()
        {
            // Sends InstanceId to the page inside single quotes as a JavaScript string. The
            // default Guid format holds only hex digits and hyphens, so nothing needs escaping.
            WebBrowser.ExecuteScriptAsync("desktop.callNote('" + InstanceId + "')");
        }

        public void CopyToClipboard()
        {
            // The browser copies its own selection; a script's execCommand is refused outside a user action.
            WebBrowser.Copy();
        }

        public void Facebook()
        {
            // Clears any earlier error, then checks the connection. When offline, only
            // ErrorMessage is set and no script runs. Google follows the same steps.
            ErrorMessage = string.Empty;
            if (!InternetConnectionHelper.IsConnectedOnInternet())
            {
                ErrorMessage = LanguageResources.YouAreCurrentlyOffline;
                return;
            }

            WebBrowser.ExecuteScriptAsync("desktop.shareOnFB()");
        }

        public void Google()
        {
            ErrorMessage = string.Empty;
            if (!InternetConnectionHelper.IsConnectedOnInternet())
            {
                ErrorMessage = LanguageResources.YouAreCurrentlyOffline;
                return;
            }

            WebBrowser.ExecuteScriptAsync("desktop.shareOnGooglePlus()");
        }

        public void GeneratePDF()
        {
            WebBrowser.ExecuteScriptAsync("menubar.generateReport()");
        }

        public void Undo()
        {
            WebBrowser.ExecuteScriptAsync("desktop.undo()");
        }

        public void Redo()
        {
            WebBrowser.ExecuteScriptAsync("desktop.redo()");
        }

        /// <summary>
        /// Asks the page for a search term and opens a web search for it. The continuation runs on
        /// the synchronization context captured when WebSearch is called. A faulted call or a null
        /// result does nothing.
        /// </summary>
        public void WebSearch()
        {
            WebBrowser.EvaluateScriptAsync("desktop.webSearch()").ContinueWith(
                (t) =>
                {
                    if (!t.IsFaulted)
                    {
                        var response = t.Result;

                        if (response.Result != null)
                        {
                            // Removes anything shaped like a tag, matching as little as possible
                            // each time, and then escapes the rest for the query. For example,
                            // "<b>cell</b> wall" becomes "cell wall" and then q=cell%20wall after
                            // WebSearchUrl.
                            var searchWord = Regex.Replace(response.Result.ToString(), @"<.*?>", string.Empty);
                            // The URL is handed to Process.Start, so the system chooses the
                            // program that opens it.
                            Process.Start(LanguageResources.WebSearchUrl + "/search?q=" + Uri.EscapeDataString(searchWord));
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        #endregion

        #region HighlightColors

        protected void InitHighlightPalettes()
        {
            // Both palettes start at id 1 with its color, not at 0, so the main buttons apply a
            // highlight until the user removes one.
            HighlightSelectedColorId = 1;
            HighlightSelectedColor = GetHexColorFromIdForHighlight(HighlightSelectedColorId);

            AnnotateWithHighlightSelectedColorId = 1;
            AnnotateWithHighlightSelectedColor = GetHexColorFromIdForAnnotateWithHighlight(AnnotateWithHighlightSelectedColorId);
        }

        public void ToggleHighlightPalette()
        {
            // Opening either palette closes the other. With the highlight palette open,
            // ToggleAnnotateWithHighlightPalette opens the annotate palette and closes the
            // highlight one.
            IsHighlightPaletteOpen = !IsHighlightPaletteOpen;
            IsAnnotateWithHighlightPalettePaletteOpen = false;
        }

        public void ToggleAnnotateWithHighlightPalette()
        {
            IsAnnotateWithHighlightPalettePaletteOpen = !IsAnnotateWithHighlightPalettePaletteOpen;
            IsHighlightPaletteOpen = false;
        }

        public void HighlightMain()
        {
            if (HighlightSelectedColorId == 0)
            {
                RemoveHighlight();
                return;
            }
            WebBrowser.ExecuteScriptAsync("desktop.callHighlight(" + HighlightSelectedColorId + ")");
        }

        public void Highlight(int id)
        {
            // Applies a highlight with the chosen id and flips the palette, which closes it when
            // it was open. It then shows the chosen color; the lookup throws for ids outside 0 to
            // 8.
            HighlightSelectedColorId = id;
            WebBrowser.ExecuteScriptAsync("desktop.callHighlight(" + HighlightSelectedColorId + ")");
            ToggleHighlightPalette();
            HighlightSelectedColor = GetHexColorFromIdForHighlight(HighlightSelectedColorId);
        }

        public void RemoveHighlight()
        {
            HighlightSelectedColorId = 0;
            WebBrowser.ExecuteScriptAsync("desktop.removeHighlight()");
            // Closes the palette, which stays closed when the main button removed the highlight.
            IsHighlightPaletteOpen = false;
            HighlightSelectedColor = GetHexColorFromIdForHighlight(HighlightSelectedColorId);
        }

        public void AnnotateWithHighlightMain()
        {
            // Same rule as HighlightMain for the annotate palette: id 0 repeats the removal.
            if (AnnotateWithHighlightSelectedColorId == 0)
            {
                RemoveAnnotateWithHighlight();
                return;
            }
            WebBrowser.ExecuteScriptAsync("desktop.callAnnotateWithHighlight(" + AnnotateWithHighlightSelectedColorId + ")");
        }

        public void AnnotateWithHighlight(int id)
        {
            // Works like Highlight for annotation: it applies the id, flips the annotate palette
            // and updates its color.
            AnnotateWithHighlightSelectedColorId = id;
            WebBrowser.ExecuteScriptAsync("desktop.callAnnotateWithHighlight(" + AnnotateWithHighlightSelectedColorId + ")");
            ToggleAnnotateWithHighlightPalette();
            AnnotateWithHighlightSelectedColor = GetHexColorFromIdForAnnotateWithHighlight(AnnotateWithHighlightSelectedColorId);
        }

        public void RemoveAnnotateWithHighlight()
        {
            // Works like RemoveHighlight: it sets the id to 0, removes in the page, closes the
            // palette and shows the id 0 color.
            AnnotateWithHighlightSelectedColorId = 0;
            WebBrowser.ExecuteScriptAsync("desktop.removeAnnotateWithHighlight()");
            IsAnnotateWithHighlightPalettePaletteOpen = false;
            AnnotateWithHighlightSelectedColor = GetHexColorFromIdForAnnotateWithHighlight(AnnotateWithHighlightSelectedColorId);
        }

        protected string GetHexColorFromIdForHighlight(int id)
        {
            // The table is rebuilt on each call. Ids 0 to 8 map to hex strings, and any other id
            // throws KeyNotFoundException.
            var colorsDictionary = new Dictionary<int, string>()
            {
                {0, "#FFFFFF"},
                {1, "#F2F0A1"},
                {2, "#C2E189"},
                {3, "#A0D1CA"},
                {4, "#99D6EA"},
                {5, "#E8927C"},
                {6, "#E89CAE"},
                {7, "#DEBED2"},
                {8, "#FDD086"}
            };
            return colorsDictionary[id];
        }
        protected string GetHexColorFromIdForAnnotateWithHighlight(int id)
        {
            // A separate table with the same keys for the annotate palette. Its entries differ
            // from the highlight table, so the two lookups give different strings for the same id.
            var colorsDictionary = new Dictionary<int, string>()
            {
                {0, "#FFFFFF"},
                {1, "#F2F0A2"},
                {2, "#C2E188"},
                {3, "#A0D1CB"},
                {4, "#99D6EB"},
                {5, "#E8927D"},
                {6, "#E89CAF"},
                {7, "#DEBED3"},
                {8, "#FDD087"}
            };
            return colorsDictionary[id];
        }
        #endregion
    }

    /// <summary>
    /// Base screen that holds the browser control and reacts when language resources are updated.
    /// </summary>
    public class CefScreen : Screen, IHandle<LanguageResourcesUpdatedEvent>
    {
        private ChromiumWebBrowser _webBrowser;
        public ChromiumWebBrowser WebBrowser
        {
            get { return _webBrowser; }
            set
            {
                _webBrowser = value;
                NotifyOfPropertyChange(() => WebBrowser);
            }
        }

        /// <summary>
        /// Always returns LanguageResourcesManager.Instance, so all screens read the same texts.
        /// </summary>
        public LanguageResourcesManager LanguageResources
        {
            get { return LanguageResourcesManager.Instance; }
        }

        public void Handle(LanguageResourcesUpdatedEvent message)
        {
            // Reloads the page, then renames the screen by its type. Popups and the book screen
            // get localized names, and other subclasses keep theirs. The popup check runs first.
            WebBrowser.Reload();
            if (this is BasePopupViewModel)
            {
                DisplayName = LanguageResources.PopupContent;
            }
            else if (this is BookDetailsViewModel)
            {
                DisplayName = LanguageResources.BookContent;
            }
        }

    }
}
