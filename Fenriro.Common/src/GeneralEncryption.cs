using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Fenriro.Common
{
    /// <summary>
    /// Encrypts text with a key: AES, key and IV taken from hashes of the key, so the same text and
    /// key always give the same Base64 result.
    /// </summary>
    public static class GeneralEncryption
    {
        public static string Encrypt(string Text, string Key)
        {
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(Text), Key, true));
        }

        /// <summary>
        /// Empty when the text is not something Encrypt made with this key.
        /// </summary>
        public static string Decrypt(string Text, string Key)
        {
            try
            {
                return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(Text), Key, false));
            }
            catch (Exception)
            {
                return "";
            }
        }

        internal static SymmetricAlgorithm CreateAlgorithm(string Key)
        {
            Aes aes = Aes.Create();
            byte[] keyBytes = Encoding.UTF8.GetBytes(Key);
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(keyBytes);
            }
            using (MD5 md5 = MD5.Create())
            {
                aes.IV = md5.ComputeHash(keyBytes);
            }
            return aes;
        }

        private static byte[] Transform(byte[] Data, string Key, bool Encrypting)
        {
            using (SymmetricAlgorithm algorithm = CreateAlgorithm(Key))
            using (ICryptoTransform transform = Encrypting ? algorithm.CreateEncryptor() : algorithm.CreateDecryptor())
            {
                return transform.TransformFinalBlock(Data, 0, Data.Length);
            }
        }
    }
}
