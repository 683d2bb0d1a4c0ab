using System;
using System.Security.Cryptography;
using System.Text;

namespace FenvaRen.DA.Core.DAL.Helpers
{
    public static class SHA256PasswordHasher
    {
        private static string EncryptWithSHA256(string password)
        {
            SHA256Managed Sha256 = new SHA256Managed();
            var data = Encoding.UTF8.GetBytes(password);
            var hash = Sha256.ComputeHash(data);
            var fromHashToString = Convert.ToBase64String(hash);
            return fromHashToString;
        }

        public static string HashPassword(string password)
        {
            return EncryptWithSHA256(password);
        }
    }
}
