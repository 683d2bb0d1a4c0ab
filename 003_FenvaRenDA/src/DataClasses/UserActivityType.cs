/*
 * Kinds of user activity numbered from one, so the default value zero names no member.
 */
namespace FenvaRen.DA.DataClasses
{
    public enum UserActivityType
    {
        Bookmark = 1,
        Underline = 2,
        Highlight = 3,
        Note = 4,
        Section = 5,
        Facebook = 6,
        GooglePlus = 7,
        Pdf = 8,
        CopyToClipboard = 9,
        AnnotateWithHighlight = 10
    }
}
