/*
 * Carries what docking a popup needs: the Caliburn.Micro event aggregator and window manager, a
 * book id, the main CefSharp browser, a file name, search data and a popup title.
 */
using Caliburn.Micro;
using FenvaRen.DA.DataClasses;
using CefSharp.Wpf;
using System.Windows.Interop;

namespace FenvaRen.DA.Events
{
    public class DockPopupEvent
    {
        public IEventAggregator eventAggregator { get; set; }
        public IWindowManager windowManager { get; set; }
        public int BookId { get; set; }
        public ChromiumWebBrowser MainWebBrowser { get; set; }
        public string FileName { get; set; }
        public SearchData SearchData { get; set; }
        public string PopupTitle { get; set; }
    }
}
