/*
 * Event reporting a download: it stores a nested parameters object holding account id, book id and
 * whether the download succeeded.
 */
namespace FenvaRen.DA.Events
{
    public class BookDownloadedEvent
    {
        public BookDownloadedParameters Book { get; set; }

        public BookDownloadedEvent(BookDownloadedParameters book)
        {
            this.Book = book;
        }

        public class BookDownloadedParameters
        {
            public int AccountId { get; set; }
            public int BookId { get; set; }
            public bool IsSuccessfullyDownloaded { get; set; }
        }
    }
}
