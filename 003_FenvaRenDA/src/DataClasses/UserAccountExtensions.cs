/*
 * Adds a login check to UserAccount: a user counts as logged in only when UserInfo is set and its
 * ID is non-zero.
 */
namespace FenvaRen.DA.DataClasses
{
    public static class UserAccountExtensions
    {
        public static bool IsUserLoggedIn(this UserAccount userAccount)
        {
            return userAccount.UserInfo != null && userAccount.UserInfo.ID != 0;
        }
    }
}
