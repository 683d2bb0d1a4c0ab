/*
 * Carries the culture string chosen from a menu item.
 */
namespace FenvaRen.DA.Events
{
    public class CultureMenuItem_ChangeCulture_Event
    {
        public string Culture { get; set; }
    }
}
