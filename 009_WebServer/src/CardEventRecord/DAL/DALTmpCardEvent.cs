/*
 * Stores raw card events in TmpCardEvent and reads them back, oldest first, in batches. Add writes
 * one row. When GESD is positive, Add first replaces the model's Other with "ESD:" followed by
 * that value. QueryAllTmpCardEvent returns at most 3000 rows ordered by EventTime converted to a
 * date. Rows stay until they are deleted by ID, as DALEventRecord.AddOne and DeleteTmpCardEvent
 * do.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using WebServer.CardEventRecord.Model;

namespace WebServer.CardEventRecord.DAL
{
    public class DALTmpCardEvent
    {
        /// <summary>
        /// Held as an instance field, so each DALTmpCardEvent carries its own copy of the insert
        /// text.
        /// </summary>
        string strAddSql = @"INSERT INTO TmpCardEvent(ID,Serial,EventTime,CardNo,Reader,EventType,Other,PhotoFileName,HTMP,HttpEventType,ESD,DoorIndex)
                            VALUES (@ID,@Serial,@EventTime,@CardNo,@Reader,@EventType,@Other,@PhotoFileName,@HTMP,@HttpEventType,@ESD,@DoorIndex)";
        /// <summary>
        /// 添加临时记录
        /// </summary>
        /// <param name="m">数据库类MTmpCardEvent</param>
        /// <returns>返回一个布尔值</returns>
        public bool Add(MTmpCardEvent m)
        {
            try
            {
                SqlParameter[] parameters =
            {
                new SqlParameter("@ID",SqlDbType.NVarChar,50),
                new SqlParameter("@Serial",SqlDbType.NVarChar,50),
                new SqlParameter("@EventTime",SqlDbType.NVarChar,50),
                new SqlParameter("@CardNo",SqlDbType.NVarChar,50),
                new SqlParameter("@Reader",SqlDbType.Int,10),
                new SqlParameter("@EventType",SqlDbType.Int,10),
                new SqlParameter("@Other",SqlDbType.NVarChar,100),
                new SqlParameter("@PhotoFileName",SqlDbType.NVarChar,50),
                new SqlParameter("@HTMP",SqlDbType.NVarChar,50),
                new SqlParameter("@HttpEventType",SqlDbType.Int,10),
                new SqlParameter("@ESD",SqlDbType.NVarChar,1000),
                new SqlParameter("@DoorIndex",SqlDbType.Int,10),
            };
                // This changes the caller's object, so after Add returns, m.Other holds the ESD
                // text and not the earlier value.
                if (m.GESD > 0)
                {
                    m.Other = "ESD:" + m.GESD.ToString();
                }
                parameters[0].Value = m.ID;
                parameters[1].Value = m.Serial;
                parameters[2].Value = m.EventTime;
                parameters[3].Value = m.CardNo;
                parameters[4].Value = m.Reader;
                parameters[5].Value = m.EventType;
                parameters[6].Value = m.Other;
                parameters[7].Value = m.PhotoFileName;
                parameters[8].Value = m.HTMP;
                parameters[9].Value = m.HttpEventType;
                parameters[10].Value = m.ESD;
                parameters[11].Value = m.DoorIndex;
                return DBSys.ExecuteParameter(strAddSql, parameters);
            }
            catch (Exception)
            {
                // Any failure, including a duplicate ID, comes back as false with no detail.
                return false;
            }
        }
        /// <summary>
        /// 查询所有临时记录
        /// </summary>
        /// <returns></returns>
        public DataTable QueryAllTmpCardEvent()
        {
            // EventTime is stored as text, so every stored value must convert to DATETIME or the
            // whole query fails; with 5000 rows, a call returns the oldest 3000.
            string sql = @"SELECT top 3000 * FROM TmpCardEvent ORDER BY CONVERT(DATETIME,EventTime)  ASC";
            return DBSys.QueryDataTable(sql);
        }


    }
}
