/*
 * Event wrapping a BookParameter, which identifies a book by id and product id, with an optional
 * title, a view-details flag and a parent id.
 */
namespace FenvaRen.DA.Events
{
    public class BookEvent
    {
        public BookParameter Book { get; set; }
        public BookEvent(BookParameter book)
        {
            Book = book;
        }
    }

    public class BookParameter
    {
        public int Id { get; set; }

        public int ProductId { get; set; }

        public string Title { get; set; }

        public bool ViewDetails { get; set; }

        public int ParentId { get; set; }
        
        /// <summary>
        /// Title defaults to null and ViewDetails to true; ParentId is not set here and stays 0
        /// unless assigned afterwards.
        /// </summary>
        public BookParameter(int id, int productId, string title = null, bool viewDetails = true)
        {
            this.Id = id;
            this.ProductId = productId;
            this.Title = title;
            this.ViewDetails = viewDetails;
        }
    }
}
