/*
 * Turns text into Base64 AES-CBC ciphertext and back. Both methods build a new AES instance from
 * the same static key and IV, so DecryptQueryString reverses EncryptQueryString.
 */
using System.Security.Cryptography;
using System.Text;

namespace Data_Access.Helper
{
    // AES over UTF-8 text, Base64 out: a short text is one block, whose Base64 ends in "==".
    public static class Encryption
    {
        /// <summary>
        /// SHA-256 yields 32 bytes, so AES runs with a 256-bit key.
        /// </summary>
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Admin panel query string key"));
        private static readonly byte[] IV = new byte[16];

        public static string EncryptQueryString(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            // EncryptCbc pads with PKCS7 by default, so 5 UTF-8 bytes become 16 cipher bytes.
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), IV));
        }

        public static string DecryptQueryString(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            // Malformed Base64 makes FromBase64String throw, and bad padding after decryption
            // makes DecryptCbc throw CryptographicException.
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), IV));
        }
    }
}
