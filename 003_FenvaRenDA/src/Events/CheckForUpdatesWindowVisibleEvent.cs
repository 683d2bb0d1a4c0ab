/*
 * Event carrying whether the check-for-updates window is visible, set through the constructor.
 */
namespace FenvaRen.DA.Events
{
    public class CheckForUpdatesWindowVisibleEvent
    {
        public bool IsWindowVisible { get; set; }

        public CheckForUpdatesWindowVisibleEvent(bool isWindowVisible)
        {
            this.IsWindowVisible = isWindowVisible;
        }
    }
}
