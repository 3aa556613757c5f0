/*
 * Keeps each controller's download flags in a thread-safe map keyed by serial. Each set replaces
 * the flags as a whole, and unknown controllers get defaults.
 */
using System.Collections.Concurrent;

namespace WebServer
{
    /// <summary>
    /// 控制器下载参数（心跳功能字节解出）
    /// </summary>
    public class MPullPublicParam
    {
        public bool isEndDate = false;
        public bool isNameUtf8 = false;
        public bool isShowName = false;
        public bool isCardorPIN = false;
    }

    /// <summary>
    /// 各控制器的下载参数（按序列号）
    /// </summary>
    public static class PullPublicParam
    {
        private static ConcurrentDictionary<string, MPullPublicParam> data = new ConcurrentDictionary<string, MPullPublicParam>();

        public static void SetPullPublicParam(string serial, bool isEndDate, bool isNameUtf8, bool isShowName, bool isCardorPIN)
        {
            if (string.IsNullOrEmpty(serial)) return;
            // A new object replaces the old entry, so readers never see a partly updated set of
            // flags.
            data[serial] = new MPullPublicParam { isEndDate = isEndDate, isNameUtf8 = isNameUtf8, isShowName = isShowName, isCardorPIN = isCardorPIN };
        }

        public static MPullPublicParam GetMPullPublicParam(string serial)
        {
            MPullPublicParam p;
            // A null or unknown serial gets a fresh all-false instance that is not stored, so
            // changing it affects nothing.
            if (serial != null && data.TryGetValue(serial, out p))
                return p;
            return new MPullPublicParam();
        }
    }
}
