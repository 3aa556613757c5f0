/*
 * Encrypts and decrypts text with AES in ECB mode with PKCS7 padding, producing and accepting
 * Base64. Both directions derive the 16-byte key the same way through Key16. A value therefore
 * only decrypts with a key whose first 16 UTF-8 bytes match the key used to encrypt it.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AcsSystem
{
    /// <summary>
    /// AES-128 文本加解密（ECB，PKCS7，密钥取 UTF8 前 16 字节不足补 0，密文为 Base64）
    /// </summary>
    public static class AES128
    {
        static byte[] Key16(string key)
        {
            // Bytes past 16 are dropped, and a shorter key is zero-filled. E.g. "abc" gives its 3
            // bytes followed by 13 zero bytes.
            byte[] k = new byte[16];
            byte[] src = Encoding.UTF8.GetBytes(key ?? "");
            Array.Copy(src, k, Math.Min(16, src.Length));
            return k;
        }

        /// <summary>
        /// 加密，返回 Base64 密文
        /// </summary>
        public static string Encrypt(string plainText, string key)
        {
            // Null and empty text both encrypt to an empty string.
            if (string.IsNullOrEmpty(plainText)) return "";
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key16(key);
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                byte[] data = Encoding.UTF8.GetBytes(plainText);
                using (ICryptoTransform t = aes.CreateEncryptor())
                {
                    return Convert.ToBase64String(t.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }

        /// <summary>
        /// 解密 Base64 密文，失败时返回原文
        /// </summary>
        public static string Decrypt(string cipherText, string key)
        {
            if (string.IsNullOrEmpty(cipherText)) return "";
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Key16(key);
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.PKCS7;
                    byte[] data = Convert.FromBase64String(cipherText);
                    using (ICryptoTransform t = aes.CreateDecryptor())
                    {
                        return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
                    }
                }
            }
            catch
            {
                // Bad Base64 or bad padding, which a wrong key usually causes, lands here. The
                // caller gets the input back unchanged, so the result alone does not show whether
                // decryption worked.
                return cipherText;
            }
        }
    }
}
