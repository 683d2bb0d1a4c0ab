/*
 * Shows a paged, sortable list of books fetched from the web API, filtered by category, product
 * and search text, and labels each book with the action a click will take. The constructor or
 * Reload calls LoadData, which fetches through LoadDataFiltered and then rebuilds the sort
 * options. Picking a sort option or a page goes through ShowPage back into LoadDataFiltered with
 * the stored filters. Each book's action is worked out from the user's account books in the local
 * database and from downloads in progress. GoToBook then opens, downloads, adds or redeems the
 * book by that action, showing login and redeem-code dialogs when needed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.Core.MainCommon.Models;
using FenvaRen.DA.BaseClasses;
using FenvaRen.DA.Common;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;
using FenvaRen.DA.Screens.MyBooks;
using FenvaRen.DA.Screens.PopUpDialogs;

namespace FenvaRen.DA.Screens.AvailableBooks
{
  /// <summary>
  /// Receives LanguageResourcesUpdatedEvent so the localized sort labels, and through the reload
  /// they cause, the action texts, follow a language change.
  /// </summary>
  public class AvailableBooksViewModel : DownloadBookScreen, Caliburn.Micro.IHandle<LanguageResourcesUpdatedEvent>
  {
    private readonly IWindowManager _windowManager;
    /// <summary>
    /// Handed back to ShowDialogWindow on every call, which returns the instance to keep for the
    /// next call.
    /// </summary>
    private RedeemCodeViewModel _redeemCodePopupDialog;
    /// <summary>
    /// Created on first use by FreeBook, RedeemCode or RedeemCodeFromView and reused after that.
    /// </summary>
    private BaseDialogViewModel _baseDialogViewModel;
    private MessageViewModel _messageDialogViewModel;

    /// <summary>
    /// Page size sent to the API and used by CalculateTotalPages; 60 books give pages of 25, 25 and
    /// 10.
    /// </summary>
    public readonly int PageSize = 25;

    /// <summary>
    /// Ends the subscription the constructor made only when the screen closes, not when it is
    /// merely deactivated, so a reactivated screen still gets language updates.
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
    /// Read on each use, so a sign-in done through the login dialog is reflected in later lookups.
    /// </summary>
    private int CurrentUserId => App.CurrentUser.UserInfo.ID;

    #region Properties

    private BindableCollection<book> _books;

    public BindableCollection<book> Books
    {
      get => _books;
      set
      {
        _books = value;
        NotifyOfPropertyChange(() => Books);
      }
    }

    private string _categoryName;

    public string CategoryName
    {
      get => _categoryName;
      set
      {
        _categoryName = value;
        NotifyOfPropertyChange(() => CategoryName);
      }
    }

    private string _searchResultText;

    public string SearchResultText
    {
      get => _searchResultText;
      set
      {
        _searchResultText = value;
        NotifyOfPropertyChange(() => SearchResultText);
      }
    }

    private string _noSearchResultText;

    public string NoSearchResultText
    {
      get => _noSearchResultText;
      set
      {
        _noSearchResultText = value;
        NotifyOfPropertyChange(() => NoSearchResultText);
      }
    }

    private BookParameter _selectedBook;

    /// <summary>
    /// Set by GoToBook and RedeemCodeFromView, and read by PublishBookEvent when the dialog calls
    /// back, so it must be set before a dialog opens.
    /// </summary>
    public BookParameter SelectedBook
    {
      get => _selectedBook;
      set => _selectedBook = value;
    }

    private string _selectedSortByOption;

    public string SelectedSortByOption
    {
      get => _selectedSortByOption;
      set
      {
        // A null value is ignored, so the stored selection and the current page stay as they are.
        if (value == null)
        {
          return;
        }

        _selectedSortByOption = value;
        NotifyOfPropertyChange(() => SelectedSortByOption);
        // The index is stored on App so that a new instance of this screen restores it in
        // UpdateSortByData.
        App.AvailableBooks_SelectedSortByOption = SortByOptions.IndexOf(_selectedSortByOption);

        // A label that is not in SortByOptions falls back to the first option, Title A to Z.
        if (App.AvailableBooks_SelectedSortByOption == -1)
        {
          App.AvailableBooks_SelectedSortByOption = 0;
        }

        // Every assignment reloads from page 1 once a list exists, even when the same option is
        // chosen again; before the first fetch it only records the choice.
        if (Books != null)
        {
          PageIndex = 1;
          ShowPage();
        }
      }
    }

    private BindableCollection<string> _sortByOptions;

    public BindableCollection<string> SortByOptions
    {
      get => _sortByOptions;
      set
      {
        _sortByOptions = value;
        NotifyOfPropertyChange(() => SortByOptions);
      }
    }

    private Visibility _sortByOptionsVisibility;

    public Visibility SortByOptionsVisibility
    {
      get => _sortByOptionsVisibility;
      set
      {
        _sortByOptionsVisibility = value;
        NotifyOfPropertyChange(() => SortByOptionsVisibility);
      }
    }

    private Visibility _availableBooksNoConnectionVisibility;

    public Visibility AvailableBooksNoConnectionVisibility
    {
      get => _availableBooksNoConnectionVisibility;
      set
      {
        _availableBooksNoConnectionVisibility = value;
        NotifyOfPropertyChange(() => AvailableBooksNoConnectionVisibility);
      }
    }

    private Visibility _noSearchBooksFound;

    public Visibility NoSearchBooksFound
    {
      get => _noSearchBooksFound;
      set
      {
        _noSearchBooksFound = value;
        NotifyOfPropertyChange(() => NoSearchBooksFound);
      }
    }

    private int _totalCount;

    /// <summary>
    /// Also refreshes the paging guards and PagingVisibility, which depend on the count.
    /// </summary>
    public int TotalCount
    {
      get => _totalCount;
      set
      {
        _totalCount = value;
        NotifyOfPropertyChange(() => TotalCount);
        NotifyOfPropertyChange(() => CanPreviousPage);
        NotifyOfPropertyChange(() => CanNextPage);
        NotifyOfPropertyChange(() => PagingVisibility);
      }
    }

    private int _pageIndex;

    /// <summary>
    /// Refreshes both Can guards and both arrow visibilities, since each one compares against the
    /// page index.
    /// </summary>
    public int PageIndex
    {
      get => _pageIndex;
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

    private int _totalPages;

    /// <summary>
    /// Set only by CalculateTotalPages, which runs in LoadData and not after a page or sort change.
    /// </summary>
    public int TotalPages
    {
      get => _totalPages;
      set
      {
        _totalPages = value;
        NotifyOfPropertyChange(() => TotalPages);
        NotifyOfPropertyChange(() => CanPreviousPage);
        NotifyOfPropertyChange(() => CanNextPage);
        NotifyOfPropertyChange(() => NextPageVisibility);
      }
    }

    /// <summary>
    /// Hides all paging when the last fetch returned no books.
    /// </summary>
    public Visibility PagingVisibility
    {
      get { return TotalCount == 0 ? Visibility.Collapsed : Visibility.Visible; }
    }

    public Visibility PreviousPageVisibility
    {
      get { return PageIndex == 1 ? Visibility.Collapsed : Visibility.Visible; }
    }

    /// <summary>
    /// With 3 pages, the next arrow hides on page 3; with 0 pages it stays visible, but
    /// PagingVisibility hides the paging anyway.
    /// </summary>
    public Visibility NextPageVisibility
    {
      get { return PageIndex == TotalPages ? Visibility.Collapsed : Visibility.Visible; }
    }

    /// <summary>
    /// Caliburn.Micro guard for PreviousPage; NextPage has the matching CanNextPage guard.
    /// </summary>
    public bool CanPreviousPage => !(PageIndex == 1);

    /// <summary>
    /// Moves one page and refetches with the current sort; the Can guards keep PageIndex between 1
    /// and TotalPages.
    /// </summary>
    public void NextPage()
    {
      PageIndex++;
      ShowPage();
    }

    public bool CanNextPage => !(PageIndex == TotalPages);

    public void PreviousPage()
    {
      PageIndex--;
      ShowPage();
    }

    private int? _categoryId;

    /// <summary>
    /// CategoryId, ProductId and Search are the filters that ShowPage and Reload reuse; a value of
    /// 0 or null means no filter.
    /// </summary>
    public int? CategoryId
    {
      get => _categoryId;
      set => _categoryId = value;
    }

    private int? _productId;

    public int? ProductId
    {
      get => _productId;
      set => _productId = value;
    }

    private int? _pageNumber;

    /// <summary>
    /// Set to 1 by the constructor and passed by Reload as the page to load.
    /// </summary>
    public int? PageNumber
    {
      get => _pageNumber;
      set => _pageNumber = value;
    }

    private string _search;

    public string Search
    {
      get => _search;
      set => _search = value;
    }

    private string _sortBy;

    public string SortBy
    {
      get => _sortBy;
      set => _sortBy = value;
    }

    private SortOrder _sortOrder;

    public SortOrder SortOrder
    {
      get => _sortOrder;
      set => _sortOrder = value;
    }

    private double _windowWidth;

    public double WindowWidth
    {
      get { return _windowWidth; }
      set
      {
        _windowWidth = value;
        NotifyOfPropertyChange(() => WindowWidth);
      }
    }

    #endregion

    /// <summary>
    /// Subscribes at once so language events arrive, and only fetches when online; offline it
    /// stores the filters so a later Reload can use them.
    /// </summary>
    public AvailableBooksViewModel(IEventAggregator eventAggregator, IWindowManager windowManager,
      int? categoryId = 0, int? productId = 0, string search = null) : base(eventAggregator)
    {
      _windowManager = windowManager;
      eventAggregator.Subscribe(this);
      // Starts the bound width at the primary screen width.
      WindowWidth = SystemParameters.PrimaryScreenWidth;

      if (InternetConnectionHelper.IsConnectedOnInternet())
      {
        CategoryId = categoryId;
        ProductId = productId;
        PageNumber = 1;
        Search = search;

        LoadData(categoryId, productId, 1, search);
      }
      else
      {
        // Offline, the sort options are hidden rather than collapsed, so they keep their layout
        // space.
        AvailableBooksNoConnectionVisibility = Visibility.Visible;
        SortByOptionsVisibility = Visibility.Hidden;
        
        CategoryId = categoryId;
        ProductId = productId;
        PageNumber = 1;
        Search = search;
      }
    }
    
    public LanguageResourcesManager LanguageResources
    {
      get => LanguageResourcesManager.Instance;
    }

    /// <summary>
    /// Fetches sorted by name ascending, then rebuilds the sort options. Once Books is set,
    /// assigning the stored option reloads page 1 in the saved sort, so the page argument only
    /// affects the first fetch.
    /// </summary>
    public void LoadData(int? categoryId = 0, int? productId = 0, int? page = 1, string search = null)
    {
      // Clears the offline and no-results notices before fetching; LoadDataFiltered shows the
      // no-results notice again if needed.
      AvailableBooksNoConnectionVisibility = NoSearchBooksFound = Visibility.Collapsed;

      LoadDataFiltered(categoryId, productId, page, search, "Name", SortOrder.Ascending);

      UpdateSortByData();

      if (Books != null)
      {
        // The sort choice is shown only when the current page holds more than one book.
        SortByOptionsVisibility = Books.Count > 1 ? Visibility.Visible : Visibility.Collapsed;

        CalculateTotalPages();
      }
    }

    /// <summary>
    /// The list order must match the cases in ShowPage: index 0 is title A to Z, 1 title Z to A, 2
    /// date newest, 3 date oldest.
    /// </summary>
    public void UpdateSortByData()
    {
      SortByOptions = new BindableCollection<string>(new List<string>()
      {
        LanguageResources.TitleAtoZ, LanguageResources.TitleZtoA, LanguageResources.DateNewest,
        LanguageResources.DateOldest
      });
      // Assigning through the property setter reloads the list if books are already loaded.
      SelectedSortByOption = SortByOptions[App.AvailableBooks_SelectedSortByOption];
    }

    /// <summary>
    /// Fetches one page of books from the API, assigns each book its action, and publishes the list
    /// and total count. The loading adorner is on for the whole call.
    /// </summary>
    public void LoadDataFiltered(int? categoryId = 0, int? productId = 0, int? page = 1,
      string search = null, string sortBy = "Name", SortOrder sortOrder = SortOrder.Ascending)
    {
      // A null page means the first page; this sets PageIndex before it is used in the query.
      PageIndex = page ?? 1;
      IsAdornerVisible = true;

      // For example, page 2 of category 4 searching for "war and peace" gives
      // pageSize=25&pageIndex=2&categoryId=4&search=war%20and%20peace&sortBy=Name&sortOrder=Ascending.
      string getParameters = $"pageSize={PageSize}&pageIndex={PageIndex}";

      if (categoryId != null && categoryId != 0)
      {
        getParameters = $"{getParameters}&categoryId={categoryId}";
      }

      if (productId != null && productId != 0)
      {
        getParameters = $"{getParameters}&productId={productId}";
      }

      if (!string.IsNullOrEmpty(search))
      {
        // Escaped so spaces, ampersands and other reserved characters in the search text can't
        // break the query string.
        getParameters = $"{getParameters}&search={Uri.EscapeDataString(search)}";
      }

      if (!string.IsNullOrEmpty(sortBy))
      {
        getParameters = $"{getParameters}&sortBy={sortBy}";
      }

      // The enum is written by name, such as Ascending or Descending.
      getParameters = $"{getParameters}&sortOrder={sortOrder}";

      // The result is read immediately, so this call blocks until the API response is available.
      var result = AsyncHelpers
        .RunSync(() => ApiHelpers.Instance
          .ProcessGetAsyncResult<ApiResult<FenvaRen.Core.MainCommon.Models.AvailableBooksViewModel>>(
            _eventAggregator, $"ePub/booksApps?{getParameters}", App.CurrentUser.UserInfo.AccessToken));

      // On failure or an empty result, the current list, count and labels are left unchanged.
      if (result.IsSuccess && result.Result != null)
      {
        // set categoryname for breadcrumb
        if (categoryId != null && categoryId != 0)
        {
          // For category 4 named History, this gives " ( History )"; an id missing from the result
          // leaves the parentheses empty.
          CategoryName = string.Format(" ( {0} )", result.Result.Categories
            .Where(c => c.id == categoryId)
            .Select(c => c.name)
            .SingleOrDefault());
        }

        if (!string.IsNullOrEmpty(search))
        {
          SearchResultText = string.Format(LanguageResources.SearchResultFor, search);
        }

        // All of the user's account books are read once and matched in memory against each fetched
        // book.
        using (var context = new CALREVIODbContext())
        {
          List<AccountBook> accountBooks = context.AccountBooks
            .Where(ab => ab.AccountId == CurrentUserId)
            .ToList();
          List<int> accountBookIds = accountBooks.Select(ab => ab.BookId).ToList();

          // Built only when the first book that needs a parent walk appears, then reused for the
          // rest of the page.
          Dictionary<int, int> parentIdByBookId = null;

          // A book with no bookId can't be opened or downloaded, so it only gets the not-uploaded
          // label.
          foreach (var book in result.Result.Books.Where(b => !b.bookId.HasValue))
          {
            book.Action = LanguageResources.BookNotUploaded;
            book.ActionId = (int)BookAction.BookNotUploaded;
          }

          // Sets the action from ownership and lock state; an active download set below replaces
          // whatever is chosen here.
          foreach (var book in result.Result.Books.Where(b => b.bookId.HasValue))
          {
            if (book.isInMyBooks)
            {
              AccountBook accountBook = accountBooks.SingleOrDefault(ab => ab.BookId == book.bookId);

              // A book marked as in My Books but with no local account record falls to plain
              // DownloadBook below.
              if (accountBook != null)
              {
                // for end date should be deleted because we are calculating the number of days
                new MyBookService().UpdateBookPropertiesRelatedToStartAndEndDate(book, accountBook);

                // A local copy exists, so the book opens without a download.
                if (accountBook.IsDownloaded)
                {
                  book.Action = LanguageResources.ClickToOpen;
                  book.ActionId = (int)BookAction.ClickToOpen;
                }
                else
                {
                  // A null parent string converts to 0, which means the book has no parent
                  // version.
                  int parentId = Convert.ToInt32(book.parent);

                  if (parentId != 0)
                  {
                    if (parentIdByBookId == null)
                    {
                      parentIdByBookId = context.Books
                        .Where(b => accountBookIds.Contains(b.BookId))
                        .ToDictionary(k => k.BookId, v => v.Parent);
                    }

                    bool ancestorIsDownloaded = false;

                    // Walks up the owned parent versions. For example, book 30 has parent 20 and
                    // 20 has parent 10; if 20 is not downloaded but 10 is, the label is
                    // DownloadNewVersion.
                    while (parentId != 0)
                    {
                      var accBook = accountBooks.FirstOrDefault(ab => ab.BookId == parentId);

                      // An ancestor the user does not own ends the walk with no downloaded
                      // ancestor found.
                      if (accBook == null)
                      {
                        break;
                      }

                      if (accBook.IsDownloaded)
                      {
                        ancestorIsDownloaded = true;
                        break;
                      }

                      // A parent missing from the map returns 0, which ends the loop.
                      parentId = parentIdByBookId
                        .Where(kvp => kvp.Key == parentId).Select(kvp => kvp.Value).SingleOrDefault();
                    }

                    // A downloaded older version makes this a new-version download rather than a
                    // first download.
                    if (ancestorIsDownloaded)
                    {
                      book.Action = LanguageResources.DownloadNewVersion;
                      book.ActionId = (int)BookAction.DownloadNewVersion;
                    }
                    else
                    {
                      book.Action = LanguageResources.DownloadBook;
                      book.ActionId = (int)BookAction.DownloadBook;
                    }
                  }
                  else
                  {
                    book.Action = LanguageResources.DownloadBook;
                    book.ActionId = (int)BookAction.DownloadBook;
                  }
                }
              }
              else
              {
                book.Action = LanguageResources.DownloadBook;
                book.ActionId = (int)BookAction.DownloadBook;
              }
            }
            else if (book.locked)
            {
              // A locked book the user doesn't own needs a code; an unlocked one can be added for
              // free.
              book.Action = LanguageResources.RedeemCode;
              book.ActionId = (int)BookAction.RedeemCode;
            }
            else
            {
              book.Action = LanguageResources.FreeBook;
              book.ActionId = (int)BookAction.FreeBook;
            }

            // A download already running for this user and book replaces any label chosen above.
            if (App.BooksDownloadInProgressByAccount.ContainsValueForKey(CurrentUserId, book.bookId.Value))
            {
              book.Action = LanguageResources.DownloadInProgress;
              book.ActionId = (int)BookAction.DownloadInProgress;
            }
          }
        }

        // Replacing the collection makes the view rebind to the whole new page.
        Books = new BindableCollection<book>(result.Result.Books);

        // The no-results notice is shown only for a search; an empty category shows no notice.
        if (Books != null && Books.Count() == 0 && !string.IsNullOrEmpty(search))
        {
          NoSearchResultText = string.Format(LanguageResources.NoBooksWereFoundThatMatchTheSearchTerm, search);
          NoSearchBooksFound = Visibility.Visible;
          SortByOptionsVisibility = Visibility.Hidden;
        }
        else
        {
          NoSearchBooksFound = Visibility.Collapsed;
        }

        // Set last so the paging properties that depend on it are refreshed after the list
        // changes.
        TotalCount = result.Result.TotalCount;
      }

      // Turned off whether or not the fetch succeeded.
      IsAdornerVisible = false;
    }

    /// <summary>
    /// Offline, nothing happens and the current list and notices stay as they are.
    /// </summary>
    public void Reload()
    {
      if (InternetConnectionHelper.IsConnectedOnInternet())
      {
        LoadData(CategoryId, ProductId, PageNumber, Search);
      }
    }

    /// <summary>
    /// Async so the error message can clear itself after a delay without blocking the UI.
    /// </summary>
    public async void GoToBook(book sender)
    {
      ErrorMessage = string.Empty;

      // A book without a server id gets id 0; the dispatch below still uses the action computed in
      // LoadDataFiltered.
      SelectedBook = new BookParameter(sender.bookId == null ? 0 : (int)sender.bookId, sender.id, sender.title, true);

      // Opening a downloaded book is the only action that works offline.
      if (sender.ActionId == (int)BookAction.ClickToOpen) // Order - Available offline
      {
        _eventAggregator.PublishOnCurrentThread(new BookEvent(SelectedBook));
      }
      else if (!InternetConnectionHelper.IsConnectedOnInternet())
      {
        // Every action other than opening needs the network.
        ErrorMessage = LanguageResources.YouAreCurrentlyOffline;
      }
      else
      {
        // The download, free and redeem paths open their targets without the details view.
        SelectedBook.ViewDetails = false;

        if (sender.ActionId == (int)BookAction.DownloadBook || sender.ActionId == (int)BookAction.DownloadNewVersion) // Order
        {
          if (!string.IsNullOrEmpty(sender.parent))
          {
            // The parent id goes with the download request, so a new version can be linked to its
            // older one.
            SelectedBook.ParentId = int.Parse(sender.parent);
          }

          // Calls the base class download directly, not the two-argument DownloadBook that
          // FreeBook uses.
          base.DownloadBook(SelectedBook);
        }
        else if (sender.ActionId == (int)BookAction.FreeBook) // Add to My Books
        {
          FreeBook(SelectedBook);
        }
        else if (sender.ActionId == (int)BookAction.RedeemCode) // Redeem code
        {
          RedeemCode(SelectedBook);
        }
        else if (sender.ActionId == (int)BookAction.DownloadInProgress) // BookDownloadAlreadyInProgress
        {
          ErrorMessage = LanguageResources.BookDownloadAlreadyInProgress;
        }
        else
        {
          ErrorMessage = LanguageResources.BookNotUploadedOnServer;
        }  
      }

      // Any message set above is cleared after three seconds.
      if (ErrorMessage != string.Empty)
      {
        await Task.Delay(3000);
        ErrorMessage = string.Empty;
      }
    }

    /// <summary>
    /// Shows the login window first, then adds, downloads or opens the free book according to what
    /// the local database holds for the signed-in user.
    /// </summary>
    public void FreeBook(BookParameter bookParameter)
    {
      if (_baseDialogViewModel == null)
      {
        _baseDialogViewModel = new BaseDialogViewModel(_eventAggregator, _windowManager);
      }

      // The login window opens first when nobody is signed in. A user ID of 0 afterwards means
      // nobody signed in.
      _baseDialogViewModel.ShowLoginWindow();

      // CurrentUserId is read again here, so a sign-in made in the window is used in the lookup
      // below.
      if (App.CurrentUser.UserInfo.ID != 0) // User authenticated
      {
        using var dbContext = new CALREVIODbContext();
        // Matches the book's server id against the current user's account records.
        AccountBook userBook = dbContext.AccountBooks.SingleOrDefault(x => x.BookId == bookParameter.Id && x.AccountId == CurrentUserId);

        if (userBook == null) // User doesn't have this book into his account => Ask to Download
        {
          // The flag is true only when the account has no record of the book, and false when it
          // owns the book but has no local copy.
          DownloadBook(bookParameter, true);
        }
        else if (!userBook.IsDownloaded) // User has the book, but he needs to download it locally => Ask to Download
        {
          DownloadBook(bookParameter, false);
        }
        else // User has the book and local copy is available => Navigate to Book
        {
          // Calls back into GoToBook with a ClickToOpen action, so the book opens through the same
          // BookEvent path as a downloaded book.
          GoToBook(new book()
            { bookId = bookParameter.Id, id = bookParameter.Id, title = bookParameter.Title, Action = LanguageResources.ClickToOpen, ActionId = (int)BookAction.ClickToOpen });
        }
      }
      else
      {
        // User didn't authenticate (didn't write email or password and didn't press Login/Close)
        // This will trigger so the download buttons are visible and the user has the option to LogIn
        // after pressing on a book for downloading it. No need to GoToMyBooks -> stay on page and allow users to LogIn

        IsAdornerVisible = false;
      }
    }

    /// <summary>
    /// Shows the redeem-code dialog for a book that GoToBook has already put in SelectedBook.
    /// </summary>
    public void RedeemCode(BookParameter book)
    {
      if (_baseDialogViewModel == null)
      {
        _baseDialogViewModel = new BaseDialogViewModel(_eventAggregator, _windowManager);
      }
      // The dialog calls this delegate, which publishes SelectedBook as a BookEvent.
      _baseDialogViewModel.PublishEvents = PublishBookEvent;

      // The event tells the dialog which screen and book to go to after login.
      _redeemCodePopupDialog = _baseDialogViewModel.ShowDialogWindow(_redeemCodePopupDialog,
        new NavigateFromLoginToScreenEvent(GeneralEnums.Events.RedeemCode.ToString(), book));
    }

    /// <summary>
    /// Same as RedeemCode, but called directly from the view, so it first builds SelectedBook
    /// itself for PublishBookEvent to read.
    /// </summary>
    public void RedeemCodeFromView(book sender)
    {
      SelectedBook = new BookParameter(sender.bookId == null ? 0 : (int)sender.bookId, sender.id, sender.title, true);
      SelectedBook.ViewDetails = false;

      if (_baseDialogViewModel == null)
      {
        _baseDialogViewModel = new BaseDialogViewModel(_eventAggregator, _windowManager);
      }
      _baseDialogViewModel.PublishEvents = PublishBookEvent;

      _redeemCodePopupDialog = _baseDialogViewModel.ShowDialogWindow(_redeemCodePopupDialog,
        new NavigateFromLoginToScreenEvent(GeneralEnums.Events.RedeemCode.ToString(), SelectedBook));
    }

    public void PublishBookEvent()
    {
      // Only the id, product id, title and view-details flag are passed to the new parameter
      // object that gets published.
      BookParameter book = new BookParameter(SelectedBook.Id, SelectedBook.ProductId, SelectedBook.Title,
        SelectedBook.ViewDetails);
      _eventAggregator.PublishOnCurrentThread(new BookEvent(book));
    }

    /// <summary>
    /// Maps the selected sort label to an API sort field and order, then refetches the current page
    /// with the stored filters.
    /// </summary>
    private void ShowPage()
    {
      // The position is looked up in the current label list, so it still works after labels are
      // rebuilt in another language.
      switch (SortByOptions.IndexOf(_selectedSortByOption))
      {
        case 0: // Title A - Z
          SortBy = "Name";
          SortOrder = SortOrder.Ascending;
          break;
        case 1: // Title Z - A
          SortBy = "Name";
          SortOrder = SortOrder.Descending;
          break;
        case 2: // Date Newest first
          SortBy = "Date";
          SortOrder = SortOrder.Ascending;
          break;
        case 3: // Date Oldest first
          SortBy = "Date";
          SortOrder = SortOrder.Descending;
          break;
        default: // Title A - Z
          SortBy = "Name";
          SortOrder = SortOrder.Ascending;
          break;
      }

      // Does not call CalculateTotalPages; TotalPages stays as LoadData last set it.
      LoadDataFiltered(CategoryId, ProductId, PageIndex, Search, SortBy, SortOrder);
    }

    /// <summary>
    /// Rounds up: 51 books at 25 per page give 51 / 25 = 2 plus 1 = 3 pages; 50 books give 2, and 0
    /// books give 0.
    /// </summary>
    private void CalculateTotalPages()
    {
      if (TotalCount % PageSize == 0)
      {
        TotalPages = TotalCount / PageSize;
      }
      else
      {
        TotalPages = TotalCount / PageSize + 1;
      }
    }

    /// <summary>
    /// Rebuilding the labels reassigns SelectedSortByOption, which reloads page 1 so the action
    /// texts appear in the new language too.
    /// </summary>
    public void Handle(LanguageResourcesUpdatedEvent message)
    {
      UpdateSortByData();
    }
  }
}
