/*
 * WXConfig encrypts and decrypts strings with GlobalData.dataEncryption, using a random key made
 * per instance. Only the same instance can decrypt what it encrypted, and decrypted text keeps the
 * padding NULs.
 */
using AcsSystem;
using System;
using System.Text;
using WebServer.GlobalDataHandle;

namespace WebServer.GlobalDataHandle
{
    public class WXConfig
    {
        /// <summary>
        /// A GUID without dashes has 32 hex digits; the first 16 give a 16-byte key, so AES-128.
        /// </summary>
        private string DoorDesKey = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);

        public string DataAesEncrypt(string value)
        {
            byte[] src = Encoding.UTF8.GetBytes(value);
            src = GlobalData.dataEncryption.Encrypt(src, DoorDesKey, src.Length);
            return Convert.ToBase64String(src);
        }
        public string DataDesDecrypt(string value)
        {
            byte[] src = Convert.FromBase64String(value);
            int srcLen = src.Length;
            src = GlobalData.dataEncryption.Decrypt(src, DoorDesKey, ref srcLen);
            return Encoding.UTF8.GetString(src);
        }
    }
}
