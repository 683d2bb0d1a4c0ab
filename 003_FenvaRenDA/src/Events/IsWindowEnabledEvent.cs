/*
 * Event carrying whether a window is enabled, passed to the constructor.
 */
namespace FenvaRen.DA.Events
{
    public class IsWindowEnabledEvent
    {
        public bool IsWindowEnabled { get; set; }

        public IsWindowEnabledEvent(bool isWindowEnabled)
        {
            this.IsWindowEnabled = isWindowEnabled;
        }
    }
}
