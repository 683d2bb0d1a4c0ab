/*
 * Drives a floating popup window: it restores the saved size and position when the window loads,
 * waits for resizing to settle before saving the window's size and position for the current
 * account, and can turn itself into a docked view by publishing a DockPopupEvent and then closing.
 * App.NumPopups is decremented on close unless the popup was docked. A small screen model that
 * keeps an address and subscribes to the event aggregator follows.
 */
using Caliburn.Micro;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.DataClasses;
using FenvaRen.DA.Events;
using CefSharp.Wpf;
using System;
using System.Windows;
using System.Windows.Threading;

namespace FenvaRen.DA.Screens.BookView
{
    public class PopupViewModel : BasePopupViewModel, IHandle<bool>
    {
        /// <summary>
        /// PinIt sets this before closing, so Closed leaves App.NumPopups unchanged for a docked
        /// popup.
        /// </summary>
        private bool IsDocked = false;
        /// <summary>
        /// Debounce timer: each SizeChanged call restarts the 1500 ms countdown, so the size and
        /// position are saved once, after resizing stops; the tick handler disables it again.
        /// </summary>
        private DispatcherTimer _resizeTimer = new DispatcherTimer(){Interval = new TimeSpan(0, 0, 0, 0, 1500), IsEnabled = false};
        private Window _window;
        public Window Window
        {
            get
            {
                return _window;
            }
            set
            {
                _window = value;
                NotifyOfPropertyChange(() => Window);
            }
        }

        public PopupViewModel(IEventAggregator eventAggregator, IWindowManager windowManager, ChromiumWebBrowser mainWebBrowser, string fileName, SearchData searchData) : base(eventAggregator, windowManager, mainWebBrowser, fileName, searchData)
        {
            _resizeTimer.Tick += _resizeTimer_Tick;
            InitHighlightPalettes();
            ToolbarVisibility = System.Windows.Visibility.Hidden;
        }
        
        /// <summary>
        /// Receives bool messages from the event aggregator: true hides the toolbar and false shows
        /// it.
        /// </summary>
        public void Handle(bool hideToolbar)
        {
            ToolbarVisibility = hideToolbar ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
        }

        public void Closed()
        {
            if (!IsDocked)
            {
                App.NumPopups--;
            }
            // The menus go back to the book's tab that is shown.
            App.ActiveInstanceId = App.activeMainBookModel?.SelectedItem?.InstanceId;
        } 


        public void WindowLoaded(Window window)
        {
            Window = window;

            // Saved sizes are applied as they are, but a saved Top or Left more than 50 px past
            // the work area's start of its bottom or right margin is reset to 300. For example,
            // with a work-area bottom of 1040, a saved Top of 1000 exceeds 990 and becomes 300.
            var popupSetting = GetPopupSettings();
            if (popupSetting != null)
            {
                var workingArea = SystemParameters.WorkArea;
                window.Height = popupSetting.Height;
                window.Width = popupSetting.Width;

                window.Top = popupSetting.Top > workingArea.Bottom - 50 ? 300 : popupSetting.Top;
                window.Left = popupSetting.Left > workingArea.Right - 50 ? 300 : popupSetting.Left;
            }
            else
            {
                // When no settings are saved, the window is 300 by 300 at 300,300.
                window.Height = 300;
                window.Width = 300;
                window.Top = 300;
                window.Left = 300;
            }
        }


        public void SizeChanged()
        {
            // Setting IsEnabled starts the timer, and Stop followed by Start resets the countdown
            // if it was already running.
            _resizeTimer.IsEnabled = true;
            _resizeTimer.Stop();
            _resizeTimer.Start();
        }

        /// <summary>
        /// Needs Window to have been set by WindowLoaded. When the window is maximized, it stores
        /// the rendered size with origin 0,0 instead of the Top and Left values.
        /// </summary>
        public void LocationChanged()
        {
            var popupSetting = new EPubPopupSetting
            {
                AccountId = App.CurrentUser.UserInfo.ID
            };
            if (Window.WindowState != WindowState.Maximized)
            {
                popupSetting.Height = Convert.ToInt32(Window.Height);
                popupSetting.Width = Convert.ToInt32(Window.Width);
                popupSetting.Top = Convert.ToInt32(Window.Top);
                popupSetting.Left = Convert.ToInt32(Window.Left);
            }
            else
            {
                popupSetting.Height = Convert.ToInt32(Window.ActualHeight);
                popupSetting.Width = Convert.ToInt32(Window.ActualWidth);
                popupSetting.Top = 0;
                popupSetting.Left = 0;
            }
            PostPopupSettings(popupSetting);
        }

        public void PinIt()
        {
            if (SearchData != null)
            {
                // Turns off scrollToSearch on the SearchData that is handed to the docked view.
                SearchData.scrollToSearch = false;
            }
            
            // The event carries everything needed to rebuild this content as a docked view, with
            // BookId taken from App.ActiveBookId.
            _eventAggregator.PublishOnUIThread(new DockPopupEvent
            {
                eventAggregator = _eventAggregator,
                windowManager = _windowManager,
                BookId = App.ActiveBookId,
                MainWebBrowser = MainWebBrowser,
                FileName = FileName,
                SearchData = SearchData,
                PopupTitle = PopupTitle
            });
            IsDocked = true;
            TryClose();
        }

        public void PinItSingleButton()
        {
            PinIt();
        }
        

        private void _resizeTimer_Tick(object sender, EventArgs e)
        {
            _resizeTimer.IsEnabled = false;
            LocationChanged();
        }
    }

    public class PostToFacebookViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        private string _address;

        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                NotifyOfPropertyChange(() => Address);
            }
        }
        /// <summary>
        /// Exposes the shared LanguageResourcesManager instance so the view can bind to it.
        /// </summary>
        public LanguageResourcesManager LanguageResources { get { return LanguageResourcesManager.Instance; } }

        public PostToFacebookViewModel(IEventAggregator eventAggregator, string address)
        {
            // The model subscribes to the aggregator when it is constructed and keeps the given
            // address.
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            Address = address;
        }



    }
}
