/*
 * Event holding a parameter object that names the screen to show after login and, optionally, a
 * BookParameter. The event constructor builds that object itself, so callers pass only the screen
 * string and the book.
 */
namespace FenvaRen.DA.Events
{
    public class NavigateFromLoginToScreenEvent
    {
        public NavigateFromLoginToScreenParameter NavigateFromLoginToScreen { get; set; }
        public NavigateFromLoginToScreenEvent(string screenToNavigateTo, BookParameter book = null)
        {
            NavigateFromLoginToScreen = new NavigateFromLoginToScreenParameter(screenToNavigateTo, book);
        }
    }

    public class NavigateFromLoginToScreenParameter
    {
        public string ScreenToNavigateTo { get; set; }
        public BookParameter Book { get; set; }

        /// <summary>
        /// Leaves both properties null, for callers that set them afterwards.
        /// </summary>
        public NavigateFromLoginToScreenParameter()
        {
        }

        public NavigateFromLoginToScreenParameter(string screenToNavigateTo, BookParameter book)
        {
            ScreenToNavigateTo = screenToNavigateTo;
            Book = book;
        }
    }
}
