/*
 * Builds the online home page: a banner, trimmed category names and featured books shown six at a
 * time. The constructor, Reload and language updates run InitData only when an internet connection
 * is found; otherwise the no-connection panel can stay visible. InitData waits for the API result,
 * replaces all lists, returns to the first page and calls MakeList to cut out the visible page.
 * Previous and Next wrap around at both ends. Choosing a category or a book publishes an
 * AvailableBooksEvent with just that id.
 */
using Caliburn.Micro;
using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.Core.MainCommon.Models;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace FenvaRen.DA.Screens.HomePage
{
    public class HomePageViewModel : Screen, IHandle<LanguageResourcesUpdatedEvent>
    {
        /// <summary>
        /// Zero-based number of the featured page now shown.
        /// </summary>
        int featuredPageIndex = 0;
        private const int featuredBooksPartialCount = 6;
        private readonly IEventAggregator _eventAggregator;
        private BindableCollection<book> _featuredBooks;
        private BindableCollection<book> _featuredBooksPartial;
        private BindableCollection<category> _categories;
        private BitmapImage _bannerImage;
        private Visibility _homePageNoConnectionVisibility;
        /// <summary>
        /// The setter raises no change notification; the visible page comes through
        /// FeaturedBooksPartial, which MakeList replaces.
        /// </summary>
        public BindableCollection<book> FeaturedBooks
        {
            get { return _featuredBooks; }
            private set
            {
                _featuredBooks = value;
            }
        }
        public BindableCollection<book> FeaturedBooksPartial
        {
            get
            {
                return _featuredBooksPartial;
            }
            set
            {
                _featuredBooksPartial = value;
                NotifyOfPropertyChange(() => FeaturedBooksPartial);
            }
        }
        public BindableCollection<category> Categories
        {
            get { return _categories; }
            private set
            {
                _categories = value;
                NotifyOfPropertyChange(() => Categories);
            }
        }
        public BitmapImage BannerImage
        {
            get { return _bannerImage; }
            // This setter raises no notification either, so InitData writes the field and notifies
            // by hand.
            private set { _bannerImage = value; }
        }

        public Visibility HomePageNoConnectionVisibility
        {
            get
            {
                return _homePageNoConnectionVisibility;
            }

            set
            {
                _homePageNoConnectionVisibility = value;
                NotifyOfPropertyChange(() => HomePageNoConnectionVisibility);
            }
        }

        public LanguageResourcesManager LanguageResources
        {
            get
            {
                return LanguageResourcesManager.Instance;
            }
        }

        public HomePageViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            if (InternetConnectionHelper.IsConnectedOnInternet())
            {
                HomePageNoConnectionVisibility = Visibility.Collapsed;
                InitData();
            }
            else
            {
                HomePageNoConnectionVisibility = Visibility.Visible;
            }
        }
        private void InitData()
        {
            // RunSync blocks the calling thread until the request finishes; on failure or an empty
            // result nothing is changed and earlier data stays.
            ApiResult<AvailableBooksViewModel> availableBooksResult = AsyncHelpers.RunSync(() => ApiHelpers.Instance.ProcessGetAsyncResult<ApiResult<AvailableBooksViewModel>>(_eventAggregator, "ePub/booksApps?pageSize=0&isFeatured=true", null));
            if (availableBooksResult.IsSuccess && availableBooksResult.Result != null)
            {
                _bannerImage = new BitmapImage(new Uri(availableBooksResult.Result.Featured.Image));
                NotifyOfPropertyChange(() => BannerImage);
                _categories = new BindableCollection<category>(availableBooksResult.Result.Categories);
                foreach (var item in _categories)
                {
                    item.name = item.name.Trim();
                }
                // Assigning through the property raises the notification once, after the names are
                // trimmed.
                Categories = _categories;
                _featuredBooks = new BindableCollection<book>(availableBooksResult.Result.Books.Where(x => x.featured == true));
                // A reload starts again at the first page, which the new list always has.
                featuredPageIndex = 0;
                MakeList();
            }
        }

        /// <summary>
        /// Loads the page again when the connection is back; offline the no-connection panel stays.
        /// </summary>
        public void Reload()
        {
            var online = InternetConnectionHelper.IsConnectedOnInternet();
            // Unlike the constructor, Reload also shows the panel again when the connection is
            // gone.
            HomePageNoConnectionVisibility = online ? Visibility.Collapsed : Visibility.Visible;
            if (online)
            {
                InitData();
            }
        }

        public void Previous()
        {
            // With 14 books and pages 0 to 2, going back from page 0 gives (0-1)*6 = -6, so the
            // index becomes (14-1)/6 = 2, the last page; an empty list gives (0-1)/6 = 0.
            featuredPageIndex = ((featuredPageIndex - 1) * featuredBooksPartialCount) >= 0 ? featuredPageIndex - 1 : ((FeaturedBooks.Count - 1) / featuredBooksPartialCount);
            MakeList();
        }

        public void Next()
        {
            // With 14 books, page 1 moves on because 2*6 = 12 < 14, while page 2 wraps to 0
            // because 3*6 = 18 is not below 14.
            featuredPageIndex = ((featuredPageIndex + 1) * featuredBooksPartialCount) < FeaturedBooks.Count ? featuredPageIndex + 1 : 0;
            MakeList();
        }

        private void MakeList()
        {
            // Page 2 of 14 books skips 12 and takes the remaining two; a new collection is
            // assigned so the setter notifies.
            FeaturedBooksPartial = new BindableCollection<book>(_featuredBooks.Skip(featuredPageIndex * featuredBooksPartialCount).Take(featuredBooksPartialCount));
        }

        public void GoToCategory(category category)
        {
            // PublishOnCurrentThread calls the handlers at once on the caller's thread.
            _eventAggregator.PublishOnCurrentThread(new AvailableBooksEvent(new AvailableBookParameters { CategoryId = category.id }));
        }

        public void GoToProduct(book book)
        {
            _eventAggregator.PublishOnCurrentThread(new AvailableBooksEvent(new AvailableBookParameters { ProductId = book.id }));
        }

        public void OpenBannerUrl()
        {
            System.Diagnostics.Process.Start("http://shop.example/"); //not-localizable
        }

        public void Handle(LanguageResourcesUpdatedEvent message)
        {
            // Offline, nothing changes here, so the current lists and panel state stay as they
            // are.
            if (InternetConnectionHelper.IsConnectedOnInternet())
            {
                HomePageNoConnectionVisibility = Visibility.Collapsed;
                InitData();
            }
        }
    }
}
