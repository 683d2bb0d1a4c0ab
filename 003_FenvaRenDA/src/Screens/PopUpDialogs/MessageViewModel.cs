/*
 * Holds a message string for a dialog and exposes the language resources singleton so the view can
 * bind to localized texts.
 */
using Caliburn.Micro;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    class MessageViewModel : Screen
    {
        public LanguageResourcesManager LanguageResources { get => LanguageResourcesManager.Instance; }
        public MessageViewModel(IEventAggregator eventAggregator, string message)
        {
            eventAggregator.Subscribe(this);
            this.Message = message;
        }
        public string Message { get; set; }
    }
}
