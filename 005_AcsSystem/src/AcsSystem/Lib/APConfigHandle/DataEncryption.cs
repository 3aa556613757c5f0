/*
 * Encrypts and decrypts with AES in ECB mode and zero padding, keyed by the UTF-8 bytes of a
 * string. Decrypt returns the plaintext in a new 8000-byte buffer and reports its length through
 * len.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AcsSystem.APConfigHandle
{
    public class DataEncryption
    {
        public DataEncryption()
        {
        }

        /// <summary>
        /// len must be a multiple of 16. Zero padding is not stripped, so 20 bytes encrypted to 32
        /// decrypt with len 32 and 12 trailing zeros. On any exception, including plaintext over
        /// 8000 bytes, the input buffer is returned and len is left unchanged.
        /// </summary>
        public byte[] Decrypt(byte[] toEncryptArray, string key, ref int len)
        {
            byte[] numArray;
            try
            {
                byte[] numArray1 = new byte[len];
                Array.Copy(toEncryptArray, 0, numArray1, 0, len);
                byte[] bytes = Encoding.UTF8.GetBytes(key);
                Aes aes = Aes.Create();
                aes.KeySize = 128;
                aes.Key = bytes;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.Zeros;
                byte[] numArray2 = aes.CreateDecryptor().TransformFinalBlock(numArray1, 0, len);
                len = numArray2.Length;
                toEncryptArray = new byte[8000];
                Array.ConstrainedCopy(numArray2, 0, toEncryptArray, 0, len);
                numArray = toEncryptArray;
            }
            catch (Exception)
            {
                numArray = toEncryptArray;
            }
            return numArray;
        }

        public byte[] Encrypt(byte[] value, string key, int len)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(key);
            Aes aes = Aes.Create();
            aes.KeySize = 128;
            aes.Key = bytes;
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.Zeros;
            return aes.CreateEncryptor().TransformFinalBlock(value, 0, len);
        }
    }
}
