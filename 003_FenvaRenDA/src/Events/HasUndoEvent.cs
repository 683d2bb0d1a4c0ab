/*
 * Event carrying one flag telling whether an undo step is available.
 */
namespace FenvaRen.DA.Events
{
    public class HasUndoEvent
    {
        public bool Value { get; set; }

        public HasUndoEvent(bool value)
        {
            this.Value = value;
        }
    }
}
