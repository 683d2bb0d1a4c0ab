/*
 * Two placements, Inside and Outside, numbered zero and one by declaration order.
 */
namespace FenvaRen.DA.Controls.Loader.AdornedControl
{
    public enum AdornerPlacement
    {
        Inside,
        Outside
    }
}
