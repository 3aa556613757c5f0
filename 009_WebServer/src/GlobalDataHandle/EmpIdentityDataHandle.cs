/*
 * Optionally encrypts and decrypts employee identity strings through DataEncryption, using the
 * on/off flag and AES key read from GlobalAPConfig.EmpIdentityDataHandle. Encrypt returns the
 * Base64 of the AES output; Decrypt reverses it, dropping the padding NULs and trimming. Both
 * return the input unchanged when the flag is not 1, when the input is null or empty, or when a
 * conversion throws. That means a plain value passed to Decrypt comes back as-is if it isn't valid
 * Base64. DecryptArrayList decrypts one named field in each Hashtable of a list, in place.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Text;
using WebServer.GlobalData2;

namespace WebServer.GlobalDataHandle
{
    /// <summary>
    /// 员工资料中身份证、员工工号串数据处理，例如：AES加密
    /// </summary>
    public class EmpIdentityDataHandle
    {
        /// <summary>
        /// These static copies are taken once, when the class is first used; later changes to
        /// GlobalAPConfig are not seen here.
        /// </summary>
        private static int IsOpen = GlobalAPConfig.EmpIdentityDataHandle.DataModel.IsOpen;
        private static string key = GlobalAPConfig.EmpIdentityDataHandle.DataModel.AES128KEY;
        private static DataEncryption dataEncryption = new DataEncryption();
        
        /// <summary>
        /// 只有开启了功能才生效
        /// </summary>
        /// <returns></returns>
        public static string Encrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (IsOpen == 1)
            {
                try
                {
                    byte[] src = Encoding.UTF8.GetBytes(value);
                    byte[] encryptData = dataEncryption.Encrypt(src, key, src.Length);
                    return Convert.ToBase64String(encryptData);
                }
                catch (Exception)
                {
                }
            }
            return value;
        }  

        public static string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (IsOpen == 1)
            {
                try
                {
                    byte[] src = Convert.FromBase64String(value);
                    int srcLen = src.Length;
                    byte[] decryptData = dataEncryption.Decrypt(src, key, ref srcLen);
                    // Zero padding leaves trailing NUL characters, and Replace removes every NUL.
                    // For example, "abc" encrypts to 16 bytes and decodes as "abc" plus 13 NULs,
                    // which becomes "abc".
                    string data = Encoding.UTF8.GetString(decryptData).Replace("\0", "");
                    return data.Trim();
                }
                catch (Exception)
                {

                }
            }
            return value;
        }


        /// <summary>
        ///只有开启了功能才生效
        /// </summary>
        public static void  DecryptArrayList(ref ArrayList data,string ValueName)
        {
            if (IsOpen == 1)
            {
                try
                {
                    foreach (Hashtable q in data)
                    {
                        // A row missing the field throws on ToString, and the catch ends the loop,
                        // leaving the later rows encrypted.
                        q[ValueName] = Decrypt(q[ValueName].ToString());
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
