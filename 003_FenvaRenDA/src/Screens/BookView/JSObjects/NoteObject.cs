/*
 * Receives note actions from the book page script, whose arguments arrive as JSON text. Each
 * action becomes a NotePopupEvent published on the UI thread through the event aggregator,
 * carrying the note position stored at construction. GoToUrl works differently: links into a
 * Screens/BookView/ folder become OpenFileLink events, while every other link is forced to http or
 * https and handed to the system's default handler.
 */
using System;
using System.Diagnostics;
using Caliburn.Micro;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.DA.Events;
using Newtonsoft.Json;

namespace FenvaRen.DA.Screens.BookView.JSObjects
{
    public class noteObject
    {
        private readonly IEventAggregator _eventAggregator;
        public position Note { get; set; }
        public string SyncGuid { get; set; }
        public bool IsNew { get; set; }
        public string ColorHexValue { get; set; }

        public noteObject(IEventAggregator eventAggregator, bool isNew, position note, string colorHexValue)
        {
            _eventAggregator = eventAggregator;
            IsNew = isNew;
            Note = note;
            // Stored as JSON text rather than the raw value, so a Guid or string becomes a quoted
            // JSON string. This is the same form Delete expects back as its id argument.
            this.SyncGuid = JsonConvert.SerializeObject(note.syncGuid);
            ColorHexValue = colorHexValue;
        }

        public void Create(int color, string noteTextHtml)
        {
            // noteTextHtml is a JSON string literal, so it is deserialized to get the plain HTML
            // text back. Unquoted raw HTML would fail to parse. Update below follows the same
            // rule.
            this._eventAggregator.PublishOnUIThread(new NotePopupEvent(NotePopupEventType.Create)
                                                        {
                                                            Note = this.Note,
                                                            Color = color,
                                                            NoteText = JsonConvert.DeserializeObject<string>(noteTextHtml),
                                                        });
        }

        public void Update(int color, string noteTextHtml)
        {
            this._eventAggregator.PublishOnUIThread(new NotePopupEvent(NotePopupEventType.Update)
            {
                Note = this.Note,
                Color = color,
                NoteText = JsonConvert.DeserializeObject<string>(noteTextHtml),
            });
        }

        public void Delete(string id, bool isAnnotateWithHighlight)
        {
            // id must be a JSON-quoted Guid. It is deserialized into SyncGuid and sent along with
            // the note and the highlight flag.
            this._eventAggregator.PublishOnUIThread(new NotePopupEvent(NotePopupEventType.Delete)
            {
                Note = this.Note,
                SyncGuid = JsonConvert.DeserializeObject<Guid>(id),
                IsAnnotateWithHighlight = isAnnotateWithHighlight
            });
        }

        public void Close()
        {
            this._eventAggregator.PublishOnUIThread(new NotePopupEvent(NotePopupEventType.ClosePopup));
        }

        public void GoToUrl(string url)
        {
            if (url.StartsWith("file")
                && url.IndexOf("Screens/BookView/", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                var relativeUrl = url.Substring(url.IndexOf("Screens/BookView/", StringComparison.InvariantCultureIgnoreCase) + "Screens/BookView/".Length);
                this._eventAggregator.PublishOnUIThread(new NotePopupEvent(NotePopupEventType.OpenFileLink)
                    {FileLink = relativeUrl});

                return;
            }

            if (!url.StartsWith("http://"))
            {
                if (!url.StartsWith("https://"))
                {
                    url = "http://" + url;
                }
            }

            Uri myUri;
            // Only URIs that parse and whose scheme is http or https are launched. Anything else
            // is dropped without an event or error.
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out myUri)
                 && (myUri.Scheme == Uri.UriSchemeHttp || myUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(url);
            }
        }
    }
}
