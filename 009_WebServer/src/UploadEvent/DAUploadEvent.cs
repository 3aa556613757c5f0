/*
 * Supplies access-control events awaiting upload and marks them uploaded. GetUpload selects, up to
 * a TOP limit, events whose type is in the in or out code lists, that are still unflagged and
 * older than one minute. Each event is joined to controller, employee, department, job and door
 * details. GetUpload can also replace EventType with two bound labels, one for in and one for out.
 * The Update overloads set IsUpload to 1 by EventID, either through a joined IN list or a single
 * bound ID.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;

namespace UploadEvent
{
  public  class DAUploadEvent : DAUploadBase
    {
        /// <summary>
        /// Event type codes grouped as in and out. The lists both filter TEvent and drive the
        /// optional CASE relabelling, so adding a code here changes both.
        /// </summary>
        readonly string InStatusStr = "11,20,22,24,26,62";
        readonly string OutStatusStr = "10,21,23,25,27,63";
        public override DataTable GetUpload(string Case, string maxCount, bool isTest)
         {
            string topStr = "500";
            int topCount;
            if (!string.IsNullOrEmpty(maxCount) && int.TryParse(maxCount, out topCount))
            {
                topStr = topCount.ToString();
            }
            string[] arr = new string[0];
            if (Case != "")
            {
                arr = Case.Split(',');
            }
            string caseStr = "a.EventType";
            Hashtable hash = new Hashtable();
          
            // Relabelling happens only with exactly two entries, the in label then the out label.
            // For example, Case "'IN','OUT'" maps every in code to IN and every out code to OUT;
            // any other count leaves EventType numeric.
            if (arr.Length ==2)
            {
                StringBuilder stringBuilder = new StringBuilder();
                hash["CaseIn"] = GetCaseValue(arr[0].ToString());
                hash["CaseOut"] = GetCaseValue(arr[1].ToString());
                string[] stInArr = InStatusStr.Split(',');
                foreach (var item in stInArr)
                {
                    stringBuilder.Append(" when " + item + " then @CaseIn ");
                }
                stInArr = OutStatusStr.Split(',');
                foreach (var item in stInArr)
                {
                    stringBuilder.Append(" when " + item + " then @CaseOut ");
                }
                // Non-empty whenever the loops run, since both code lists have entries.
                if (stringBuilder.ToString() != "")
                {
                    caseStr = "case a.EventType" + stringBuilder?.ToString() + " END AS EventType";
                }
            }

            string tempTopStr = " a.EventID, a.EventTime,";
            if (isTest)
            {
                // In test mode the leading EventID and EventTime columns become 0 and the current
                // time. The select list repeats a.EventID and a.EventTime later, and id still
                // carries the real EventID.
                tempTopStr = " 0 as EventID,'"+ DateTime.Now.ToString(AcsSystem.AcsTime.TimeLongFormat) + "' as EventTime,";
            }
            // The inner query takes only unflagged events older than one minute, so events from
            // the last minute wait for a later call. The inner join to TEmployee drops events
            // whose employee lacks an EmpID, is disabled or is deleted.
            string strSQLStatement = "SELECT top " + topStr+ tempTopStr + "a.EventID,a.EventID as id,a.EmployeeID, a.EmpID,a.EventTime,a.PhotoFileName,t2.CardNo, a.DoorID,a.ControlID,"+ caseStr + ",t.Serial,t2.EmployeeName,t2.Sex,t2.PersonCode,0 AS '0'" +
                ",t.[Name] AS ControlName" +
                ",t2.Phone,t2.Email, t2.JobID, t2.DeptID, t2.QRCode" +
                ",ta.DeptName,t3.JobName,t2.EmployeeCode,t4.DoorName,Reader,a.Note " +
                    "FROM (select * FROM TEvent t WHERE t.EventType in (" + InStatusStr + "," + OutStatusStr + ") AND t.IsUpload IS NULL and t.EventTime<'" + DateTime.Now.AddMinutes(-1).ToString(AcsSystem.AcsTime.TimeLongFormat)+"')a " +
                    "LEFT JOIN TControl t ON t.ControlID=a.ControlID " +
                    "JOIN TEmployee t2 ON t2.EmployeeID=a.EmployeeID " +
                    "LEFT JOIN TDeptA ta ON ta.DeptID=t2.DeptID " +
                    "LEFT JOIN TJob t3 ON t3.JobID=t2.JobID " +
                    "LEFT JOIN TDoor t4 ON t4.DoorID=a.DoorID " +
                    "where t2.EmpID<>'' and t2.EmpEnable=1 and t2.[Deleted]<>1 ORDER BY a.EventTime";
            DataTable dt = SQLHelper.QueryDataTable(strSQLStatement, hash);
            return dt;
        }

        /// <summary>
        /// Performs the same literal unquoting as in DAUploadEmployee.
        /// </summary>
        private static string GetCaseValue(string value)
        {
            value = value.Trim();
            if (value.Length >= 3 && (value.StartsWith("N'") || value.StartsWith("n'")))
            {
                value = value.Substring(1);
            }
            if (value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'"))
            {
                return value.Substring(1, value.Length - 2).Replace("''", "'");
            }
            return value;
        }

        /// <summary>
        /// Builds "id1,id2," from the EventID column; an empty table gives an empty string, which
        /// UPDATEIsUpload cannot trim.
        /// </summary>
        public override bool Update(DataTable dt)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                stringBuilder.Append(dr["EventID"]?.ToString() + ",");
            }
            return UPDATEIsUpload(stringBuilder.ToString());
        }

        /// <summary>
        /// An empty list returns false, and every item must be a string.
        /// </summary>
        public override bool Update(ArrayList EventID)
        {
            if (EventID.Count == 0)
            {
                return false;
            }
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            foreach (string item in EventID)
            {
                stringBuilder.Append(item + ",");
            }
            return UPDATEIsUpload(stringBuilder.ToString());
        }

        /// <summary>
        /// Drops the trailing comma, so "10,11," becomes IN(10,11).
        /// </summary>
        private bool UPDATEIsUpload(string EventID)
        {
            Hashtable hash = new Hashtable();
            string tempEventID = EventID.Substring(0, EventID.Length - 1);
            string strDBString = "UPDATE TEvent SET IsUpload = 1 WHERE EventID IN(" + tempEventID + ")";
            return SQLHelper.Execute(strDBString, hash);
        }
         

        /// <summary>
        /// The single-event path used by OneUpload, with the ID bound as a parameter.
        /// </summary>
        public override bool Update(string EventID)
        {
            Hashtable hash = new Hashtable();
            hash["EventID"] = EventID;
            string strDBString = "UPDATE TEvent SET IsUpload = 1 WHERE EventID=@EventID";           
             return  SQLHelper.Execute(strDBString, hash);
        }
    }
}
