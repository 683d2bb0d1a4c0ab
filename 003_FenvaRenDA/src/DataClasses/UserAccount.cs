/*
 * Groups a user's info and settings. The constructor creates both objects, so neither starts as
 * null on a new account.
 */
using FenvaRen.DA.DataClasses;

namespace FenvaRen.DA.DataClasses
{
    public class UserAccount
    {
        public UserInfo UserInfo { get; set;}
        public UserSettings UserSettings { get; set; }

        public UserAccount()
        {
            UserInfo = new UserInfo();
            UserSettings = new UserSettings();
        }
    }
}
