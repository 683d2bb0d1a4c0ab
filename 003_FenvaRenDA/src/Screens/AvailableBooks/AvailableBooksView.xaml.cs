using System;
using System.Windows.Controls;

namespace FenvaRen.DA.Screens.AvailableBooks
{
    /// <summary>
    /// Interaction logic for AvailableBooksView.xaml
    /// </summary>
    public partial class AvailableBooksView : UserControl
    {
        public AvailableBooksView()
        {
            InitializeComponent();
        }

        protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo)
        {
            // Leaves 100 pixels beside the title so its ellipsis trimming applies; a 600-wide view
            // gives a 500-wide title, and a view narrower than 100 a title of no width.
            this.AvailableBooksTitleTextBlock.Width = Math.Max(0, sizeInfo.NewSize.Width - 100);

            base.OnRenderSizeChanged(sizeInfo);
        }
    }
}
