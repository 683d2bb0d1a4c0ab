using System.Data.SQLite;
using FenvaRen.DA.Screens.BookView.JSObjects.JSObjectsHelpers;

namespace FenvaRen.DA.Screens.BookView.JSObjects
{
    /// <summary>
    /// js object used to get book search result
    /// </summary>
    public class BookSearchObject
    {
        /// <summary>
        /// gets book search result
        /// </summary>
        /// <param name="bookId">id of the book</param>
        /// <param name="searchText">search word</param>
        /// <param name="includeNotes">boolean indicating if the search should include notes</param>
        /// <param name="chapterIdParam">chapterid, if provided it will search only in that chapter</param>
        public string Search(int bookId, string searchText, bool includeNotes, string chapterIdParam = "") 
        {
            // Passes through to SearchHelper; an empty chapterIdParam searches the whole book,
            // otherwise only that chapter. Scripts receive the result as a string.
            return SearchHelper.Search(bookId, searchText, includeNotes, chapterIdParam);
        }
    }
}
