/*
 * Symmetric AES in CBC mode with PKCS7 padding over text, with Base64 as the ciphertext form. Both
 * directions turn the key string into bytes and take the first 16 of those bytes as the IV through
 * GetIVValueByKey. Key and IV are then passed straight to CreateEncryptor or CreateDecryptor.
 * Encrypt reads the key and the text as GBK, while Decrypt reads them as UTF-8; the two match byte
 * for byte only for ASCII.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UploadEvent
{
    public class AesEncryption
    {

        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="plainText">加密的字符串</param>
        /// <param name="strKey">密钥</param>
        /// <param name="mode"></param>
        /// <param name="padding"></param>
        /// <returns></returns>
        public static string Encrypt(string plainText, string strKey, CipherMode mode= CipherMode.CBC, PaddingMode padding = PaddingMode.PKCS7)
        {
            // Null or empty text returns "" before the key is checked.
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;

            if (string.IsNullOrEmpty(strKey))
                throw new ArgumentException("Key is null.");

            // The byte count, not the character count, must be 16, 24 or 32 for CreateEncryptor,
            // and CJK characters take two GBK bytes each. For example, a 32-character ASCII key
            // gives 32 bytes and so selects AES-256.
            var key = Encoding.GetEncoding("GBK").GetBytes(strKey);          
            var iv = GetIVValueByKey(key);

            RijndaelManaged rijndaelManaged = new RijndaelManaged() { Key = key, IV = iv, KeySize = 256, BlockSize = 128, Mode= CipherMode.CBC, Padding = PaddingMode.PKCS7 };
            using (RijndaelManaged rijndael = rijndaelManaged)
            using (ICryptoTransform encryptor = rijndael.CreateEncryptor(key, iv))
            {
                byte[] bytes = Encoding.GetEncoding("GBK").GetBytes(plainText);
                // PKCS7 pads to the next 16-byte boundary and always adds at least one byte. A
                // 5-byte text becomes 16 bytes, which Base64 writes as 24 characters; a 16-byte
                // text becomes 32 bytes.
                byte[] encryptedBytes = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                return Convert.ToBase64String(encryptedBytes);
            }

        }

        /// <summary>
        /// Aes解密
        /// </summary>
        /// <param name="encryptedText"></param>
        /// <param name="strKey"></param>
        /// <param name="mode"></param>
        /// <param name="padding"></param>
        /// <returns></returns>
        public static string Decrypt(string encryptedText, string strKey, CipherMode mode = CipherMode.CBC, PaddingMode padding = PaddingMode.PKCS7)
        {
            if (string.IsNullOrEmpty(encryptedText))
                return string.Empty;

            if (string.IsNullOrEmpty(strKey))
                throw new ArgumentException("Key is null.");

            var key = Encoding.UTF8.GetBytes(strKey);
            var iv = GetIVValueByKey(key);

            RijndaelManaged rijndaelManaged = new RijndaelManaged() { Key = key, IV = iv, KeySize = 256, BlockSize = 128, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7};
            using (RijndaelManaged rijndael = rijndaelManaged)
            using (ICryptoTransform decryptor = rijndael.CreateDecryptor(key, iv))
            {
                // Invalid Base64 throws FormatException here. A wrong key usually surfaces as a
                // CryptographicException about padding from TransformFinalBlock.
                byte[] bytes = Convert.FromBase64String(encryptedText);
                byte[] decryptedBytes = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                return Encoding.UTF8.GetString(decryptedBytes);
            }
        }

        /// <summary>
        /// 根据Key得到偏移量
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static byte[] GetIVValueByKey(byte[] key)
        {
            // A key under 16 bytes has no IV to take, so it throws here. Longer keys contribute
            // only their first 16 bytes to the IV.
            if (key.Length < 16)
                throw new ArgumentException("无法从Key中获取偏移量!");

            return key.Take(16).ToArray();
        }
    }
}
