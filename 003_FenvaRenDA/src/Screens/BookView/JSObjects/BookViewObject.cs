using FenvaRen.DA.Core.DAL;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace FenvaRen.DA.Screens.BookView.JSObjects
{
    /// <summary>
    /// Serves the reader page a chapter of the open book from its stored pages.
    /// </summary>
    public class BookViewObject
    {
        /// <summary>
        /// Returns the chapter's body, the book's style sheets and the folder the chapter was
        /// extracted to, against which its images and links resolve.
        /// </summary>
        public string GetChapter(string fileName)
        {
            using (var db = new CALREVIODbContext())
            {
                var book = db.Books.SingleOrDefault(b => b.BookId == App.ActiveBookId);
                var page = db.BookHtmlPages.FirstOrDefault(p => p.BookId == App.ActiveBookId && p.FileName == fileName)
                    ?? db.BookHtmlPages.FirstOrDefault(p => p.BookId == App.ActiveBookId && p.FileName == p.RelativePathFromOpfFile + "/" + fileName);
                if (book == null || page == null)
                {
                    return JsonConvert.SerializeObject(new { success = false });
                }

                var styleSheets = db.BookStyleSheets.Where(s => s.BookId == App.ActiveBookId).ToList()
                    .Select(s => string.IsNullOrEmpty(s.ModifiedContent) ? s.OriginalContent : s.ModifiedContent);
                string folder = page.FileName.Contains("/") ? page.FileName.Substring(0, page.FileName.LastIndexOf("/", StringComparison.Ordinal) + 1) : string.Empty;
                string baseUrl = new Uri(App.BooksUserDataDirectoryPath + App.ActiveBookId + "\\" + book.ContentOpfPath + folder).AbsoluteUri;

                return JsonConvert.SerializeObject(new
                {
                    success = true,
                    fileName = page.FileName,
                    title = page.HtmlPageTitle,
                    bodyContent = page.BodyContent,
                    cssContent = string.Concat(styleSheets),
                    baseUrl
                });
            }
        }
    }
}
