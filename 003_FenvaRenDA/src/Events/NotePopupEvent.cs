namespace FenvaRen.DA.Events
{
    using MainCommon = FenvaRen.Core.MainCommon;

    public class NotePopupEvent
    {
        public NotePopupEventType Type { get; set; }

        public int Color { get; set; }
        public string NoteText { get; set; }

        public MainCommon.API.Objects.position Note { get; set; }

        /// <summary>
        /// Leaves every property at its default, so Type holds the zero value of NotePopupEventType
        /// until set.
        /// </summary>
        public NotePopupEvent()
        {
        }

        /// <summary>
        /// Sets only Type; NoteText, Note and FileLink stay null, Color zero and SyncGuid
        /// Guid.Empty.
        /// </summary>
        public NotePopupEvent(NotePopupEventType type)
        {
            this.Type = type;
        }

        public System.Guid SyncGuid { get; set; }
        public bool IsAnnotateWithHighlight { get; set; }
        public string FileLink { get; set; }
    }
}
