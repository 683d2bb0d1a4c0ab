/*
 * The fields needed to show one featured book.
 */
namespace FenvaRen.Core.MainCommon.Models
{
    public class FeaturedBook
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string Image { get; set; }

        public string Url { get; set; }

        public bool Locked { get; set; }
    }
}
