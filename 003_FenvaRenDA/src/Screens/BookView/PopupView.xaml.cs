/*
 * Hosts popup content in an embedded CefSharp browser and makes .NET objects reachable from the
 * page's scripts under fixed names. The constructor registers them right after InitializeComponent
 * creates the browser. Right-click and double-click open the developer tools or reload the page,
 * but only while App.ShowDevTools is set.
 */
using FenvaRen.DA.Screens.BookView.JSObjects;
using CefSharp;
using System.Windows;
using System.Windows.Controls;

namespace FenvaRen.DA.Screens.BookView
{
    /// <summary>
    /// Interaction logic for PopupView.xaml
    /// </summary>
    public partial class PopupView : Window
    {
        public PopupView()
        {
            InitializeComponent();
            browser.RegisterJsObject("main", new MainObject(), true);
            browser.RegisterJsObject("image", new imageObject(App.EventAggregator), true);
            // Unlike the other registered objects, this one is not created per popup; the instance
            // stored in App.JsObjects under "popupContent" is the one bound here.
            browser.RegisterJsObject("popupContent", App.JsObjects["popupContent"], true);
            browser.RegisterJsObject("markings", new MarkingsObject(), true);
            browser.RegisterJsObject("bookView", new BookViewObject(), true);
            browser.RegisterJsObject("historyActivity", new HistoryActivityObject(App.EventAggregator), true);
            browser.RegisterJsObject("popup", new popupObject(App.EventAggregator), true);
            browser.RegisterJsObject("languageResources", new LanguageResourcesObject(), true);
        }

        private void Browser_OnMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (App.ShowDevTools)
            {
                browser.ShowDevTools();
            }
        }

        private void Browser_OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (App.ShowDevTools)
            {
                browser.Reload();
            }
        }
    }
}
