/*
 * Creates a pending mini-program user for an employee: it finds the employee by code or EmpID,
 * makes a 7-digit code and stores it as NickName on a WXAppletUser row, replacing that employee's
 * earlier unbound rows. FunctionRoute.Bind later matches the code and fills in the openid.
 */
using System;
using System.Collections;

namespace WebServer.WXApplet
{
    /// <summary>
    /// 微信小程序用户（表 WXAppletUser）：为人员生成绑定码，小程序扫码后用它绑定 openid
    /// </summary>
    public static class EmpInfo
    {
        /// <summary>
        /// Random is not thread-safe, hence the lock around Next.
        /// </summary>
        static readonly Random random = new Random();

        /// <summary>
        /// 为工号（或EmpID）为 workNo 的人员登记一个新的小程序用户，返回7位绑定码（登记为 NickName，扫码绑定前有效）；
        /// 人员不存在时返回 "0000000"。userID 不为0时直接用作绑定码的种子（一般为0）；state 为登记状态（2 待绑定）；openid 可先空着
        /// </summary>
        public static string GetNewWXAppletUser(string workNo, int userID, int state, string openid)
        {
            Hashtable args = new Hashtable();
            args["Code"] = APExternal.ToString(workNo, "");
            Hashtable emp = DBUtil.GetFirstRec(DBSys.Select("SELECT EmployeeID,EmpID,EmployeeCode FROM TEmployee WHERE EmployeeCode=@Code OR EmpID=@Code", args));
            if (emp.Count == 0)
            {
                return "0000000";
            }
            string empID = APExternal.ToString(emp["EmpID"], "");
            // Falls back to EmployeeID when EmpID is empty.
            if (empID == "") empID = APExternal.ToString(emp["EmployeeID"], "");
            string code;
            lock (random)
            {
                // Random codes range from 1000000 to 9999998, so they always have 7 digits; a
                // given userID is reduced and zero-padded, e.g. 12345678 → "2345678" and 42 →
                // "0000042".
                code = (userID > 0 ? userID % 10000000 : random.Next(1000000, 9999999)).ToString("0000000");
            }
            args = new Hashtable();
            args["EmpID"] = empID;
            args["OpenID"] = APExternal.ToString(openid, "");
            args["NickName"] = code;
            args["Phone"] = "";
            // Only one pending code per employee stays valid; already bound rows are kept.
            DBSys.Execute("DELETE FROM WXAppletUser WHERE EmpID=@EmpID AND (OpenID IS NULL OR OpenID='')", args);
            DBSys.Execute("INSERT INTO WXAppletUser(EmpID,OpenID,NickName,Phone,RegTime) VALUES(@EmpID,@OpenID,@NickName,@Phone,GETDATE())", args);
            WXLog.SetLog("GetNewWXAppletUser:" + empID + " state " + state + " code " + code);
            // Records the employee in the in-memory WXAppletUser set as well as the table.
            MemoryTBHandle.WXAppletUser.Add(empID);
            return code;
        }
    }
}
