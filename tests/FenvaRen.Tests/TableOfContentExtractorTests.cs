/*
 * Builds a book whose EPUB 3 navigation document is stored as one of its HTML pages. It then
 * checks what TableOfContentExtractor makes of it, first from the document and then from the JSON
 * it caches on the book. AddBook links the book to the page through the file name.
 */
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.Helpers;
using System.Linq;
using Xunit;

namespace FenvaRen.Tests
{
    public class TableOfContentExtractorTests
    {
        /// <summary>
        /// Only the toc nav counts. The entry without a link drops out with its children, the
        /// hidden list under Chapter 2 drops out, and the landmarks nav adds nothing.
        /// </summary>
        private const string NavDocument = @"<?xml version=""1.0"" encoding=""utf-8""?>
<html xmlns=""http://www.w3.org/1999/xhtml"" xmlns:epub=""http://www.idpf.org/2007/ops"">
<head><title>Contents</title></head>
<body>
<nav epub:type=""toc"" hidden="""">
  <ol>
    <li><a href=""ch1.xhtml"">Chapter 1</a>
      <ol>
        <li><a href=""ch1.xhtml#s1"">Section 1.1</a></li>
        <li><a href=""ch1.xhtml#s2"">Section 1.2</a></li>
      </ol>
    </li>
    <li><span>Part without a link</span><ol><li><a href=""part.xhtml"">Dropped</a></li></ol></li>
    <li><a href=""ch2.xhtml"">Chapter 2</a><ol hidden=""""><li><a href=""ch2.xhtml#notes"">Hidden</a></li></ol></li>
  </ol>
</nav>
<nav epub:type=""landmarks""><ol><li><a href=""cover.xhtml"">Cover</a></li></ol></nav>
</body>
</html>";

        private static void AddBook(int bookId, string navFile)
        {
            using (var context = new CALREVIODbContext())
            {
                context.Books.Add(new Book { BookId = bookId, Title = "Cell Biology", TableOfContentEpub30File = navFile });
                // The page is found by FileName matching TableOfContentEpub30File. Its id reuses
                // bookId, so each book's page has its own id.
                context.BookHtmlPages.Add(new BookHtmlPage { BookHtmlPageId = bookId, BookId = bookId, FileName = "nav.xhtml", Content = NavDocument });
                context.SaveChanges();
            }
        }

        [DatabaseFact]
        public void NavigationDocumentGivesTheReadableEntriesInReadingOrderAndIsCachedOnTheBook()
        {
            TestDatabase.Create();
            AddBook(7, "nav.xhtml");

            var toc = new TableOfContentExtractor(7).GetActiveBookTOCList();

            Assert.Equal(new[] { "Chapter 1", "Section 1.1", "Section 1.2", "Chapter 2" }, toc.Select(i => i.Title));
            Assert.Equal(new[] { 0, 1, 1, 0 }, toc.Select(i => i.Depth));
            Assert.Equal("ch1.xhtml#s2", toc[2].HrefValue);
            Assert.Same(toc[0], toc[1].Parent);
            Assert.True(toc[0].HasChildren);
            Assert.False(toc[3].HasChildren);

            using (var context = new CALREVIODbContext())
            {
                // The first call saves the list on the book as JSON.
                Assert.False(string.IsNullOrEmpty(context.Books.Single(b => b.BookId == 7).TableOfContentListJson));
            }
            var cached = new TableOfContentExtractor(7).GetActiveBookTOCList();
            Assert.Equal(toc.Select(i => i.HrefValue), cached.Select(i => i.HrefValue));
            // Parent links are rebuilt from the cache: cached[2], Section 1.2, points at
            // cached[0], Chapter 1.
            Assert.Same(cached[0], cached[2].Parent);
        }

        [DatabaseFact]
        public void BookWithoutNavigationDocumentHasAnEmptyList()
        {
            TestDatabase.Create();
            // A null file name means there is no navigation document, and the result is an empty
            // list, not null.
            AddBook(8, null);

            Assert.Empty(new TableOfContentExtractor(8).GetActiveBookTOCList());
        }
    }
}
