/*
 * View model of the advanced search dialog. It starts from the reader's current search text and
 * table of contents. The Search button is enabled only when there is text and a scope. Search
 * publishes one AdvancedSearchEvent and closes the dialog with a true result.
 */
using Caliburn.Micro;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;
using System.Collections.Generic;

namespace FenvaRen.DA.Screens.BookView
{
    /// <summary>
    /// Search in the open book, in the whole book or in one chapter of its table of contents.
    /// </summary>
    public class AdvancedSearchViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;
        private string _searchText;
        private bool _includeNotes;
        /// <summary>
        /// The whole book is the default scope, so a new dialog can search as soon as text is
        /// entered.
        /// </summary>
        private bool _searchWholeBook = true;
        private TableOfContentTreeItem _selectedChapter;

        public AdvancedSearchViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            DisplayName = LanguageResources.AdvancedSearch;
            SearchText = App.SearchText;
            // When no table of contents is open, the chapter list is empty rather than null.
            Chapters = App.ActiveBookTOCList ?? new List<TableOfContentTreeItem>();
        }

        public LanguageResourcesManager LanguageResources => LanguageResourcesManager.Instance;

        public List<TableOfContentTreeItem> Chapters { get; }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                NotifyOfPropertyChange(() => SearchText);
                // CanSearch depends on this value, so the guard is announced again with it.
                NotifyOfPropertyChange(() => CanSearch);
            }
        }

        public bool IncludeNotes
        {
            get { return _includeNotes; }
            set
            {
                _includeNotes = value;
                NotifyOfPropertyChange(() => IncludeNotes);
            }
        }

        public bool SearchWholeBook
        {
            get { return _searchWholeBook; }
            set
            {
                _searchWholeBook = value;
                NotifyOfPropertyChange(() => SearchWholeBook);
                NotifyOfPropertyChange(() => CanSearch);
            }
        }

        public TableOfContentTreeItem SelectedChapter
        {
            get { return _selectedChapter; }
            set
            {
                _selectedChapter = value;
                if (value != null)
                {
                    // Picking a chapter switches the scope to that chapter; clearing the choice
                    // leaves the scope as it was.
                    SearchWholeBook = false;
                }
                NotifyOfPropertyChange(() => SelectedChapter);
                NotifyOfPropertyChange(() => CanSearch);
            }
        }

        /// <summary>
        /// Example: the text "river" with SearchWholeBook false and no chapter gives false;
        /// choosing a chapter makes it true.
        /// </summary>
        public bool CanSearch => !string.IsNullOrWhiteSpace(SearchText) && (SearchWholeBook || SelectedChapter != null);

        public void Search()
        {
            // ChapterId is the selected chapter's href only when the scope is one chapter; for the
            // whole book it is null.
            _eventAggregator.PublishOnCurrentThread(new AdvancedSearchEvent
            {
                SearchText = SearchText,
                IncludeNotes = IncludeNotes,
                SearchWholeBook = SearchWholeBook,
                ChapterId = SearchWholeBook ? null : SelectedChapter.HrefValue
            });
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
