/*
 * A content control that builds its own template in code. The template is a grid that holds the
 * content and, in the same cell on top of it, a half-transparent white border with a large text.
 * That border shows only while IsAdornerVisible is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace FenvaRen.DA.Controls.Loader.AdornedControl
{
    /// <summary>
    /// Shows its content, covered by a loading overlay while IsAdornerVisible is set.
    /// </summary>
    public class AdornedControl : ContentControl
    {
        /// <summary>
        /// Defaults to false, so the overlay stays collapsed until the property is set.
        /// </summary>
        public static readonly DependencyProperty IsAdornerVisibleProperty =
            DependencyProperty.Register(nameof(IsAdornerVisible), typeof(bool), typeof(AdornedControl), new PropertyMetadata(false));

        public AdornedControl()
        {
            var overlayText = new FrameworkElementFactory(typeof(TextBlock));
            overlayText.SetValue(TextBlock.TextProperty, "...");
            overlayText.SetValue(TextBlock.FontSizeProperty, 32.0);
            overlayText.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            overlayText.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            var overlay = new FrameworkElementFactory(typeof(Border));
            // An alpha of 0x99 lets the covered content show through faintly.
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF)));
            // The binding reads IsAdornerVisible from the templated control, and the converter
            // maps true to Visible and false to Collapsed.
            overlay.SetBinding(VisibilityProperty, new Binding(nameof(IsAdornerVisible))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            overlay.AppendChild(overlayText);

            var root = new FrameworkElementFactory(typeof(Grid));
            // It is added before the overlay, so the overlay is drawn above the content in the
            // same grid cell.
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            root.AppendChild(overlay);
            Template = new ControlTemplate(typeof(AdornedControl)) { VisualTree = root };
        }

        public bool IsAdornerVisible
        {
            get { return (bool)GetValue(IsAdornerVisibleProperty); }
            set { SetValue(IsAdornerVisibleProperty, value); }
        }
    }
}
