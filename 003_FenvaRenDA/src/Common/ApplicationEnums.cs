/*
 * Declares two enums with explicit numbers: book actions from None to OpenBook, and note icon
 * colors from Blank to LightOrange.
 */
namespace FenvaRen.DA.Common
{
    /// <summary>
    /// Explicit numbers fix each member's integer value whatever the declaration order.
    /// </summary>
    public enum BookAction
    {
        None = 0,
        BookNotUploaded = 1,
        DownloadBook = 2,
        DownloadNewVersion = 3,
        DownloadInProgress = 4,
        FreeBook = 5,
        RedeemCode = 6,
        ClickToOpen = 7,
        OpenBook = 8
    }

    public enum NoteIconColor
    {
        Blank = 0,
        Blue = 1,
        Green = 2,
        Yellow = 3,
        Orange = 4,
        Red = 5,
        LightYellow = 6,
        BrightGreen = 7,
        LightTurquoise = 8,
        LightBlue = 9,
        LightRed = 10,
        LightPink = 11,
        LightPurple = 12,
        LightOrange = 13
    }
}
