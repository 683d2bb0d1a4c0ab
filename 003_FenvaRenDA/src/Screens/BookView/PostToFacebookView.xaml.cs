/*
 * WPF window hosting a CefSharp browser; releasing the right mouse button over it opens the
 * browser's developer tools when the application-wide flag allows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CefSharp;

namespace FenvaRen.DA.Screens.BookView
{
    /// <summary>
    /// Interaction logic for PostToFacebookView.xaml
    /// </summary>
    public partial class PostToFacebookView : Window
    {
        public PostToFacebookView()
        {
            // Builds the window from its XAML, creating the browser field the handlers below use.
            InitializeComponent();
        }

        private void Browser_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // When the flag is false, the right-click does nothing here.
            if (App.ShowDevTools)
            {
               browser.ShowDevTools();
            }
        }

        private void Browser_OnFrameLoadStart(object sender, CefSharp.FrameLoadStartEventArgs e)
        {

        }

        private void Browser_OnFrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {

        }

        private void Browser_OnLoadingStateChanged(object sender, CefSharp.LoadingStateChangedEventArgs e)
        {
        }
    }
}
