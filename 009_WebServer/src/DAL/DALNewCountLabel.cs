/*
 * Reads and clears the per-map employee entries in TMapCountTemp that belong to TUserMap objects.
 * GetAllNewCountLabel returns the maps of one MapType together with their entries. The delete
 * methods remove entries by map, by employee, or by both. Null arguments are replaced with empty
 * strings, which then match only rows holding empty values.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WebServer.DAL
{
    public class DALNewCountLabel
    {
        /// <summary>
        /// 获取所有人数显示地图信息
        /// </summary>
        /// <returns></returns>
        public DataSet GetAllNewCountLabel(string MapType = "NewCountLabel")
        {
            String sql = "SELECT * FROM TUserMap tm WHERE tm.MapType=@MapType";
            // The second statement makes the DataSet carry two result sets: the maps of the type
            // first, then the entries whose MapObjID belongs to those maps. Both statements share
            // @MapType.
            sql += " SELECT tct.MapObjID, tct.EmpID, tct.EventStamp, tct.EventTime, tct.SysTime,tct.Field, tct.[Name] FROM TMapCountTemp tct WHERE tct.MapObjID IN (SELECT tm.id FROM TUserMap tm WHERE tm.MapType=@MapType)";

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@MapType", SqlDbType.NVarChar);
            parameters[0].Value = (object)MapType ?? "";

            return DBSys.Query(sql, parameters);
        }

        /// <summary>
        /// 清除一组的人的指定地图数据
        /// </summary>
        /// <returns></returns>
        public bool ClearOneMapObjEmpCount(string mapObjID)
        {
            String sql = "DELETE FROM TMapCountTemp WHERE MapObjID=@MapObjID";

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@MapObjID", SqlDbType.NVarChar);
            parameters[0].Value = (object)mapObjID ?? "";

            return DBSys.ExecuteParameter(sql, parameters);
        }

        /// <summary>
        /// 删除所有地图中指定员工数据
        /// </summary>
        /// <returns></returns>
        public bool DeleteAllMapObjOneEmpCount(string empid)
        {
            // This one-argument overload removes the employee from every map; the two-argument
            // overload below limits the removal to one map.
            String sql = "DELETE FROM TMapCountTemp WHERE EmpID=@EmpID";

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@EmpID", SqlDbType.NVarChar);
            parameters[0].Value = (object)empid ?? "";

            return DBSys.ExecuteParameter(sql, parameters);
        }

        /// <summary>
        /// 删除指定地图中指定员工数据
        /// </summary>
        /// <returns></returns>
        public bool DeleteAllMapObjOneEmpCount(string mapid,string empid)
        {
            // Both conditions must hold, so other maps keep this employee and other employees keep
            // this map.
            String sql = "DELETE FROM TMapCountTemp WHERE MapObjID=@MapObjID and EmpID=@EmpID";

            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@MapObjID", SqlDbType.NVarChar);
            parameters[1] = new SqlParameter("@EmpID", SqlDbType.NVarChar);
            parameters[0].Value = (object)mapid ?? "";
            parameters[1].Value = (object)empid ?? "";

            return DBSys.ExecuteParameter(sql, parameters);
        }
    }
}
