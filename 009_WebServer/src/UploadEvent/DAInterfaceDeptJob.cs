/*
 * Reads and writes department rows in TDeptA and job rows in TJob through SQLHelper. Lookups pass
 * their filters as named values in a Hashtable and turn a department code, department name or job
 * name into its ID, returning an empty string when no row matches. Add, update and delete build
 * typed SqlParameter arrays. They return 1 when SQLHelper.ExecuteSql reports at least one affected
 * row and 0 otherwise, and they log any exception through UploadLog instead of throwing it.
 * Department updates and deletes pick their key by whether Deptcode is set, and write -1 into the
 * other key so the OR in the WHERE clause rests on one column.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace UploadEvent
{
    /// <summary>
    /// Holds no state: each call runs its own statement, so one instance can serve any number of
    /// calls.
    /// </summary>
    public class DAInterfaceDeptJob
    {
        /// <summary>
        /// 查询用户部门
        /// </summary>
        /// <returns></returns>
        public DataTable QueryDept(string DeptID, string Deptcode)
        {
            // DeptID takes priority over Deptcode when both are given. With neither, where stays
            // empty and the query returns every department.
            string where = "";
            Hashtable parms = new Hashtable();
            if (!string.IsNullOrEmpty(DeptID))
            {
                where = " where ta.DeptID=@DeptID";
                parms["DeptID"] = DeptID;
            }
            else if (!string.IsNullOrEmpty(Deptcode))
            {
                where = " where ta.Deptcode=@Deptcode";
                parms["Deptcode"] = Deptcode;
            }

            string strSql = "SELECT ta.DeptID, ta.UpDeptID, ta.DeptLevel, ta.DeptName,ta.Deptcode FROM TDeptA ta" + where;
            DataTable dt = SQLHelper.QueryDataTable(strSql, parms);
            return dt;
        }
        /// <summary>
        /// DeptName或Deptcode转换为DeptID
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public string QueryDeptID(MDept m)
        {
            string where = "";
            Hashtable parms = new Hashtable();
            // Deptcode takes priority, and the name is used only when the code is null or empty.
            // For example, code "D01" with name "Sales" looks up by "D01" alone.
            if (string.IsNullOrEmpty(m.Deptcode))
            {
                where = "ta.DeptName=@DeptName";
                parms["DeptName"] = m.DeptName;
            }
            else
            {
                where = "ta.Deptcode=@Deptcode";
                parms["Deptcode"] = m.Deptcode;
            }
            string strSql = "SELECT ta.DeptID, ta.UpDeptID, ta.DeptLevel, ta.DeptName,ta.Deptcode FROM TDeptA ta where " + where;
            DataTable dt = SQLHelper.QueryDataTable(strSql,parms);
            // With no match it returns an empty string. The query has no ORDER BY, so with several
            // matches the first row the database returns decides the ID.
            if(dt!=null && dt.Rows.Count>0)
            {
                return dt.Rows[0]["DeptID"].ToString();
            }
            return "";
        }
        /// <summary>
        /// Resolves a parent department's code to its DeptID with the same code lookup as
        /// QueryDeptID. It selects only DeptID and returns an empty string when nothing matches.
        /// </summary>
        public string UpDeptcodeToDeptID(string UpDeptcode)
        {
            Hashtable parms = new Hashtable();              
            parms["Deptcode"] = UpDeptcode;
            string strSql = "SELECT ta.DeptID FROM TDeptA ta where ta.Deptcode=@Deptcode";
            DataTable dt = SQLHelper.QueryDataTable(strSql, parms);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0]["DeptID"].ToString();
            }
            return "";
        }
        /// <summary>
        /// 查询职位
        /// </summary>
        /// <returns></returns>
        public DataTable QueryJob()
        {
            string strSql = "SELECT JobID, JobName FROM TJob";
            DataTable dt = SQLHelper.QueryDataTable(strSql);
            return dt;
        }
        /// <summary>
        /// 新增部门
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public int AddDept(MDept m)
        {
            try
            {
                // DeptID is not in the column list, so the insert supplies only the parent ID,
                // level, code and name.
                string strSql = "INSERT INTO TDeptA(UpDeptID,DeptLevel,Deptcode,DeptName) VALUES(@UpDeptID,@DeptLevel,@Deptcode,@DeptName)";
                SqlParameter[] parms = new[] { new SqlParameter("@UpDeptID", SqlDbType.Int),
                                               new SqlParameter("@DeptLevel",SqlDbType.Int),
                                               new SqlParameter("@Deptcode", SqlDbType.NVarChar,50),
                                               new SqlParameter("@DeptName", SqlDbType.NVarChar,50)};
                parms[0].Value = m.UpDeptID;
                parms[1].Value = m.DeptLevel;
                parms[2].Value = m.Deptcode;
                parms[3].Value = m.DeptName;
                // Returns 1 when at least one row was inserted. It returns 0 when none was or when
                // anything throws, and the exception message goes to UploadLog rather than to the
                // caller.
                return SQLHelper.ExecuteSql(strSql, parms) > 0 ? 1 : 0;

            }
            catch (Exception er)
            {
                UploadLog.SetLog("AddDept：" + er.Message);
            }
            return 0;
        }
        /// <summary>
        /// 编辑部门
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public int UpdateDept(MDept m)
        {
            try
            {
                string valueDeptcode = "";
                string OldDeptName = m.OldDeptName;
                // With no new Deptcode, the row is found by OldDeptName and OldDeptcode becomes
                // -1. With a Deptcode, it is found by OldDeptcode and OldDeptName becomes -1.
                // Example: Deptcode "D02" with OldDeptcode "D01" gives WHERE DeptName='-1' OR
                // Deptcode='D01'.
                if (string.IsNullOrEmpty(m.Deptcode))
                {
                    valueDeptcode = "-1";
                }
                else
                {
                    valueDeptcode = m.OldDeptcode;
                    OldDeptName = "-1";
                }
                // Every matching row is overwritten, including its Deptcode and DeptName, so two
                // rows sharing the old key both change.
                string strSql = "UPDATE TDeptA SET UpDeptID = @UpDeptID,DeptLevel = @DeptLevel,Deptcode = @Deptcode,DeptName = @DeptName WHERE DeptName=@OldDeptName OR Deptcode=@OldDeptcode";
                SqlParameter[] parms = new[] { new SqlParameter("@UpDeptID", SqlDbType.Int),
                                               new SqlParameter("@DeptLevel",SqlDbType.Int),
                                               new SqlParameter("@Deptcode", SqlDbType.NVarChar,50),
                                               new SqlParameter("@DeptName", SqlDbType.NVarChar,50),
                                               new SqlParameter("@OldDeptName", SqlDbType.NVarChar,50),
                                               new SqlParameter("@OldDeptcode", SqlDbType.NVarChar,50)};
                parms[0].Value = m.UpDeptID;
                parms[1].Value = m.DeptLevel;
                parms[2].Value = m.Deptcode;
                parms[3].Value = m.DeptName;
                // A null old key is sent as an empty string, which matches only rows whose name or
                // code is empty.
                parms[4].Value = OldDeptName ?? "";
                parms[5].Value = valueDeptcode ?? "";
                return SQLHelper.ExecuteSql(strSql, parms) > 0 ? 1 : 0;

            }
            catch (Exception er)
            {
                UploadLog.SetLog("UpdateDept：" + er.Message);
            }
            return 0;
        }
        /// <summary>
        /// 删除部门
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public int DeleteDept(MDept m)
        {
            try
            {
                // Writes -1 into the caller's MDept object: into Deptcode when it was empty,
                // otherwise into DeptName. The object passed in is therefore changed after the
                // call, and the delete keys on the field that was left alone.
                if (string.IsNullOrEmpty(m.Deptcode))
                {
                    m.Deptcode = "-1";
                }
                else
                {
                    m.DeptName = "-1";
                }
                // Removes, in one statement, all rows with that code or all rows with that name.
                string strSql = "DELETE FROM TDeptA WHERE Deptcode=@Deptcode OR DeptName=@DeptName";
                SqlParameter[] parms = new[] { new SqlParameter("@Deptcode", SqlDbType.NVarChar,50),
                                               new SqlParameter("@DeptName", SqlDbType.NVarChar,50)};
                parms[0].Value = m.Deptcode;
                parms[1].Value = m.DeptName;
                return SQLHelper.ExecuteSql(strSql, parms) > 0 ? 1 : 0;

            }
            catch (Exception er)
            {
                UploadLog.SetLog("DeleteDept：" + er.Message);
            }
            return 0;
        }
        /// <summary>
        /// JobName转换为JobID
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string QueryJobID(string name)
        {
            // Matches the job name exactly and returns the first JobID found, or an empty string.
            string where = "t.JobName=@JobName";
            Hashtable parms = new Hashtable();
            parms["JobName"] = name;
            string strSql = "SELECT t.JobID FROM TJob t where " + where;
            DataTable dt = SQLHelper.QueryDataTable(strSql, parms);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0]["JobID"].ToString();
            }
            return "";
        }
        /// <summary>
        /// 新增职位
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public int AddJob(MJob m)
        {
            try
            {
                string strSql = "INSERT INTO TJob(JobName) VALUES(@JobName)";
                // JobName is typed NVarChar(200), wider than the 50 used for department fields.
                SqlParameter[] parms = new[] { new SqlParameter("@JobName", SqlDbType.NVarChar,200) };
                parms[0].Value = m.JobName;
                return SQLHelper.ExecuteSql(strSql, parms) > 0 ? 1 : 0;

            }
            catch (Exception er)
            {
                UploadLog.SetLog("AddDept：" + er.Message);
            }
            return 0;
        }
        /// <summary>
        /// 编辑职位
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public int UpdateJob(MJob m)
        {
            try
            {
                // Renames every TJob row whose name equals OldJobName, and returns 1 if any row
                // changed.
                string strSql = "UPDATE TJob SET JobName = @JobName WHERE JobName=@OldJobName";
                SqlParameter[] parms = new[] { new SqlParameter("@JobName", SqlDbType.NVarChar,200),new SqlParameter("@OldJobName", SqlDbType.NVarChar,200) };
                parms[0].Value = m.JobName;
                parms[1].Value = m.OldJobName;
                return SQLHelper.ExecuteSql(strSql, parms) > 0 ? 1 : 0; 

            }
            catch (Exception er)
            {
                UploadLog.SetLog("UpdateDept：" + er.Message);
            }
            return 0;
        }
        /// <summary>
        /// 删除职位
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public int DeleteJob(MJob m)
        {
            try
            {
                // Deletes every job with this name. It returns 0 when none existed or when the
                // statement failed.
                string strSql = "DELETE FROM TJob WHERE JobName=@JobName";
                SqlParameter[] parms = new[] { new SqlParameter("@JobName", SqlDbType.NVarChar,200) };
                parms[0].Value = m.JobName;
                return SQLHelper.ExecuteSql(strSql, parms) > 0 ? 1 : 0;

            }
            catch (Exception er)
            {
                UploadLog.SetLog("DeleteDept：" + er.Message);
            }
            return 0;
        }
    }
}
