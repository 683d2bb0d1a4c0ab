/*
 * Declares two enums numbered from one: five note popup event types and two popup initiators.
 */
using FenvaRen.DA.Core.DAL.Models;

namespace FenvaRen.DA.Events
{
    public enum NotePopupEventType
    {
        Create = 1,
        Update = 2,
        Delete = 3,
        ClosePopup = 4,
        OpenFileLink = 5
    }

    public enum NotePopupInitiator
    {
        BookView = 1,
        Popup = 2
    }
}
