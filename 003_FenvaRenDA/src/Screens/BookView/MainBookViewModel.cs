/*
 * Manages the book view's tabs: a book-contents tab created at construction, plus one tab for each
 * docked popup. Selecting a tab records its instance id in App.ActiveInstanceId, which docked
 * popups check before acting, and asks the tab's page to check its undo state. The constructor
 * publishes the instance as App.activeMainBookModel, which is how docked popups reach it to unpin.
 * Removal always acts on the selected tab and leaves the book-contents tab alone, recognising it
 * by its display name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CefSharp;
using FenvaRen.DA.Events;
using System.Windows;

namespace FenvaRen.DA.Screens.BookView
{
    public class MainBookViewModel : Conductor<ICSAScreen>.Collection.AllActive
    {
        private readonly IWindowManager _windowManager;

        #region snippet_properties

        private ICSAScreen _selectedItem;

        public ICSAScreen SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                // Setting null leaves the previous active instance id in place.
                if (_selectedItem != null)
                {
                    App.ActiveInstanceId = _selectedItem.InstanceId;
                    _selectedItem.WebBrowser?.ExecuteScriptAsync("utils.checkUndoManager('from BasePopupViewModel')");
                }
                NotifyOfPropertyChange(() => SelectedItem);
            }
        }
        public bool CanRemove => SelectedItem != null;

        #endregion

        #region snippet_constructor

        public MainBookViewModel(IWindowManager windowManager, int bookId)
        {
            _windowManager = windowManager;
            SelectedItem = new BookDetailsViewModel(App.EventAggregator, windowManager, bookId)
            {
                DisplayName = LanguageResources.BookContent,
                ShowClose = Visibility.Hidden
            };
            ActivateItem(SelectedItem);
            App.activeMainBookModel = this;
        }

        public LanguageResourcesManager LanguageResources => LanguageResourcesManager.Instance;

        #endregion

        private void DockPopup(DockPopupEvent dockPopupEvent)
        {
            // A popup without its own title falls back to the generic popup-content label.
            var dockedPopup = new DockedPopupViewModel(dockPopupEvent.eventAggregator,
                    dockPopupEvent.windowManager, dockPopupEvent.MainWebBrowser, dockPopupEvent.FileName, dockPopupEvent.SearchData)
            {
                DisplayName = string.IsNullOrEmpty(dockPopupEvent.PopupTitle) ? LanguageResources.PopupContent : dockPopupEvent.PopupTitle,
                ShowClose = Visibility.Visible
            };
            // The tab is added before it is selected: the view's tab control keeps only a
            // selection that is one of its items.
            ActivateItem(dockedPopup);
            SelectedItem = dockedPopup;
            NotifyOfPropertyChange(() => CanRemove);
        }

        internal void DockThePopup(DockPopupEvent dockPopupEvent)
        {
            DockPopup(dockPopupEvent);
        }
        
        internal async Task Remove(PopupViewModel popupViewModel, bool isClose = true)
        {
            if (SelectedItem.DisplayName != LanguageResources.BookContent)
            {
                Items.Remove(SelectedItem);
                // The first remaining item becomes selected, and that is the book-contents tab,
                // because it is added first and never removed here.
                SelectedItem = Items.FirstOrDefault();

                NotifyOfPropertyChange(() => CanRemove);

                if (isClose)
                {
                    App.NumPopups--;
                }

                if (popupViewModel == null) return;
                // A replacement popup window opens half a second after the tab is gone; the wait
                // is asynchronous, so the UI thread is not held.
                await Task.Delay(500);
                _windowManager.ShowWindow(popupViewModel);
            }
        }

        public void CloseItem(ICSAScreen currentTab)
        {
            // Selecting first makes Remove act on this tab; with a null popup model it only closes
            // the tab and decrements the popup count.
            SelectedItem = currentTab;
            Remove(null);
        }
    }
}
