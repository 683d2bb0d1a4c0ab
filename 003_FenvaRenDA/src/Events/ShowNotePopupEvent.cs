/*
 * Event for showing a note popup: it carries the note position, the initiator, new and existing
 * flags, a colour hex value and an optional instance Guid.
 */
using FenvaRen.Core.MainCommon.API.Objects;
using System;

namespace FenvaRen.DA.Events
{
    public class ShowNotePopupEvent
    {
        public NotePopupInitiator Source;
        public position Note { get; set; }
        public bool IsNew { get; set; }
        public bool IsExisting { get; set; }
        public string ColorHexValue { get; set; }
        public Guid? InstanceId { get; set; }
        public ShowNotePopupEvent()
        {
        }

        public ShowNotePopupEvent(position note, string instanceId)
        {
            this.Note = note;
            // The instance id becomes a Guid only if it parses; null, empty or malformed text
            // leaves InstanceId null instead of throwing.
            if (Guid.TryParse(instanceId, out Guid parsableValue))
            {
                this.InstanceId = parsableValue;
            }
            else this.InstanceId = null;
        }
    }
}
