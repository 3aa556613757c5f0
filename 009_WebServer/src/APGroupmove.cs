/*
 * Counts the employees stored for a map object, grouped by department or job, and turns the counts
 * into display text. LoadItemSub and OnEmpList both rebuild Result from the Show and Group options
 * in the object's MapString. OnEmpList takes the department or job from the event's employee and
 * stores the employee through OnSaveEmpList. It refreshes the text only when it is not called
 * during init. GetGroupCount runs the query on TMapCountTemp joined to the employee, department
 * and job tables.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;

namespace WebServer
{
    public class APGroupmove : TEmpList
    {
        protected override void LoadItemSub(int index)
        {
            // The base load runs first, so the stored employees exist before they are counted.
            base.LoadItemSub(index);
            Hashtable ht = APExternal.ToHashtable(m_data.MapString);
            m_data.Result = GetGroupCount(
                APExternal.ToString(ht["Show"], ""),
                APExternal.ToString(ht["Group"], "")
                );
        }

        string GetGroupCount(string Show, string Group = null)
        {
            // Group picks the SQL column: "Dept" becomes DeptName and "Job" becomes JobName. Any
            // other value, null or "" included, becomes name.
            if (Group == "Dept" || Group == "Job")
                Group += "Name";
            else
                Group = "name";
            // Single quotes are doubled so the id stays inside the SQL string literal; for example
            // a'b becomes a''b. A null id becomes "".
            string mapObjId = (m_data.id ?? "").Replace("'", "''");
            string sql = "SELECT count(a.EmpID) as Num," + Group + " as Name\r\n"
                         + "  FROM (select EmpID, Name from TMapCountTemp where MapObjID='" + mapObjId + "')a JOIN TEmployee t ON t.EmpID=a.EmpID LEFT JOIN TDeptA ta \r\n"
                         + "ON ta.DeptID=t.DeptID LEFT JOIN TJob t2 ON t2.JobID=t.JobID  Group by " + Group;
            ArrayList rs = DBSys.Select(sql, null);
            string result = "";
            if (rs.Count > 0)
            {
                // Names are separated by a space. Show "M" switches the separator to a newline and
                // right-aligns the names.
                string fgh = " ";
                if (Show == "M")
                {
                    fgh = "\n";
                    // Padding is measured in Encoding.Default bytes, not characters. Example: for
                    // "HR" (2 bytes) and "Sales" (5 bytes), "HR" gets three leading spaces and
                    // becomes "   HR".
                    int maxLength = 0;
                    foreach (Hashtable rec in rs)
                    {
                        string str2 = APExternal.ToString(rec["Name"], "");
                        maxLength = Math.Max(Encoding.Default.GetByteCount(str2), maxLength);
                    }
                    foreach (Hashtable rec in rs)
                    {
                        string k = APExternal.ToString(rec["Name"], "");
                        int kl = Encoding.Default.GetByteCount(k);
                        StringBuilder sb = new StringBuilder();
                        sb.Append(' ', maxLength - kl);
                        sb.Append(k);
                        k = sb.ToString();
                        // The padded name is written back into the row so that the join loop below
                        // uses it.
                        rec["Name"] = k;
                    }
                }


                // Each row becomes Name:Num. Example: rows HR/3 and Sales/5 with Show not "M" give
                // "HR:3 Sales:5". With no rows the result is "".
                foreach (Hashtable rec in rs)
                {
                    if (result != "")
                        result += fgh;
                    result += APExternal.ToString(rec["Name"], "") + ":" + APExternal.ToString(rec["Num"], "");
                }
            }
            return result;
        }

        public override void GetCount()
        {
            Hashtable ht = APExternal.ToHashtable(m_data.MapString);
            string Show = APExternal.ToString(ht["Show"], "");
            GetGroupCount(Show);
        }

        public override bool OnEmpList(RAcsEvent Data, bool isInit, string guid = null)
        {
            Hashtable ht = APExternal.ToHashtable(m_data.MapString);
            string Group = APExternal.ToString(ht["Group"], "");
            bool isCSame = APExternal.ToBoolean(ht["CancelSame"]);
            string matchID = "";
            string matchValue = "";
            // Only the Dept and Job groups give a match value. With any other Group, or an
            // employee with no department or job name, the event is ignored and false is returned.
            if (Group == "Dept")
            {
                matchID = Data.Emp.DeptID.ToString();
                matchValue = Data.Emp.DeptName;
            }
            else if (Group == "Job")
            {
                matchID = Data.Emp.JobID.ToString();
                matchValue = Data.Emp.JobName;
            }
            if (string.IsNullOrEmpty(matchValue))
            {
                return false;
            }
            bool NeedUpdata = false;

            // The employee is saved under the "EmpID" field with the employee's name. If saving
            // returns false, the count is not refreshed.
            if (!this.OnSaveEmpList(Data, ht, isCSame, false, "EmpID", Data.Emp.EmployeeName, ref NeedUpdata, guid))
                return false;
            // During initial loading the text is not rebuilt for each event; LoadItemSub builds it
            // once after the base load.
            if (!isInit)
            {
                string Show = APExternal.ToString(ht["Show"], "");
                m_data.Result = this.GetGroupCount(Show, APExternal.ToString(ht["Group"], ""));
            }
            return true;
        }

        protected override bool CheckRePass(RAcsEvent Data, string Field, string guid = null)
        {
            // An employee counts as already recorded when the lookup finds an object with a
            // non-empty EmpID.
            RMapTempObj findobj = GetMapObject(m_data, Data.Emp.EmpID, Field);
            return string.IsNullOrEmpty(findobj.EmpID) ? false : true;
        }

        public override bool EventDispatch(ref RAcsEvent Data, string fhead, string guid = null)
        {
            // Events rejected by the object's filter are neither stored nor counted.
            if (!map.Filter.Filter(m_data.Filter, Data))
                return false;

            return OnEmpList(Data, false, guid);
        }

        public override RMapRealData GetRealData()
        {
            return new RMapRealData(m_data);
        }

        public override void GetBeginValue()
        {
        }
    }
}
