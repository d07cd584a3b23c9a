using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    /// <summary>
    /// Encrypts the log messages: AES-256 in CBC mode with a fresh IV per message. A message is
    /// written as Base64 of the IV followed by the cipher text, so it holds no comma and stays
    /// one field of a log line.
    /// </summary>
    public static class Encryption
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("SeldaNix Outlook Addin log"));

        /// <summary>
        /// This method encrypts the provided text.
        /// </summary>
        /// <param name="plainText">Text to encrypt</param>
        /// <returns>The encrypted text in Base64, or null if it could not be encrypted</returns>
        public static string Encrypt(string plainText)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Key;
                    aes.GenerateIV();
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(plainText);
                        byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                        byte[] result = new byte[aes.IV.Length + cipher.Length];
                        Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                        Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                        return Convert.ToBase64String(result);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This method decrypts a text written by Encrypt.
        /// </summary>
        /// <param name="cipherText">Encrypted text in Base64</param>
        /// <returns>The plain text, or null if the text is not an encrypted message</returns>
        public static string Decrypt(string cipherText)
        {
            try
            {
                byte[] data = Convert.FromBase64String(cipherText.Trim());
                using (Aes aes = Aes.Create())
                {
                    int ivLength = aes.BlockSize / 8;
                    byte[] iv = new byte[ivLength];
                    Buffer.BlockCopy(data, 0, iv, 0, ivLength);
                    aes.Key = Key;
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
