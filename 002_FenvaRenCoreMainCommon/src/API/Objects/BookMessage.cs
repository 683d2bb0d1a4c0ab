namespace FenvaRen.Core.MainCommon.API.Objects
{
    /// <summary>
    /// A message shown on a book's button; its type picks the button's style.
    /// </summary>
    public class BookMessage
    {
        public enum bookMessageTypesId
        {
            toReturn,
            returnedInAdvance,
            suspensionEnd,
            expirationDate,
            Free,
            alreadyDownloaded
        }
    }
}
