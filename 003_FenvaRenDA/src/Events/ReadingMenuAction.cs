/*
 * Reading menu actions with explicit numbers from zero, so None is the enum's default value.
 */
namespace FenvaRen.DA.Events
{
    public enum ReadingMenuAction
    {
        None = 0,
        CopyToClipboard = 1,
        FullScreen = 2,
        Bookmark = 3,
        Highlight = 4,
        Note = 5,
        AnnotateWithHighlight = 6,
        Underline = 7,
        Previous = 8,
        Next = 9,
        Undo = 10,
        Redo = 11
    }
}
