/*
 * Carries a search string, a search word, an index on the page and whether to scroll to the
 * result.
 */
namespace FenvaRen.DA.DataClasses
{
    public class SearchData
    {
        public string search { get; set; }
        public string searchWord { get; set; }
        public int indexOnPage { get; set; }
        public bool scrollToSearch { get; set; }
    }
}
