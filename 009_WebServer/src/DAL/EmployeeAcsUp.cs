/*
 * Reads and saves an employee's access rights, which the code keeps in one of two forms: a group
 * ID in TEmployee.ACCESSID, or per-door rows in TEmpAccess with ACCESSID set to -1. Each
 * SaveEmpAcsUp overload clears the other form in the same SQL batch and then refreshes the
 * in-memory data through MemoryTBHandle. The query methods list groups and door time periods for
 * selection, optionally filtered by a substring key bound as a parameter. They also return the
 * employee's current rights.
 */
using System;
using System.Collections;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace WebServer.DAL
{
    /// <summary>
    /// 人员面板：权限升级
    /// </summary>
    public class DAEmpAcsUp
    {
        /// <summary>
        /// 查询所有权限：以ACCESSID键名,以AccessName值名。
        /// </summary>
        public DataTable QueryAllAcs(string key)
        {
            // The @key parameter is always added; when key is empty the SQL text simply doesn't
            // reference it. ACCESSID 1 is excluded from the list.
            string sqlwhere = "";
            if (!string.IsNullOrEmpty(key))
            {
                sqlwhere = @" and t.AccessName like '%' + @key + '%'";
            }
            string sql = @"SELECT t.ACCESSID, t.AccessName FROM TACCESS t WHERE t.ACCESSID<>1" + sqlwhere + @" ORDER BY t.ACCESSID";
            SqlParameter[] parms ={
                                  new SqlParameter("@key",System.Data.SqlDbType.NVarChar)
                                  };
            // key ?? "" gives the parameter a non-null value even when key is null.
            parms[0].Value = key ?? "";
            return DBSys.QueryDataTable(sql, parms);
        }


        /// <summary>
        /// Door names containing '{' are decoded with APExternal.Decode. When that yields a
        /// Hashtable, the name is rebuilt from its In and Out entries, e.g. In="A", Out="B" gives
        /// "进:A,出:B". Any other result, or an exception while decoding, returns the name unchanged.
        /// </summary>
        string DoorNameHandle(string doorName)
        {
            if (doorName.Contains("{"))
            {
                try
                {
                    Hashtable ht = APExternal.Decode(doorName) as Hashtable;
                    if (ht!=null)
                    {
                       return "进:" + APExternal.ToString(ht["In"],"") + ",出:" + APExternal.ToString(ht["Out"],"");
                    }
                }
                catch
                {
                   
                }
            }
            return doorName;
        }
        /// <summary>
        /// 查询所有门时间段：时间段ID、时间段名、门名、控制器名。
        /// </summary>
        public DataTable QueryAllDoorTime(string key)
        {
            string sqlwhere = "";
            if (!string.IsNullOrEmpty(key))
            {
                // The filter applies to the joined result. A key therefore matches the time-period
                // name, the controller name, or the raw door name before DoorNameHandle rewrites
                // it.
                sqlwhere = @" where a.DoorTimeName like '%' + @key + '%' or t.Name like '%' + @key + '%' or td.DoorName like '%' + @key + '%'";
            }
            // Only periods with Deleted=0 are read, and the inner joins drop any period whose
            // controller or door row is missing.
            string sql = @"SELECT a.ID, a.DoorTimeName,td.DoorName,t.[Name] FROM (SELECT tt.ID, tt.ControlID, tt.DoorID,tt.DoorTimeName FROM TDoorTime tt WHERE tt.[Deleted]=0)a 
JOIN TControl t ON t.ControlID=a.ControlID
JOIN TDoor td ON a.DoorID=td.DoorID" + sqlwhere;
            SqlParameter[] parms ={
                                  new SqlParameter("@key",System.Data.SqlDbType.NVarChar)
                                  };
            parms[0].Value = key ?? "";
            DataTable dt = DBSys.QueryDataTable(sql, parms);
            // DoorName values are rewritten in place in the returned table after the query.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    dr["DoorName"] = DoorNameHandle(APExternal.ToString(dr["DoorName"], ""));
                }
            }
            return dt;
        }

        /// <summary>
        /// 按员工ID查询员工权限
        /// </summary>
        public DataTable QueryEmpAcs(int EmployeeID)
        {
            // The LEFT JOIN keeps every TEmpAccess row of the employee. DoorTimeID is null when no
            // TDoorTime row has the same DoorID and an Item equal to TzItem.
            string sql = @"SELECT ta.AccessNID, ta.[Type], tt.ID AS DoorTimeID FROM TEmpAccess ta LEFT JOIN TDoorTime tt ON (tt.DoorID = ta.DoorID AND tt.Item=ta.TzItem) WHERE ta.EmployeeID=" + EmployeeID.ToString();
            return DBSys.QueryDataTable(sql);
        }

        /// <summary>
        /// 按员工ID查询员工权限是否有人事权限
        /// </summary>
        public DataTable QueryOneEmpAcs(int EmployeeID)
        {
            // Returns one ACCESSID row when the employee's ACCESSID exists in TACCESS, otherwise
            // an empty table. After the row-based SaveEmpAcsUp sets ACCESSID to -1, the result is
            // empty unless TACCESS holds ID -1.
            string sql = @"SELECT t.ACCESSID FROM TACCESS t JOIN (SELECT ACCESSID FROM TEmployee WHERE EmployeeID=" + EmployeeID.ToString() + @")a ON t.ACCESSID=a.ACCESSID";
            return DBSys.QueryDataTable(sql);
        }

        /// <summary>
        /// 按员工ID保存员工权限：清除原有权限后批量插入
        /// </summary>
        /// <param name="EmployeeID">员工ID</param>
        /// <param name="dt">插入记录集，可以为空</param>
        public bool SaveEmpAcsUp(int EmployeeID, DataTable dt)
        {
            // One batch switches the employee to per-door mode: ACCESSID becomes -1 and the old
            // TEmpAccess rows are deleted before the new ones are copied in. A false result from
            // the bulk copy comes after this delete has already run.
            string sql = "UPDATE TEmployee SET ACCESSID = -1 WHERE EmployeeID=" + EmployeeID.ToString() + @" DELETE FROM TEmpAccess WHERE EmployeeID=" + EmployeeID.ToString();
            if (DBSys.Execute(sql))
            {
                MemoryTBHandle.VEmployee.EditEmpACS(EmployeeID.ToString(), -1);
                bool isOk = DBSys.SqlBulkCopyByDatatable("TEmpAccess", dt);
                if (isOk)
                {
                    // The access cache reloads only after a successful copy.
                    MemoryTBHandle.AcsHandle.QueryData();
                }
                return isOk;
            }
            return false;
        }

        /// <summary>
        /// 权限组别。关联权限
        /// </summary>
        /// <param name="EmployeeID">员工ID</param>
        /// <param name="ACCESSID">权限组ID</param>
        public bool SaveEmpAcsUp(int EmployeeID, int ACCESSID)
        {
            // Mirrors the row-based overload. ACCESSID is set to the group and any per-door rows
            // are deleted in the same batch, leaving the employee with only the group form.
            string sql = "UPDATE TEmployee SET ACCESSID = " + ACCESSID.ToString() + " WHERE EmployeeID=" + EmployeeID.ToString() + @" DELETE FROM TEmpAccess WHERE EmployeeID=" + EmployeeID.ToString();

            if (DBSys.Execute(sql))
            {
                MemoryTBHandle.VEmployee.EditEmpACS(EmployeeID.ToString(), ACCESSID);
                MemoryTBHandle.AcsHandle.QueryData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// 按员工ID查询员工权限及权限名称
        /// </summary>
        /// <param name="EmployeeID">员工ID</param>
        public DataTable QueryEmpAcsAccessName(int EmployeeID)
        {
            SqlParameter[] parms ={
                                  new SqlParameter("@EmployeeID",System.Data.SqlDbType.Int)
                                  };
            parms[0].Value = EmployeeID;
            // EmployeeID is bound as @EmployeeID. The inner JOIN keeps only rows whose AccessNID
            // has a TACCESS entry, which supplies AccessName.
            string sql = @"SELECT a.EmpAcsID, a.EmployeeID, a.AccessNID, a.ControlID, t.AccessName FROM (SELECT EmpAcsID, EmployeeID, AccessNID, ControlID FROM TEmpAccess WHERE EmployeeID=@EmployeeID)a JOIN TACCESS AS t ON a.AccessNID=t.ACCESSID";
            return DBSys.QueryDataTable(sql, parms);
        }
    }
}
