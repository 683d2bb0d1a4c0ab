/*
 * Event wrapping an AvailableBookParameters object, which pairs a category id with a product id;
 * the constructor stores the object as Book.
 */
namespace FenvaRen.DA.Events
{
    public class AvailableBooksEvent
    {
        public AvailableBookParameters Book { get; set; }
        public AvailableBooksEvent(AvailableBookParameters book)
        {
            Book = book;
        }
    }

    public class AvailableBookParameters
    {
        public int CategoryId { get; set; }
        public int ProductId { get; set; }
    }
}
