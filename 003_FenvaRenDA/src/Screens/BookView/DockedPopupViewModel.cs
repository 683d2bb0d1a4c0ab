/*
 * Backs a popup shown as a tab inside the main book view instead of as its own window. It starts
 * with the toolbar hidden and then shows or hides it when it handles bool messages, but only while
 * its instance id is the active one. Unpinning builds a popup window model from the same file and
 * search data. It hands that model to the main book view model, which removes the selected tab and
 * opens the window.
 */
using CefSharp.Wpf;

using FenvaRen.DA.DataClasses;

using Caliburn.Micro;

using FenvaRen.DA.Events;
using System.Windows;

namespace FenvaRen.DA.Screens.BookView
{
    public class DockedPopupViewModel : BasePopupViewModel, IHandle<bool>, IHandle
    {
        #region snippet_properties
        private Visibility _showClose;

        public Visibility ShowClose
        {
            get { return _showClose; }
            set
            {
                _showClose = value;
                NotifyOfPropertyChange(() => ShowClose);
            }
        }

        #endregion

        public DockedPopupViewModel(IEventAggregator eventAggregator, IWindowManager windowManager,
            ChromiumWebBrowser mainWebBrowser, string fileName, SearchData searchData)
            : base(eventAggregator, windowManager, mainWebBrowser, fileName, searchData)
        {
            InitHighlightPalettes();
            ToolbarVisibility = Visibility.Hidden;
        }

        public void Handle(bool hideToolbar)
        {
            // The active instance id is set when a tab is selected, so this check limits a toggle
            // to the tab that is showing.
            if (App.ActiveInstanceId == null || App.ActiveInstanceId != InstanceId)
            {
                return;
            }

            ToolbarVisibility = hideToolbar ? Visibility.Hidden : Visibility.Visible;
        }

        public void Closed()
        {
            App.NumPopups--;
        }

        public void UnPinIt()
        {
            var popupViewModel = new PopupViewModel(_eventAggregator, _windowManager, MainWebBrowser, FileName, SearchData);
            // Passing false leaves App.NumPopups unchanged, because the popup lives on as a
            // window.
            App.activeMainBookModel.Remove(popupViewModel, false);
        }

        public void UnPinItSingleButton()
        {
            UnPinIt();
        }
    }
}
