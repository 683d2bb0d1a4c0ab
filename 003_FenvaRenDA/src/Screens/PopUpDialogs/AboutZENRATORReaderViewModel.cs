/*
 * View model of the About dialog: the title comes from the language resources and the version from
 * App.Version, and Close ends the dialog with a true result.
 */
using Caliburn.Micro;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    /// <summary>
    /// The About dialog: the program's name and version.
    /// </summary>
    public class AboutZENRATORReaderViewModel : Screen
    {
        public AboutZENRATORReaderViewModel()
        {
            DisplayName = LanguageResources.AboutZENRATORReader;
        }

        public LanguageResourcesManager LanguageResources => LanguageResourcesManager.Instance;

        public string Version => App.Version;

        public void Close()
        {
            TryClose(true);
        }
    }
}
