/*
 * Holds a signed-in user's data: access token, application and user ids, email, name, surname, a
 * remember-me flag and the last sync timestamp.
 */
using System;

namespace FenvaRen.DA.DataClasses
{
    public class UserInfo
    {
        public string AccessToken { get; set; }
        public int AccountApplicationId { get; set; }
        public int ID { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public bool RemeberMe { get; set; }
        public DateTime LastSyncTimestamp { get; set; }
    }
}
