/*
 * Carries the nullable enabled states of the history previous and next buttons.
 */
namespace FenvaRen.DA.Events
{
    public class SetPreviousNextButtonEvent
    {
        public bool? HistoryPrevEnabled { get; set; }
        public bool? HistoryNextEnabled { get; set; }
    }
}
