/*
 * Shows one book HTML page in a popup window with its own embedded browser, and forwards
 * reading-menu, sidebar and settings messages to the right browser. The constructor subscribes to
 * the event aggregator. It puts a PopupContentObject under the shared "popupContent" key of
 * App.JsObjects, builds the path to PopupView.html and takes the title from the page's first
 * heading. Loaded must hand over the popup's browser before WindowActivated or the string handler
 * can reach WebBrowser; sidebar refreshes go to MainWebBrowser instead. Window size and position
 * are read and saved per account in the database.
 */
using Caliburn.Micro;
using CefSharp;
using CefSharp.Wpf;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.DataClasses;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;
using FenvaRen.DA.Screens.BookView.JSObjects;
using HtmlAgilityPack;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;

namespace FenvaRen.DA.Screens.BookView
{
    public class BasePopupViewModel : CefAndHighlightsScreen, IHandle<ReadingMenuAction>, IHandle<SidebarEvent>, IHandle<string>
    {
        private Visibility _toolbarVisibility;
        private Visibility _pinItVisibility;
        /// <summary>
        /// When closing, undo and redo are published as unavailable and the screen stops getting
        /// events; a deactivate without close keeps the subscription.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                _eventAggregator.PublishOnUIThread(new HasUndoEvent(false));
                _eventAggregator.PublishOnUIThread(new HasRedoEvent(false));
                _eventAggregator?.Unsubscribe(this);
            }
            base.OnDeactivate(close);
        }
        public ChromiumWebBrowser MainWebBrowser { get; set; }
        public string FileName { get; set; }
        public SearchData SearchData { get; set; }
        public string PopupViewPath { get; set; }
        public string PopupTitle { get; set; }
        public Visibility ToolbarVisibility
        {
            get
            {
                return _toolbarVisibility;
            }
            set
            {
                _toolbarVisibility = value;
                // Visible hides the pin-it control and Hidden shows it; Collapsed sets only the
                // toolbar and leaves PinItVisibility as it was.
                if (value == Visibility.Visible)
                {
                    PinItVisibility = Visibility.Hidden;
                }
                else if (value == Visibility.Hidden)
                {
                    PinItVisibility = Visibility.Visible;
                }
                NotifyOfPropertyChange(() => ToolbarVisibility);
            }
        }

        public Visibility PinItVisibility
        {
            get
            {
                return _pinItVisibility;
            }

            set
            {
                _pinItVisibility = value;
                NotifyOfPropertyChange(() => PinItVisibility);
            }
        }
        public BasePopupViewModel(IEventAggregator eventAggregator, IWindowManager windowManager, ChromiumWebBrowser mainWebBrowser, string fileName, SearchData searchData) : base(eventAggregator, windowManager)
        {
            _eventAggregator.Subscribe(this);
            FileName = fileName;
            SearchData = searchData;
            MainWebBrowser = mainWebBrowser;
            var popupContentObject = new PopupContentObject(_eventAggregator, fileName, InstanceId, searchData);
            // App.JsObjects holds a single "popupContent" entry, so the object of the popup built
            // last replaces any earlier one.
            if (!App.JsObjects.ContainsKey("popupContent"))
            {
                App.JsObjects.Add("popupContent", popupContentObject);
            }
            else
            {
                App.JsObjects["popupContent"] = popupContentObject;
            }

            PopupViewPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, App.ScreensRelativePath, @"Screens\BookView\PopupView.html");

            SetPopupTitle();
        }
        private void SetPopupTitle()
        {
            using (var context = new CALREVIODbContext())
            {
                // in some cases popup content does not have any relative path set
                var htmlFile = context.BookHtmlPages.SingleOrDefault(i => i.BookId == App.ActiveBookId && i.FileName == FileName);
                
                if (htmlFile == null)
                {
                    // Second lookup matches entries whose stored file name carries the relative
                    // path prefix, e.g. "OEBPS/note.html" for "note.html". If both lookups find
                    // nothing, the title is the default text; SingleOrDefault throws when more
                    // than one row matches.
                    htmlFile = context.BookHtmlPages.SingleOrDefault(i => i.BookId == App.ActiveBookId && i.FileName == i.RelativePathFromOpfFile + "/" + FileName);
                }
                

                // A page found by neither lookup loads as an empty document, which has no body, so
                // the title falls back to the default.
                var doc = new HtmlDocument();
                doc.LoadHtml(htmlFile?.Content ?? string.Empty);

                // HtmlAgilityPack's SelectNodes returns null rather than an empty collection when
                // nothing matches, hence the null checks here and below.
                var body = doc.DocumentNode.SelectNodes("//body");
                var headerText = "";
                if (body != null)
                {
                    var bodyContent = body.First();
                    // The leading // makes each XPath branch search from the document root, not
                    // only inside bodyContent; the first node of the result gives the title.
                    var headers = bodyContent.SelectNodes("//h1 | //h2 | //h3 | //h4");
                    if (headers != null)
                    {
                        headerText = headers.First().InnerText;
                    }
                }
                // Heading text is still HTML-encoded, so it is decoded, e.g. "Notes &amp; Sources"
                // becomes "Notes & Sources"; an empty heading also gives the localized default.
                PopupTitle = string.IsNullOrEmpty(headerText) ? LanguageResources.PopupContent : WebUtility.HtmlDecode(headerText);
            }
        }
        public void WindowActivated()
        {
            // Marks this popup as the active instance, which the ReadingMenuAction handler checks
            // before it acts.
            App.ActiveInstanceId = InstanceId;
            // The first activation comes before the browser exists.
            if (WebBrowser.IsBrowserInitialized)
            {
                WebBrowser.ExecuteScriptAsync("utils.checkUndoManager()");
            }
        }
        public void Loaded(ChromiumWebBrowser webBrowser)
        {
            WebBrowser = webBrowser;
        }

        public Core.DAL.Models.EPubPopupSetting GetPopupSettings()
        {
            using var context = new CALREVIODbContext();
            // Returns null when the current account has no saved row yet.
            return context.EPubPopupSettings.Where(x => x.AccountId == App.CurrentUser.UserInfo.ID).FirstOrDefault();
        }

        public void PostPopupSettings(Core.DAL.Models.EPubPopupSetting popupSettings)
        {
            try
            {
                using var context = new CALREVIODbContext();
                var dbPopupSettings = context.EPubPopupSettings.Where(x => x.AccountId == App.CurrentUser.UserInfo.ID).FirstOrDefault();
                // An existing row gets the new size, position and a UTC timestamp; otherwise the
                // passed object is inserted as it is, with whatever AccountId it carries.
                if (dbPopupSettings != null)
                {
                    dbPopupSettings.Height = popupSettings.Height;
                    dbPopupSettings.Width = popupSettings.Width;
                    dbPopupSettings.Top = popupSettings.Top;
                    dbPopupSettings.Left = popupSettings.Left;
                    dbPopupSettings.Timestamp = DateTime.UtcNow;
                }
                else
                {
                    context.EPubPopupSettings.Add(popupSettings);
                }
                context.SaveChanges();
            }
            catch (Exception)
            {
                // fail silently
            }
        }

        public void Handle(SidebarEvent sidebar)
        {
            // Sidebar events are meant for one instance; those for other screens are ignored.
            if (sidebar.InstanceId != InstanceId) return;

            switch (sidebar.Type)
            {
                case SidebarType.Notes:
                    // JavaScriptStringEncode escapes quotes and backslashes, so the file name
                    // stays inside the single-quoted script literal; the script runs in the main
                    // reader browser, not the popup's.
                    MainWebBrowser.ExecuteScriptAsync($"desktop.updateNotesSidebar('{System.Web.HttpUtility.JavaScriptStringEncode(sidebar.FileName)}')");
                    break;
                case SidebarType.Highlights:
                    MainWebBrowser.ExecuteScriptAsync($"desktop.updateHighlightsSidebar('{System.Web.HttpUtility.JavaScriptStringEncode(sidebar.FileName)}')");
                    break;
                default:
                    break;
            }
        }

        public void Handle(string message)
        {
            // Other string messages are ignored; this one needs WebBrowser, which Loaded sets.
            if (message == "UpdateUserSettingsInPopup")
            {
                WebBrowser.ExecuteScriptAsync($"popupView.applySettings()");
            }
        }

        public void Handle(ReadingMenuAction action)
        {
            // Menu actions go to every subscriber, so only the instance last marked active by
            // WindowActivated handles them; a null active id stops all popups.
            if (App.ActiveInstanceId == null || App.ActiveInstanceId != InstanceId)
            {
                return;
            }
            switch (action)
            {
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
                case ReadingMenuAction.Undo:
                    Undo();
                    break;
                case ReadingMenuAction.Redo:
                    Redo();
                    break;
                default:
                    break;
            }
        }
    }
}
