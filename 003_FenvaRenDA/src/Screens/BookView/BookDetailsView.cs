/*
 * Hosts an embedded CefSharp browser in a WPF control and exposes a set of .NET objects to the
 * page's JavaScript under fixed global names. Several of those objects get the shared
 * App.EventAggregator. Right-clicking the browser opens its developer tools, but only when
 * App.ShowDevTools is set.
 */
using System.Windows.Controls;
using System.Windows.Input;
using CefSharp;
using FenvaRen.DA.Screens.BookView.JSObjects;

namespace FenvaRen.DA.Screens.BookView
{
    public partial class BookDetailsView : UserControl
    {
        public BookDetailsView()
        {
            InitializeComponent();
            // Registration must follow InitializeComponent, because that call creates the browser
            // field. This name reuses an instance shared through App.JsObjects rather than
            // creating a new one.
            browser.RegisterJsObject("bookDetailsViewModelInstanceId", App.JsObjects["bookDetailsViewModelInstanceId"], true);
            browser.RegisterJsObject("popup", new popupObject(App.EventAggregator), true);
            browser.RegisterJsObject("image", new imageObject(App.EventAggregator), true);
            browser.RegisterJsObject("main", new MainObject(), true);
            browser.RegisterJsObject("markings", new MarkingsObject(), true);
            browser.RegisterJsObject("bookView", new BookViewObject(), true);
            browser.RegisterJsObject("historyActivity", new HistoryActivityObject(App.EventAggregator), true);
            browser.RegisterJsObject("languageResources", new LanguageResourcesObject(), true);
            // Only this object is bound asynchronously, so its methods return promises in
            // JavaScript instead of direct values.
            browser.RegisterAsyncJsObject("bookSearch", new BookSearchObject(), true);
        }

        private void Browser_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (App.ShowDevTools)
            {
                browser.ShowDevTools();
            }
        }

        private void browser_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
