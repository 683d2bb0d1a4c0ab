/*
 * A menu entry for a book; invoking it publishes an open-book event carrying the BookId of the
 * sender item passed in, not of this instance.
 */
using Caliburn.Micro;
using FenvaRen.DA.Events;

namespace FenvaRen.DA.Helpers
{
    public class BookForMenuItem
    {
        public string Title { get; set; }
        public int BookId { get; set; }
        public bool IsDownloaded { get; set; }
        public void OpenBookFromMenu(BookForMenuItem sender)
        {
            App.EventAggregator.PublishOnCurrentThread(new BookForMenuItem_OpenBook_Event { BookId = sender.BookId });
        }
    }
}
