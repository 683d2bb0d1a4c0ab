using Caliburn.Micro;

namespace FenvaRen.DA.Screens.BookView.ImagePopup
{
    /// <summary>
    /// A picture of the book in a window of its own, where it can be zoomed.
    /// </summary>
    public class ImageViewModel : Screen
    {
        public ImageViewModel(IEventAggregator eventAggregator, string imageUrl)
        {
            ImageUrl = imageUrl;
        }

        public string ImageUrl { get; }
    }
}
