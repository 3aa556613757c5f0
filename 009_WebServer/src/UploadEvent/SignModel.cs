/*
 * Holds the fields of one signed API request. The constructor sets format "json", version "1.0"
 * and an empty secret, plus a timestamp and nonce that are fixed when the object is created.
 */
using System;

namespace UploadEvent
{
    public class SignModel
    {
        public SignModel()
        {
            format = "json";
            version = "1.0";
            // Local time as 14 digits in yyyyMMddHHmmss form. It and the nonce are set only here,
            // so each instance keeps the values from its construction.
            timestamp = GetTimestamp();
            nonce = GetRandom();
            appsecret = "";
        }

        /// <summary>
        /// 业务数据
        /// </summary>
        public string data { get; set; }
        /// <summary>
        /// 返回数据的格式
        /// </summary>
        public string format { get; set; }
        public string method { get; set; }
        /// <summary>
        /// 随机串，防止重放攻击
        /// </summary>
        public string nonce { get; set; }
        /// <summary>
        /// 时间戳，yyyyMMddHHmmss
        /// </summary>
        public string timestamp { get; set; }

        public string version { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        /// 秘钥
        /// </summary>
        public string appsecret { get; set; }

        public string projectId { get; set; }

        private string GetTimestamp()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        private string GetRandom()
        {
            // Format "N" gives 32 hex digits with no hyphens.
            return Guid.NewGuid().ToString("N"); 
        }

    }
}
