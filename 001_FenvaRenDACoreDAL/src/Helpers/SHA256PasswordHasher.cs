using System;
using System.Linq;
using System.Security.Cryptography;

namespace FenvaRen.DA.Core.DAL.Helpers
{
    public static class SHA256PasswordHasher
    {
        // PBKDF2 over SHA-256 with a random 16-byte salt; the stored string is the salt followed by the hash.
        private static string EncryptWithSHA256(string password)
        {
            using (var Sha256 = new Rfc2898DeriveBytes(password, 16, 100000, HashAlgorithmName.SHA256))
            {
                var hash = Sha256.Salt.Concat(Sha256.GetBytes(32)).ToArray();
                var fromHashToString = Convert.ToBase64String(hash);
                return fromHashToString;
            }
        }

        public static string HashPassword(string password)
        {
            return EncryptWithSHA256(password);
        }
    }
}
