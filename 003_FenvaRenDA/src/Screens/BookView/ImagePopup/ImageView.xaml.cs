/*
 * Shows the image named by its ImageViewModel data context, loaded when the Image element loads,
 * and passes zoom and reset clicks to the border element.
 */
using FenvaRen.DA.Screens.BookView.ImagePopup;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace FenvaRen.DA.Screens.BookView.ImagePopup
{
    public partial class ImageView : Window
    {
        public ImageView()
        {
            InitializeComponent();
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing view model, a sender that is not an Image, or an ImageUrl that is not
                // a valid URI throws here, is swallowed, and leaves the image blank.
                var viewModel = this.DataContext as ImageViewModel;

                BitmapImage image = new BitmapImage();
                // UriSource must be set between BeginInit and EndInit.
                image.BeginInit();
                image.UriSource = new Uri(viewModel.ImageUrl);
                image.EndInit();

                (sender as Image).Source = image;
            }
            catch (Exception)
            {
                // ignored
            }

        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e) => border.ZoomIn();
        private void ZoomOut_Click(object sender, RoutedEventArgs e) => border.ZoomOut();
        private void Reset_Click(object sender, RoutedEventArgs e) => border.Reset();
    }
}
