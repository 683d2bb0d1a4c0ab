/*
 * Holds one book's reading details as a plain property bag: title, nullable product and book ids,
 * the content OPF path, the page view, several string-valued navigation fields and a
 * navigation-document flag.
 */
namespace FenvaRen.DA.DataClasses
{
    public class BookDetailsModel
    {
        public string Title { get; set; }
        public int? ProductId { get; set; }
        public string ContentOpfPath { get; set; }
        public int? PageView { get; set; }
        public string Toc { get; set; }
        public string OrderedChapters { get; set; }
        public string NonLinearLinks { get; set; }
        public string OrderedChaptersAll { get; set; }
        public string PositionData { get; set; }
        public bool UseEPUBNavigationDocument { get; set; }
        public int? BookId { get; set; }

    }
}
