/*
 * Event carrying the URL of an image to show, set by the constructor.
 */
namespace FenvaRen.DA.Events
{
    public class ShowImageWindowEvent
    {
        public string ImageUrl { get; set; }

        public ShowImageWindowEvent(string imageUrl)
        {
            this.ImageUrl = imageUrl;
        }
    }
}
