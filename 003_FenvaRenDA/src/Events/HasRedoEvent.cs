/*
 * Event carrying one flag telling whether a redo step is available.
 */
namespace FenvaRen.DA.Events
{
    public class HasRedoEvent
    {
        public bool Value { get; set; }

        public HasRedoEvent(bool value)
        {
            this.Value = value;
        }
    }
}
