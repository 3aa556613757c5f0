/*
 * Pushes access-card events to the WeChat official-account users bound to an employee. The Task
 * wrapper returns at once and runs the database lookup and the sends on a thread-pool thread,
 * logging failures instead of throwing them.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using AcsSystem;

namespace WebServer
{
    /// <summary>
    /// 刷卡事件的微信推送: 发给绑定该员工的公众号用户 (BindWXUser)
    /// </summary>
    public static class WXHandle
    {
        /// <summary>
        /// 后台发送,不阻塞事件流程;未配置公众号则不发
        /// </summary>
        public static void SendCardEventToUserTask(string EmpID, string CardNo, string EmployeeName, string DoorName, string EventTypeStr, string EventTime)
        {
            // Nothing is queued when the employee ID is empty or the configured appID is empty.
            if (string.IsNullOrEmpty(EmpID) || MvcWeiXinAcs.PublicVariable.WeiXin.appID == "")
                return;
            Task.Run(() =>
            {
                try
                {
                    SendCardEventToUser(EmpID, CardNo, EmployeeName, DoorName, EventTypeStr, EventTime);
                }
                catch (Exception ex)
                {
                    WXLog.SetLog("SendCardEventToUser:" + ex.Message);
                }
            });
        }

        /// <summary>
        /// 发送给绑定用户,返回发送成功数
        /// </summary>
        public static int SendCardEventToUser(string EmpID, string CardNo, string EmployeeName, string DoorName, string EventTypeStr, string EventTime)
        {
            Hashtable hs = new Hashtable();
            hs["EmpID"] = EmpID;
            // Parameterized lookup of every OpenID bound to the employee; one employee may have
            // several bindings, and each gets its own send.
            ArrayList list = DBSys.Select("select OpenID from BindWXUser where EmpID=@EmpID", hs);
            int n = 0;
            foreach (Hashtable rec in list)
            {
                string openid = APExternal.ToString(rec["OpenID"], "");
                // Empty and "-1" OpenIDs are skipped and not counted.
                if (openid == "" || openid == "-1") continue;
                // Send1 takes its arguments in the order openid, name, door, card, type, time,
                // which differs from this method's parameter order.
                if (MvcWeiXinAcs.WXApi.Send1(openid, EmployeeName, DoorName, CardNo, EventTypeStr, EventTime))
                    n++;
            }
            return n;
        }
    }
}
