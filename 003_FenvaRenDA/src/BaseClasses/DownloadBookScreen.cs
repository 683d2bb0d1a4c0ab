/*
 * Runs a book download for the current user behind a busy overlay, and clears the shared
 * in-progress record when a BookDownloadedEvent arrives. DownloadBook disables the window and
 * records the book under the user's id in App.BooksDownloadInProgressByAccount. It can add the
 * book to the user's books through the API, then hands off to DownloadBookHelper. Handle removes
 * the book from every account's in-progress set. On success it marks the matching AccountBooks
 * rows as downloaded. The in-progress map lives on App, so every instance of this class reads and
 * changes the same state.
 */
using Caliburn.Micro;
using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.Models;
using FenvaRen.Core.MainCommon.Utilities;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FenvaRen.DA.BaseClasses
{
    public class DownloadBookScreen : Screen, IHandle<BookDownloadedEvent>
    {
        internal readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Backing field. Assigning it directly skips the change notification that the
        /// IsAdornerVisible setter raises.
        /// </summary>
        internal bool _isAdornerVisible;
        private string _errorMessage;

        public bool IsAdornerVisible
        {
            get { return _isAdornerVisible; }
            set
            {
                _isAdornerVisible = value;
                NotifyOfPropertyChange(() => IsAdornerVisible);
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }

        public DownloadBookScreen(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// The API add step runs only when addBookToMyBooks is true and redeemCode is blank. The
        /// token is checked once before the helper starts and is then passed on to it.
        /// </summary>
        internal async Task DownloadBook(Events.BookParameter book, bool addBookToMyBooks = true, string redeemCode = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            _eventAggregator.PublishOnCurrentThread(new IsWindowEnabledEvent(false));

            var userId = App.CurrentUser.UserInfo.ID;

            IsAdornerVisible = true;
            ErrorMessage = string.Empty;

            // This is true only when no account's set holds this book id. For example, if any
            // account already has book 42 in progress, canDownload is false and alreadyInProgress
            // is true.
            var canDownload = App.BooksDownloadInProgressByAccount.Where(kvp => kvp.Value.Contains(book.Id)).Select(kvp => kvp.Key).Count() == 0;
            var alreadyInProgress = !canDownload;
            // The book is registered before any await, so a call that starts while this one awaits
            // sees the book as in progress.
            App.BooksDownloadInProgressByAccount.AddValueForKey(userId, book.Id);

            if (addBookToMyBooks && string.IsNullOrWhiteSpace(redeemCode))
            {
                var model = new AddToMyBooksModel()
                {
                    ProductId = book.ProductId,
                    AccountApplicationId = 0
                };

                var result = await ApiHelpers.Instance.ProcessPostAsyncResult<ApiResult<DownloadBookModel>, AddToMyBooksModel>(_eventAggregator, "ePub/addToMyBooks", model, App.CurrentUser.UserInfo.AccessToken);
                // The API outcome replaces the earlier check. A failed add stops the download, and
                // a successful one lets it proceed.
                canDownload = result.IsSuccess;
            }
            if (canDownload && !cancellationToken.IsCancellationRequested)
            {
                LoggerDA.LogMessage($"wait DownloadBookHelper.DownloadBook START {book.Id}");

                await DownloadBookHelper.DownloadBook(_eventAggregator, userId, App.CurrentUser.UserInfo.AccessToken, book.ProductId, book.Id, addBookToMyBooks, redeemCode, cancellationToken, book.ParentId);

                LoggerDA.LogMessage($"wait DownloadBookHelper.DownloadBook END {book.Id}");
            }
            else if (!alreadyInProgress)
            {
                // No download of this book runs, so no finish event will clear it.
                App.BooksDownloadInProgressByAccount.RemoveValueForKey(userId, book.Id);
            }

            // Re-enables the window and hides the overlay after the helper returns, or at once
            // when no download started.
            _eventAggregator.PublishOnCurrentThread(new IsWindowEnabledEvent(true));
            IsAdornerVisible = false;
        }

        public void Handle(BookDownloadedEvent bookDownloadedEvent)
        {
            // Account ids are collected before the removal below. Collecting them afterwards would
            // give an empty list, and no rows would be updated.
            var accountIds = App.BooksDownloadInProgressByAccount.Where(kvp => kvp.Value.Contains(bookDownloadedEvent.Book.BookId)).Select(kvp => kvp.Key).ToList();
            App.BooksDownloadInProgressByAccount.RemoveValueForKeys(accountIds, bookDownloadedEvent.Book.BookId);
            if (bookDownloadedEvent.Book.IsSuccessfullyDownloaded)
            {
                using (CALREVIODbContext context = new CALREVIODbContext())
                {
                    // Only rows still marked as not downloaded change, and only for accounts that
                    // had this book in progress.
                    context.AccountBooks.Where(ab => accountIds.Contains(ab.AccountId) && ab.BookId == bookDownloadedEvent.Book.BookId && !ab.IsDownloaded).ToList().ForEach(ab => ab.IsDownloaded = true);
                    context.SaveChanges();
                }

                if (accountIds.Contains(App.CurrentUser.UserInfo.ID))
                {
                    // Published only when the current user was one of those accounts.
                    _eventAggregator.PublishOnCurrentThread("MyBooks");
                }
            }
            else
            {
                // On failure the overlay is hidden and the localized failure text is shown. The
                // in-progress entry has already been removed above.
                IsAdornerVisible = false;
                ErrorMessage = LanguageResourcesManager.Instance.TheBookWasNotSuccesfullyDownloaded;
            }
        }
    }
}
