/*
 * Carries the id of a book to open from a menu item.
 */
namespace FenvaRen.DA.Events
{
    public class BookForMenuItem_OpenBook_Event
    {
        public int BookId { get; set; }
    }
}
