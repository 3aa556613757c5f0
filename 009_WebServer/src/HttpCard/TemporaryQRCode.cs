using System;
using System.Collections.Generic;

namespace WebServer.HttpCard
{
    /// <summary>
    /// 临时二维码（小程序/访客）：码 → 人员EmpID，带有效期
    /// </summary>
    public static class TemporaryQRCode
    {
        private static readonly object locker = new object();
        /// <summary>
        /// Maps code to (EmpID, expiry). Every access holds locker.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<string, DateTime>> codes = new Dictionary<string, KeyValuePair<string, DateTime>>();

        /// <summary>
        /// 生成临时二维码，有效 minutes 分钟
        /// </summary>
        public static string Add(string empID, int minutes)
        {
            // "TQR" plus 32 hex digits, so each call gets a new code.
            string code = "TQR" + Guid.NewGuid().ToString("N");
            lock (locker)
            {
                // Expiry uses local time. A minutes value of 0 or less makes the code expire at
                // once.
                codes[code] = new KeyValuePair<string, DateTime>(empID, DateTime.Now.AddMinutes(minutes));
            }
            return code;
        }

        /// <summary>
        /// 验证临时二维码，有效返回人员EmpID，否则返回空串（过期的码被移除）
        /// </summary>
        public static string VerificationQRCode(string qrCode)
        {
            if (string.IsNullOrEmpty(qrCode)) return "";
            lock (locker)
            {
                if (!codes.TryGetValue(qrCode, out KeyValuePair<string, DateTime> v)) return "";
                // Expired codes are removed only when they are checked here. A code is not
                // consumed on success and can be reused until it expires.
                if (v.Value < DateTime.Now)
                {
                    codes.Remove(qrCode);
                    return "";
                }
                return v.Key;
            }
        }
    }
}
