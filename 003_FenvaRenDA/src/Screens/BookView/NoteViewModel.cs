/*
 * Drives the note editor: it handles create, update, delete, close and link messages, writes
 * changes to the markings table, and then runs a script in the main book browser so the open page
 * matches. The note being edited is held in Note; create, update and delete clear it and close the
 * window when they finish. The constructor places a fresh script-facing note object under "note"
 * in App.JsObjects for the view to register.
 */
using CefSharp;
using CefSharp.Wpf;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.Events;

using AutoMapper;

using HtmlAgilityPack;

using System;
using System.IO;
using System.Linq;
using System.Text;
using Caliburn.Micro;

namespace FenvaRen.DA.Screens.BookView
{
    public class NoteViewModel : CefScreen, IHandle<NotePopupEvent>
    {
        #region snippet_fields

        private readonly IEventAggregator _eventAggregator;

        #endregion

        private position _note;

        protected override void OnDeactivate(bool close)
        {
            // Only a closing deactivation unsubscribes; a plain deactivation keeps the screen
            // receiving messages.
            if (close && _eventAggregator != null)
            {
                _eventAggregator.Unsubscribe(this);
            }
            base.OnDeactivate(close);
        }

        #region snippet_properties

        public ChromiumWebBrowser MainWebBrowser { get; set; }
        public string NoteViewPath { get; set; }

        public position Note
        {
            get { return _note; }
            set
            {
                _note = value;
                NotifyOfPropertyChange(() => Note);
            }
        }

        /// <summary>
        /// Reads the field directly, and no change notification is raised for it when Note changes.
        /// </summary>
        public bool NoteIsNull => _note == null;

        public bool IsNew { get; set; }

        public string ColorHexValue { get; set; }

        #endregion

        #region snippet_constructor
        public NoteViewModel(IEventAggregator eventAggregator, position note, ChromiumWebBrowser mainWebBrowser,
            bool isNew, string colorHexValue)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);

            Note = note;
            MainWebBrowser = mainWebBrowser;
            IsNew = isNew;
            ColorHexValue = colorHexValue;

            // The entry is replaced on every construction, so the note view built next sees this
            // note's state.
            if (!App.JsObjects.ContainsKey("note"))
                App.JsObjects.Add("note", new JSObjects.noteObject(App.EventAggregator, IsNew, Note, ColorHexValue));
            else App.JsObjects["note"] = new JSObjects.noteObject(App.EventAggregator, IsNew, Note, ColorHexValue);

            NoteViewPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, App.ScreensRelativePath,
                "Screens\\BookView\\NoteView.html");
        }
        #endregion

        /// <summary>
        /// Stores the note window's own browser; page-update scripts go to MainWebBrowser instead.
        /// </summary>
        public void Loaded(ChromiumWebBrowser webBrowser)
        {
            WebBrowser = webBrowser;
        }

        #region helper_methods

        public void Handle(NotePopupEvent popupEventObject)
        {
            // The message's note replaces the current one before dispatch, so every action works
            // on the note carried by the message.
            Note = popupEventObject.Note;
            switch (popupEventObject.Type)
            {
                case NotePopupEventType.Create:
                    Create(popupEventObject.Color, popupEventObject.NoteText);
                    break;
                case NotePopupEventType.Update:
                    Update(popupEventObject.Color, popupEventObject.NoteText);
                    break;
                case NotePopupEventType.Delete:
                    Delete(popupEventObject.SyncGuid, popupEventObject.IsAnnotateWithHighlight);
                    break;
                case NotePopupEventType.ClosePopup:
                    Note = null;
                    TryClose();
                    break;
                case NotePopupEventType.OpenFileLink:
                    MainWebBrowser.ExecuteScriptAsync($"ZENRATOR.getChapterFromPopupLink('{EscapeJsString(popupEventObject.FileLink)}');");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void Create(int color, string noteText)
        {
            // The fields are set on the note before mapping so that the saved marking carries
            // them; the new sync GUID is the key that later updates and deletes look up.
            Note.color = color.ToString();
            Note.note = noteText;
            Note.version = "1";
            Note.bookID = App.ActiveBookId;
            Note.timestamp = DateTime.UtcNow;
            Note.syncGuid = Guid.NewGuid();
            Note.syncIsRemoved = false;

            var marking = Mapper.Map<position, Marking>(Note);
            marking.AccountId = App.CurrentUser.UserInfo.ID;

            using (var dbContext = new CALREVIODbContext())
            {
                dbContext.Markings.Add(marking);
                dbContext.SaveChanges();
            }

            string functionName;
            // The note type uses the plain note module and the annotate-with-highlight type uses its own.
            // Any other type throws after the row is already saved.
            switch (Note.type)
            {
                case (int)DataClasses.UserActivityType.Note:
                    functionName = "noteModule";
                    break;
                case (int)MarkingType.AnnotateWithHighlight:
                    functionName = "noteModuleWithHighlight";
                    break;
                default:
                    throw new ArgumentException("Note.Type should be UserActivityType.Note or UserActivityType.AnnotateWithHighlight");
            }

            // The colour started as an int, so it goes in as a bare number (3 becomes 3). Free
            // text passes through EscapeJsString before it is placed inside single quotes.
            var function = $@"{functionName}.addNoteOnPage_wpf('{marking.SyncGuid}','{LanguageResources.TheNoteWasSuccessfullyAdded}','{EscapeJsString(Note.content)}',{Note.color},{Note.startIndex},'{EscapeJsString(Note.selectionOuterHtml)}')";
            MainWebBrowser.ExecuteScriptAsync(function);

            Note = null;
            TryClose();
        }

        private void Update(int color, string noteText)
        {
            Note.color = color.ToString();
            Note.note = noteText;
            Note.version = "1";
            Note.bookID = App.ActiveBookId;
            Note.timestamp = DateTime.UtcNow;

            using (var dbContext = new CALREVIODbContext())
            {
                // Single throws when no marking, or more than one, has this sync GUID, and then
                // neither the database nor the page is touched.
                var marking = dbContext.Markings.Single(i => i.SyncGuid == Note.syncGuid);
                marking.Color = color.ToString();
                marking.Note = noteText;
                marking.Timestamp = DateTime.UtcNow;
                dbContext.SaveChanges();
            }

            // Interpolating true gives the text True, so the script receives the string 'True'.
            var function = $"noteModule.updateNoteOnPage_wpf('{Note.syncGuid}','{true}','{LanguageResources.TheNoteWasSuccessfullySaved}','{Note.color}')";
            MainWebBrowser.ExecuteScriptAsync(function);

            Note = null;
            TryClose();
        }

        private void Delete(Guid noteId, bool isAnnotateWithHighlight)
        {
            using (var dbContext = new CALREVIODbContext())
            {
                var marking = dbContext.Markings.Single(i => i.SyncGuid == noteId);
                // This is a soft delete: the row stays, flagged as removed and marked for
                // deletion, with a fresh timestamp.
                marking.SyncIsRemoved = true;
                marking.Timestamp = DateTime.UtcNow;
                marking.IsMarkedForDeletion = true;
                dbContext.SaveChanges();

                if (isAnnotateWithHighlight)
                {
                    RemoveHighlightsFor_AnnotateWithHighlight(noteId);
                }
            }
            MainWebBrowser.ExecuteScriptAsync($"noteModule.removeNoteFromPage_wpf(true, '{LanguageResources.TheNoteWasSuccessfullyRemoved}', '{noteId}')");
            Note = null;
            TryClose();
        }

        private static string EscapeJsString(string value)
        {
            if (value == null) return string.Empty;
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c < 0x20 || c == '<' || c == '>' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Finds the current user's highlights in the active book whose stored HTML carries this
        /// note's data-noteId, and marks each one removed. If a highlight holds more than the
        /// note's wrapper span, the span is unwrapped and the highlight is restored, so only the
        /// note link disappears.
        /// </summary>
        private void RemoveHighlightsFor_AnnotateWithHighlight(Guid noteId)
        {
            using (var dbContext = new CALREVIODbContext())
            {
                // ToList runs the account, book and type filters in the database. The attribute
                // match runs in memory on lowercased text, so data-noteId="AB" also matches
                // data-noteid="ab".
                var highlights = dbContext.Markings
                    .Where(i => i.AccountId == App.CurrentUser.UserInfo.ID && i.BookId == App.ActiveBookId)
                    .Where(i => i.Type == (int)MarkingType.Highlight)
                    .ToList()
                    .Where(
                        i => i.SelectionOuterHtml.ToLower()
                            .Contains($"data-noteId=\"{noteId}\"".ToLower()));

                foreach (var highlight in highlights)
                {
                    highlight.SyncIsRemoved = true;
                    highlight.Timestamp = DateTime.UtcNow;
                    // This save commits the removal on its own, so a highlight with no matching
                    // span stays removed.
                    dbContext.SaveChanges();

                    var doc = new HtmlDocument();

                    doc.LoadHtml(highlight.SelectionOuterHtml);
                    var documentNode = doc.DocumentNode;
                    if (documentNode.Descendants("span").Count() > 0)
                    {
                        var spanTags = documentNode.Descendants("span");

                        foreach (var tag in spanTags.ToList())
                        {
                            if (tag.Attributes.Contains("class") && tag.Attributes["class"].Value.Contains("hilitecolor-note") && tag.Attributes["data-noteId"].Value == noteId.ToString())
                            {
                                // When the span is the entire highlight, nothing is unwrapped and
                                // the highlight stays removed.
                                if (highlight.SelectionOuterHtml != tag.OuterHtml)
                                {
                                    highlight.SelectionOuterHtml = highlight.SelectionOuterHtml.Replace(tag.OuterHtml, tag.InnerHtml);
                                    highlight.SelectionInnerHtml = highlight.SelectionInnerHtml.Replace(tag.OuterHtml, tag.InnerHtml);
                                    // The length is recomputed from the edited inner HTML, markup
                                    // included, and only the first matching span is unwrapped.
                                    highlight.TextLength = highlight.SelectionInnerHtml.Length;
                                    highlight.SyncIsRemoved = false;
                                    dbContext.SaveChanges();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
