/*
 * Shows an element for true and collapses it for false or for any value that is not a bool.
 */
using System.Windows;


namespace FenvaRen.DA.Converters
{
    public class CustomeBooleanToVisibilityConverter : BooleanConverter<Visibility, bool>
    {
        public CustomeBooleanToVisibilityConverter()
            : base(Visibility.Visible, Visibility.Collapsed)
        { }
    }
}
