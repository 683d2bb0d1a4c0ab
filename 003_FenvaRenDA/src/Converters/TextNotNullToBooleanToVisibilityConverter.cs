/*
 * Shows an element when the bound string has text other than whitespace, and hides it otherwise
 * while keeping its layout space.
 */
using System.Windows;


namespace FenvaRen.DA.Converters
{
    public class TextNotNullToBooleanToVisibilityConverter : BooleanConverter<Visibility, string>
    {
        public TextNotNullToBooleanToVisibilityConverter()
            : base(Visibility.Visible, Visibility.Hidden)
        { }
    }
}
