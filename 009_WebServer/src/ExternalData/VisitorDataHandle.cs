/*
 * Registers and manages visitors. AddVisitor checks the JSON, decodes the photo, creates the
 * person through Mediator.AddChinaCard with an end date, stores Note1, and writes a Visitor
 * record; SetVisitorData and SetVisitorData2 wrap it as 1/0 or as a set of fields.
 * GetVisitorByPhone finds the newest visitor with that phone who is not deleted and not expired;
 * it serves both VisitorVerificationPhone and VisitorLogin. SetVisitorExpire ends a visit by card
 * number, finding the card from the person code when none is given.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using WebServer.DAL;
using WebServer.DAL.Model;

namespace WebServer.ExternalData
{
    /// <summary>
    /// 外部接口/人脸设备推送的访客登记：访客作为 isVisitor=1 的人员写入 TEmployee（带照片），并记入 Visitor 表
    /// </summary>
    public class VisitorDataHandle
    {
        /// <summary>
        /// 登记访客。json: {name, sex, person(证件号), address, photo(base64), Phone, Note1, VisitorPerson, EndDate}
        /// isFace=true 时来自人脸设备（照片为抓拍）。成功返回 1
        /// </summary>
        public static int SetVisitorData(string json, bool isFace)
        {
            string mess = "";
            // The failure reason is not passed back here; only 1 or 0 is returned.
            return AddVisitor(json, ref mess) == null ? 0 : 1;
        }

        /// <summary>
        /// 登记访客，返回访客人员行（EmpID, CardNo, QRCode...），失败时 mess 为原因
        /// </summary>
        public static object SetVisitorData2(string json, ref string mess)
        {
            Hashtable emp = AddVisitor(json, ref mess);
            // On failure the int 0 is returned instead of a table; callers get an object either
            // way.
            if (emp == null) return 0;
            Hashtable ret = new Hashtable();
            // Only these fields are copied, each as a string, and "" when missing.
            foreach (string k in new[] { "EmployeeID", "EmpID", "EmployeeName", "CardNo", "QRCode", "PersonCode", "EndDate" })
                ret[k] = APExternal.ToString(emp[k], "");
            return ret;
        }

        /// <summary>
        /// 访客到期：json {CardNo} 或 {person}，把有效期改为现在。成功返回 1
        /// </summary>
        public static int SetVisitorExpire(string json, ref string mess)
        {
            Hashtable data = APExternal.Decode(json) as Hashtable;
            if (data == null) { mess = "参数错误"; return 0; }
            string cardNo = APExternal.ToString(data["CardNo"], "");
            if (cardNo == "")
            {
                // The card is found through PersonCode in the memory table. Both null and an empty
                // table count as not found.
                Hashtable emp = MemoryTBHandle.VEmployee.GetEmployeeByCode("PersonCode", APExternal.ToString(data["person"], ""), true);
                if (emp == null || emp.Count == 0) { mess = "访客不存在"; return 0; }
                cardNo = APExternal.ToString(emp["CardNo"], "");
            }
            return DALEmployee.SetVisitorExpire(cardNo) ? 1 : 0;
        }

        /// <summary>
        /// 访客手机号是否已登记且未过期：json {Phone}。是返回 1
        /// </summary>
        public static int VisitorVerificationPhone(string json)
        {
            return GetVisitorByPhone(json) == null ? 0 : 1;
        }

        /// <summary>
        /// 访客登录：json {Phone}，返回访客人员行；没有返回 0
        /// </summary>
        public static object VisitorLogin(string json)
        {
            Hashtable emp = GetVisitorByPhone(json);
            if (emp == null) return 0;
            Hashtable ret = new Hashtable();
            foreach (string k in new[] { "EmployeeID", "EmpID", "EmployeeName", "CardNo", "QRCode", "PersonCode", "Phone", "EndDate" })
                ret[k] = APExternal.ToString(emp[k], "");
            return ret;
        }

        private static Hashtable GetVisitorByPhone(string json)
        {
            Hashtable data = APExternal.Decode(json) as Hashtable;
            string phone = data == null ? "" : APExternal.ToString(data["Phone"], "");
            if (phone == "") return null;
            // The top row in EmployeeID descending order is the most recently added visitor.
            // EndDate later than now means the visit has not expired.
            DataTable dt = DBSys.QueryDataTable("select top 1 * from VEmployee where isVisitor=1 and Deleted=0 and Phone=@Phone and EndDate>@Now order by EmployeeID desc",
                new SqlParameter[] { new SqlParameter("@Phone", phone), new SqlParameter("@Now", DateTime.Now) });
            if (dt == null || dt.Rows.Count == 0) return null;
            Hashtable emp = new Hashtable();
            // The first row is copied into a table keyed by column name.
            foreach (DataColumn c in dt.Columns) emp[c.ColumnName] = dt.Rows[0][c];
            return emp;
        }

        private static Hashtable AddVisitor(string json, ref string mess)
        {
            Hashtable data = APExternal.Decode(json) as Hashtable;
            if (data == null) { mess = "参数错误"; return null; }
            // Name and ID number are trimmed before the empty check, so whitespace alone is
            // rejected.
            string name = APExternal.ToString(data["name"], "").Trim();
            string person = APExternal.ToString(data["person"], "").Trim();
            if (name == "" || person == "") { mess = "姓名和证件号不能为空"; return null; }
            // If sex is not given, "男" is used.
            string sex = APExternal.ToString(data["sex"], "男");
            // Only a JPEG data-URL prefix is removed. Text that is not valid base64 gives an empty
            // photo instead of stopping the registration.
            string photo = APExternal.ToString(data["photo"], "").Replace("data:image/jpeg;base64,", "");
            byte[] photoBytes = new byte[0];
            try { if (photo != "") photoBytes = Convert.FromBase64String(photo); } catch { photoBytes = new byte[0]; }
            // The default end is 23:59:59 today: midnight, plus one day, minus one second.
            DateTime endDate = APExternal.ToDate(data["EndDate"], DateTime.Now.Date.AddDays(1).AddSeconds(-1));

            Hashtable emp = Mediator.GetMediator().AddChinaCard(DateTime.Now, 0, name, sex, APExternal.ToString(data["nation"], ""), DateTime.Now,
                APExternal.ToString(data["address"], ""), person, "", DateTime.Now, endDate, photoBytes, true, true);
            // A null result means the person could not be created; nothing else is written.
            if (emp == null) { mess = "访客添加失败"; return null; }

            string empID = APExternal.ToString(emp["EmpID"], "");
            string note1 = APExternal.ToString(data["Note1"], "");
            // Note1 is stored only when it is given.
            if (note1 != "") Mediator.GetMediator().SetEmpNote1(empID, note1);
            // A failed Visitor record is logged only; the person already exists, so the call still
            // succeeds.
            try
            {
                WebServer.DAL.DAVisitor.AddVisitor(new MVisitor
                {
                    EmpID = empID,
                    Name = name,
                    Phone = APExternal.ToString(data["Phone"], ""),
                    Sex = sex,
                    Person = person,
                    Address = APExternal.ToString(data["address"], ""),
                    RespondentsName = APExternal.ToString(data["VisitorPerson"], ""),
                    STime = DateTime.Now.ToString(AcsTime.TimeLongFormat),
                    ETime = endDate.ToString(AcsTime.TimeLongFormat),
                });
            }
            catch (Exception ex)
            {
                InterfaceLog.SetLog("VisitorDataHandle.AddVisitor: " + ex.Message);
            }
            return emp;
        }
    }
}
