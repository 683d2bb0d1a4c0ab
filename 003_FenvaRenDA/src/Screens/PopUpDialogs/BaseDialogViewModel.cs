using Caliburn.Micro;
using FenvaRen.DA.DataClasses;
using FenvaRen.DA.Events;
using System;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    /// <summary>
    /// Base of the dialogs that need a signed-in user. It also opens such a dialog for a screen:
    /// nobody signed in gets the login window, which goes on to the dialog's screen afterwards.
    /// </summary>
    public class BaseDialogViewModel : Screen
    {
        public delegate void ActionBeforeShow();

        private readonly IWindowManager _windowManager;

        public BaseDialogViewModel()
        {
        }

        public BaseDialogViewModel(IEventAggregator events)
        {
            Events = events;
        }

        public BaseDialogViewModel(IEventAggregator events, IWindowManager windowManager)
            : this(events)
        {
            _windowManager = windowManager;
        }

        public IEventAggregator Events { get; }

        public LanguageResourcesManager LanguageResources => LanguageResourcesManager.Instance;

        /// <summary>
        /// Runs after the dialog exists and before it shows, so the messages it publishes reach the
        /// dialog.
        /// </summary>
        public ActionBeforeShow PublishEvents { get; set; }

        /// <summary>
        /// Shows the dialog (made here when null) and returns it. When nobody is signed in, the
        /// login window opens instead, told by navigateEvent where to go after the login.
        /// </summary>
        public T ShowDialogWindow<T>(T dialog, NavigateFromLoginToScreenEvent navigateEvent = null) where T : BaseDialogViewModel
        {
            if (!App.CurrentUser.IsUserLoggedIn())
            {
                if (navigateEvent != null)
                {
                    Events.PublishOnCurrentThread(navigateEvent);
                }
                ShowLoginWindow();
                return dialog;
            }

            if (dialog == null)
            {
                dialog = (T)Activator.CreateInstance(typeof(T), Events, _windowManager);
            }
            PublishEvents?.Invoke();
            _windowManager.ShowDialog(dialog);
            return dialog;
        }

        /// <summary>
        /// Opens the login window when nobody is signed in; it returns once the window is closed.
        /// </summary>
        public void ShowLoginWindow()
        {
            if (!App.CurrentUser.IsUserLoggedIn())
            {
                Events.PublishOnCurrentThread("ShowLogin");
            }
        }
    }
}
