/*
 * Receives popup requests from the book page script and publishes them through the event
 * aggregator on the UI thread. The note and search arguments come in as JSON and are deserialized
 * before publishing. ShareOnFacebook builds a feed dialog URL from localized text and an app
 * setting, and publishes the URL as a plain string message.
 */
using System;
using System.Configuration;
using Caliburn.Micro;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.DA.DataClasses;
using FenvaRen.DA.Events;
using Newtonsoft.Json;

namespace FenvaRen.DA.Screens.BookView.JSObjects
{
    public class popupObject
    {
        private readonly IEventAggregator _eventAggregator;
        public popupObject(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// The model JSON must deserialize into a position. New notes carry the chosen colour, and
        /// existing notes are flagged IsExisting instead.
        /// </summary>
        public void showNewNotePopup(string modelAsString, string colorHexValue, NotePopupInitiator source, string instanceId)
        {
            var model = JsonConvert.DeserializeObject<position>(modelAsString);
            _eventAggregator.PublishOnUIThread(new ShowNotePopupEvent(model, instanceId)
            {
                IsNew = true,
                ColorHexValue = colorHexValue,
                Source = source,
            });
        }

        public void showExistingNotePopup(string modelAsString, NotePopupInitiator source, string instanceId)
        {
            var model = JsonConvert.DeserializeObject<position>(modelAsString);
            _eventAggregator.PublishOnUIThread(new ShowNotePopupEvent(model, instanceId)
            {
                IsNew = false,
                IsExisting = true,
                Source = source,
            });
        }

        // fileName: name of the file we need to go to
        // searchData - Json representation of SearchData
        public void showPopupWindow(string fileName, string searchDataAsString)
        {
            // A null argument is passed as empty text, which Json.NET reads as no value, so the
            // event then carries null SearchData. When data is present, scrollToSearch is forced
            // on so the popup scrolls to the search hit.
            var searchData = JsonConvert.DeserializeObject<SearchData>(searchDataAsString ?? "");
            if (searchData != null)
            {
                searchData.scrollToSearch = true;
            }
            _eventAggregator.PublishOnUIThread(new ShowPopupWindowEvent(fileName) { SearchData = searchData });
        }

        public void ShareOnFacebook(string description)
        {
            var languageResourcesManager = LanguageResourcesManager.Instance;

            string facebookPostTitle = languageResourcesManager.SharedByInteractiveStandardsLearnMoreOnline;
            string facebookPostName = languageResourcesManager.ZENRATORGroup;
            string facebookPostLink = "http://store.example/";
            string facebookPostPicture = "http://store.example/content/resources/images/products/img-bundle2.png";
            // Maps the localized culture setting to the locale passed as the dialog's locale
            // parameter.
            string culture = LanguageResourcesManager.GetFacebookShareLinkCulture(languageResourcesManager.FacebookShareLinkCulture);

            // The app id comes from the facebookAppKey app setting. Title, description, link, name
            // and picture are URI-escaped, and the locale is inserted unescaped.
            string url = string.Format("https://www.facebook.com/dialog/feed?app_id={0}&caption={1}&description={2}&display=popup&e2e=%7B%7D&link={3}&locale={6}&name={4}&next=http%3A%2F%2Fstaticxx.facebook.com%2Fconnect%2Fxd_arbiter.php%3Fversion%3D42%23cb%3Df392d22f54%26domain%3Dlocalhost%26origin%3Dhttp%253A%252F%252Flocalhost%253A63533%252Ff2eba2b768%26relation%3Dopener%26frame%3Df1d8969f68%26result%3D%2522xxRESULTTOKENxx%2522&picture={5}&sdk=joey", 
                ConfigurationManager.AppSettings["facebookAppKey"],
                Uri.EscapeDataString(facebookPostTitle), 
                Uri.EscapeDataString(description), 
                Uri.EscapeDataString(facebookPostLink), 
                Uri.EscapeDataString(facebookPostName), 
                Uri.EscapeDataString(facebookPostPicture),
                culture);  
            
            // The URL string itself is the published message, so only handlers subscribed to
            // string receive it.
            _eventAggregator.PublishOnUIThread(url);
        }
    }
}
