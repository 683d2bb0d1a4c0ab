/*
 * Container for synchronization data exchanged between the client and the Web API: the account,
 * books, book pages and stylesheets, markings, history activities, popup settings and sync
 * timestamps. Each constructor fills only the subset it is built for. Members it does not set keep
 * their defaults: null for references, 0 for ints, DateTime.MinValue for dates and the default
 * enum value for ApplicationType. Callers therefore have to check for null before using any list.
 */
using FenvaRen.Core.MainCommon.API.Objects;
using static FenvaRen.Core.MainCommon.Utilities.Helpers;
using System;
using System.Collections.Generic;
using FenvaRen.Core.MainCommon.Db;

namespace FenvaRen.Core.MainCommon.Models
{
    public class SynchronizationModel
    {
        public account Account { get; set; }
        public List<AccountCodeDto> AccountCodes { get; set; }

        public int AccountApplicationId { get; set; }

        public ApplicationTypes ApplicationType { get; set; }

        public List<BookHtmlPage> BookHtmlPages { get; set; }

        public List<BookStyleSheet> BookStyleSheets { get; set; }

        public book Book { set; get; }

        /// <summary>
        /// Markings and EPubHistoryActivities have the same element type, position; their content
        /// is set by whoever fills them.
        /// </summary>
        public List<position> Markings { get; set; }

        public List<book> Books { get; set; }

        public popupSettings PopupSettings { get; set; }

        public List<position> EPubHistoryActivities { get; set; }
        /// <summary>
        /// The three dates are not nullable, so if a constructor skips them they read as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime LastSyncTimestamp { get; set; }
        public DateTime CurrentSyncTimestamp { get; set; }
        public DateTime ServerDateTime { get; set; }



        /// <summary>
        /// Json.NET uses a public parameterless constructor when one exists, so deserialized
        /// instances start empty and are then filled by their setters.
        /// </summary>
        public SynchronizationModel()
        { }

        /// <summary>
        /// used from WebApi signup action
        /// </summary>
        public SynchronizationModel(int accountApplicationId)
        {
            // Only this value is set; every list, the account and the popup settings stay null.
            this.AccountApplicationId = accountApplicationId;
        }

        /// <summary>
        /// Used in WebApi for getting result of synchronization popupsettings
        /// </summary>
        public SynchronizationModel(ApplicationTypes applicationType)
        {
            // Only ApplicationType is set; everything else keeps its default.
            this.ApplicationType = applicationType;
        }

        /// <summary>
        /// This method is used by web Api package popupsettings action.
        /// </summary>
        public SynchronizationModel(account account, int accountApplicationId, popupSettings popupSettings, List<book> userBooks)
        {
            
            // The markings, history activities, timestamps and book pages stay unset here.
            this.Account = account;
            this.AccountApplicationId = accountApplicationId;
            this.PopupSettings = popupSettings;
            this.Books = userBooks;
        }

        /// <summary>
        /// This method is used by Web Api package Overview action 
        /// </summary>
        public SynchronizationModel(account account, int accountApplicationId, List<position> markings, List<position> ePubHistoryActivities, popupSettings popupSettings, DateTime lastSyncTimestamp, DateTime currentSyncTimestamp)
        {
            // Books stays null here, unlike with the popup settings constructor.
            this.Account = account;
            this.AccountApplicationId = accountApplicationId;
            this.Markings = markings;
            this.EPubHistoryActivities = ePubHistoryActivities;
            this.PopupSettings = popupSettings;
            this.LastSyncTimestamp = lastSyncTimestamp;
            this.CurrentSyncTimestamp = currentSyncTimestamp;
        }

        /// <summary>
        /// For ObjectOrientedDb fullsyncbydeviceguid Action
        /// </summary>
        public SynchronizationModel(List<book> userBooks, List<position> markings, List<position> ePubHistoryActivities)
        {
            // Account and PopupSettings stay null, and AccountApplicationId stays 0.
            this.Books = userBooks;
            this.Markings = markings;
            this.EPubHistoryActivities = ePubHistoryActivities;
        }

        /// <summary>
        /// This Constructor is used in the open controller action
        /// </summary>
        public SynchronizationModel(book book, List<BookHtmlPage> bookHtmlPages, List<BookStyleSheet> bookStyleSheets, List<position> markings, List<position> ePubHistoryActivities)
        {
            // Book, pages, stylesheets and positions are set here; Account stays null.
            this.Book = book;
            this.BookHtmlPages = bookHtmlPages;
            this.BookStyleSheets = bookStyleSheets;
            this.Markings = markings;
            this.EPubHistoryActivities = ePubHistoryActivities;
        }

    }
}
