namespace FenvaRen.DA.Helpers
{
    public static class Enums
    {
        /// <summary>
        /// Values of EPubActivityHistory.ActionType.
        /// </summary>
        public enum EPubHistoryActionTypes
        {
            LastPageRead = 1,
            BookmarkAdded = 2
        }
    }

    public static class GeneralEnums
    {
        /// <summary>
        /// Screens the login window can go on to; compared by name with NavigateFromLoginToScreenEvent's target.
        /// </summary>
        public enum Events
        {
            RedeemCode
        }
    }
}
