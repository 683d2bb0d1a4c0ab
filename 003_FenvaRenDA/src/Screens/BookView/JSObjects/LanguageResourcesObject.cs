
/*
 * Exposes language resources to the book view's script: the shared LanguageResourcesManager
 * instance, and a per-name culture lookup for Google+ sharing.
 */
namespace FenvaRen.DA.Screens.BookView.JSObjects
{
    public class LanguageResourcesObject
    {
        public LanguageResourcesManager GetAll()
        {
            return LanguageResourcesManager.Instance;
        }

        public string GetGooglePlusShareCulture(string name)
        {
            return LanguageResourcesManager.GetGooglePlusShareCulture(name);
        }
    }
}
