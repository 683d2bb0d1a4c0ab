/*
 * Builds the My Books list for whoever is signed in. GetBooks loads the account's AccountBooks
 * rows with their Book rows and keeps the newest history entry for each book. ToBook turns each
 * pair into a book that carries its access flags, status and button action. GetBooks then marks
 * the most recently read book and filters by the requested tab. The other public methods are
 * single queries or a removal on the same context, which lives until Dispose.
 */
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.DA.Common;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.Helpers;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace FenvaRen.DA.Screens.MyBooks
{
    /// <summary>
    /// The current account's books as the My Books page shows them, read from Books, AccountBooks
    /// and the reading history. Every list it returns is already materialised.
    /// </summary>
    public class MyBookService : IDisposable
    {
        /// <summary>
        /// A book counts as recently added for this many days after it was added.
        /// </summary>
        private const int RecentlyAddedDays = 30;

        /// <summary>
        /// One context per service instance is shared by every method and released only in Dispose,
        /// so a caller must dispose the service.
        /// </summary>
        private readonly CALREVIODbContext _context = new CALREVIODbContext();

        private static LanguageResourcesManager LanguageResources => LanguageResourcesManager.Instance;

        /// <summary>
        /// Read on every use, so each call follows whoever is signed in at that moment;
        /// App.CurrentUser must be set before any method runs.
        /// </summary>
        private static int AccountId => App.CurrentUser.UserInfo.ID;

        public List<book> GetBooks(getTypeEnum type)
        {
            int accountId = AccountId;
            var accountBooks = _context.AccountBooks.Where(ab => ab.AccountId == accountId).Include(ab => ab.Book).ToList();
            // History is loaded into memory before grouping, and removed entries are skipped. For
            // each book the entry with the latest Timestamp wins: entries at 10:00 and 12:00 keep
            // the 12:00 one. A book with no history has no key, and ToBook gets null.
            var lastReadByBook = _context.EPubActivityHistories
                .Where(h => h.AccountId == accountId && !h.SyncIsRemoved)
                .ToList()
                .GroupBy(h => h.BookId)
                .ToDictionary(g => g.Key, g => g.OrderByDescending(h => h.Timestamp).First());

            var books = accountBooks.Select(ab => ToBook(ab, lastReadByBook.TryGetValue(ab.BookId, out var history) ? history : null)).ToList();

            // Only books with a read date compete, so at most one book gets IsLast. On equal dates
            // the stable sort keeps the first in load order.
            var lastBook = books.Where(b => b.DateLastRead.HasValue).OrderByDescending(b => b.DateLastRead).FirstOrDefault();
            if (lastBook != null)
            {
                lastBook.IsLast = true;
            }

            // IsLast is set before filtering, so a filtered list carries the flag only if the last
            // book passes that filter; an unlisted type returns every book.
            switch (type)
            {
                case getTypeEnum.NotRead:
                    return books.Where(b => !b.IsOpen).ToList();
                case getTypeEnum.RecentlyRead:
                    return books.Where(b => b.IsOpen).ToList();
                case getTypeEnum.RecentlyAdded:
                    // The cut-off includes the current time of day: a book added 29 days ago is
                    // listed, and one added 31 days ago is not.
                    return books.Where(b => b.datePurchased >= DateTime.UtcNow.AddDays(-RecentlyAddedDays)).ToList();
                case getTypeEnum.Downloaded:
                    return books.Where(b => b.IsDownloaded).ToList();
                case getTypeEnum.Expired:
                    return books.Where(b => b.IsExpired).ToList();
                default:
                    return books;
            }
        }

        /// <summary>
        /// The book read last, or null when none of the account's books has been read.
        /// </summary>
        public book GetLastBook()
        {
            // IsLast needs DateLastRead, which also makes IsOpen true, so the RecentlyRead filter
            // never drops the last book.
            return GetBooks(getTypeEnum.RecentlyRead).FirstOrDefault(b => b.IsLast);
        }

        public bool AtLeastOneBookIsExpired()
        {
            int accountId = AccountId;
            // Rows are filtered by UTC calendar day after loading: an end date of yesterday counts
            // as expired, and one of today does not.
            return _context.AccountBooks.Where(ab => ab.AccountId == accountId && ab.EndDate.HasValue).ToList()
                .Any(ab => ab.EndDate.Value.Date < DateTime.UtcNow.Date);
        }

        public bool UserHasAtLeastOneBook()
        {
            int accountId = AccountId;
            return _context.AccountBooks.Any(ab => ab.AccountId == accountId);
        }

        public bool AtLeastOneBookIsDownloaded()
        {
            int accountId = AccountId;
            return _context.AccountBooks.Any(ab => ab.AccountId == accountId && ab.IsDownloaded);
        }

        /// <summary>
        /// Takes the book out of the current account's My Books. The book's content stays for the
        /// other accounts on this computer; it comes back as not downloaded if the server still
        /// lists it for the account.
        /// </summary>
        public bool RemoveBook(int bookId, out string message)
        {
            int accountId = AccountId;
            try
            {
                // Every matching row is removed. When none match, the method still returns true; a
                // failure is reported through message instead of being thrown.
                _context.AccountBooks.RemoveRange(_context.AccountBooks.Where(ab => ab.AccountId == accountId && ab.BookId == bookId));
                _context.SaveChanges();
                message = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Copies the access window of the account's code to the book and fills the flags that
        /// follow from it.
        /// </summary>
        public void UpdateBookPropertiesRelatedToStartAndEndDate(book book, AccountBook accountBook)
        {
            book.accountCodeStartDate = accountBook.StartDate;
            book.accountCodeEndDate = accountBook.EndDate;
            // IsExpired is assigned before the combined flag below, which reads it. With no end
            // date, DaysRemaining is 0 and DateExpired is default(DateTime). An end date of today
            // gives 1 day, and tomorrow gives 2.
            book.IsExpired = book.IsExpired();
            book.IsExpired_Or_IsStartDateInTheFuture = book.IsExpired || book.IsStartDateInTheFuture();
            book.ShowRenewAccessButton = book.IsExpired;
            book.DateExpired = accountBook.EndDate ?? default(DateTime);
            book.DaysRemaining = book.DaysRemaining();
        }

        private book ToBook(AccountBook accountBook, EPubActivityHistory lastHistory)
        {
            // The shared Book row is mapped first, then the account's own fields overwrite it.
            // Without history, the read date falls back to LastHistoryActivityDate.
            var book = AutoMapper.Mapper.Map<Book, book>(accountBook.Book);
            book.bookId = accountBook.BookId;
            book.accountCodeId = accountBook.AccountBookId;
            book.datePurchased = accountBook.DateAddedToMyBooks;
            book.lastHistoryActivityDate = accountBook.LastHistoryActivityDate;
            book.isInMyBooks = true;
            book.IsDownloaded = accountBook.IsDownloaded;
            book.DateLastRead = lastHistory?.Timestamp ?? accountBook.LastHistoryActivityDate;
            book.LastPageRead = lastHistory?.Chapter;
            book.IsOpen = book.DateLastRead.HasValue;
            UpdateBookPropertiesRelatedToStartAndEndDate(book, accountBook);

            // Expired outranks Renewed. Renewed lasts until the book is opened after renewal. A
            // book whose start day is still ahead is not expired, so it can show New or Open while
            // its action asks for renewal.
            if (book.IsExpired)
            {
                book.Status = (int)MyBooksPageBookStatus.Expired;
            }
            else if (accountBook.DateRenewed.HasValue && !accountBook.IsOpenedAfterDateRenewed)
            {
                book.Status = (int)MyBooksPageBookStatus.Renewed;
            }
            else
            {
                book.Status = (int)(book.IsOpen ? MyBooksPageBookStatus.Open : MyBooksPageBookStatus.New);
            }

            // The access window decides first: a book outside it can only be renewed.
            if (book.IsExpired_Or_IsStartDateInTheFuture)
            {
                book.Action = LanguageResources.RenewAccess;
                book.ActionId = (int)BookAction.RedeemCode;
            }
            else if (App.BooksDownloadInProgressByAccount.ContainsValueForKey(AccountId, accountBook.BookId))
            {
                book.Action = LanguageResources.DownloadInProgress;
                book.ActionId = (int)BookAction.DownloadInProgress;
            }
            else if (accountBook.IsDownloaded)
            {
                book.Action = LanguageResources.OpenBook;
                book.ActionId = (int)BookAction.OpenBook;
            }
            else
            {
                book.Action = LanguageResources.DownloadBook;
                book.ActionId = (int)BookAction.DownloadBook;
            }
            return book;
        }

        public void Dispose()
        {
            // Closes the shared context; the service must not be used after this.
            _context.Dispose();
        }
    }
}
