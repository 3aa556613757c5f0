/*
 * Synchronous front end for the database layer: each query and update method blocks the calling
 * thread while the async methods of a TBaseDB, created lazily by GetSQLConn, do the work. A static
 * semaphore of 50 permits, shared by all instances in the process, limits how many of these calls
 * run at once. Each gated method waits before the call and releases in finally, so the permit
 * comes back even when the inner call throws. Server checks, database creation and connection
 * saving are passed to a TCheckDB, and their results are turned into strings.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace NorleVo
{
    /// <summary>
    /// 更新评定数据库状态的委派
    /// </summary>
    /// <param name="message">信息</param>
    /// <param name="error">错误提示</param>
    public delegate void BuildNotifyEvent(string message, string error);
    public class TDataBase
    {
        /// <summary>
        /// 当前数据库
        /// </summary>
        public readonly static string sqlDB = "SqlServer";
        /// <summary>
        /// 当前数据库链接
        /// </summary>
        private static readonly string connectionString = ConfigurationManager.ConnectionStrings["SQL"].ConnectionString;

        /// <summary>
        /// 添加数据库并发控制信号量
        /// </summary>
        private static readonly SemaphoreSlim _dbSemaphore = new SemaphoreSlim(50, 50);

        /// <summary>
        /// 基本数据库操作对象
        /// </summary>
        private TBaseDB m_dataBase;
        /// <summary>
        /// 评定数据库检测对象
        /// </summary>
        private TCheckDB m_check;

        /// <summary>
        /// 数据库状态改变事件
        /// </summary>
        
        public event BuildNotifyEvent build_event;

        #region "SQL数据库操作类"
        /// <summary>
        /// 初始化对象
        /// </summary>
        public TDataBase()
        {
            // m_check is created here, while m_dataBase waits until GetSQLConn is first called.
            m_check = new TCheckDB();
        }
        /// <summary>
        /// 检测数据库服务器状态
        /// </summary>
        /// <returns>返回"" 判断正常，其它为判断状态</returns>
        public string checkSvrStatus()
        {
            // Handlers attached to build_event are passed to the check. An empty string passes
            // through; anything else gets "@" and the last error appended, so "x" with last error
            // "y" yields "x@y".
            string ret = m_check.checkSvrStatus(build_event);
            if (ret == "")
                return "";
            else
                return ret + "@" + m_check.GetLastError();
        }

        /// <summary>
        /// 检测数据库是否存在
        /// </summary>
        /// <returns>-1：异常 0：不存在 1：存在</returns>
        public string CheckDataExists(string svr, string dbname, string cnntype, string dbpath, string usr, string psw)
        {
            return m_check.CheckDataExists(svr, dbname,  cnntype,  dbpath,  usr,  psw).ToString();
        }

        /// <summary>
        /// 检测SQL数据库连接状态及是否存在
        /// </summary>
        /// <returns>-2：连接字符串无效 -1：异常 0：不存在 1：存在</returns>
        public string CheckSQLDataExists(string svr, string dbname, string cnntype, string dbpath, string usr, string psw)
        {
            // dbpath is accepted but not forwarded here, nor in SaveSQLconnect.
            return m_check.BuildDataCheck(svr, dbname, cnntype, usr, psw).ToString();
        }
        /// <summary>
        /// 检测SQL数据库连接状态及是否存在
        /// </summary>
        /// <returns>-2：连接字符串无效 -1：异常 0：不存在 1：存在</returns>
        public string CheckSQLDataExistsString(string data)
        {
            return m_check.ConnectStringCheck(data).ToString();
        }
        /// <summary>
        /// 保存链接信息
        /// </summary>
        /// <returns>-2：连接字符串无效 -1：异常 0：不存在 1：存在</returns>
        public string SaveSQLconnect(string svr, string dbname, string cnntype, string dbpath, string usr, string psw)
        {
            return m_check.SaveSQLconnect(svr, dbname, cnntype, usr, psw).ToString();
        }
        /// <summary>
        /// 保存链接信息
        /// </summary>
        /// <returns>-2：连接字符串无效 -1：异常 0：不存在 1：存在</returns>
        public string SaveSQLconnectString(string data)
        {
            return m_check.SaveSQLconnectString(data).ToString();
        }

        /// <summary>
        /// 附加数据库
        /// </summary>
        /// <returns>"1" 成功 "0" 失败</returns>
        public string AttchDataBase(string svr, string dbname, string cnntype, string dbpath, string usr, string psw)
        {
            // Maps the check's bool to "1" or "0".
            bool ret = m_check.AttchDataBase(svr,dbname,cnntype,dbpath,usr,psw);
            if (ret == true)
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// 新建评定数据库
        /// </summary>
        /// <returns>创建评定数据库成功：""  失败：错误提示</returns>
        public string BuildData(string svr, string dbname, string cnntype, string dbpath, string usr, string psw)
        {
            // Success is the empty string and failure is the check's last error text, the same
            // convention checkUpdate uses.
            bool ret = m_check.BuildData(svr,dbname,cnntype,dbpath,usr,psw);
            if (ret == true)
                return "";
            else
                return m_check.GetLastError();
        }

        /// <summary>
        /// 数据库数据升级，已存在数据库进行改写
        /// </summary>
        /// <returns></returns>
        public int UpdateDB()
        {
            return m_check.UpdateDB();
        }

        /// <summary>
        /// 数据库检测是否需要改写数据库
        /// </summary>
        /// <returns></returns>
        public string checkUpdate()
        {
            if (m_check.checkUpdate() == true)
                return "";
            else
                return m_check.GetLastError();
        }

        /// <summary>
        /// 获取基本数据库操作对象字符串属性读取后也设置对象
        /// </summary>
        /// <returns></returns>
        internal TBaseDB GetSQLConn()
        {
            // Created once per TDataBase and reused afterwards; sqlDB is fixed to "SqlServer", so
            // only the first branch runs and the instance is always a TServerSql.
            if (m_dataBase == null)
            {
                if (sqlDB.Equals("SqlServer"))
                {
                    m_dataBase = new TServerSql(connectionString);
                }
                else if (sqlDB.Equals("Oracle"))
                {
                    m_dataBase = new TOracle(connectionString);
                }
                else
                {
                    //默认MSSQLSERVER
                    m_dataBase = new TServerSql(connectionString);
                }
            }
            return m_dataBase;
        }

        /// <summary>
        /// 执行查询（返回HashTable类型的ArrayList的结构）
        /// </summary>
        /// <param name="sql">可以带参数的SQL语句</param>
        /// <param name="args">参数集合</param>
        /// <returns>返回HashTable类型的ArrayList的结构</returns>
        public ArrayList Select(string sql, Hashtable args)
        {
            // Wait blocks this thread, without a timeout, until one of the 50 permits is free.
            _dbSemaphore.Wait();
            try
            {
                // Task.Run moves the async call to the thread pool and .Result blocks until it
                // ends; an exception from the call would arrive wrapped in AggregateException,
                // though TBaseDB catches its own.
                return Task.Run(async () =>
                    await this.GetSQLConn().Select(sql, args).ConfigureAwait(false)
                ).Result;
            }
            finally
            {
                _dbSemaphore.Release();
            }

        }

        /// <summary>
        /// 执行查询（返回HashTable类型的ArrayList的结构）
        /// </summary>
        /// <param name="sql">可以带参数的SQL语句</param>
        /// <param name="args">参数集合</param>
        /// <returns>返回HashTable类型的ArrayList的结构</returns>
        public ArrayList SelectLogin(string sql, Hashtable args)
        {
            // Same as Select but without the semaphore, so these calls are never held back by the
            // 50-permit limit and do not count towards it.
            return Task.Run(async () =>
                await this.GetSQLConn().Select(sql, args).ConfigureAwait(false)
            ).Result;
        }


        /// <summary>
        /// 执行Sql查询并得到DataSet
        /// </summary>
        /// <param name="sql">执行Sql语句</param>
        /// <returns>存储Sql返回结果的DataSet数据集对象</returns>
        public DataSet Query(string sql, SqlParameter[] sqlParameter = null)
        {
            _dbSemaphore.Wait();
            try
            {
                // A null returned by TBaseDB.Query on failure is passed on unchanged.
                return Task.Run(async () =>
                    await this.GetSQLConn().Query(sql, sqlParameter).ConfigureAwait(false)
                ).Result;
            }
            finally
            {
                _dbSemaphore.Release();
            }
        }

        /// <summary>
        /// 执行Sql查询并得到DataTable
        /// </summary>
        /// <param name="sql">执行Sql语句</param>
        /// <returns>存储Sql返回结果的dt对象</returns>
        public DataTable QueryDataTable(string sql)
        {
            _dbSemaphore.Wait();
            try
            {
                return Task.Run(async () =>
                    await this.GetSQLConn().QueryDataTable(sql).ConfigureAwait(false)
                ).Result;
            }
            finally
            {
                _dbSemaphore.Release();
            }
        }


        /// <summary>
        /// 执行Sql查询并得到DataTable
        /// </summary>
        /// <param name="sql">执行Sql语句</param>
        /// <returns>存储Sql返回结果的dt对象</returns>
        public DataTable QueryDataTableAsync(string sql,SqlParameter[] sqlParameter)
        {
            _dbSemaphore.Wait();
            try
            {
                // Despite its name, this overload blocks like the others.
                return Task.Run(async () =>
                    await this.GetSQLConn().QueryDataTable(sql, sqlParameter).ConfigureAwait(false)
                ).Result;
            }
            finally
            {
                _dbSemaphore.Release();
            }
        }
        /// <summary>
        /// 执行更新操作
        /// </summary>
        /// <param name="sql">带参数SQL语句</param>
        /// <param name="args">参数集合</param>
        /// <returns>True：成功 False：失败</returns>
        public bool Execute(string sql, Hashtable args)
        {
            _dbSemaphore.Wait();
            try
            {
                // false covers both a failed statement and one that changed no rows.
                return Task.Run(async () =>
                    await this.GetSQLConn().Execute(sql, args).ConfigureAwait(false)
                ).Result;
            }
            finally
            {
                _dbSemaphore.Release();
            }
        }

        /// <summary>
        /// 执行更新操作  更推荐的不用拼接字符串版本
        /// </summary>
        /// <param name="sql">带参数SQL语句</param>
        /// <param name="args">参数集合</param>
        /// <returns>True：成功 False：失败</returns>
        public bool ExecuteParameter(string sql, SqlParameter[] sqlParameter)
        {
            _dbSemaphore.Wait();
            try
            {
                // Binds the given SqlParameter objects directly, with no scan of the SQL text.
                return Task.Run(async () =>
                    await this.GetSQLConn().Execute(sql, sqlParameter).ConfigureAwait(false)
                ).Result;
            }
            finally
            {
                _dbSemaphore.Release();
            }

        }

        /// <summary>
        /// 执行更新操作并获取插入的记录ID
        /// </summary>
        /// <param name="sql">带参数SQL语句</param>
        /// <param name="args">参数集合</param>
        /// <returns>0：失败 非0：成功</returns>
        public int ExecuteWithid(string sql, Hashtable args)
        {
            _dbSemaphore.Wait();
            try
            {
                // 0 doubles as the failure value.
                return Task.Run(async () =>
                    await this.GetSQLConn().ExecuteWithid(sql, args).ConfigureAwait(false)
                ).Result;
            }
            finally
            {
                _dbSemaphore.Release();
            }
        }

        /// <summary>
        /// 执行存储过程，返回存储过程的返回值和影响行数。返回值通过自动添加的名为ReturnValue的参数获取。
        /// </summary>
        /// <param name="storedProcName">存储过程名</param>
        /// <param name="parameters">SQLParameters 类型的参数列表</param>
        /// <returns>int型结果</returns>
        public int RunProcedure(string storedProcName, IDataParameter[] parameters, out int rowsAffected)
        {
            _dbSemaphore.Wait();
            try
            {
                int[] ret = Task.Run(async () =>
                    await this.GetSQLConn().RunProcedure(storedProcName, parameters).ConfigureAwait(false)
                ).Result;
                // rowsAffected is set on every path that returns; both values are -1 after a
                // failure.
                rowsAffected = ret[1];
                return ret[0];
            }
            finally
            {
                _dbSemaphore.Release();
            }

        }
        /// <summary>
        /// 执行Sql查询并得到DataSet
        /// </summary>
        /// <param name="storedProcName">执行Sql语句</param>
        /// <returns>存储Sql返回结果的DataSet数据集对象</returns>
        public DataSet RunProcedure(string storedProcName, IDataParameter[] parameters, string tableName)
        {
            _dbSemaphore.Wait();
            try
            {
                return Task.Run(async () =>
                    await this.GetSQLConn().RunProcedure(storedProcName, parameters, tableName).ConfigureAwait(false)
                ).Result;
            }
            finally
            {
                _dbSemaphore.Release();
            }

        }

        /// <summary>
        /// 批量写入数据表
        /// </summary>
        /// <param name="TableName">目标表名</param>
        /// <param name="dt">数据</param>
        /// <returns></returns>
        public bool SqlBulkCopyByDatatable(string TableName, DataTable dt)
        {
            _dbSemaphore.Wait();
            try
            {
                // Bulk copies also hold a permit, for as long as the copy runs, up to its
                // 30-second timeout.
                return Task.Run(async () =>
                    await this.GetSQLConn().SqlBulkCopyByDatatable(TableName, dt).ConfigureAwait(false)
                ).Result;
            }
            finally
            {
                _dbSemaphore.Release();
            }

        }

        /// <summary>
        /// 创建Tmp临时表
        /// </summary>
        /// <returns></returns>
        public bool CreateTmpTable()
        {
            try
            {
                // Drops any existing dbo.Tmp first so that the CREATE does not fail on a table
                // that already exists.
                DropTmpTable();
                string strSQL = @"
                        CREATE TABLE [dbo].[Tmp] (
	                    [EmployeeID] [int] IDENTITY (1, 1) NOT NULL ,
	                    [EmployeeCode] [nvarchar] (50) COLLATE Chinese_PRC_CI_AS NULL
                    ) ON [PRIMARY]";
                Execute(strSQL, null);
                // Execute's result is ignored, and Execute logs SQL errors instead of throwing, so
                // true does not by itself show that the table exists.
                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// 删除Tmp临时表
        /// </summary>
        /// <returns></returns>
        public bool DropTmpTable()
        {
            try
            {
                // Drops dbo.Tmp only when it exists as a user table, so calling this when no table
                // is present does nothing.
                string strSQL = @"if exists (select 1 from dbo.sysobjects where id = object_id(N'[dbo].[Tmp]') 
                            and OBJECTPROPERTY(id, N'IsUserTable') = 1)
                            drop table [dbo].[Tmp]";
                Execute(strSQL, null);
                return true;
            }
            catch
            {
                return false;
            }

        }
        public bool SqlBatchUpdate(string TableName, DataTable dt)
        {
            return false;
        }
        
        #endregion

    }
}
