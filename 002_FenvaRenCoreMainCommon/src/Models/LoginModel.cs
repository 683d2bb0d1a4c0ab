namespace FenvaRen.Core.MainCommon.Models
{
    /// <summary>
    /// Request body of Account/Login.
    /// </summary>
    public class LoginModel
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public bool RememberMe { get; set; }
    }
}
