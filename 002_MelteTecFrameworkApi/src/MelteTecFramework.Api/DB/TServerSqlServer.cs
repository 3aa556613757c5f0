/*
 * SQL Server subclass of TBaseDB that keeps the given connection string in m_ConnStr and overrides
 * GetConn to return a connection built from it, already opened. The inherited data methods use
 * TBaseDB's own string read from configuration rather than m_ConnStr.
 */
using System.Data.SqlClient;

namespace NorleVo
{
    /// <summary>
    /// SQLserver数据库链接对象
    /// </summary>
    public class TServerSql : TBaseDB
    {
        #region Overrides of BizDB
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vConnStr">链接字符串</param>
        public TServerSql(string vConnStr)
        {
            m_ConnStr = vConnStr;
        }
        #region Overrides of TBaseDB
        /// <summary>
        /// 获取数据库链接
        /// </summary>
        /// <returns></returns>
        public override System.Data.Common.DbConnection GetConn()
        {
            try
            {
                SqlConnection sqlconn;
                sqlconn = new SqlConnection(this.m_ConnStr);
                // The connection is opened synchronously and returned open, so the caller owns it
                // and must dispose it.
                sqlconn.Open();
                return sqlconn;
            }
            catch
            {

                throw;
            }
        }

        #endregion

        #endregion
    }
}
