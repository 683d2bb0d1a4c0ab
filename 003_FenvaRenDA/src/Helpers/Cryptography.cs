/*
 * Encrypts and decrypts strings with AES, taking the key and IV from a PBKDF2 (Rfc2898DeriveBytes)
 * generator built from the fixed Salt passphrase. Every instance and every call derives the same
 * key and IV, so text encrypted by one instance decrypts with any other. LoginUserOnApi relies on
 * this to recover stored passwords.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace FenvaRen.DA.Helpers
{
    public class Cryptography
    {
        private static readonly string Salt = "<PASSPHRASE_PLACEHOLDER>";
        Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Salt, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });

        public Cryptography()
        {
            pdb.Reset();
        }

        public string Encrypt(string clearText)
        {
            // Text becomes UTF-16 bytes, and Decrypt reads them back with the same encoding.
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            using (Aes encryptor = Aes.Create())
            {
               
                // Each call derives the key and IV from the start, so one instance can encrypt and decrypt.
                pdb.Reset();
                // The key is read before the IV from the same byte stream; swapping these two
                // lines would change both values and leave existing ciphertext undecryptable.
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        // Closing the CryptoStream flushes the final padded block into ms before
                        // ToArray reads it.
                        cs.Close();
                    }
                    clearText = Convert.ToBase64String(ms.ToArray());
                }
            }

            
            return clearText;
        }

        public string Decrypt(string cipherText)
        {
            // Input must be Base64 as produced by Encrypt; other text makes FromBase64String
            // throw, and data that does not match the key makes decryption throw on the final
            // block.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (Aes encryptor = Aes.Create())
            {


                pdb.Reset();
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        cs.Close();
                    }
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }

            
            return cipherText;
        }
    }
}
