/*
 * Subclass of TBaseDB that keeps the connection string it is given and builds OleDb connections
 * from it. GetConn stores each new connection in the static conn field, which all TBaseDB
 * instances share, and returns it unopened. The members here hide the base ones rather than
 * override them, so a call through a TBaseDB reference, as TDataBase makes, reaches the base async
 * SQL Server methods.
 */
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Collections;
using System.Data.Common;

namespace NorleVo
{
    internal class TOracle : TBaseDB
    {
        #region Overrides of BizDB
        public TOracle(string vConnStr)
        {
            m_ConnStr = vConnStr;
        }
        #region Overrides of TBaseDB

        public new DbConnection GetConn()
        {
            TBaseDB.conn = new OleDbConnection(this.m_ConnStr);
            return TBaseDB.conn;
        }
        #endregion

        public ArrayList Select(string sql)
        {
            return this.Select(sql, (Hashtable)null);
        }

        public new ArrayList Select(string sql, Hashtable args)
        {
            DataTable data = new DataTable();
            return PublicFunc.DataTable2ArrayList(data);
        }

        /// <summary>
        /// 执行更新操作
        /// </summary>
        /// <param name="sql">带参数SQL语句</param>
        /// <param name="args">参数集合</param>
        /// <returns>True：成功 False：失败</returns>
        public new bool Execute(string sql, Hashtable args)
        {
            return false;
        }
        /// <summary>
        /// 执行更新操作并获取插入的记录ID
        /// </summary>
        /// <param name="sql">带参数SQL语句</param>
        /// <param name="args">参数集合</param>
        /// <returns>0：失败 非0：成功</returns>
        public new int ExecuteWithid(string sql, Hashtable args)
        {
            return 0;
        }
        #endregion
    }
}
