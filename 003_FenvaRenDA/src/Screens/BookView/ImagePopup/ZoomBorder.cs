/*
 * A border whose zoom methods scale its single child through a ScaleTransform on that child. The
 * current scale is kept in the transform itself, not in a field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenvaRen.DA.Screens.BookView.ImagePopup
{
    /// <summary>
    /// A border that zooms its child around the child's centre.
    /// </summary>
    public class ZoomBorder : Border
    {
        private const double ZoomStep = 1.25;

        private ScaleTransform ChildScale
        {
            get
            {
                // Any other render transform on the child is replaced by a new scale of 1, centred
                // on the child.
                if (!(Child?.RenderTransform is ScaleTransform scale))
                {
                    scale = new ScaleTransform();
                    Child.RenderTransform = scale;
                    Child.RenderTransformOrigin = new Point(0.5, 0.5);
                }
                return scale;
            }
        }

        public void ZoomIn()
        {
            // Example: a scale of 1 becomes 1.25, then 1.5625; ZoomOut divides back by the same
            // step.
            Zoom(ChildScale.ScaleX * ZoomStep);
        }

        public void ZoomOut()
        {
            Zoom(ChildScale.ScaleX / ZoomStep);
        }

        public void Reset()
        {
            Zoom(1);
        }

        private void Zoom(double factor)
        {
            ChildScale.ScaleX = factor;
            ChildScale.ScaleY = factor;
        }
    }
}
