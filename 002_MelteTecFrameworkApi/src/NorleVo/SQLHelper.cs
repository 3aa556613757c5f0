/*
 * Runs SQL Server commands and stored procedures using connection strings read from configuration.
 * The text-command methods share one connection per thread: each opens it through OpenConnection,
 * builds the command with PrepareCommand or SetArgs, and closes and clears it in a finally block,
 * so the field is null again between calls. The stored-procedure methods, Execute, ExecuteWithid
 * and ExecuteSqlWithGo instead open their own connection in a using block. Failure handling
 * differs by method: some log and return 0, false or null, some rethrow, and IsConnection can
 * switch the shared connection string to the "SQL2" entry for all later calls.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.Common;
using System.Data.OleDb;
using System.Configuration;
using System.Data.SqlClient;

namespace NorleVo
{
    /// <summary>
    /// SQLHelper 的摘要说明。
    /// </summary>
    public abstract class SQLHelper
    {
        //Database connection strings
        private static String connectionString = ConfigurationManager.ConnectionStrings["SQL"].ToString();
        /// <summary>
        /// ThreadStatic gives every thread its own connection field starting at null, so requests
        /// on different threads never share one SqlConnection.
        /// </summary>
        [ThreadStatic]
        private static SqlConnection connection = null;
        /// <summary>
        /// Chooses the parameter style in SetArgs and gates Execute and ExecuteWithid, which run
        /// their command only when it equals "SqlServer".
        /// </summary>
        private static String dbType = "SqlServer";

        public SQLHelper()
        {

        }
        /// <summary>
        /// 修改为添加新 SQL server IP
        /// </summary>
        public static void SetNewConstantString()
        {
        }
        //Open connection private method
        private static void OpenConnection()
        {
            try
            {
                // A connection already set on this thread is reused as is; PrepareCommand opens it
                // if it is not open.
                if (connection != null)
                {
                    return;
                }
                SQLHelper.connection = new SqlConnection(connectionString);
                connection.Open();

            }
            catch
            {
                // IsConnection is called here only for its side effect of possibly switching
                // connectionString to the "SQL2" entry for connections built later; the field
                // keeps the SqlConnection created above, unopened.
                string err = "";
                IsConnection(ref err);
            }

        }

        //Close connection private method
        private static void CloseConnection()
        {
            if (connection == null)
                return;

            // Closes only an open connection, then disposes it and nulls the field so that the
            // next OpenConnection on this thread builds a fresh one.
            if (SQLHelper.connection.State == ConnectionState.Open)
            {
                SQLHelper.connection.Close();
            }
            SQLHelper.connection.Dispose();
            SQLHelper.connection = null;
        }
        /// <summary>
        /// 判断是否可以连接
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public static bool IsConnection(ref string err)
        {
            try
            {
                bool res = true;
                // err receives each connection string as it is tried, so on return it holds the
                // last string attempted, whether the test passed or not.
                err = connectionString;
                SqlConnection cont = new SqlConnection(connectionString);
                cont.Open();
                cont.Close();
                return res;
            }

            catch (Exception)
            {

                try
                {
                    // When the first string fails, the static connectionString is overwritten with
                    // the "SQL2" entry before that entry is tested, so it stays in effect for
                    // later connections on every thread even if this test also fails.
                    connectionString = ConfigurationManager.ConnectionStrings["SQL2"].ToString();
                    bool res1 = true;
                    err = connectionString;
                    SqlConnection cont1 = new SqlConnection(connectionString);
                    cont1.Open();
                    cont1.Close();
                    return res1;
                }
                catch
                {

                }

                // Reached only when the "SQL2" attempt also throws; err holds whichever string was
                // assigned last.
                return false;
            }
        }
        /// <summary>
        /// 判断是否可以连接
        /// </summary>
        /// <returns></returns>
        public static bool IsConnection2()
        {
            try
            {
                // Tests the current connectionString, which may already be the "SQL2" entry after
                // IsConnection, with a throwaway connection; a failure is passed to SQLLog.SetLog
                // and reported as false.
                SqlConnection cont2 = new SqlConnection(connectionString);
                cont2.Open();
                cont2.Close();
                return true;

            }
            catch (Exception ex)
            {
                SQLLog.SetLog("IsConnection2:" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// 判断是否可以连接
        /// </summary>
        /// <param name="nowsql"></param>
        /// <returns></returns>
        public static bool IsConnection3(string nowsql)
        {
            try
            {
                // Same test as IsConnection2 but for a caller-supplied string, leaving the shared
                // connectionString untouched.
                SqlConnection cont2 = new SqlConnection(nowsql);

                cont2.Open();
                cont2.Close();
                return true;

            }
            catch (Exception ex)
            {
                SQLLog.SetLog("IsConnection2:" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 执行单条非查询SQL语句
        /// </summary>
        /// <param name="SQLString">SQL语句</param>
        /// <param name="cmdParms">SqlParameters参数数组</param>
        /// <returns>int.</returns>
        public static int ExecuteSql(string SQLString, params SqlParameter[] cmdParms)
        {

            OpenConnection();
            using (SqlCommand cmd = new SqlCommand())
            {
                try
                {
                    PrepareCommand(cmd, connection, null, SQLString, cmdParms);
                    int rows = cmd.ExecuteNonQuery();
                    // Clearing detaches the SqlParameter objects so the caller can add them to
                    // another command; ADO.NET rejects a parameter that already belongs to another
                    // collection.
                    cmd.Parameters.Clear();
                    return rows;
                }
                catch (Exception e)
                {
                    // The exception text goes to SQLLog.SetLog and the method falls through to
                    // return 0, so a failure looks the same to the caller as a statement that
                    // affected no rows.
                    SQLLog.SetLog(e.ToString());
                }
                finally
                {
                    cmd.Dispose();
                    // Runs on success and failure alike, so the thread's connection is closed and
                    // cleared before the method returns.
                    CloseConnection();
                }
                return 0;
            }
        }

        /// <summary>
        /// 在一个事务中执行多条带参数的SQL语句。
        /// </summary>
        /// <param name="SQLStringList">SQL语句及其参数数组(DictionaryEntry)列表</param>
        /// <returns>bool.</returns>
        public static bool ExecuteSqlTranPara(System.Collections.ArrayList SQLStringList)
        {
            bool value = false;
            OpenConnection();
            // Every statement shares this transaction on the thread's connection. One command
            // object is reused for all of them, and its parameters are cleared after each
            // statement.
            SqlTransaction tx = connection.BeginTransaction();
            SqlCommand cmd = new SqlCommand();
            try
            {
                for (int n = 0; n < SQLStringList.Count; n++)
                {
                    // Each list item must be a DictionaryEntry whose Key is the SQL text and whose
                    // Value is a SqlParameter[] or null; any other item fails the cast and
                    // triggers the rollback below.
                    System.Collections.DictionaryEntry myDE = (System.Collections.DictionaryEntry)SQLStringList[n];
                    string strsql = myDE.Key.ToString();
                    SqlParameter[] cmdParms = (SqlParameter[])myDE.Value;
                    PrepareCommand(cmd, connection, tx, strsql, cmdParms);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();

                }

                tx.Commit();
                value = true;
            }
            catch
            {
                // A failure undoes every statement already run and rethrows. For example, if the
                // second of three statements fails, the first is rolled back as well. The method
                // therefore returns true or throws, never false.
                tx.Rollback();
                value = false;
                throw;
            }
            finally
            {
                cmd.Dispose();
                tx.Dispose();
                CloseConnection();
            }
            return value;
        }

        /// <summary>
        /// 根据参数化SQL语句执行查询，并返回第一行第一列的值
        /// </summary>
        /// <param name="SQLString">SQL语句</param>
        /// <param name="cmdParms">SqlParameters参数数组</param>
        /// <returns>object.</returns>
        public static object GetSingle(string SQLString, params SqlParameter[] cmdParms)
        {
            OpenConnection();
            using (SqlCommand cmd = new SqlCommand())
            {
                try
                {
                    PrepareCommand(cmd, connection, null, SQLString, cmdParms);
                    object obj = cmd.ExecuteScalar();
                    cmd.Parameters.Clear();

                    // Both a missing row (null) and a SQL NULL (DBNull.Value) come back as null;
                    // for example, SELECT MAX(Id) on an empty table gives null.
                    if ((Object.Equals(obj, null)) || (Object.Equals(obj, DBNull.Value)))
                    {
                        return null;
                    }
                    else
                    {
                        return obj;
                    }
                }
                catch (OleDbException E)
                {
                    // Only an OleDbException is rewrapped here, keeping just its message; other
                    // exceptions, such as a SqlException from this command, propagate unchanged
                    // after finally closes the connection.
                    throw new Exception(E.Message);
                }
                finally
                {
                    cmd.Dispose();
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// 根据参数化SQL语句执行查询，并将结果集返回一个DataSet。
        /// </summary>
        /// <param name="SQLString">SQL语句</param>
        /// <param name="cmdParms">SqlParameters参数数组</param>
        /// <returns>DataSet.</returns>
        public static DataSet Query(string SQLString, params SqlParameter[] cmdParms)
        {
            OpenConnection();
            SqlCommand cmd = new SqlCommand();
            PrepareCommand(cmd, connection, null, SQLString, cmdParms);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            try
            {
                // Fill names the first result table "ds"; further result sets become more tables
                // in the same DataSet.
                da.Fill(ds, "ds");
                cmd.Parameters.Clear();
            }
            catch (OleDbException E)
            {
                throw new Exception(E.Message);
            }
            finally
            {
                da.Dispose();
                cmd.Dispose();
                CloseConnection();
            }
            return ds;
        }
        /// <summary>
        /// 根据SQL语句执行查询，并将结果集返回一个DataSet。
        /// </summary>
        /// <param name="SQLString">SQL语句</param>
        /// <returns>DataSet</returns>

        public static DataSet Query(string SQLString)
        {
            OpenConnection();
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(SQLString, connection);
            try
            {
                // Errors are swallowed here, so a failed query returns an empty DataSet with no
                // tables instead of throwing.
                da.Fill(ds, "ds");

            }
            catch
            {
            }
            finally
            {
                da.Dispose();
                CloseConnection();
            }
            return ds;
        }

        public static System.Data.DataTable QueryDataTable(string SQLString)
        {
            OpenConnection();
            bool value = false;
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(SQLString, connection);
            try
            {
                da.Fill(ds, "ds");
                value = true;
            }
            catch
            {
                // Any fill error returns null; the finally still closes the connection before the
                // null reaches the caller.
                return null;
            }
            finally
            {
                da.Dispose();
                CloseConnection();
            }
            if (value)
            {
                // Only the first table is returned; tables from any later result sets are dropped.
                return ds.Tables[0];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 根据参数化SQL语句执行查询
        /// </summary>
        /// <param name="SQLString">SQL语句</param>
        /// <param name="args">SQL语句参数</param>
        /// <returns>DataTable</returns>
        public static System.Data.DataTable QueryDataTable(string SQLString, Hashtable args)
        {
            OpenConnection();
            DataTable result = new DataTable();
            try
            {
                SqlCommand cmd = new SqlCommand(SQLString, connection);
                cmd.CommandType = CommandType.Text;
                // args may be null for SQL without placeholders; otherwise SetArgs binds each
                // @name in the text from the hashtable.
                if (args != null)
                {
                    SetArgs(SQLString, args, cmd);
                }
                SqlDataReader dr = cmd.ExecuteReader();
                // Load reads the whole reader before finally disposes the connection, so the
                // returned table stays usable; any error returns null instead.
                result.Load(dr);
                return result;
            }
            catch
            {
                return null;
            }
            finally
            {
                CloseConnection();
            }
        }




        /// <summary>
        /// 准备执行一个命令
        /// </summary>
        /// <param name="cmd">SQL命令</param>
        /// <param name="conn">Sql连接</param>
        /// <param name="trans">事务</param>
        /// <param name="cmdText">命令文本,例如:Select * from Products</param>
        /// <param name="cmdParms">SQL命令参数</param>
        private static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, string cmdText, SqlParameter[] cmdParms)
        {

            // Opens the connection when OpenConnection left it closed, for example after a failed
            // first Open.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            if (trans != null)
                cmd.Transaction = trans;
            cmd.CommandType = CommandType.Text;
            if (cmdParms != null)
            {


                // The objects are attached as given; callers clear cmd.Parameters after execution
                // so the same SqlParameter instances can be reused.
                foreach (SqlParameter parameter in cmdParms)
                {
                    cmd.Parameters.Add(parameter);
                }
            }
        }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="storedProcName">参数化SQL语句</param>
        /// <param name="parameters">SQL命令参数</param>
        /// <param name="rowsAffected">执行结果(如果出错则返回-1)</param>
        /// <returns></returns>
        public static int RunProcedure(string storedProcName, IDataParameter[] parameters, out int rowsAffected)
        {
            int result;

            try
            {
                // Uses its own connection rather than the thread's shared field, so it neither
                // depends on nor clears a connection held by the text-command methods.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    SqlCommand command = BuildIntCommand(connection, storedProcName, parameters);
                    rowsAffected = command.ExecuteNonQuery();
                    // Reads the procedure's RETURN value through the "ReturnValue" parameter that
                    // BuildIntCommand appends. Any exception, including a failed open or cast,
                    // sets both rowsAffected and the result to -1.
                    result = ((int)(command.Parameters["ReturnValue"].Value));
                }
            }
            catch (Exception)
            {
                rowsAffected = -1;
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="storedProcName">参数化SQL语句</param>
        /// <param name="parameters">SQL命令参数</param>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        public static DataSet RunProcedure(string storedProcName, IDataParameter[] parameters, string tableName)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    DataSet dataSet = new DataSet();
                    connection.Open();
                    SqlDataAdapter sqlDA = new SqlDataAdapter();
                    sqlDA.SelectCommand = BuildQueryCommand(connection, storedProcName, parameters);
                    // The first table is named tableName; any failure returns null rather than
                    // throwing.
                    sqlDA.Fill(dataSet, tableName);
                    connection.Close();
                    return dataSet;
                }
            }
            catch (Exception)
            {
                return null;
            }

        }
        #region 构建命令对象
        private static SqlCommand BuildIntCommand(SqlConnection connection, string storedProcName, IDataParameter[] parameters)
        {
            SqlCommand command = BuildQueryCommand(connection, storedProcName, parameters);
            // Appended after the caller's parameters as an Int of size 4 with direction
            // ReturnValue; RunProcedure looks it up by the name "ReturnValue".
            command.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, string.Empty, DataRowVersion.Default, null));
            return command;
        }


        /// <summary>
        /// 构建System.Data.SqlClient.SqlCommand 命令对象（用来返回一个查询结果）
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="storedProcName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static SqlCommand BuildQueryCommand(SqlConnection connection, string storedProcName, IDataParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(storedProcName, connection);
            command.CommandType = CommandType.StoredProcedure;
            // The foreach casts every element to SqlParameter, so each non-null element must be
            // one; null elements are skipped.
            foreach (SqlParameter parameter in parameters)
            {
                if (parameter != null)
                {
                    // 入参
                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) &&
                    (parameter.Value == null))
                    {
                        // An input parameter left with a null Value gets DBNull.Value so the
                        // procedure receives SQL NULL; SqlClient does not send a parameter whose
                        // Value is null.
                        parameter.Value = DBNull.Value;
                    }
                    command.Parameters.Add(parameter);
                }
            }

            return command;
        }

        /// <summary>
        /// 生成存储过程参数
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="sqlDbType"></param>
        /// <param name="size"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DbParameter GenerateInParam(string paramName, System.Data.SqlDbType sqlDbType, int size, object value)
        {
            return GenerateParam(paramName, sqlDbType, size, ParameterDirection.Input, value);
        }

        /// <summary>
        /// 生成输出参数
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="sqlDbType"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static DbParameter GenerateOutParam(string paramName, System.Data.SqlDbType sqlDbType, int size)
        {
            // Output parameters get no value; the server fills them and callers read Value after
            // execution.
            return GenerateParam(paramName, sqlDbType, size, ParameterDirection.Output, null);
        }

        private static DbParameter GenerateParam(string paramName, System.Data.SqlDbType sqlDbType, int size, ParameterDirection direction, object value)
        {
            SqlParameter param = null;

            // 生成参数
            param = new SqlParameter(paramName, sqlDbType, size);
            param.Direction = direction;

            // 入参
            if (direction == ParameterDirection.Input && value != null)
            {
                param.Value = value;
            }
            return param;
        }
        #endregion

        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql">SQL</param>
        /// <param name="args">参数</param>
        public static bool Execute(string sql, Hashtable args)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // The command runs only when dbType is "SqlServer". Any exception, including a
                    // failed open, becomes false.
                    if (dbType == "SqlServer")
                    {
                        SqlCommand cmd = new SqlCommand(sql, conn);
                        if (args != null)
                        {
                            SetArgs(sql, args, cmd);
                        }
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 保存修改
        /// </summary>
        /// <param name="sql">SQL</param>
        /// <param name="args">参数</param>
        public static int ExecuteWithid(string sql, Hashtable args)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                if (dbType == "SqlServer")
                {
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    if (args != null)
                    {
                        SetArgs(sql, args, cmd);
                    }
                    // Returns the first column of the first row as an int. With no rows the scalar
                    // is null, and Convert turns that into 0. A SQL NULL makes Convert throw.
                    // Nothing here catches exceptions, so they reach the caller.
                    return Convert.ToInt32(Convert.ToInt32(cmd.ExecuteScalar()));
                }
            }
            return 0;
        }
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="sql">SQL</param>
        /// <param name="args">参数</param>
        /// <param name="cmd"></param>
        private static void SetArgs(string sql, Hashtable args, IDbCommand cmd)
        {

            // Rewrites each @name to "?" and adds OleDbParameters named @P1, @P2 and so on in
            // order of appearance, because "?" placeholders bind by position rather than by name.
            if (dbType == "Oracle")
            {
                int i = 1;
                var markList = System.Text.RegularExpressions.Regex.Matches(sql, @"@\w+");

                foreach (var matchItem in markList)
                {

                    string key = matchItem.ToString();
                    string newkey = "@P" + i++;
                    sql = sql.Replace(key, "?");
                    // Looks the value up under the full token, then under the name without its
                    // leading @.
                    object val = args[key];
                    if (val == null)
                    {
                        val = args[key.Substring(1, key.Length - 1)];
                    }
                    cmd.Parameters.Add(new OleDbParameter(newkey, val));

                }
                cmd.CommandText = sql;
            }
            else if (dbType == "SqlServer")
            {

                // Finds every @name token in the SQL text and binds it from args["@name"], then
                // args["name"], then DBNull.Value. For example, "where a=@id or b=@id" with args
                // {"id": 5} adds a single parameter @id = 5, because the Contains check skips the
                // repeat.
                var markList = System.Text.RegularExpressions.Regex.Matches(sql, @"@\w+");

                foreach (var matchItem in markList)
                {

                    string key = matchItem.ToString();
                    object val = args[key];
                    if (val == null)
                    {
                        val = args[key.Substring(1, key.Length - 1)];
                    }
                    if (val == null)
                    {
                        val = DBNull.Value;
                    }
                    if (!cmd.Parameters.Contains(key))
                    {
                        cmd.Parameters.Add(new SqlParameter(key, val));
                    }
                }
                cmd.CommandText = sql;
            }
        }

        public static bool ExecuteSqlWithGo(string sql, string connect, bool isMaster = true)
        {
            using (SqlConnection conn = new SqlConnection(connect))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                try
                {
                    // GO is a batch separator that the server itself does not accept, so the
                    // script is split on lines holding only GO (any case, optional spaces or tabs
                    // after it), matched only after CRLF line ends. For example, "CREATE TABLE T(a
                    // int)\r\nGO\r\nINSERT T VALUES(1)" becomes two commands.
                    string[] arrstr = System.Text.RegularExpressions.Regex.Split(sql.Trim(), "\r\n\\s*go[ \\t]*(?=\r\n|$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    foreach (string s in arrstr)
                    {
                        // Skips pieces of one character or less after trimming, such as empty
                        // leftovers around separators.
                        if (s.Trim().Length > 1 && s.Trim() != "\r\n")
                        {
                            cmd.CommandText = s;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // The using block disposes the connection in every case; isMaster only decides
                    // whether it is closed before returning.
                    if (!isMaster)
                    {
                        conn.Close();
                    }
                    return true;
                }
                catch (SqlException E)
                {
                    // Only SqlException is caught, logged and turned into false. Batches that ran
                    // before the failing one stay applied, since no transaction wraps them.
                    SQLLog.SetLog("执行检查数据库带GO语句时：" + E.Message);
                    return false;
                }
            }

        }


    }



}
