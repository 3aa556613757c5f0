/*
 * Builds the request signature as an MD5 digest of the request fields, concatenated in a fixed
 * alphabetical order with the secret appended last as key, and written as lowercase hex.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace UploadEvent
{
    public class SignAlgorithm
    {
        /// <summary>
        /// MD5方式签名
        /// </summary>
        /// <returns></returns>
        public static string GetSign(SignModel request)
        {

            // The order is data, format, method, nonce, projectId, timestamp, version, then key.
            // Null fields concatenate as empty text, and values are used without any escaping.
            string args = "";
            args += "data=" + request.data;
            args += "&format=" + request.format;
            args += "&method=" + request.method;
            args += "&nonce=" + request.nonce;
            args += "&projectId=" + request.projectId;
            args += "&timestamp=" + request.timestamp;
            args += "&version=" + request.version;
            args += "&key=" + request.appsecret;

            MD5 md5 = new MD5CryptoServiceProvider();
            Byte[] t = md5.ComputeHash(Encoding.UTF8.GetBytes(args));

            string result = ConvertBinaryToHexValueString(t);

            // The 16 hash bytes become 32 hex characters.
            return result.ToLower();

        }

        private static string ConvertBinaryToHexValueString(Byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < bytes.Length; i++)
            {
                // x2 writes each byte as two lowercase digits, so 0x0A becomes "0a".
                sb.Append(bytes[i].ToString("x2"));
            }
            return sb.ToString();
        }

    }
}
