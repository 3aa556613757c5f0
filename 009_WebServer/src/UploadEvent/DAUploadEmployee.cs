/*
 * Reads employees not yet uploaded from TEmployee and marks them uploaded afterwards. GetUpload
 * builds a TOP-limited SELECT whose Sex column can be remapped by a comma-separated list of
 * when=then pairs. The pair values are unquoted and bound as parameters, and in test mode
 * EmployeeID is reported as 0. The Update overloads set IsUpload to 1 using either a joined IN
 * list of EmployeeIDs or one bound ID.
 */
using System;
using System.Collections;
using System.Data;

namespace UploadEvent
{
    public class DAUploadEmployee : DAUploadBase
    {
        public override DataTable GetUpload(string Case, string maxCount, bool isTest)
        {
            // The default batch is 500 rows, and a maxCount that is not an integer falls back to
            // it. For example, "abc" gives TOP 500 and "50" gives TOP 50.
            string topStr = "500";
            int topCount;
            if (!string.IsNullOrEmpty(maxCount) && int.TryParse(maxCount, out topCount))
            {
                topStr = topCount.ToString();
            }
            string[] arr = new string[0];
            // Case must not be null; an empty string means no remapping.
            if (Case != "")
            {
                arr = Case.Split(',');
            }
            string caseStr = "Sex";
            Hashtable hash = new Hashtable();
            if (arr.Length>0)
            {
                string tempStr = "";
                int index = 0;
                foreach (var item in arr)
                {
                    // Each pair needs an '='; a pair such as "0" has no second part, so strArr[1]
                    // throws. Example: Case "0='M',1='F'" adds two when/then clauses, with the
                    // bound values 0, M, 1 and F.
                    var strArr = item.Split('=');
                    hash["CaseWhen" + index] = GetCaseValue(strArr[0]);
                    hash["CaseThen" + index] = GetCaseValue(strArr[1]);
                    tempStr += " when @CaseWhen" + index + " then @CaseThen" + index + " ";
                    index++;
                }
                if (tempStr!="")
                {
                    // The remapped expression keeps the alias Sex, so lookups by that column name
                    // still work.
                    caseStr= "case Sex" + tempStr + " END AS Sex";
                }
            }


            string tempTopStr = " EmployeeID,";
            if (isTest)
            {
                // In test mode the leading EmployeeID column is 0, while the id column still
                // carries the real ID.
                tempTopStr = " 0 as EmployeeID,";
            }

            // Returns only rows whose IsUpload is not 1 or is null, whose EmpID is non-empty and
            // which are not deleted, in EmployeeID order.
            string strSQLStatement = @"SELECT top " + topStr + tempTopStr + @"  EmployeeCode,0 AS '0',EmployeeID as id,EmployeeName,EnglishName,CardNo,pin,EmpEnable,"+ caseStr + @",Birthday,PersonCode,Home,Phone,Email,Car,JobID,DeptID,Photo,RegDate,EndDate,ACCESSID,[Deleted],Leave,LeaveDate,BeKQ,[Password],MapID,XPoint,YPoint,MapVisible,OwnerDoor,LastEventID,Event2EmpID,[Status],TimeStampx,ShowCardNo,Note1,Note2,Note3,Note4,Note5,[TimeStamp],isBlackCard,AcsString,PhotoName,PhotoName2,MaxCardTimes,BeInt,EmpID,CardTimesNow,QRCode,ESDMode,IsSpecial FROM TEmployee where (IsUpload <>1 OR IsUpload IS NULL) and EmpID<>'' and [Deleted]<>1 ORDER BY TEmployee.EmployeeID";
            DataTable dt = SQLHelper.QueryDataTable(strSQLStatement, hash);
            return dt;
        }

        /// <summary>
        /// Turns a SQL-style literal into a plain value: it trims, drops a leading N or n before a
        /// quote, strips the surrounding quotes and undoubles embedded quotes. For example, "
        /// N'a''b' " becomes a'b, and an unquoted 1 stays 1.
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
         

        public override bool Update(DataTable dt)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                // Each ID is followed by a comma; UPDATEIsUpload removes the final one.
                stringBuilder.Append(dr["EmployeeID"]?.ToString() + ",");
            }
            return UPDATEIsUpload(stringBuilder.ToString());
        }
         

        /// <summary>
        /// An empty list returns false without touching the database. Every item must be a string,
        /// or the foreach cast throws.
        /// </summary>
        public override bool Update(ArrayList dataID)
        {
            if (dataID.Count == 0)
            {
                return false;
            }
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            foreach (string item in dataID)
            {
                stringBuilder.Append(item + ",");
            }
            return UPDATEIsUpload(stringBuilder.ToString());
        }

        /// <summary>
        /// Removes the trailing comma and splices the list into IN(...): "5,7," becomes IN(5,7). An
        /// empty string, as produced from an empty table, makes Substring throw.
        /// </summary>
        private bool UPDATEIsUpload(string dataID)
        {
            Hashtable hash = new Hashtable();
            string tempEventID = dataID.Substring(0, dataID.Length - 1);
            string strDBString = "UPDATE TEmployee SET IsUpload = 1 WHERE EmployeeID IN(" + tempEventID + ")";
            return SQLHelper.Execute(strDBString, hash);
        }

        /**
      * 更新是否上传
      */
        public override bool Update(string dataID)
        {
            Hashtable hash = new Hashtable();
            hash["EmployeeID"] = dataID;
            string strDBString = "UPDATE TEmployee SET IsUpload = 1 WHERE EmployeeID=@EmployeeID";
            return SQLHelper.Execute(strDBString, hash);
        }
    }
}
