/*
 * Event carrying one message string for the advanced search drop-down.
 */
namespace FenvaRen.DA.Events
{
    public class AdvancedSearchDropDownEvent
    {
        public string Message { get; set; }
    }
}
