/*
 * Turns one cached employee row, a Hashtable keyed by column name, into an MHttpEmployee for HTTP
 * card verification. Each column is converted with an APExternal helper and a fallback for missing
 * values. A null row yields an object holding only the class's own defaults.
 */
using System;
using System.Collections;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.BaseHandle
{
    /// <summary>
    /// HTTP验证数据装载：VEmployee 缓存行 → MHttpEmployee
    /// </summary>
    public static class HttpCardDataLoad
    {
        /// <summary>
        /// 由人员行（VEmployee 列名）得到 HTTP 验证用人员数据
        /// </summary>
        public static MHttpEmployee GetMHttpEmployee(Hashtable emp)
        {
            MHttpEmployee m = new MHttpEmployee();
            if (emp == null) return m;
            m.EmployeeID = APExternal.ToInt(emp["EmployeeID"], 0);
            m.EmpID = APExternal.ToString(emp["EmpID"], "");
            m.EmployeeCode = APExternal.ToString(emp["EmployeeCode"], "");
            m.EmployeeName = APExternal.ToString(emp["EmployeeName"], "");
            m.CardNo = APExternal.ToString(emp["CardNo"], "");
            m.PersonCode = APExternal.ToString(emp["PersonCode"], "");
            m.QRCode = APExternal.ToString(emp["QRCode"], "");
            m.Home = APExternal.ToString(emp["Home"], "");
            m.HTMP = APExternal.ToString(emp["HTMP"], "");
            m.DeptID = APExternal.ToInt(emp["DeptID"], 0);
            m.DeptName = APExternal.ToString(emp["DeptName"], "");
            m.JobID = APExternal.ToInt(emp["JobID"], 0);
            m.ACCESSID = APExternal.ToInt(emp["ACCESSID"], 0);
            // InAndOut falls back to 1, not 0, when the column is absent.
            m.InAndOut = APExternal.ToInt(emp["InAndOut"], 1);
            m.Deleted = APExternal.ToBoolean(emp["Deleted"]);
            // A missing or DBNull EmpEnable counts as enabled; only a value that converts to false
            // disables the employee.
            m.EmpEnable = emp["EmpEnable"] == null || emp["EmpEnable"] is DBNull || APExternal.ToBoolean(emp["EmpEnable"]);
            // A missing EndDate becomes DateTime.MaxValue, so that employee never reaches an end
            // date; the other dates fall back to DateTime.MinValue.
            m.EndDate = APExternal.ToDate(emp["EndDate"], DateTime.MaxValue);
            m.RegDate = APExternal.ToDate(emp["RegDate"], DateTime.MinValue);
            m.Birthday = APExternal.ToDate(emp["Birthday"], DateTime.MinValue);
            m.LastUpdate = APExternal.ToDate(emp["LastUpdate"], DateTime.MinValue);
            m.EmpStrategyID = APExternal.ToInt(emp["EmpStrategyID"], 0);
            m.isVisitor = APExternal.ToInt(emp["isVisitor"], 0);
            m.CardTimesNow = APExternal.ToInt(emp["CardTimesNow"], 0);
            m.MaxCardTimes = APExternal.ToInt(emp["MaxCardTimes"], 0);
            return m;
        }
    }
}
