/*
 * Handles mini-program requests: Post2 parses the JSON body, requires an openid and dispatches on
 * function. Bind matches a pending code made by EmpInfo.GetNewWXAppletUser against unbound
 * WXAppletUser rows and writes the openid onto that row. GetEmp and UpdateEmp first resolve the
 * openid to an EmpID through GetEmpID and reject unbound callers. Every outcome, including
 * exceptions, comes back through Reply as a code/message/data object.
 */
using System;
using System.Collections;

namespace WebServer.WXApplet
{
    /// <summary>
    /// 微信小程序接口（api/WXAppletApi/GetData）：请求 {"function":"…","openid":"…","data":{…}}，
    /// 应答 {"code":0|-1,"message":"…","data":…}
    /// </summary>
    public static class FunctionRoute
    {
        /// <summary>
        /// 按 function 分发：Bind（data.code 绑定码 → 绑定 openid），GetEmp（取人员资料），UpdateEmp（改人员资料）
        /// </summary>
        public static string Post2(string content)
        {
            Hashtable rq = APExternal.ToHashtable(content);
            string function = APExternal.ToString(rq["function"], "");
            string openid = APExternal.ToString(rq["openid"], "");
            Hashtable data = APExternal.ToHashtable(rq["data"]);
            try
            {
                // The message names what failed: "openid", "unbound", "code" or "function".
                if (openid == "")
                    return Reply(-1, "openid", null);
                switch (function)
                {
                    case "Bind":
                        return Bind(openid, APExternal.ToString(data["code"], ""), APExternal.ToString(data["nickname"], ""));
                    case "GetEmp":
                        {
                            string empID = GetEmpID(openid);
                            if (empID == "") return Reply(-1, "unbound", null);
                            Hashtable args = new Hashtable();
                            args["EmpID"] = empID;
                            // Returns a fixed set of employee columns; an EmpID with no TEmployee
                            // row gives empty data with code 0.
                            return Reply(0, "", DBUtil.GetFirstRec(DBSys.Select("SELECT EmpID,EmployeeCode,EmployeeName,Sex,Birthday,PersonCode,Home,Phone,Email,CardNo FROM TEmployee WHERE EmpID=@EmpID", args)));
                        }
                    case "UpdateEmp":
                        {
                            string empID = GetEmpID(openid);
                            if (empID == "") return Reply(-1, "unbound", null);
                            // The update result alone decides 0 or -1; no message is given.
                            return Reply(DALEmployee.WXAppletUpdateEmpBase(empID, data) ? 0 : -1, "", null);
                        }
                    default:
                        return Reply(-1, "function", null);
                }
            }
            catch (Exception ex)
            {
                WXLog.SetLog("Post2:" + ex.ToString());
                return Reply(-1, ex.Message, null);
            }
        }

        static string Bind(string openid, string code, string nickname)
        {
            Hashtable args = new Hashtable();
            args["NickName"] = code;
            // Only rows without an openid qualify, so a code works once: the update below sets the
            // openid and normally renames the row.
            Hashtable user = DBUtil.GetFirstRec(DBSys.Select("SELECT UserID,EmpID FROM WXAppletUser WHERE NickName=@NickName AND (OpenID IS NULL OR OpenID='')", args));
            if (code == "" || user.Count == 0)
                return Reply(-1, "code", null);
            args["UserID"] = user["UserID"];
            args["OpenID"] = openid;
            // Without a nickname the code itself stays as the name.
            args["NewName"] = nickname == "" ? code : nickname;
            DBSys.Execute("UPDATE WXAppletUser SET OpenID=@OpenID,NickName=@NewName WHERE UserID=@UserID", args);
            MemoryTBHandle.WXAppletUser.Add(APExternal.ToString(user["EmpID"], ""));
            // The reply data carries UserID and EmpID of the bound row.
            return Reply(0, "", user);
        }

        static string GetEmpID(string openid)
        {
            Hashtable args = new Hashtable();
            args["OpenID"] = openid;
            // An openid bound to no row gives "", which callers treat as unbound.
            return APExternal.ToString(DBUtil.GetFirstRec(DBSys.Select("SELECT EmpID FROM WXAppletUser WHERE OpenID=@OpenID", args))["EmpID"], "");
        }

        /// <summary>
        /// code 0 means success and -1 failure; data is null unless a result is returned.
        /// </summary>
        static string Reply(int code, string message, object data)
        {
            Hashtable ht = new Hashtable();
            ht["code"] = code;
            ht["message"] = message;
            ht["data"] = data;
            return APExternal.Encode(ht);
        }
    }
}
