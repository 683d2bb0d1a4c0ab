/*
 * Runs a dialog where the user enters a code to redeem a book. A BookEvent sets the book and
 * checks the local database for the current account's record of it, and RedeemCode posts the code
 * to the API. A first redemption then downloads the book, while a renewal updates the local
 * account records and closes. BookDownloadedEvent closes the dialog after a successful download.
 * OnClose cancels pending work and, unless BookDownloaded was set, undoes the add-and-download
 * using the ids the API returned.
 */
using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.Models;
using FenvaRen.DA.BaseClasses;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;
using System.ComponentModel.Composition;
using System;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using System.Threading;
using System.ComponentModel;
using System.Globalization;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    public class RedeemCodeViewModel : BaseDialogViewModel, IHandle<BookEvent>, IHandle<BookDownloadedEvent>
    {
        #region Public Properties
        private BookParameter _book;
        public BookParameter Book
        {
            get { return _book; }
            set
            {
                _book = value;
                NotifyOfPropertyChange(() => Book);
            }
        }

        private string _code;
        public string Code
        {
            get { return _code; }
            set
            {
                _code = value;
                NotifyOfPropertyChange(() => Code);
                // Any edit to the code hides the validation message left by the last attempt.
                CodeValidationVisibility = Visibility.Hidden;
            }
        }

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

        private string _redeemCodeTitle;
        public string RedeemCodeTitle
        {
            get { return _redeemCodeTitle; }
            set
            {
                _redeemCodeTitle = value;
                NotifyOfPropertyChange(() => RedeemCodeTitle);
            }
        }

        private string _redeemCodeForText;
        public string RedeemCodeForText
        {
            get { return _redeemCodeForText; }
            set
            {
                _redeemCodeForText = value;
                NotifyOfPropertyChange(() => RedeemCodeForText);
            }
        }

        /// <summary>
        /// Tells OnClose whether to roll back: set true only after a successful download or a
        /// completed renewal, and reset by each RedeemCode call and each BookEvent.
        /// </summary>
        public bool BookDownloaded { get; set; }

        private bool _isAdornerVisible;
        public bool IsAdornerVisible
        {
            get { return _isAdornerVisible; }
            set
            {
                _isAdornerVisible = value;
                NotifyOfPropertyChange(() => IsAdornerVisible);
            }
        }

        private bool _buttonEnabled;
        public bool ButtonEnabled
        {
            get { return _buttonEnabled; }
            set
            {
                _buttonEnabled = value;
                NotifyOfPropertyChange(() => ButtonEnabled);
            }
        }

        /// <summary>
        /// Ids from the last successful redeem call, zeroed by each BookEvent; OnClose passes them
        /// to the rollback.
        /// </summary>
        public int RedeemCodeProductId { get; set; }
        public int RedeemCodeBookId { get; set; }

        private Visibility _codeValidationVisibility;
        public Visibility CodeValidationVisibility
        {
            get { return _codeValidationVisibility; }
            set
            {
                _codeValidationVisibility = value;
                NotifyOfPropertyChange(() => CodeValidationVisibility);
                // ErrorMessage is re-notified with the visibility, so anything bound to the text
                // re-evaluates whenever it is shown or hidden.
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }
        #endregion Public Properties

        /// <summary>
        /// Replaced on each RedeemCode call and cancelled by OnClose, which stops a running
        /// download and makes RedeemCode stop at its later cancellation check.
        /// </summary>
        private CancellationTokenSource _redeemCodeCts;
        /// <summary>
        /// Id of the account's existing record for the book: null means a first redemption, a value
        /// means a renewal, and it is also sent to the API.
        /// </summary>
        private int? AccountCodeId;
        private bool AccountCodeBookIsDownloaded;

        /// <summary>
        /// This constructor subscribes to no aggregator, so this instance receives neither
        /// BookEvent nor BookDownloadedEvent.
        /// </summary>
        public RedeemCodeViewModel() : base()
        {
            InitializeTitleAndParams();
        }

        [ImportingConstructor]
        public RedeemCodeViewModel(IEventAggregator events)
            : base(events)
        {
            InitializeTitleAndParams();
            // Subscribing routes BookEvent and BookDownloadedEvent to the two Handle methods.
            events.Subscribe(this);
        }

        [ImportingConstructor]
        public RedeemCodeViewModel(IEventAggregator events, IWindowManager windowManager)
            : base(events, windowManager)
        {
            InitializeTitleAndParams();
            CodeValidationVisibility = Visibility.Hidden;
            events.Subscribe(this);
        }

        #region Public Method

        public void Handle(BookEvent message)
        {
            // A reused dialog starts each book afresh.
            AccountCodeId = null;
            AccountCodeBookIsDownloaded = false;
            RedeemCodeBookId = RedeemCodeProductId = 0;
            BookDownloaded = false;
            Book = message.Book;
            RedeemCodeForText = string.Format(LanguageResources.RedeemCodeForText, Book.Title);
            using (var context = new CALREVIODbContext())
            {
                // Matches on both book id and current user id; a hit makes the next RedeemCode
                // call a renewal.
                var accountBook = context.AccountBooks.FirstOrDefault(ab => ab.BookId == Book.Id && ab.AccountId == App.CurrentUser.UserInfo.ID);
                if (accountBook != null)
                {
                    AccountCodeId = accountBook.AccountBookId;
                    AccountCodeBookIsDownloaded = accountBook.IsDownloaded;
                }
            }
        }
        #endregion Public Method

        #region Private Methods

        private void InitializeTitleAndParams()
        {
            RedeemCodeTitle = LanguageResources.RedeemCode;
            CodeValidationVisibility = Visibility.Hidden;
            BookDownloaded = false;
        }

        /// <summary>
        /// Being async void, callers cannot await it; outcomes surface only through properties,
        /// message boxes, events and closing.
        /// </summary>
        public async void RedeemCode()
        {
            _redeemCodeCts = new CancellationTokenSource();
            BookDownloaded = false;
            // A blank or whitespace-only code shows the missing-fields message without calling the
            // API.
            if (string.IsNullOrWhiteSpace(Code))
            {
                ErrorMessage = string.Empty;
                ErrorMessage = LanguageResources.MarkedRequiredFieldsAreMissing;
                CodeValidationVisibility = Visibility.Visible;

                IsAdornerVisible = false;
                return;
            }

            if (_redeemCodeCts.IsCancellationRequested) return;
            // Hidden again by the failure, first-redemption and renewal paths.
            IsAdornerVisible = true;
            // Sends the code, the book's product id and AccountCodeId with the user's access
            // token; a successful result carries the product and book ids, the validity dates and
            // the account codes.
            var redeemCodeResult = await ApiHelpers.Instance.ProcessPostAsyncResult<ApiResult<DownloadBookModel>, object>
                     (Events,
                     "codes/codeRedeemApp16",
                     new RedeemCodeModel
                     {
                         Code = Code,
                         ProductId = Book.ProductId,
                         AccountCodeId = AccountCodeId
                     },
                     App.CurrentUser.UserInfo.AccessToken);

            // On failure the server's messages appear under the field and the method returns
            // without recording new ids.
            if (!redeemCodeResult.IsSuccess)
            {
                ErrorMessage = string.Empty;
                ErrorMessage = redeemCodeResult.Errors.MessagesString;
                CodeValidationVisibility = Visibility.Visible;

                IsAdornerVisible = false;
                return;
            }
            // If the dialog was closed during the API call, the method stops here without
            // recording ids or showing a message.
            if (_redeemCodeCts.IsCancellationRequested) return;
            RedeemCodeProductId = redeemCodeResult.Result.ProductID;
            RedeemCodeBookId = redeemCodeResult.Result.BookID;
            var isFirstTimeRedeemCode = !AccountCodeId.HasValue;
            var message = GetMessage(Book.Title, isFirstTimeRedeemCode, redeemCodeResult.Result.StartDate, redeemCodeResult.Result.EndDate);
            // For a first redemption BookDownloaded stays false until a successful
            // BookDownloadedEvent arrives, so closing before then makes OnClose roll back using
            // the ids just recorded.
            if (!AccountCodeId.HasValue)
            {
                MessageBox.Show(message, "", MessageBoxButton.OK, MessageBoxImage.Information);
                // The code and the cancellation token are passed along, so closing the dialog can
                // stop the download.
                await new DownloadBookScreen(Events).DownloadBook(new BookParameter(redeemCodeResult.Result.BookID, redeemCodeResult.Result.ProductID, null, true), true, Code, _redeemCodeCts.Token);
                IsAdornerVisible = false;
            }
            else
            {
                // The local account-book records are updated from the returned account codes and
                // saved before the dialog closes.
                using (var dbContext = new CALREVIODbContext())
                {
                    new BookHelpers().UpdateAccountBooks(dbContext, App.CurrentUser.UserInfo.ID, redeemCodeResult.Result.AccountCodes);
                    dbContext.SaveChanges();
                }

                IsAdornerVisible = false;
                // The renewal is complete, so closing has nothing to undo.
                BookDownloaded = true;
                // Closing is requested before the confirmation appears; MyBooksResetDateEvent is
                // published on the current thread after the user dismisses it.
                TryClose(true);
                MessageBox.Show(message, "", MessageBoxButton.OK, MessageBoxImage.Information);
                Events.PublishOnCurrentThread(new MyBooksResetDateEvent());
            }
        }

        /// <summary>
        /// Chooses one of six resource strings: added or renewed by isFirstTimeRedeemCode, then
        /// from-to, until, or no dates by which dates are present. A start date without an end date
        /// is ignored, so a renewal with only a start date gets the plain renewed text. Dates use
        /// the invariant short pattern, month/day/four-digit year.
        /// </summary>
        private string GetMessage(string bookTitle, bool isFirstTimeRedeemCode, DateTime? startDate, DateTime? endDate)
        {
            string message;
            if (isFirstTimeRedeemCode)
            {
                if (endDate.HasValue)
                {
                    if (startDate.HasValue)
                        message = string.Format(LanguageResources._hasBeenSuccessfullyAddedYourAccessToTheBookIsValidFrom_To_, bookTitle, startDate.Value.ToString("d", CultureInfo.InvariantCulture), endDate.Value.ToString("d", CultureInfo.InvariantCulture));
                    else
                        message = string.Format(LanguageResources._hasBeenSuccessfullyAddedYourAccessToTheBookIsValidUntil_, bookTitle, endDate.Value.ToString("d", CultureInfo.InvariantCulture));
                }
                else
                    message = string.Format(LanguageResources._hasBeenSuccessfullyAdded, bookTitle);
            }
            else
            {
                if (endDate.HasValue)
                {
                    if (startDate.HasValue)
                        message = string.Format(LanguageResources._hasBeenSuccessfullyRenewedYourAccessToTheBookIsValidFrom_To_, bookTitle, startDate.Value.ToString("d", CultureInfo.InvariantCulture), endDate.Value.ToString("d", CultureInfo.InvariantCulture));
                    else
                        message = string.Format(LanguageResources._hasBeenSuccessfullyRenewedYourAccessToTheBookIsValidUntil_, bookTitle, endDate.Value.ToString("d", CultureInfo.InvariantCulture));
                }
                else
                    message = string.Format(LanguageResources._hasBeenSuccessfullyRenewed, bookTitle);
            }
            return message;
        }
        #endregion Private Methods

        #region Implemented Events
        public void Handle(BookDownloadedEvent bookDownloadedEvent)
        {
            // A failed download leaves the dialog open and BookDownloaded false, so a later close
            // still rolls back.
            if (bookDownloadedEvent.Book.IsSuccessfullyDownloaded)
            {
                BookDownloaded = true;
                TryClose(true);
            }
        }

        /// <summary>
        /// Cancels pending work first, then rolls back unless redemption finished, then clears the
        /// code.
        /// </summary>
        public void OnClose(CancelEventArgs eventArgs)
        {
            if (_redeemCodeCts != null) _redeemCodeCts.Cancel();

            if (!BookDownloaded)
            {
                string zippedfilePath;
                string extractedFileDirectoryPath;
                // The zip file and extraction folder paths come from RedeemCodeBookId.
                DownloadBookHelper.GetDirectoriesAndFilePaths(RedeemCodeBookId, out zippedfilePath, out extractedFileDirectoryPath);
                // RunSync blocks until the undo finishes, so closing waits for the rollback. It
                // also runs when nothing was redeemed, using whatever ids the last BookEvent or
                // successful call left.
                AsyncHelpers.RunSync(() => (DownloadBookHelper.UndoAddToMyBooksAndDownload(Events,
                                                                                           true,
                                                                                           App.CurrentUser.UserInfo.ID,
                                                                                           App.CurrentUser.UserInfo.AccessToken,
                                                                                           RedeemCodeProductId,
                                                                                           RedeemCodeBookId,
                                                                                           Code,
                                                                                           zippedfilePath,
                                                                                           extractedFileDirectoryPath)));
            }
            // Clearing Code through its setter also hides the validation message, so a reopened
            // dialog starts empty.
            Code = string.Empty;
        }
        #endregion Implemented Events
    }
}
