/*
 * Wraps the Baidu face API client to register, delete and search faces in the single group
 * GroupID, returning strings rather than throwing. One client is shared under lockObj. GetClient
 * builds it on first use through Reload, which reads the global Baidu AI settings. The client
 * stays null while the service is off or a key is empty, and then each call returns its not-open
 * text or an empty result. A reply counts as success only when error_code reads as 0.
 */
using AcsSystem;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace WebServer.FaceHandle.HttpCard.BaiDuFace
{
    /// <summary>
    /// 百度AI人脸库（百度云 人脸识别 v3，NuGet Baidu.AI）：注册、删除、1:N 搜索。
    /// 接口设置取自 GlobalAPConfig.BaiduAi（IsOpen, APIKEY, SECRETKEY），设置改变后调用 Reload。
    /// </summary>
    public static class BaiDuFaceHandle
    {
        /// <summary>
        /// 人脸库用户组
        /// </summary>
        public const string GroupID = "acs";
        /// <summary>
        /// Guards client. GetClient calls Reload while already holding this lock, which works
        /// because C# locks are re-entrant on the same thread.
        /// </summary>
        private static readonly object lockObj = new object();
        private static Baidu.Aip.Face.Face client;

        /// <summary>
        /// 重新读取百度AI设置，重建客户端
        /// </summary>
        public static void Reload()
        {
            lock (lockObj)
            {
                // Cleared first, so a failed settings check leaves no client built with old keys.
                client = null;
                var m = GlobalAPConfig.BaiduAi.DataModel;
                if (m == null || m.IsOpen != 1 || string.IsNullOrEmpty(m.APIKEY) || string.IsNullOrEmpty(m.SECRETKEY))
                    return;
                client = new Baidu.Aip.Face.Face(m.APIKEY, m.SECRETKEY);
                client.Timeout = 10000;
            }
        }

        private static Baidu.Aip.Face.Face GetClient()
        {
            lock (lockObj)
            {
                if (client == null) Reload();
                return client;
            }
        }

        private static bool IsOK(JObject ret)
        {
            // A missing or non-numeric error_code becomes -1, so such a reply counts as a failure.
            return ret != null && APExternal.ToInt(ret["error_code"], -1) == 0;
        }

        /// <summary>
        /// 注册（或覆盖）人员照片，成功返回 "1"，否则返回错误信息
        /// </summary>
        public static string UserAdd(string base64, string userID)
        {
            try
            {
                var c = GetClient();
                if (c == null) return "百度AI未开启";
                // REPLACE lets a second registration of the same userID overwrite the earlier face
                // instead of failing.
                var options = new Dictionary<string, object> { { "action_type", "REPLACE" } };
                JObject ret = c.UserAdd(base64, "BASE64", GroupID, userID, options);
                if (IsOK(ret)) return "1";
                // ret may be null here; ?. then yields an empty message instead of throwing.
                return APExternal.ToString(ret?["error_msg"], "");
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("BaiDuFaceHandle.UserAdd " + userID + ": " + ex.Message);
                // The exception text is returned as the result, so callers must test for "1"
                // rather than catch.
                return ex.Message;
            }
        }

        /// <summary>
        /// 删除人员，成功（或人员本不存在）返回 "1"
        /// </summary>
        public static string UserDelete(string userID)
        {
            try
            {
                var c = GetClient();
                if (c == null) return "百度AI未开启";
                JObject ret = c.UserDelete(GroupID, userID);
                // 223103: user is not exist
                if (IsOK(ret) || APExternal.ToInt(ret?["error_code"], -1) == 223103) return "1";
                return APExternal.ToString(ret?["error_msg"], "");
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("BaiDuFaceHandle.UserDelete " + userID + ": " + ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// 1:N 搜索，返回相似度不低于 minScore 的用户ID（EmployeeID），没有返回 ""
        /// </summary>
        public static string Search(string base64, double minScore = 80)
        {
            try
            {
                var c = GetClient();
                if (c == null) return "";
                JObject ret = c.Search(base64, "BASE64", GroupID);
                if (!IsOK(ret)) return "";
                // Only the first entry of user_list is checked. For example, a first score of 79.5
                // with the default minScore of 80 returns "".
                var user = ret["result"]?["user_list"]?.First;
                if (user == null || APExternal.ToDouble(user["score"], 0) < minScore) return "";
                return APExternal.ToString(user["user_id"], "");
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("BaiDuFaceHandle.Search: " + ex.Message);
                // An exception looks the same to the caller as a search with no match.
                return "";
            }
        }
    }
}
