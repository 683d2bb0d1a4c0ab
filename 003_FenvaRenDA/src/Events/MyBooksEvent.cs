/*
 * Two values, numbered zero and one by order, for selecting or unselecting a downloaded book.
 */
using FenvaRen.DA.Core.DAL.Models;

namespace FenvaRen.DA.Events
{
    public enum MyBooksEvent
    {
        DownloadedBook_Selected,
        DownloadedBook_Unselected
    }
}
