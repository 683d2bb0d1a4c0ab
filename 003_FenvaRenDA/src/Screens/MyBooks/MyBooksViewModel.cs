/*
 * Drives the My Books screen: it loads the logged-in account's books for one of six filters,
 * orders them, and shows them to the view one page of 25 at a time through change-notifying
 * properties. LoadData reads the stored filter from the account row. ResetData refreshes the
 * last-read book and then calls the matching Show method, and each Show method fills
 * AllBooksForType, resets paging to page 1 and cuts the first page into Books. Every assignment to
 * Books recomputes which empty-state panel is visible. The sort position and the list-or-thumbnail
 * mode live in static App fields, while the filter and the Expired button timestamps are saved on
 * the account row. Shell string commands and reset or language events arrive through the event
 * aggregator and rerun the same load path.
 */
using Caliburn.Micro;
using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.Core.MainCommon.Utilities;
using FenvaRen.DA.BaseClasses;
using FenvaRen.DA.Common;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.DataClasses;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;
using FenvaRen.DA.Screens.PopUpDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static FenvaRen.DA.Screens.PopUpDialogs.BaseDialogViewModel;

namespace FenvaRen.DA.Screens.MyBooks
{
    /// <summary>
    /// Screen view model that also handles language updates, reset events and plain string commands
    /// from the shell. It subscribes itself in the constructor and unsubscribes only when closed.
    /// </summary>
    public class MyBooksViewModel : DownloadBookScreen,
          IHandle<LanguageResourcesUpdatedEvent>,
          IHandle<MyBooksResetDateEvent>,
          IHandle<string>
    {
        /// <summary>
        /// Unsubscribes only on a real close. A plain deactivation keeps the screen subscribed, so
        /// it still gets reset, language and shell messages while hidden.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close && _eventAggregator != null)
            {
                _eventAggregator.Unsubscribe(this);
            }
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Number of books in the active filter, set by UpdatePagingData. A change also refreshes
        /// both page buttons and collapses the whole paging bar when the count is zero.
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                NotifyOfPropertyChange(() => TotalCount);
                NotifyOfPropertyChange(() => CanPreviousPage);
                NotifyOfPropertyChange(() => CanNextPage);
                NotifyOfPropertyChange(() => PagingVisibility);
            }
        }

        /// <summary>
        /// One-based page number. Its setter refreshes the enabled and visible state of both page
        /// buttons, since both depend on it.
        /// </summary>
        public int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                _pageIndex = value;
                NotifyOfPropertyChange(() => PageIndex);
                NotifyOfPropertyChange(() => CanPreviousPage);
                NotifyOfPropertyChange(() => CanNextPage);
                NotifyOfPropertyChange(() => PreviousPageVisibility);
                NotifyOfPropertyChange(() => NextPageVisibility);
            }
        }

        public int TotalPages
        {
            get { return _totalPages; }
            set
            {
                _totalPages = value;
                NotifyOfPropertyChange(() => TotalPages);
                NotifyOfPropertyChange(() => CanPreviousPage);
                NotifyOfPropertyChange(() => CanNextPage);
                NotifyOfPropertyChange(() => NextPageVisibility);
            }
        }

        public Visibility PagingVisibility
        {
            get
            {
                if (TotalCount != 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility PreviousPageVisibility
        {
            get
            {
                // The previous button is hidden only on page 1.
                if (PageIndex != 1)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility NextPageVisibility
        {
            get
            {
                // Compares against TotalPages, so the next button is hidden on the last page, for
                // example on page 3 of 3.
                if (PageIndex != TotalPages)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool CanPreviousPage
        {
            get { return PageIndex != 1; }
        }

        /// <summary>
        /// Under Caliburn.Micro's naming convention, CanNextPage guards this action. The page is
        /// rebuilt from the sorted full list, not reloaded from the store.
        /// </summary>
        public void NextPage()
        {
            PageIndex++;

            ShowPage();
        }

        public bool CanNextPage
        {
            get { return PageIndex != TotalPages; }
        }

        /// <summary>
        /// Guarded by CanPreviousPage under the same convention, and it rebuilds the page the same
        /// way as NextPage.
        /// </summary>
        public void PreviousPage()
        {
            PageIndex--;

            ShowPage();
        }

        public Style AllItemsBackgroundColor
        {
            get { return _allItemsBackgroundColor; }
            set
            {
                _allItemsBackgroundColor = value;
                NotifyOfPropertyChange(() => AllItemsBackgroundColor);
            }
        }

        public Style DownloadedBackgroundColor
        {
            get { return _downloadedBackgroundColor; }
            set
            {
                _downloadedBackgroundColor = value;
                NotifyOfPropertyChange(() => DownloadedBackgroundColor);
            }
        }

        public Style RecentlyReadBackgroundColor
        {
            get { return _recentlyReadBackgroundColor; }
            set
            {
                _recentlyReadBackgroundColor = value;
                NotifyOfPropertyChange(() => RecentlyReadBackgroundColor);
            }
        }

        public Style RecentlyAddedBackgroundColor
        {
            get { return _recentlyAddedBackgroundColor; }
            set
            {
                _recentlyAddedBackgroundColor = value;
                NotifyOfPropertyChange(() => RecentlyAddedBackgroundColor);
            }
        }

        public Style NotReadBackgroundColor
        {
            get { return _notReadBackgroundColor; }
            set
            {
                _notReadBackgroundColor = value;
                NotifyOfPropertyChange(() => NotReadBackgroundColor);
            }
        }

        public Style ExpiredBackgroundColor
        {
            get { return _expiredBackgroundColor; }
            set
            {
                _expiredBackgroundColor = value;
                NotifyOfPropertyChange(() => ExpiredBackgroundColor);
            }
        }

        /// <summary>
        /// Looked up in the application resources on every read. WPF FindResource throws if the key
        /// is missing.
        /// </summary>
        public Style GreenButton
        {
            get { return Application.Current.FindResource("GreenButton") as Style; }
        }

        public Style DarkGreenButton
        {
            get { return Application.Current.FindResource("DarkGreenButton") as Style; }
        }

        public bool IsAllItemsSelected
        {
            get { return _isAllItemsSelected; }
            set {
                _isAllItemsSelected = value;
                NotifyOfPropertyChange(() => IsAllItemsSelected);
            }
        }

        public bool IsExpiredSelected
        {
            get { return _isExpiredSelected; }
            set {
                _isExpiredSelected = value;
                NotifyOfPropertyChange(() => IsExpiredSelected);
            }
        }

        public string ExpiredButtonTextMessage
        {
            get { return _expiredButtonTextMessage; }
            set
            {
                _expiredButtonTextMessage = value;
                NotifyOfPropertyChange(() => ExpiredButtonTextMessage);
            }
        }

        public bool AtLeastOneBookIsExpired
        {
            get { return _atLeastOneBookIsExpired; }
            set
            {
                _atLeastOneBookIsExpired = value;
                NotifyOfPropertyChange(() => AtLeastOneBookIsExpired);
            }
        }

        /// <summary>
        /// Setting the filter also sets the two selection flags, so at most one of All items and
        /// Expired is marked. It does not load any books by itself.
        /// </summary>
        public getTypeEnum ActiveGetTypeEnum
        {
            get { return _activeGetTypeEnum; }
            set
            {
                _activeGetTypeEnum = value;
                NotifyOfPropertyChange(() => ActiveGetTypeEnum);
                IsExpiredSelected = ActiveGetTypeEnum == getTypeEnum.Expired ? true : false;
                IsAllItemsSelected = ActiveGetTypeEnum == getTypeEnum.AllItems ? true : false;
            }
        }

        public string SelectedSortByOption
        {
            get { return _selectedSortByOption; }
            set
            {
                // A null value is ignored and leaves the previous choice in place.
                if (value == null)
                {
                    return;
                }

                _selectedSortByOption = value;
                NotifyOfPropertyChange(() => SelectedSortByOption);

                // The position is stored in App, not the text, so the choice survives a language
                // change, where every option string is replaced. Text not in the list gives -1,
                // which falls back to 0, the neutral Sort By entry.
                App.MyBooks_SelectedSortByOption = SortByOptions.IndexOf(_selectedSortByOption);
                if (App.MyBooks_SelectedSortByOption == -1)
                {
                    App.MyBooks_SelectedSortByOption = 0;
                }

                // AllBooksForType is still null while the constructor first builds the options, so
                // no page is cut then. Afterwards, a new sort returns to page 1 and reslices.
                // TotalPages stays valid because the count does not change.
                if (AllBooksForType != null)
                {
                    PageIndex = 1;
                    Books = new BindableCollection<book>(SortBooks()
                        .Skip((PageIndex - 1) * PageSize)
                        .Take(PageSize));
                }
            }
        }

        /// <summary>
        /// True when the first, neutral option is chosen. The Show methods then keep their own
        /// filter order instead of calling SortBooks.
        /// </summary>
        public bool IsSelectedSortByOption_Sort_By
        {
            get { return SelectedSortByOption == LanguageResources.SortBy; }
        }

        /// <summary>
        /// Positions match the list built in UpdateSortByData: 1 is title, 2 is last read newest
        /// first, 3 is purchase date newest first, and 4 is status. Position 0, or -1 for unknown
        /// text, uses a constant key, and because LINQ OrderBy is stable, the filter's own order is
        /// kept.
        /// </summary>
        private IOrderedEnumerable<book> SortBooks()
        {
            switch (SortByOptions.IndexOf(_selectedSortByOption))
            {
                case 1: return AllBooksForType.OrderBy(i => i.title);
                case 2: return AllBooksForType.OrderByDescending(i => i.DateLastRead);
                case 3: return AllBooksForType.OrderByDescending(i => i.datePurchased);
                case 4: return AllBooksForType.OrderBy(i => i.Status);
                default: return AllBooksForType.OrderBy(i => true);
            }
        }

        public IObservableCollection<string> SortByOptions
        {
            get { return _sortByOptions; }
            set
            {
                _sortByOptions = value;
                NotifyOfPropertyChange(() => SortByOptions);
            }
        }

        /// <summary>
        /// Every book of the active filter in display order. Books holds only the current page cut
        /// from it.
        /// </summary>
        public List<book> AllBooksForType { get; set; }

        /// <summary>
        /// Each assignment also reruns UpdateMyBooksEmptyPageVisibility, which queries the book
        /// service. So every page change, sort change or filter load reads the store again.
        /// </summary>
        public IObservableCollection<book> Books
        {
            get { return _books; }
            set
            {
                _books = value;
                NotifyOfPropertyChange(() => Books);

                UpdateMyBooksEmptyPageVisibility();
            }
        }

        public book LastBook
        {
            get { return _lastBook; }
            set
            {
                _lastBook = value;
                NotifyOfPropertyChange(() => LastBook);
            }
        }

        /// <summary>
        /// Tells subscribers whether an openable book is chosen. DownloadedBook_Selected is
        /// published only when the book's action is OpenBook, and DownloadedBook_Unselected for
        /// null or any other action.
        /// </summary>
        public book SelectedBook
        {
            get { return _selectedBook; }
            set
            {
                _selectedBook = value;
                NotifyOfPropertyChange(() => SelectedBook);

                if (_selectedBook != null && _selectedBook.ActionId == (int)BookAction.OpenBook)
                {
                    _eventAggregator.PublishOnCurrentThread(MyBooksEvent.DownloadedBook_Selected);
                }
                else
                {
                    _eventAggregator.PublishOnCurrentThread(MyBooksEvent.DownloadedBook_Unselected);
                }
            }
        }

        public Visibility ThumbnailVisibility
        {
            get { return _thumbnailVisibility; }
            set
            {
                _thumbnailVisibility = value;
                NotifyOfPropertyChange(() => ThumbnailVisibility);
            }
        }

        public Visibility ListVisibility
        {
            get { return _listVisibility; }
            set
            {
                _listVisibility = value;
                NotifyOfPropertyChange(() => ListVisibility);
            }
        }

        public Visibility MyBooksEmptyPageVisibility
        {
            get { return _myBooksEmptyPageVisibility; }
            set
            {
                _myBooksEmptyPageVisibility = value;
                NotifyOfPropertyChange(() => MyBooksEmptyPageVisibility);
            }
        }

        public Visibility NoBooksAvailablePageVisibility
        {
            get { return _noBooksAvailablePageVisibility; }
            set
            {
                _noBooksAvailablePageVisibility = value;
                NotifyOfPropertyChange(() => NoBooksAvailablePageVisibility);
            }
        }

        public Visibility LastReadBookVisibility
        {
            get { return _lastReadBookVisibility; }
            set
            {
                _lastReadBookVisibility = value;
                NotifyOfPropertyChange(() => LastReadBookVisibility);
            }
        }

        #region additional

        /// <summary>
        /// Shared singleton of localized strings, used for the sort options, captions and messages.
        /// </summary>
        public LanguageResourcesManager LanguageResources
        {
            get { return LanguageResourcesManager.Instance; }
        }

        #endregion

        /// <summary>
        /// Books per page, used by every Skip/Take and by CalculateTotalPages.
        /// </summary>
        public readonly int PageSize = 25;
        readonly IWindowManager _windowManager;
        private int _totalCount;
        private int _pageIndex;
        private int _totalPages;
        private Style _allItemsBackgroundColor;
        private Style _downloadedBackgroundColor;
        private Style _recentlyReadBackgroundColor;
        private Style _recentlyAddedBackgroundColor;
        private Style _notReadBackgroundColor;
        private Style _expiredBackgroundColor;
        private bool _isAllItemsSelected;
        private bool _isExpiredSelected;
        private string _expiredButtonTextMessage;
        private bool _atLeastOneBookIsExpired;
        private getTypeEnum _activeGetTypeEnum;
        private string _selectedSortByOption;
        private IObservableCollection<string> _sortByOptions;
        private IObservableCollection<book> _books;
        private book _lastBook;
        private book _selectedBook;
        private Visibility _thumbnailVisibility;
        private Visibility _listVisibility;
        private Visibility _myBooksEmptyPageVisibility;
        private Visibility _noBooksAvailablePageVisibility;
        private Visibility _lastReadBookVisibility;
        /// <summary>
        /// Created on the first RedeemCode call and reused after that. _redeemCodePopupDialog keeps
        /// the dialog it returns so the next call can pass it back.
        /// </summary>
        private BaseDialogViewModel _baseDialogViewModel;
        private RedeemCodeViewModel _redeemCodePopupDialog;

        /// <summary>
        /// Order matters here. The sort options are built before LoadData, and the saved sort is
        /// applied again afterwards, because the first assignment inside UpdateSortByData ran while
        /// AllBooksForType was still null.
        /// </summary>
        public MyBooksViewModel(IEventAggregator eventAggregator, IWindowManager windowManager)
            : base(eventAggregator)
        {
            // When nobody is logged in, the screen publishes its own name. It is not yet
            // subscribed, so this instance does not receive that message itself.
            if (App.CurrentUser.IsUserLoggedIn() == false)
            {
                _eventAggregator.PublishOnCurrentThread("MyBooks");
            }

            _windowManager = windowManager;
            _eventAggregator.Subscribe(this);

            // Publishes DownloadedBook_Unselected, so subscribers start with no book chosen.
            SelectedBook = null;
            UpdateSortByData();
            LoadData();

            // With a real sort chosen, assigning the option again reslices page 1 through
            // SortBooks, now that books are loaded.
            if (SelectedSortByOption != LanguageResources.SortBy)
            {
                SelectedSortByOption = SortByOptions[App.MyBooks_SelectedSortByOption];
            }
        }

        /// <summary>
        /// Rebuilds the options from the current language strings and reselects the stored
        /// position. For example, index 2 still means Last read after a language switch.
        /// </summary>
        public void UpdateSortByData()
        {
            SortByOptions = new BindableCollection<string>(new List<string>
            {
                LanguageResources.SortBy,
                LanguageResources.Title,
                LanguageResources.LastRead,
                LanguageResources.DateAdded,
                LanguageResources.Status
            });

            SelectedSortByOption = SortByOptions[App.MyBooks_SelectedSortByOption];
        }

        public void AvailableBooks()
        {
            _eventAggregator.PublishOnCurrentThread("AvailableBooks");
        }

        /// <summary>
        /// Full reload. The expired flag must be read before GetAccountActiveGetTypeEnum, which
        /// uses it to drop a stored Expired filter when nothing has expired. ResetData then fills
        /// the list, and the stored list-or-thumbnail choice picks the visible layout.
        /// </summary>
        public void LoadData()
        {
            PageIndex = 1;

            // The using declaration keeps the service until the method returns.
            using var myBookService = new MyBookService();
            AtLeastOneBookIsExpired = myBookService.AtLeastOneBookIsExpired();

            ActiveGetTypeEnum = GetAccountActiveGetTypeEnum();

            ResetData();

            if (App.MyBooks_IsListViewSelected)
            {
                ListVisibility = Visibility.Visible;
                ThumbnailVisibility = Visibility.Collapsed;
            }
            else
            {
                ListVisibility = Visibility.Collapsed;
                ThumbnailVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A book flagged IsLast among all the account's books wins. Otherwise the service's own
        /// last book is used, and the last-read panel collapses when neither gives one.
        /// </summary>
        public void SetLastBook()
        {
            using (MyBookService myBookService = new MyBookService())
            {
                var books = myBookService.GetBooks(getTypeEnum.AllItems);
                LastBook = books.Any(b => b.IsLast == true) ? books.First(b => b.IsLast == true) : myBookService.GetLastBook();
            }
            LastReadBookVisibility = (LastBook != null) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Every Show method follows one pattern. It sets and stores the filter, loads and
        /// pre-orders AllBooksForType, resets paging, cuts page 1 from that order or the chosen
        /// sort, and highlights its menu button. It then rebuilds the Expired caption and stamps
        /// its update time.
        /// </summary>
        public void ShowAllItems()
        {
            ActiveGetTypeEnum = getTypeEnum.AllItems;
            SetAccountActiveGetTypeEnum();

            List<book> allBooks;
            using (MyBookService myBookService = new MyBookService())
            {
                allBooks = myBookService.GetBooks(getTypeEnum.AllItems);
            }
            // Unlike the other filters, All items pins LastBook to the top before paging.
            AllBooksForType = OrderBooksByLastThenNewestToOldest(allBooks);

            UpdatePagingData();

            // Example with 60 books: PageIndex was just reset to 1, so Skip(0).Take(25) yields
            // books 1 to 25.
            var orderedBooks = IsSelectedSortByOption_Sort_By ? AllBooksForType : SortBooks().ToList();
            Books = new BindableCollection<book>(orderedBooks
                .Skip((PageIndex - 1) * PageSize)
                .Take(PageSize));

            SetAllLeftMenuItemsSameColor();
            AllItemsBackgroundColor = DarkGreenButton;

            SetExpiredButtonTextMessage();
            Update_MyBooksExpiredButton_LastUpdateText_DateTime();
        }

        /// <summary>
        /// Uses LastBook, which ResetData refreshes first. Removing it by bookId first and inserting
        /// it at index 0 afterwards means it appears exactly once, on the first page.
        /// </summary>
        private List<book> OrderBooksByLastThenNewestToOldest(List<book> allBooks)
        {
            // Select followed by ToList copies into a new list, so the caller's list is left
            // unchanged.
            List<book> orderedBooks = allBooks.Select(i => i).ToList();

            if (LastBook != null)
            {
                orderedBooks = orderedBooks.Where(i => i.bookId != LastBook.bookId).ToList();
            }

            // Sorts ascending by IsOpen, then by newest purchase first.
            orderedBooks = orderedBooks.OrderBy(x => x.IsOpen).ThenByDescending(x => x.datePurchased).ToList();

            if (LastBook != null)
            {
                orderedBooks.Insert(0, LastBook);
            }
            return orderedBooks;
        }

        public void ShowDownloaded()
        {
            ActiveGetTypeEnum = getTypeEnum.Downloaded;
            SetAccountActiveGetTypeEnum();

            using (var myBookService = new MyBookService())
            {
                // Loads all items and keeps only the downloaded ones in memory, rather than asking
                // the service for the Downloaded type. The result is ordered with the most
                // recently read first.
                var books = myBookService.GetBooks(getTypeEnum.AllItems);
                books = books.Where(b => b.IsDownloaded).ToList();
                AllBooksForType = books.OrderByDescending(x => x.DateLastRead).ToList();
            }

            UpdatePagingData();

            var orderedBooks = IsSelectedSortByOption_Sort_By ? AllBooksForType : SortBooks().ToList();
            Books = new BindableCollection<book>(orderedBooks
                .Skip((PageIndex - 1) * PageSize)
                .Take(PageSize));

            SetAllLeftMenuItemsSameColor();
            DownloadedBackgroundColor = DarkGreenButton;

            SetExpiredButtonTextMessage();
            Update_MyBooksExpiredButton_LastUpdateText_DateTime();
        }

        public void ShowNotRead()
        {
            ActiveGetTypeEnum = getTypeEnum.NotRead;
            SetAccountActiveGetTypeEnum();

            using (var myBookService = new MyBookService())
            {
                AllBooksForType = myBookService.GetBooks(getTypeEnum.NotRead).OrderByDescending(x => x.datePurchased).ToList(); ;
            }

            UpdatePagingData();

            var orderedBooks = IsSelectedSortByOption_Sort_By ? AllBooksForType : SortBooks().ToList();
            Books = new BindableCollection<book>(orderedBooks.Skip((PageIndex - 1) * PageSize).Take(PageSize));

            SetAllLeftMenuItemsSameColor();
            NotReadBackgroundColor = DarkGreenButton;

            SetExpiredButtonTextMessage();
            Update_MyBooksExpiredButton_LastUpdateText_DateTime();
        }

        public void ShowRecentlyRead()
        {
            ActiveGetTypeEnum = getTypeEnum.RecentlyRead;
            SetAccountActiveGetTypeEnum();

            using (var myBookService = new MyBookService())
            {
                AllBooksForType = myBookService.GetBooks(getTypeEnum.RecentlyRead).OrderByDescending(x => x.DateLastRead).ToList();
            }

            UpdatePagingData();

            var orderedBooks = IsSelectedSortByOption_Sort_By ? AllBooksForType : SortBooks().ToList();
            Books = new BindableCollection<book>(orderedBooks
                .Skip((PageIndex - 1) * PageSize)
                .Take(PageSize));

            SetAllLeftMenuItemsSameColor();
            RecentlyReadBackgroundColor = DarkGreenButton;

            SetExpiredButtonTextMessage();
            Update_MyBooksExpiredButton_LastUpdateText_DateTime();
        }

        public void ShowRecentlyAdded()
        {
            ActiveGetTypeEnum = getTypeEnum.RecentlyAdded;
            SetAccountActiveGetTypeEnum();

            using (var myBookService = new MyBookService())
            {
                AllBooksForType = myBookService.GetBooks(getTypeEnum.RecentlyAdded).OrderByDescending(x => x.datePurchased).ToList();
            }

            UpdatePagingData();

            var orderedBooks = IsSelectedSortByOption_Sort_By ? AllBooksForType : SortBooks().ToList();
            Books = new BindableCollection<book>(orderedBooks
                .Skip((PageIndex - 1) * PageSize)
                .Take(PageSize));

            SetAllLeftMenuItemsSameColor();
            RecentlyAddedBackgroundColor = DarkGreenButton;

            SetExpiredButtonTextMessage();
            Update_MyBooksExpiredButton_LastUpdateText_DateTime();
        }

        public void ShowExpired()
        {
            ActiveGetTypeEnum = getTypeEnum.Expired;
            SetAccountActiveGetTypeEnum();

            using (var myBookService = new MyBookService())
            {
                AllBooksForType = myBookService.GetBooks(getTypeEnum.Expired).OrderByDescending(x => x.datePurchased).ToList();
            }

            UpdatePagingData();

            var orderedBooks = IsSelectedSortByOption_Sort_By ? AllBooksForType : SortBooks().ToList();
            Books = new BindableCollection<book>(orderedBooks
                .Skip((PageIndex - 1) * PageSize)
                .Take(PageSize));

            SetAllLeftMenuItemsSameColor();
            ExpiredBackgroundColor = DarkGreenButton;

            // Stamping the click time before building the caption makes the click later than the
            // last caption update. The count in SetExpiredButtonTextMessage is therefore skipped
            // and the plain Expired text shows. The update stamp written next puts the update
            // after the click again for later filters.
            Update_MyBooksExpiredButton_LastClick_DateTime();

            SetExpiredButtonTextMessage();
            Update_MyBooksExpiredButton_LastUpdateText_DateTime();
        }

        /// <summary>
        /// Adds a count of newly expired books to the Expired caption. It needs at least one
        /// expired book, and the count is taken only when the button was never clicked, or when its
        /// last click is older than the last caption update.
        /// </summary>
        private void SetExpiredButtonTextMessage()
        {
            ExpiredButtonTextMessage = LanguageResources.Expired;
            if (!AtLeastOneBookIsExpired)
            {
                return;
            }
            using (CALREVIODbContext dbContext = new CALREVIODbContext())
            {
                var account = dbContext.Accounts.FirstOrDefault(a => a.IsLogged == true && a.AccountId == App.CurrentUser.UserInfo.ID);

                DateTime? myBooksExpiredButton_LastClick_DateTime = account.MyBooksExpiredButton_LastClick_DateTime;
                DateTime? myBooksExpiredButton_LastUpdateText_DateTime = account.MyBooksExpiredButton_LastUpdateText_DateTime;

                if (myBooksExpiredButton_LastClick_DateTime == null && myBooksExpiredButton_LastUpdateText_DateTime == null ||
                    myBooksExpiredButton_LastClick_DateTime == null && myBooksExpiredButton_LastUpdateText_DateTime != null ||
                    (myBooksExpiredButton_LastClick_DateTime != null && myBooksExpiredButton_LastUpdateText_DateTime != null && myBooksExpiredButton_LastClick_DateTime.Value < myBooksExpiredButton_LastUpdateText_DateTime.Value))
                {
                    // Rows with an end date are loaded first. The date-only comparison with
                    // today's UTC date then runs in memory on those rows.
                    var accountBooks = dbContext.AccountBooks.Where(ab => ab.AccountId == App.CurrentUser.UserInfo.ID && ab.EndDate.HasValue).ToList().Where(ab => ab.EndDate.Value.Date < DateTime.UtcNow.Date);
                    int count;
                    if(myBooksExpiredButton_LastClick_DateTime != null)
                    {
                        // Only books whose end date falls after the day of the last click count as
                        // new. Example: last click on day 10, today is day 15, and the end dates
                        // are day 8 and day 12. Both books are expired, but only day 12 counts,
                        // giving 1.
                        count = accountBooks.Count(ab => ab.EndDate.Value.Date > myBooksExpiredButton_LastClick_DateTime.Value.Date);
                    }
                    else
                    {
                        count = accountBooks.Count();
                    }
                    

                    if (count > 0)
                    {
                        // The count fills the placeholder of the localized Expired-new text. A
                        // zero count keeps the plain caption.
                        ExpiredButtonTextMessage = string.Format(LanguageResources.Expired___new_, count);
                    }
                }
            }
        }

        /// <summary>
        /// Records in UTC when the Expired filter was opened, on the logged-in account matching the
        /// current user ID. SetExpiredButtonTextMessage compares against this time.
        /// </summary>
        private void Update_MyBooksExpiredButton_LastClick_DateTime()
        {
            using (CALREVIODbContext dbContext = new CALREVIODbContext())
            {
                var account = dbContext.Accounts.FirstOrDefault(a => a.IsLogged == true && a.AccountId == App.CurrentUser.UserInfo.ID);
                account.MyBooksExpiredButton_LastClick_DateTime = DateTime.UtcNow;

                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Records in UTC when the caption was last rebuilt. Every Show method calls it right after
        /// SetExpiredButtonTextMessage.
        /// </summary>
        private void Update_MyBooksExpiredButton_LastUpdateText_DateTime()
        {
            using (CALREVIODbContext dbContext = new CALREVIODbContext())
            {
                var account = dbContext.Accounts.FirstOrDefault(a => a.IsLogged == true && a.AccountId == App.CurrentUser.UserInfo.ID);
                account.MyBooksExpiredButton_LastUpdateText_DateTime = DateTime.UtcNow;

                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// SetLastBook runs first because ShowAllItems orders around LastBook. A filter value not
        /// listed below leaves the current list untouched.
        /// </summary>
        private void ResetData()
        {
            SetLastBook();
            switch (ActiveGetTypeEnum)
            {
                case getTypeEnum.AllItems:
                    ShowAllItems();
                    break;
                case getTypeEnum.NotRead:
                    ShowNotRead();
                    break;
                case getTypeEnum.RecentlyAdded:
                    ShowRecentlyAdded();
                    break;
                case getTypeEnum.RecentlyRead:
                    ShowRecentlyRead();
                    break;
                case getTypeEnum.Downloaded:
                    ShowDownloaded();
                    break;
                case getTypeEnum.Expired:
                    ShowExpired();
                    break;
                default:
                    break;
            }
        }

        public void ThumbnailView()
        {
            // Ignored while the page is empty. The choice is saved in App, and LoadData restores
            // it on the next load.
            if (!Books.Any())
            {
                return;
            }

            ThumbnailVisibility = Visibility.Visible;
            ListVisibility = Visibility.Collapsed;
            App.MyBooks_IsListViewSelected = false;
        }

        public void ListView()
        {
            if (!Books.Any())
            {
                return;
            }

            ThumbnailVisibility = Visibility.Collapsed;
            ListVisibility = Visibility.Visible;
            App.MyBooks_IsListViewSelected = true;
        }


        /// <summary>
        /// Chooses between two empty-state panels. MyBooksEmptyPage shows when the user owns no
        /// book at all, and NoBooksAvailablePage shows when the current filter has nothing to show.
        /// After the final check, an empty Books always leaves one of them visible.
        /// </summary>
        public void UpdateMyBooksEmptyPageVisibility()
        {
            using MyBookService myBookService = new MyBookService();
            bool atLeastOneBookIsDownloaded;
            if (!myBookService.UserHasAtLeastOneBook())
            {
                MyBooksEmptyPageVisibility = Visibility.Visible;
                NoBooksAvailablePageVisibility = Visibility.Collapsed;
            }
            else
            {
                MyBooksEmptyPageVisibility = Visibility.Collapsed;
            }

            NoBooksAvailablePageVisibility = Visibility.Collapsed;

            // The All items filter skips this block and relies on the final check.
            if (ActiveGetTypeEnum != getTypeEnum.AllItems)
            {
                List<book> userBooks;
                using (MyBookService userBooksService = new MyBookService())
                {
                    userBooks = userBooksService.GetBooks(getTypeEnum.AllItems);
                }
                // True only when the user has at least one book, every book has been read, and
                // none is downloaded. Any() stops an empty list from passing All().
                bool allBooksReadAndNoneDownloaded = userBooks.All(b => !b.IsDownloaded && b.DateLastRead.HasValue) && userBooks.Any();

                if (Books.Any())
                {
                    if ((ActiveGetTypeEnum == getTypeEnum.Downloaded || ActiveGetTypeEnum == getTypeEnum.NotRead) && allBooksReadAndNoneDownloaded)
                    {
                        NoBooksAvailablePageVisibility = Visibility.Visible;
                        // Clearing Books runs the Books setter, which calls this method again with
                        // an empty page and takes the branch below.
                        Books = new BindableCollection<book>();
                    }
                }
                else
                {
                    // For these four filters, an empty page where every book is read and none is
                    // downloaded shows the no-books panel.
                    if ((ActiveGetTypeEnum == getTypeEnum.Downloaded
                        || ActiveGetTypeEnum == getTypeEnum.NotRead
                        || ActiveGetTypeEnum == getTypeEnum.RecentlyRead
                        || ActiveGetTypeEnum == getTypeEnum.RecentlyAdded)
                        && allBooksReadAndNoneDownloaded)
                    {
                        NoBooksAvailablePageVisibility = Visibility.Visible;
                    }
                    else if (userBooks.Any())
                    {
                        // Otherwise, for a user who owns books, the panel shows only when some
                        // book is downloaded.
                        using (MyBookService downloadedService = new MyBookService())
                        {
                            atLeastOneBookIsDownloaded = downloadedService.AtLeastOneBookIsDownloaded();
                        }
                        if (atLeastOneBookIsDownloaded)
                        {
                            NoBooksAvailablePageVisibility = Visibility.Visible;
                        }
                        else
                        {
                            NoBooksAvailablePageVisibility = Visibility.Collapsed;
                        }
                    }
                }
            }

            // Fallback: an empty page with neither panel shown gets the no-books panel. An example
            // is an empty filter for a user who owns books.
            if (!Books.Any()
                && MyBooksEmptyPageVisibility == Visibility.Collapsed
                && NoBooksAvailablePageVisibility == Visibility.Collapsed)
            {
                NoBooksAvailablePageVisibility = Visibility.Visible;
            }
        }

        public void RemoveFromMyBooks()
        {
            // Only books whose action is OpenBook can be removed, and only after the confirmation
            // dialog returns true. A false or closed dialog does nothing.
            if (SelectedBook != null && SelectedBook.ActionId == (int)BookAction.OpenBook)
            {
                var setValues = new Dictionary<string, object>
				{
					{"Title",LanguageResources.RemoveBook}
				};

                var result = _windowManager.ShowDialog(new DialogViewModel(), null, setValues);
                if (result.HasValue && result.Value)
                {
                    string returnMessage;
                    bool isRemoved;
                    using (MyBookService myBooksService = new MyBookService())
                    {
                        isRemoved = myBooksService.RemoveBook(SelectedBook.bookId.Value, out returnMessage);
                    }
                    if (isRemoved)
                    {
                        // The book leaves the visible page at once. ResetData then reloads the
                        // filter from the store and replaces Books.
                        Books.Remove(SelectedBook);

                        UpdateMyBooksEmptyPageVisibility();

                        ResetData();
                    }
                    else
                    {
                        // On failure, the service's message is shown in a separate window.
                        MessageViewModel messageView = new MessageViewModel(_eventAggregator, returnMessage);
                        _windowManager.ShowWindow(messageView);
                    }
                }
            }
        }

        public void OpenLastBook()
        {
            if (LastBook != null)
            {
                OpenBook(LastBook);
            }
        }

        public void OpenSelectedBook()
        {
            if (SelectedBook != null)
            {
                OpenBook(SelectedBook);
            }
        }

        /// <summary>
        /// Declared async void so it can clear its message after a delay, which means callers
        /// cannot await it. sender.bookId must have a value, because .Value is read before any
        /// branch.
        /// </summary>
        public async void OpenBook(book sender)
        {
            ErrorMessage = string.Empty;
            var bookParameter = new BookParameter(sender.bookId.Value, sender.id, sender.title, true);
            if (sender.ActionId == (int)BookAction.OpenBook)
            {
                _eventAggregator.PublishOnCurrentThread(new BookEvent(bookParameter));
            }
            else if (sender.ActionId == (int)BookAction.DownloadInProgress)
            {
                this.ErrorMessage = this.LanguageResources.BookDownloadAlreadyInProgress;
            }
            else if (InternetConnectionHelper.IsConnectedOnInternet())
            {
                if (!string.IsNullOrEmpty(sender.parent))
                {
                    // int.Parse throws if parent is not a number.
                    bookParameter.ParentId = int.Parse(sender.parent);
                }
                // Not awaited here, so the message check below runs as soon as this call returns.
                this.DownloadBook (bookParameter, false, null, default(CancellationToken));
            }
            else
            {
                ErrorMessage = LanguageResources.YouAreCurrentlyOffline;
            }

            // Any message set above stays for three seconds and is then cleared.
            if (ErrorMessage != string.Empty)
            {
                await Task.Delay(3000);
                ErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// Shell commands arrive as plain strings, and unknown ones are ignored. Open needs a
        /// selected book, and remove checks its own conditions.
        /// </summary>
        public void Handle(string message)
        {
            switch (message)
            {
                case "ShellView_RemoveFromMyBooks":
                    RemoveFromMyBooks();
                    break;
                case "ShellView_OpenBook":
                    if (SelectedBook != null)
                    {
                        OpenBook(SelectedBook);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resets all six filter buttons to GreenButton. The calling Show method then gives the
        /// active one DarkGreenButton.
        /// </summary>
        private void SetAllLeftMenuItemsSameColor()
        {
            Style backgroundColor = GreenButton;

            AllItemsBackgroundColor = backgroundColor;
            DownloadedBackgroundColor = backgroundColor;
            RecentlyReadBackgroundColor = backgroundColor;
            RecentlyAddedBackgroundColor = backgroundColor;
            NotReadBackgroundColor = backgroundColor;
            ExpiredBackgroundColor = backgroundColor;
        }

        /// <summary>
        /// Restores the stored filter when it is a defined enum value, unless it is Expired and no
        /// book is expired. In every other case, including no logged-in account, it falls back to
        /// All items.
        /// </summary>
        public getTypeEnum GetAccountActiveGetTypeEnum()
        {
            using (CALREVIODbContext dbContext = new CALREVIODbContext())
            {
                // Uses the first account flagged as logged in.
                var account = dbContext.Accounts.FirstOrDefault(d => d.IsLogged == true);
                if (account != null && Enum.IsDefined(typeof(getTypeEnum), account.ActiveGetTypeEnum))
                {
                    getTypeEnum activeGetTypeEnum = (getTypeEnum)account.ActiveGetTypeEnum;
                    // Depends on AtLeastOneBookIsExpired already being set, which LoadData does
                    // first.
                    if (AtLeastOneBookIsExpired || activeGetTypeEnum != getTypeEnum.Expired)
                    {
                        return activeGetTypeEnum;
                    }
                    return getTypeEnum.AllItems;
                }

                return getTypeEnum.AllItems;
            }
        }

        /// <summary>
        /// Saves the filter on the first logged-in account so the next LoadData restores it. A save
        /// failure is logged and not rethrown, and the screen stays on the new filter.
        /// </summary>
        public void SetAccountActiveGetTypeEnum()
        {
            using (CALREVIODbContext dbContext = new CALREVIODbContext())
            {
                var account = dbContext.Accounts.FirstOrDefault(d => d.IsLogged == true);
                if (account != null)
                {
                    account.ActiveGetTypeEnum = (int)ActiveGetTypeEnum;

                    try
                    {
                        dbContext.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        FenvaRen.Core.MainCommon.Utilities.LoggerDA.LogMessage("SetAccountActiveGetTypeEnum failed with Exception:" + ex.Message + "    Inner Exception:" + ex.InnerException);
                    }
                }
            }
        }

        public BookParameter SelectedBookForRedeemCode { get; set; }

        /// <summary>
        /// A missing bookId becomes 0. The dialog helper is built once, and its PublishEvents
        /// callback is wired to PublishBookEvent, which reads SelectedBookForRedeemCode.
        /// </summary>
        public void RedeemCode(book sender)
        {
            SelectedBookForRedeemCode = new BookParameter(sender.bookId.HasValue ? sender.bookId.Value : 0, sender.id, sender.title, true);

            if (_baseDialogViewModel == null)
            {
                _baseDialogViewModel = new BaseDialogViewModel(_eventAggregator, _windowManager);
                _baseDialogViewModel.PublishEvents = PublishBookEvent;
            }

            // The previous dialog instance is passed in, and the returned one is kept for the next
            // call.
            _redeemCodePopupDialog = _baseDialogViewModel.ShowDialogWindow(_redeemCodePopupDialog, new NavigateFromLoginToScreenEvent("RedeemCode", SelectedBookForRedeemCode));
        }

        public void PublishBookEvent()
        {
            // Rebuilds the parameter from SelectedBookForRedeemCode with its last argument false,
            // unlike OpenBook's true. It needs RedeemCode to have run first.
            var bookParameter = new BookParameter(SelectedBookForRedeemCode.Id, SelectedBookForRedeemCode.ProductId, SelectedBookForRedeemCode.Title, false);
            _eventAggregator.PublishOnCurrentThread(new BookEvent(bookParameter));
        }

        /// <summary>
        /// Take only products for the current page and show them in the datagrid.
        /// </summary>
        private void ShowPage()
        {
            // Always goes through SortBooks. With the neutral option, its constant key keeps
            // AllBooksForType's order, matching what the Show methods cut. Example: page 3 of 60
            // books skips 50 and takes the remaining 10.
            this.Books = new BindableCollection<book>(SortBooks()
                .Skip((PageIndex - 1) * PageSize)
                .Take(PageSize));
        }

        /// <summary>
        /// To find out the total pages you have to divide total count by page size.
        /// If the remainder of total count and page size is 0 then the total pages is the division result.
        /// If the remainder of total count and page size is greater than 0 then the total pages is the division result plus 1.
        /// </summary>
        private void CalculateTotalPages()
        {
            // Example: 60 books leave a remainder of 10, so 60 / 25 = 2 plus 1 gives 3 pages. 50
            // books give exactly 2, and 0 books give 0 pages.
            if (TotalCount % PageSize == 0)
            {
                TotalPages = TotalCount / PageSize;
            }
            else
            {
                TotalPages = TotalCount / PageSize + 1;
            }
        }

        private void UpdatePagingData()
        {
            // TotalCount must be set before CalculateTotalPages reads it. PageIndex returns to 1
            // on every filter load.
            TotalCount = this.AllBooksForType.Count;
            PageIndex = 1;
            CalculateTotalPages();
        }

        public void Handle(LanguageResourcesUpdatedEvent message)
        {
            // Rebuilds the localized sort options at the same position, then reloads the active
            // filter so captions use the new texts.
            UpdateSortByData();
            ResetData();
        }

        public void Handle(MyBooksResetDateEvent message)
        {
            // Reloads the last book and the active filter. It does not re-read the stored filter,
            // the expired flag or the view mode.
            ResetData();
        }
    }
}
