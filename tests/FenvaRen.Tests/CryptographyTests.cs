using FenvaRen.DA.Core.DAL.Helpers;
using FenvaRen.DA.Helpers;
using Xunit;

namespace FenvaRen.Tests
{
    public class CryptographyTests
    {
        /// <summary>
        /// The login stores Encrypt(password); the offline login compares Encrypt(typed password)
        /// with it, and the re-login after a 401 sends Decrypt(stored).
        /// </summary>
        [Fact]
        public void StoredPasswordMatchesTheSameTypedPasswordAndDecryptsBack()
        {
            string stored = new Cryptography().Encrypt("Pa55word!čć");

            Assert.NotEqual("Pa55word!čć", stored);
            Assert.Equal(stored, new Cryptography().Encrypt("Pa55word!čć"));
            Assert.NotEqual(stored, new Cryptography().Encrypt("Pa55word!čc"));
            Assert.Equal("Pa55word!čć", new Cryptography().Decrypt(stored));

            var cryptography = new Cryptography();
            Assert.Equal("Pa55word!čć", cryptography.Decrypt(cryptography.Encrypt("Pa55word!čć")));
        }

        /// <summary>
        /// A password hashed for storage is salted, so equal passwords give different hashes.
        /// </summary>
        [Fact]
        public void EqualPasswordsHashDifferently()
        {
            Assert.NotEqual(SHA256PasswordHasher.HashPassword("Pa55word!"), SHA256PasswordHasher.HashPassword("Pa55word!"));
        }
    }
}
