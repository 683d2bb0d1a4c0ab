/*
 * Carries advanced search input: the text, whether to include notes, a chapter id and whole-book
 * scope.
 */
namespace FenvaRen.DA.Events
{
    public class AdvancedSearchEvent
    {
        public string SearchText { get; set; }
        public bool IncludeNotes { get; set; }
        public string ChapterId { get; set; }
        public bool SearchWholeBook { get; set; }
    }
}
