using Caliburn.Micro;
using FenvaRen.DA.Events;

namespace FenvaRen.DA.Screens.BookView.JSObjects
{
    /// <summary>
    /// Lets the page open a picture of the book in the image window.
    /// </summary>
    public class imageObject
    {
        private readonly IEventAggregator _eventAggregator;

        public imageObject(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void showImageWindow(string imageUrl)
        {
            _eventAggregator.PublishOnUIThread(new ShowImageWindowEvent(imageUrl));
        }
    }
}
