namespace FenvaRen.DA.Core.DAL.Models
{
    /// <summary>
    /// Values of Marking.Type, the same numbers as UserActivityType.
    /// </summary>
    public enum MarkingType
    {
        Highlight = 3,
        AnnotateWithHighlight = 10
    }
}
