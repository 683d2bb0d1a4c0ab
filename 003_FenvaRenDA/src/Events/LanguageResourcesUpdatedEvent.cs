/*
 * Marker event with no members; only its type carries meaning.
 */
namespace FenvaRen.DA.Events
{
    public class LanguageResourcesUpdatedEvent
    {
    }
}
