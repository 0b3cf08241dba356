/*
 * Turns strings into Base64 AES ciphertext and back using a key and IV fixed in static fields, so
 * the same text always gives the same ciphertext. Aes.Create uses CBC with PKCS7 padding by
 * default. DecryptString gives back its input unchanged when it cannot decrypt it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Beltaro.Erp.Equals.Domain.Util
{
    public class CryptoHelper
    {
        // Chave e IV fixos para encrypt/decrypt determinístico
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY1"); // 16 chars
        private static readonly byte[] IV = Encoding.UTF8.GetBytes("PLACEHOLDER_IV01");  // 16 chars

        public static string EncryptString(string plainText)
        {
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (var msEncrypt = new MemoryStream())
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    // Disposing the writer also disposes the CryptoStream, which writes the final
                    // padded block; the buffer is read only after that, or the last block would be
                    // missing.
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }
                    return Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
        }

        /// <summary>
        /// Bad Base64, a wrong padding or a null input all throw inside the try and come back as
        /// the input itself, so plain text passes through and a caller cannot tell it from a
        /// decrypted value.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            try
            {
                byte[] cipher = Convert.FromBase64String(cipherText);

                using (var aesAlg = Aes.Create())
                {
                    aesAlg.Key = Key;
                    aesAlg.IV = IV;

                    var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    using (var msDecrypt = new MemoryStream(cipher))
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (var srDecrypt = new StreamReader(csDecrypt))
                    {
                        return srDecrypt.ReadToEnd();
                    }
                }
            }
            catch
            {
                return cipherText;
            }
        }
    }
}
