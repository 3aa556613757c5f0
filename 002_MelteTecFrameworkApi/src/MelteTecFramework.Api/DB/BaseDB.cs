/*
 * Provides the SQL Server data access that TDataBase drives: plain-text queries returning lists of
 * hashtables, DataSets or DataTables, non-query updates, stored procedure calls and bulk inserts.
 * Each query and update method opens its own SqlConnection from the "SQL" configuration entry held
 * in connectionString and disposes it before returning, while the bulk copy hands that string
 * straight to SqlBulkCopy. Every method catches any exception, sends it to SetLog and returns a
 * fallback value instead of throwing: a list, false, 0, null, a table or -1. Hashtable arguments
 * are bound by SetArgs, which scans the SQL text for @names. Stored procedure calls go through
 * BuildQueryCommand, and BuildIntCommand adds a slot for the return value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace NorleVo
{
    /// <summary>
    /// 基本数据库类
    /// </summary>
    public class TBaseDB
    {
        /// <summary>
        /// 数据库链接字符串
        /// </summary>
        protected string m_ConnStr;


        /// <summary>
        /// 全局数据库链接
        /// </summary>
        protected static DbConnection conn;
        /// <summary>
        /// 获取数据库链接（供虚拟实现）
        /// </summary>
        /// <returns></returns>
        public virtual DbConnection GetConn()
        {
            // Returns an unopened SqlConnection with no connection string; TServerSql overrides
            // this, and the data methods below never call it because they open their own
            // connections.
            return new SqlConnection();

        }

        /// <summary>
        /// Builds one text line of the form "DB:Select,SQL:&lt;text&gt;,MSG:&lt;exception&gt;" and
        /// hands it to SQLLog, which writes it on a thread-pool thread, so this call returns before
        /// the line reaches the file.
        /// </summary>
        public void SetLog(string objName, string strSql, string msg = "")
        {
            SQLLog.SetLog("DB" + ":" + objName + ",SQL:" + strSql + ",MSG:" + msg);
        }

        /// <summary>
        /// Read from the "SQL" entry of the application configuration for each new instance, before
        /// the constructor body runs; if that entry is absent the indexer yields null and
        /// construction fails with NullReferenceException. The data methods use this field, not
        /// m_ConnStr.
        /// </summary>
        private string connectionString = ConfigurationManager.ConnectionStrings["SQL"].ToString();

        /// <summary>
        /// 构造函数
        /// </summary>
        public TBaseDB()
        {

        }
        #region 基本查询、更新、插入操作
        /// <summary>
        /// 执行查询（返回HashTable类型的ArrayList的结构）
        /// </summary>
        /// <param name="sql">可以带参数的SQL语句</param>
        /// <param name="args">参数集合</param>
        /// <returns>返回HashTable类型的ArrayList的结构</returns>
        public virtual async Task<ArrayList> Select(string sql, Hashtable args)
        {
            // Rows read before an exception stay in this list, so a failure partway through
            // reading returns a partial result rather than an empty one.
            ArrayList dr = new ArrayList();

            using (SqlConnection con = new SqlConnection(connectionString))
            {               
                try
                {
                    await con.OpenAsync();
                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        cmd.CommandType = CommandType.Text;
                        // Without args the SQL runs exactly as written, so it must contain no
                        // @names that need values.
                        if (args != null)
                        {
                            SetArgs(sql, args, cmd);
                        }
                        using (var reader = await cmd.ExecuteReaderAsync())
                        {
                            while (reader.Read())
                            {
                                Hashtable ht = new Hashtable();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    object objValue = reader[i];
                                    // DBNull becomes null so callers can test for null; a column
                                    // holding NULL and a missing key therefore both read back as
                                    // null from the Hashtable.
                                    if (objValue.GetType() == typeof(System.DBNull))
                                        objValue = null;
                                    // Keys are the trimmed column names; the default Hashtable
                                    // compares keys case-sensitively, and when two columns share a
                                    // name the later one overwrites the earlier.
                                    ht[reader.GetName(i).Trim()] = objValue;
                                }
                                // Only an empty hashtable is skipped, which arises only when the
                                // result set has no columns.
                                if (ht.Count > 0)
                                    dr.Add(ht);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and never rethrown, so a failed query and one that matched
                    // no rows both return a list, and only the log shows which happened.
                    SetLog("Select", sql, ex.ToString());
                }
                return dr;
            }
        }

        /// <summary>
        /// 执行更新操作
        /// </summary>
        /// <param name="sql">带参数SQL语句</param>
        /// <param name="args">参数集合</param>
        /// <returns>True：成功 False：失败</returns>
        public virtual async Task<bool> Execute(string sql, Hashtable args)
        {
            int ret = 0;
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                try
                {
                    await con.OpenAsync();
                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {                                                
                        if (args != null)
                        {
                            SetArgs(sql, args, cmd);
                        }
                        ret = await cmd.ExecuteNonQueryAsync();
                    }
                }
                catch (Exception ex)
                {
                    SetLog("Execute", sql, ex.ToString());
                    return false;
                }
            }
            // ret > 0 means at least one row was affected. An UPDATE that matches nothing returns
            // false, as does a statement for which ExecuteNonQuery reports -1, such as CREATE
            // TABLE.
            return ret > 0;
        }


        /// <summary>
        /// Takes ready-made SqlParameter objects instead of scanning the SQL; a null array makes
        /// AddRange throw inside the try, which is logged and yields false.
        /// </summary>
        public virtual async Task<bool> Execute(string sql, SqlParameter[] sqlParameter)
        {
            int ret = 0;
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                try
                {
                    await con.OpenAsync();
                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        cmd.Parameters.AddRange(sqlParameter);
                        ret = await cmd.ExecuteNonQueryAsync();
                    }
                }
                catch (Exception ex)
                {
                    SetLog("Execute", sql, ex.ToString());
                }
            }
            return ret > 0;
        }

        /// <summary>
        /// 执行更新操作并获取插入的记录ID
        /// </summary>
        /// <param name="sql">带参数SQL语句</param>
        /// <param name="args">参数集合</param>
        /// <returns>0：失败 非0：成功</returns>
        public virtual async Task<int> ExecuteWithid(string sql, Hashtable args)
        {
            int ret = 0;
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    await con.OpenAsync();
                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {                        
                        if (args != null)
                        {
                            SetArgs(sql, args, cmd);
                        }
                        // ExecuteScalar returns the first column of the first row; for example a
                        // scalar 42 becomes "42" and then 42. No row gives null, whose ToString
                        // throws, and a non-integer such as 4.5 fails int.Parse; both end in the
                        // catch and return 0, the same value as an id of 0.
                        ret = int.Parse((await cmd.ExecuteScalarAsync()).ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                SetLog("ExecuteWithid", sql, ex.ToString());
            }
            return ret;
        }
        /// <summary>
        /// 设置操作参数，并完成SQL语句复制
        /// </summary>
        /// <param name="sql">带参数的SQL语句</param>
        /// <param name="args">参数集合</param>
        /// <param name="cmd">执行体</param>
        private void SetArgs(string sql, Hashtable args, IDbCommand cmd)
        {
            // Finds every @ followed by word characters. For "UPDATE T SET a=@a WHERE id=@id" with
            // args {"a":1, "@id":5}, @a is found under "a" after the "@a" lookup misses, and @id
            // is found under "@id", giving two parameters.
            MatchCollection mc = Regex.Matches(sql, @"@\w+");
            foreach (Match m in mc)
            {
                string key = m.Value;
                // A name used twice in the statement is bound once; the later match is skipped
                // here.
                if (cmd.Parameters.Contains(key)) continue;
                object value = args[key];
                // Keys are looked up first with the @ prefix and then without it, so callers may
                // use either form; a key present with a null value is treated like a missing key.
                if (value == null)
                    value = args[key.Substring(1)];
                // A name with no value is still added, as DBNull, so the statement runs and
                // receives SQL NULL for it.
                if (value == null) value = System.DBNull.Value;
                cmd.Parameters.Add(new SqlParameter(key, value));
            }
            // Sets the text to the same string the command was built with; binding works by name
            // and leaves the text unchanged.
            cmd.CommandText = sql;
        }
        #endregion


        #region 基本的数据访问操作
        /// <summary>
        /// 执行Sql查询并得到DataSet
        /// </summary>
        /// <param name="sql">执行Sql语句</param>
        /// <returns>存储Sql返回结果的DataSet数据集对象</returns>
        public async Task<DataSet> Query(string sql, SqlParameter[] sqlParameter = null)
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    await con.OpenAsync();
                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {                        
                        // A null or empty array means no parameters, so the statement must then
                        // contain no @names that need values.
                        if (sqlParameter != null && sqlParameter.Length > 0)
                        {
                            cmd.Parameters.AddRange(sqlParameter);
                        }
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            // Fill runs synchronously; when the SQL returns several result sets,
                            // each becomes its own table, named Table, Table1 and so on.
                            da.Fill(ds);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SetLog("Query", sql, ex.ToString());
                // Unlike QueryDataTable, a failure returns null rather than an empty object, so
                // callers must check for null.
                ds = null;
            }
            return ds;
        }


        /// <summary>
        /// 执行Sql查询并得到DataTable
        /// </summary>
        /// <param name="sql">执行Sql语句</param>
        /// <returns>存储Sql返回结果的dt对象</returns>
        public async Task<DataTable> QueryDataTable(string sql)
        {
            DataTable dt = new DataTable();
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    await con.OpenAsync();
                    // 执行带有查询的过程，把数据读到DataReader中
                    using (SqlCommand command = new SqlCommand(sql, con))
                    using (SqlDataReader dr = await command.ExecuteReaderAsync())
                    {
                        // 把数据加载到表中
                        dt.Load(dr);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the table is returned as it stands, empty or partly loaded, so an
                // error looks like an ordinary empty result.
                SetLog("QueryDataTable", sql, ex.ToString());
            }
            return dt;
        }
        /// <summary>
        /// 执行Sql查询并得到DataTable
        /// </summary>
        /// <param name="sql">执行Sql语句</param>
        /// <returns>存储Sql返回结果的dt对象</returns>
        public async Task<DataTable> QueryDataTable(string sql, SqlParameter[] sqlParameter)
        {
            DataTable dt = new DataTable();
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    await con.OpenAsync();
                    // 执行带有查询的过程，把数据读到DataReader中
                    using (SqlCommand command = new SqlCommand(sql, con))
                    {
                        // This overload does not check for null: a null array throws inside the
                        // try, and the method returns an empty table.
                        command.Parameters.AddRange(sqlParameter);
                        using (SqlDataReader dr = await command.ExecuteReaderAsync())
                        {
                            // 把数据加载到表中
                            dt.Load(dr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SetLog("QueryDataTable", sql, ex.ToString());
            }
            return dt;
        }

        /// <summary>
        /// 执行存储过程，返回存储过程的返回值和影响行数。返回值通过自动添加的名为ReturnValue的参数获取。
        /// </summary>
        /// <param name="storedProcName">存储过程名</param>
        /// <param name="parameters">SQLParameters 类型的参数列表</param>
        /// <returns>int型结果</returns>
        public async Task<int[]> RunProcedure(string storedProcName, IDataParameter[] parameters)
        {
            // 初始化返回值及影响行数
            int[] ret = new int[2] { -1, -1 };
            // Index 0 receives the procedure's RETURN value and index 1 the rows affected; -1 in
            // both serves as the failure marker set by the catch.
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    await con.OpenAsync();
                    using (SqlCommand command = BuildIntCommand(con, storedProcName, parameters))
                    {
                        // ExecuteNonQuery reports -1 when the procedure returns no row count, for
                        // example under SET NOCOUNT ON, so ret[1] = -1 does not by itself mean
                        // failure.
                        ret[1] = await command.ExecuteNonQueryAsync();
                        // 获取返回值
                        SqlParameter callResultParam = command.Parameters["ReturnValue"];
                        // The ReturnValue parameter is filled only after the command has finished,
                        // so it is read after ExecuteNonQueryAsync; the (int) cast matches the Int
                        // type that BuildIntCommand gave it.
                        ret[0] = (int)callResultParam.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                SetLog("RunProcedure", storedProcName, ex.ToString());
                ret[1] = -1;
                ret[0] = -1;
            }
            return ret;
        }
        /// <summary>
        /// 执行Sql查询并得到DataSet
        /// </summary>
        /// <param name="storedProcName">执行Sql语句</param>
        /// <returns>存储Sql返回结果的DataSet数据集对象</returns>
        public async Task<DataSet> RunProcedure(string storedProcName, IDataParameter[] parameters, string tableName)
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    await con.OpenAsync();
                    using (SqlCommand command = BuildQueryCommand(con, storedProcName, parameters))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            da.SelectCommand = command;
                            // The result set goes into a table named tableName inside the DataSet.
                            da.Fill(ds, tableName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SetLog("RunProcedure", storedProcName, ex.ToString());
                // Failure returns null here, the same as in Query.
                ds = null;
            }
            return ds;
        }
        /// <summary>
        /// Adds a parameter named "ReturnValue" with direction ReturnValue so that RunProcedure can
        /// read the procedure's RETURN code; a caller parameter with the same name would collide
        /// with it.
        /// </summary>
        private SqlCommand BuildIntCommand(SqlConnection connection, string storedProcName, IDataParameter[] parameters)
        {
            SqlCommand command = BuildQueryCommand(connection, storedProcName, parameters);
            command.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, string.Empty, DataRowVersion.Default, null));
            return command;
        }
        /// <summary>
        /// Wraps the procedure name in a StoredProcedure command and attaches the caller's
        /// parameters. parameters must not be null, or the foreach throws. Each element must be a
        /// SqlParameter, because the loop casts it, and null elements are skipped. The objects are
        /// changed and attached as given.
        /// </summary>
        private SqlCommand BuildQueryCommand(SqlConnection connection, string storedProcName, IDataParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(storedProcName, connection);
            command.CommandType = CommandType.StoredProcedure;
            foreach (SqlParameter parameter in parameters)
            {
                if (parameter != null)
                {
                    // 入参
                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && (parameter.Value == null))
                    {
                        // An input parameter whose Value is null is not sent at all, so SQL Server
                        // would use the procedure's default or report the parameter missing;
                        // DBNull.Value sends an explicit NULL instead.
                        parameter.Value = DBNull.Value;
                    }
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }
        /// <summary>
        /// 装载一个input参数
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="sqlDbType">类型</param>
        /// <param name="size">大小</param>
        /// <param name="value">参数值</param>
        /// <returns></returns>
        private DbParameter GenerateInParam(string paramName, SqlDbType sqlDbType, int size, object value)
        {
            return this.GenerateParam(paramName, sqlDbType, size, ParameterDirection.Input, value);
        }
        /// <summary>
        /// 装载一个output参数
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="sqlDbType">类型</param>
        /// <param name="size">大小</param>
        /// <returns></returns>
        private DbParameter GenerateOutParam(string paramName, SqlDbType sqlDbType, int size)
        {
            return this.GenerateParam(paramName, sqlDbType, size, ParameterDirection.Output, null);
        }
        /// <summary>
        /// Sets Value only for an input parameter with a non-null value; output parameters and null
        /// inputs keep a null Value, which BuildQueryCommand turns into DBNull for inputs.
        /// </summary>
        private DbParameter GenerateParam(string paramName, SqlDbType sqlDbType, int size, ParameterDirection direction, object value)
        {
            SqlParameter dbParam = null;
            dbParam = new SqlParameter(paramName, sqlDbType, size);
            dbParam.Direction = direction;
            if (direction == ParameterDirection.Input && value != null)
                dbParam.Value = value;
            return dbParam;
        }
        #endregion

        #region 批量存储

        public async Task<bool> SqlBulkCopyByDatatable(string tableName, DataTable dt)
        {
            try
            {
                // FireTriggers runs the destination's insert triggers, which bulk copy skips by
                // default. UseInternalTransaction wraps each batch in its own transaction, and
                // with the default batch size of 0 all rows form one batch, so a failure leaves
                // none of them inserted.
                SqlBulkCopyOptions options = SqlBulkCopyOptions.FireTriggers | SqlBulkCopyOptions.UseInternalTransaction;

                using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(connectionString, options))
                {
                    sqlBulkCopy.DestinationTableName = tableName;
                    sqlBulkCopy.BulkCopyTimeout = 30; // 设置超时时间为 30 秒
                    // Columns map by name, so each DataTable column must exist under the same name
                    // in the destination table; destination columns that are absent from the table
                    // are not written.
                    foreach (DataColumn dataColumn in dt.Columns)
                    {
                        sqlBulkCopy.ColumnMappings.Add(dataColumn.ColumnName, dataColumn.ColumnName);
                    }
                    await sqlBulkCopy.WriteToServerAsync(dt);
                    return true;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged with a fixed message instead of the exception text; both
                // catch paths fall through to return false.
                SetLog("SqlBulkCopyByDatatableAsync", tableName, "批量插入被取消");
            }
            catch (Exception ex)
            {
                SetLog("SqlBulkCopyByDatatableAsync", tableName, ex.ToString());
            }
            return false;
        }
        #endregion
    }
}
