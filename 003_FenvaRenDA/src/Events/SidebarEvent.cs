/*
 * Event carrying a sidebar type, a file name and an optional instance Guid.
 */
using System;

namespace FenvaRen.DA.Events
{
    public class SidebarEvent
    {
        public SidebarType Type { get; set; }
        public string FileName { get; set; }
        public Guid? InstanceId { get; set; }
        public SidebarEvent(string instanceId)
        {
            // Unparsable or null text gives a null InstanceId; Type and FileName are left for the
            // caller to set.
            if (Guid.TryParse(instanceId, out Guid parsableValue))
            {
                this.InstanceId = parsableValue;
            }
            else this.InstanceId = null;
        }
    }
}
