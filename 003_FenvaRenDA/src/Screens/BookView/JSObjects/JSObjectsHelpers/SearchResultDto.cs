using System.Collections.Generic;

namespace FenvaRen.DA.Screens.BookView.JSObjects.JSObjectsHelpers
{
    /// <summary>
    /// One hit of a search in the book, as the page receives it.
    /// </summary>
    public class SearchResultDto
    {
        public int BookHtmlPageId { get; set; }

        public string DisplayText { get; set; }

        public string ChapterName { get; set; }

        public List<string> Headers1And2Fragments { get; set; }

        public string FileName { get; set; }
    }
}
