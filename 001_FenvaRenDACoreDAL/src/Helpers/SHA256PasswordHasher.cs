using System;
using System.Linq;
using System.Security.Cryptography;

namespace FenvaRen.DA.Core.DAL.Helpers
{
    public static class SHA256PasswordHasher
    {
        // PBKDF2 over SHA-256 with a random 16-byte salt; the stored string is the salt followed by the hash.
        private static string HashWithSHA256(string password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, 16, 100000, HashAlgorithmName.SHA256))
            {
                // The salt is random on every call, so hashing one password twice gives different
                // strings. The result is 16 + 32 = 48 bytes, which is 64 Base64 characters.
                var hash = pbkdf2.Salt.Concat(pbkdf2.GetBytes(32)).ToArray();
                return Convert.ToBase64String(hash);
            }
        }

        public static string HashPassword(string password)
        {
            return HashWithSHA256(password);
        }
    }
}
