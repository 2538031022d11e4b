using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace EARfit5.Database
{
    /// <summary>
    /// Opens the passwords that a response file keeps encrypted.
    /// </summary>
    public static class EncryptDecryptMgr
    {
        /// <summary>
        /// The AES key the passwords are encrypted with.
        /// </summary>
        private static readonly byte[] Key = Convert.FromHexString("85bf3d5a3636e3a3191efa094aae927abe73415fd2177a590993e80f42685fce");

        /// <summary>
        /// The AES initialization vector the passwords are encrypted with.
        /// </summary>
        private static readonly byte[] InitializationVector = Convert.FromHexString("5dbebb80303339593a0752daa42e291e");

        /// <summary>
        /// Decrypts a password kept as Base64 text of AES (CBC, PKCS7) over its UTF-8 bytes.
        /// </summary>
        /// <param name="encryptedPassword">The encrypted password.</param>
        /// <returns>The plain password.</returns>
        public static SecureString DecryptPassword(string encryptedPassword)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                byte[] plain = aes.DecryptCbc(Convert.FromBase64String(encryptedPassword), InitializationVector, PaddingMode.PKCS7);

                SecureString password = new SecureString();
                foreach (char c in Encoding.UTF8.GetString(plain))
                {
                    password.AppendChar(c);
                }

                return password;
            }
        }
    }
}
