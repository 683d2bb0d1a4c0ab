/*
 * Holds reader display settings: font size as a number and as a pixel string, colours, page view,
 * a set-default flag and three panel widths; every value-typed member is nullable.
 */
namespace FenvaRen.DA.DataClasses
{
    public class UserSettings
    {
        public int? FontSize { get; set; }
        public string FontSizePx { get; set; }
        public string BackgroundColor { get; set; }
        public string FontColor { get; set; }
        public int? PageView { get; set; }
        public bool? SetDefault { get; set; }

        public float? ReferenceMapWidth { get; set; }
        public float? TableOfContentWidth { get; set; }
        public float? SearchResultWidth { get; set; }
    }
}
