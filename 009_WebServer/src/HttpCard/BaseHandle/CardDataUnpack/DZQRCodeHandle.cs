/*
 * Helpers for the signed JSON request that the QR path sends to the remote identification service.
 * ConvertHexStringToByteArray turns the hex key into bytes for ToSM3byte, and
 * SM3SignatureToSM3byte wraps the resulting HMAC-SM3 as Base64. GeteRandomStrings supplies the
 * nonce that goes into the signed string, and HttpsJsonQuest posts the body with those headers.
 * The nested classes describe the request body and the two layers of the reply.
 */
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.BaseHandle.CardDataUnpack
{
    class DZQRCodeHandle
    {
        /// <summary>
        /// 字符串转16进制
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] ConvertHexStringToByteArray(string hexString)
        {
            var len = hexString.Length;
            var bytes = new byte[len / 2];
            for (var i = 0; i < len; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            }
            return bytes;
        }

        //hmac HEX签名
        public static string SM3SignatureToSM3byte(string key, string message)
        {
            var array = ToSM3byte(message, key);
            string sign = Convert.ToBase64String(array);
            return sign;
        }

        /// <summary>
        /// hmac签名
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static byte[] ToSM3byte(string data, string key)
        {
            // The key is hex-decoded while the data is taken as UTF-8 bytes. HMac over SM3Digest
            // is keyed, fed the data once, and DoFinal writes GetMacSize() bytes into the result.
            byte[] byteskey = ConvertHexStringToByteArray(key);
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            KeyParameter keyParameter = new KeyParameter(byteskey);
            SM3Digest digest = new SM3Digest();
            HMac mac = new HMac(digest);
            mac.Init(keyParameter);
            mac.BlockUpdate(bytes, 0, bytes.Length);
            byte[] result = new byte[mac.GetMacSize()];
            mac.DoFinal(result, 0);
            return result;
        }

        //采用平台证书 post方式请求
        public static string HttpsJsonQuest(string url, Dictionary<string, string> headers, string data = null, string MethodType = "GET")
        {
            // Returns the reply body as text, or an empty string when anything throws. That
            // includes a non-success HTTP status, which GetResponse raises as a WebException.
            try
            {
                //验证证书  
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                HttpWebRequest requestretry = (System.Net.WebRequest.Create(url)) as HttpWebRequest;

                requestretry.Method = MethodType;
                requestretry.ContentType = "application/json";
                // Content-Length starts at 0 so that a POST with null data still sends an empty
                // body; it is replaced by the byte count when data is written.
                requestretry.ContentLength = 0;
                foreach (KeyValuePair<string, string> pair in headers)
                {
                    requestretry.Headers.Add(pair.Key, pair.Value);
                }


                //发送数据
                if (MethodType == "POST")
                {
                    if (data != null)
                    {
                        byte[] sendData = System.Text.Encoding.UTF8.GetBytes(data);
                        requestretry.ContentLength = sendData.Length;
                        Stream requestStream = requestretry.GetRequestStream();
                        requestStream.Write(sendData, 0, sendData.Length);
                        requestStream.Flush();
                        requestStream.Close();
                    }
                    //接收返回数据
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    // The Content-Encoding header value is used as the text encoding name, with
                    // UTF-8 when it is absent. A value that is not an encoding name makes
                    // GetEncoding throw, which ends in the empty-string return.
                    string charSet = response.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";
                    }
                    StreamReader readStream = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(charSet));
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    return result;
                }
                else
                {
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    Stream requestStream = response.GetResponseStream();
                    StreamReader readStream = new StreamReader(requestStream, Encoding.UTF8);
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    requestStream.Close();
                    return result;
                }

            }
            catch (Exception ex)
            {
                return "";
            }
        }
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Draws four random bytes per character and takes their unsigned value modulo 36 to pick
        /// from the 36 letters and digits. For example, a value of 100 gives 100 % 36 = 28, which
        /// is '2'. A length of zero or less returns an empty string.
        /// </summary>
        public static string GeteRandomStrings(int length)
        {
            // 定义可用于生成随机字符串的字符集
            string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            // 创建一个StringBuilder对象，用于拼接随机字符串
            StringBuilder sb = new StringBuilder();
            // 创建随机数生成器
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                // 循环生成指定长度的随机字符串
                while (sb.Length < length)
                {
                    // 从字符集中随机选择一个字符，并添加到StringBuilder对象中
                    random.GetBytes(buffer);
                    sb.Append(chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length)]);
                }
            }
            // 返回生成的随机字符串
            return sb.ToString();
        }
        /// <summary>
        /// Request body for the remote lookup; BASE64 fills all six properties, with QrCode holding
        /// the decoded QR text.
        /// </summary>
        public class MQrCode
        {
            public string QrCode { get; set; }
            /// <summary>
            /// 使用城市
            /// </summary>
            public string useCityCode { get; set; }
            /// <summary>
            /// 机构标示
            /// </summary>
            public string institutionCode { get; set; }
            /// <summary>
            /// 业务类型
            /// </summary>
            public string businessStepCode { get; set; }
            /// <summary>
            /// 渠道
            /// </summary>
            public string channelCode { get; set; }
            /// <summary>
            /// 使用时间
            /// </summary>
            public string useTime { get; set; }
        }
        /// <summary>
        /// 读取快速码
        /// </summary>
        public class MRet
        {
            /// <summary>
            /// 正式环境返回的是success
            /// </summary>
            public string msg { get; set; }
            /// <summary>
            /// 正式环境返回的是200
            /// </summary>
            public int code { get; set; }

            /// <summary>
            /// 正式环境返回的是业务数据
            /// </summary>
            public string data { get; set; }
            /// <summary>
            /// 测试需要
            /// </summary>
            public string success { get; set; }
            /// <summary>
            /// 测试需要
            /// </summary>
            public string detail { get; set; }
        }
        /// <summary>
        /// 读取快速码
        /// </summary>
        public class MRetData
        {
            /// <summary>
            /// 1校园卡，2银行卡，3身份证,4学生证,5教师证,6电子学生证,7数据中心学生证,undefined未知
            /// </summary>
            public string cardType { get; set; }
            /// <summary>
            /// 卡号
            /// </summary>
            public string cardNo { get; set; }
            /// <summary>
            /// BASE64 reads only cardNo and name from this reply; phone and cardType are not used
            /// there.
            /// </summary>
            public string phone { get; set; }
            /// <summary>
            /// 姓名
            /// </summary>
            public string name { get; set; }
        }
    }
}
