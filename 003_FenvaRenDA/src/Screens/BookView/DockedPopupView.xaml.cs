/*
 * Hosts the docked popup's embedded browser and exposes the script objects its page calls, each
 * under a fixed name. The popupContent object is taken from the shared App.JsObjects table, so it
 * has to be stored there before this view is built. The other objects are created fresh for each
 * view.
 */
using System.Diagnostics.CodeAnalysis;

using CefSharp;
using CefSharp.Wpf;

using FenvaRen.DA.Screens.BookView.JSObjects;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenvaRen.DA.Screens.BookView
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class DockedPopupView : UserControl
    {
        public DockedPopupView()
        {
            InitializeComponent();

            browser.RegisterJsObject("main", new MainObject(), true);
            browser.RegisterJsObject("popupContent", App.JsObjects["popupContent"], true);
            browser.RegisterJsObject("markings", new MarkingsObject(), true);
            browser.RegisterJsObject("bookView", new BookViewObject(), true);
            browser.RegisterJsObject("historyActivity", new HistoryActivityObject(App.EventAggregator), true);
            browser.RegisterJsObject("popup", new popupObject(App.EventAggregator), true);
            browser.RegisterJsObject("languageResources", new LanguageResourcesObject(), true);
        }

        /// <summary>
        /// A right-click opens the browser's developer tools, but only while App.ShowDevTools is
        /// set.
        /// </summary>
        private void Browser_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (App.ShowDevTools)
            {
                browser.ShowDevTools();
            }
        }
    }
}
