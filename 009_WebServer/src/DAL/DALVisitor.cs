/*
 * DALVisitor manages the list of ACCESSID values in TVisitorAcs and reads the TACCESS groups.
 * DAVisitor inserts one Visitor row from an MVisitor. Add and remove calls go through
 * DBSys.ExecuteParameter and discard its result, so callers get no success flag. List methods
 * return the ArrayList from DBSys.Select, with group names taken from TACCESS by joining on
 * ACCESSID.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace WebServer.DAL
{
    public class DALVisitor
    {
        public static DataTable SelectAccess(String acs)
        {
            String sql = "select * FROM TVisitorAcs where ACCESSID=@ACCESSID";

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@ACCESSID", SqlDbType.NVarChar);
            // A null id is bound as DBNull, and ACCESSID=NULL matches no rows under default
            // ANSI_NULLS, so the result is then empty.
            parameters[0].Value = (object)acs ?? DBNull.Value;

            DataTable table = DBSys.QueryDataTable(sql, parameters);
            return table;
        }

        public static void AddAccess(String acs)
        {
            // Nothing here prevents the same ACCESSID from being added twice.
            String sql = "insert into TVisitorAcs (ACCESSID) VALUES (@ACCESSID)";

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@ACCESSID", SqlDbType.NVarChar);
            parameters[0].Value = (object)acs ?? DBNull.Value;

            DBSys.ExecuteParameter(sql, parameters);
        }

        public static void RemoveAccess(String id)
        {
            String sql = "delete TVisitorAcs where ACCESSID=@ACCESSID";

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@ACCESSID", SqlDbType.NVarChar);
            parameters[0].Value = (object)id ?? DBNull.Value;

            DBSys.ExecuteParameter(sql, parameters);
        }

        /// <summary>
        /// 时段集合表
        /// </summary>
        /// <returns></returns>
        public static ArrayList Query()
        {
            // The inner join keeps only TVisitorAcs entries that still exist in TACCESS. GetAcs
            // runs the same statement.
            String sql = "select t.ACCESSID,s.AccessName,s.UpAccessID from TVisitorAcs t inner join TACCESS s on t.ACCESSID=s.ACCESSID";
            ArrayList array = DBSys.Select(sql, null);
            return array;
        }

        /// <summary>
        /// 权限组列表数据信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static System.Collections.ArrayList GetACSData(System.Collections.Hashtable data)
        {
            string ACCESSID = "";
            // The filter is added only for a non-empty ACCESSID; otherwise every group is
            // returned.
            if (data.Contains("ACCESSID")) ACCESSID = data["ACCESSID"].ToString();
            // An UpAccessID of 0 is reported as -1. Each row also gets an id equal to ACCESSID and
            // a fixed img value.
            string sql = @"select case when UpAccessID=0 then -1 else UpAccessID end as UpAccessID,
                    ACCESSID,AccessName,ACCESSID as id , 'group.png' as img from TACCESS";
            if (ACCESSID != "")
            {
                sql += " where ACCESSID = @ACCESSID";
            }
            // The hashtable itself is passed to DBSys.Select as its parameter argument; no
            // SqlParameter is built here for @ACCESSID.
            System.Collections.ArrayList array = DBSys.Select(sql, data);
            return array;
        }

        public static System.Collections.ArrayList GetAcs()
        {
            string sql = "select t.ACCESSID,s.AccessName,s.UpAccessID from TVisitorAcs t inner join TACCESS s on t.ACCESSID=s.ACCESSID";
            System.Collections.ArrayList array = DBSys.Select(sql, null);
            return array;
        }
    }

    public class DAVisitor
    {

        /// <summary>
        /// 添加一位访客
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static bool AddVisitor(Model.MVisitor m)
        {
            // Writes 18 columns from MVisitor; QRCode, Photo and VisitorReason are not stored.
            string sql = @"INSERT INTO Visitor(EmpID,[Name],Phone,LicensePlate,Department,Entourage,STime,ETime,RespondentsPosition,RespondentsPhone,RespondentsName,Sex,Nation,Person,Issue,Birthday,TermOfValidity,[Address]) VALUES(@EmpID,@Name,@Phone,@LicensePlate,@Department,@Entourage,@STime,@ETime,@RespondentsPosition,@RespondentsPhone,@RespondentsName,@Sex,@Nation,@Person,@Issue,@Birthday,@TermOfValidity,@Address)";

            SqlParameter[] parameters = new SqlParameter[18];
            parameters[0] = new SqlParameter("@EmpID", SqlDbType.NVarChar, 50);
            parameters[1] = new SqlParameter("@Name", SqlDbType.NVarChar, 50);
            parameters[2] = new SqlParameter("@Phone", SqlDbType.NVarChar, 50);
            parameters[3] = new SqlParameter("@LicensePlate", SqlDbType.NVarChar, 50);
            parameters[4] = new SqlParameter("@Department", SqlDbType.NVarChar, 50);
            parameters[5] = new SqlParameter("@Entourage", SqlDbType.NVarChar, 100);
            // STime and ETime are strings in MVisitor but bound as DateTime, so SqlClient converts
            // them when the command runs and they must parse as dates.
            parameters[6] = new SqlParameter("@STime", SqlDbType.DateTime, 23);
            parameters[7] = new SqlParameter("@ETime", SqlDbType.DateTime, 23);
            parameters[8] = new SqlParameter("@RespondentsPosition", SqlDbType.NVarChar, 100);
            parameters[9] = new SqlParameter("@RespondentsPhone", SqlDbType.NVarChar, 50);
            parameters[10] = new SqlParameter("@RespondentsName", SqlDbType.NVarChar, 50);
            parameters[11] = new SqlParameter("@Sex", SqlDbType.NVarChar, 50);
            parameters[12] = new SqlParameter("@Nation", SqlDbType.NVarChar, 50);
            parameters[13] = new SqlParameter("@Person", SqlDbType.NVarChar, 50);
            parameters[14] = new SqlParameter("@Issue", SqlDbType.NVarChar, 50);
            parameters[15] = new SqlParameter("@Birthday", SqlDbType.NVarChar, 50);
            parameters[16] = new SqlParameter("@TermOfValidity", SqlDbType.NVarChar, 50);
            parameters[17] = new SqlParameter("@Address", SqlDbType.NVarChar, 100);

            // Values are bound as they are. Unlike the ?? guards elsewhere in DAL, nothing here
            // replaces a null property.
            parameters[0].Value = m.EmpID;
            parameters[1].Value = m.Name;
            parameters[2].Value = m.Phone;
            parameters[3].Value = m.LicensePlate;
            parameters[4].Value = m.Department;
            parameters[5].Value = m.Entourage;
            parameters[6].Value = m.STime;
            parameters[7].Value = m.ETime;
            parameters[8].Value = m.RespondentsPosition;
            parameters[9].Value = m.RespondentsPhone;
            parameters[10].Value = m.RespondentsName;
            parameters[11].Value = m.Sex;
            parameters[12].Value = m.Nation;
            parameters[13].Value = m.Person;
            parameters[14].Value = m.Issue;
            parameters[15].Value = m.Birthday;
            parameters[16].Value = m.TermOfValidity;
            parameters[17].Value = m.Address;

            return DBSys.ExecuteParameter(sql, parameters);
        }
    }
}
