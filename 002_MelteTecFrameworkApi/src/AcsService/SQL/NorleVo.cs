/*
 * Checks whether SQL Server and the application database are reachable, creates or attaches that
 * database, runs upgrade scripts, and writes the resulting "SQL" connection string back to
 * configuration. The constructor parses the configured connection string into fields. The public
 * entry points then overwrite the server, database, login type and credential fields, and
 * ExecsqlScript reads those fields when it launches osql.exe, so one of those methods must run
 * before any script. Creation runs in three steps: CreateDB writes a generated script into the
 * Build folder, BuildDB3 runs the Build scripts in name order, and BuildData saves the new
 * connection string. Progress and failures go to the optional BuildNotifyEvent callback or to
 * SqlCreateLog, and exception stack traces collect in lastError until GetLastError reads and
 * clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;

using System.Diagnostics;
using System.Threading;
using System.Configuration;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using System.Web.Configuration;



namespace NorleVo
{
    /// <summary>
    /// Holds per-instance state (target server, database, credentials, last error), so one instance
    /// should drive one check or build sequence at a time.
    /// </summary>
    class TCheckDB
    {
        /// <summary>
        /// Set only on the first checkSvrStatus call; SendClient invokes it with a message and a
        /// code: "0" progress, "1" failure, "2" upgrade finished.
        /// </summary>
        private BuildNotifyEvent build_event;

        private string svr;
        private string dbname;
        /// <summary>
        /// Only the exact value "1" selects SQL login anywhere in this class; any other value,
        /// including the null left by the constructor, selects integrated security.
        /// </summary>
        private string dbtype; // 1: sql, 2: win
        private string usr;
        private string psw;
        /// <summary>
        /// Set by the constructor to the DataBase folder under the base directory; the public
        /// methods take a dbpath argument but never assign it here, so MDF lookups in
        /// CheckDataExists, AttchDataBase and CreateDB use this folder.
        /// </summary>
        private string dbpath;

        /// <summary>
        /// Progress labels indexed by script position in BuildDB, BuildDB2 and BuildDB3; with seven
        /// entries, an eighth script makes list[i] throw, which those methods catch and report as
        /// failure.
        /// </summary>
        private List<string> list;

        /// <summary>
        /// Read once when the instance is built; later saves through ConfigurationOperator do not
        /// change this copy, so GetLastVerision, UpdateDB and InitVersion keep using the string
        /// captured at construction.
        /// </summary>
        private string syscnnstring = ConfigurationManager.ConnectionStrings["SQL"].ConnectionString;

        private string lastError = "";
        /// <summary>
        /// Root of the script folders; the Build and Update subfolders under it feed BuildData and
        /// checkUpdate.
        /// </summary>
        private string path = AppDomain.CurrentDomain.BaseDirectory + "SQL\\";

        public TCheckDB()
        {
            dbpath = AppDomain.CurrentDomain.BaseDirectory + "DataBase\\";

            // Splits on ';' and matches keys case-sensitively with Contains, so "Database=" or
            // "Server=" would not be picked up; for example, a segment " server=.\X" becomes ".\X"
            // after the key is removed and the rest trimmed.
            string[] tmpdb = syscnnstring.Split(';');
            for (int i = 0; i < tmpdb.Length; i++)
            {
                // The else-if chain means one segment fills at most one field, and a later
                // matching segment overwrites an earlier one.
                if (tmpdb[i].Contains("database="))
                {
                    dbname = tmpdb[i].Replace("database=", "").Trim();
                }
                else if (tmpdb[i].Contains("server="))
                {
                    svr = tmpdb[i].Replace("server=", "").Trim();
                }
                else if (tmpdb[i].Contains("uid="))
                {
                    usr = tmpdb[i].Replace("uid=", "").Trim();
                }
                else if (tmpdb[i].Contains("pwd="))
                {
                    psw = tmpdb[i].Replace("pwd=", "").Trim();
                }

            }


            list = new List<string>();
            list.Add("创建数据库");
            list.Add("清空数据库");
            list.Add("创建函数");
            list.Add("创建表");
            list.Add("创建视图");
            list.Add("创建存储过程");
            list.Add("初始化数据库");
        }

        /// <summary>
        /// 升级数据库
        /// </summary>
        public int UpdateDB()
        {
            // Runs the single fixed UpdateDB.sql against the configured database and maps the bool
            // result to 1 or 0.
            string UpdatePath = AppDomain.CurrentDomain.BaseDirectory+ "SQL/Update/UpdateDB.sql";


            return ExWithGoScript(UpdatePath,syscnnstring)?1:0;
  
        }


        /// <summary>
        /// 数据库修改所需要的
        /// </summary>
        /// <returns></returns>
        private string getDBName()
        {
            // Returns the value of the first segment containing "database=", falling back to
            // "AXData" when none exists; the other methods use this result as search text to swap
            // the database name.
            string[] tmpdb = syscnnstring.Split(';');
            for (int i = 0; i < tmpdb.Length; i++)
            {
                if (tmpdb[i].Contains("database="))
                {
                    return tmpdb[i].Replace("database=", "").Trim();
                }
            }
            return "AXData"; 
        }
        /// <summary>
        /// 软件起动时，检查sqlsvr服务
        /// </summary>
        public string checkSvrStatus(BuildNotifyEvent _event)
        {
            // Subscribes the callback only when none is held, so later calls with a different
            // callback keep the first one.
            if (build_event == null)
            {
                build_event += _event;
            }

            string dbnameCode = getDBName();
            
            // Swaps every occurrence of the database name for "master"; for
            // "server=S;database=AppDb;uid=u" that yields "server=S;database=master;uid=u", so the
            // server can be reached even when the database does not exist yet.
            SqlConnection conn = new SqlConnection(syscnnstring.Replace(dbnameCode, "master"));

            //status:0 成功打开，1：异常， 2：未创建数据库
            int status = QuickOpen(conn, 5000, dbnameCode);

            // Returns "" for a good connection, otherwise "1" (error or timeout) or "2" (server
            // reachable but no database of that name).
            if (status == 0)
            {
                return "";
            }
            else
            {
                return status.ToString();
            }
        }

        /// <summary>
        /// 获取最后一次失败原因
        /// </summary>
        /// <returns></returns>
        public string GetLastError()
        {
            // Read-and-clear: a second call without a new failure returns "".
            string re = lastError;
            lastError = "";
            return re;
        }

        /// <summary>
        /// 快速打开一个sqlconnection对象
        /// </summary>
        /// <param name="conn">Sqlconnection对象</param>
        /// <param name="timeout">超时时间， 单位：毫秒</param>
        /// <returns>0: 成功 1: 异常  2: 数据库未创建</returns>
        private int QuickOpen(SqlConnection conn, int timeout, string dbname)
        {
            // Starts at 1, so if the worker has not finished when the wait ends, the caller sees 1
            // (or 0 if Open already succeeded but the query had not finished).
            Stopwatch stopWatch = new Stopwatch();
            int ret = 1;

            // Opening runs on a background thread so a stalled Open cannot block the caller beyond
            // the timeout and cannot keep the process alive.
            Thread myThread = new Thread(delegate()
            {
                try
                {
                    // The stopwatch starts inside the worker, so the wait loop below does not
                    // count down until the thread actually runs.
                    stopWatch.Start();
                    conn.Open();//假设我们使用的是SqlConnection
                    ret = 0;

                    //检查数据库是否创建
                    string cmdText = "select * from master.dbo.sysdatabases where name=@name";
                    SqlCommand cmd = new SqlCommand(cmdText, conn);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@name", dbname ?? "");

                    SqlDataReader dr = cmd.ExecuteReader();
                   
                    // No row in sysdatabases for the name means the server answered but the
                    // database has not been created: status 2.
                    if (!dr.HasRows)
                    {
                        ret = 2;
                    }
                }
                catch (Exception e)
                {
                    ret = 1;
                    lastError = e.StackTrace;
                    Logger.Instance.Debug("QuickOpen " + e.StackTrace);
                }

            });
            myThread.Name = "QuickOpen";
            myThread.IsBackground = true;
            myThread.Start();
            // Polls Join with a 1 ms step until the thread ends or the elapsed time reaches
            // timeout; with 5000 the caller waits at most about five seconds after the worker
            // starts.
            while (timeout > stopWatch.ElapsedMilliseconds)
            {
                if (myThread.Join(1))
                    break;
            }
            
            return ret;
        }
        

        /// <summary>
        /// 检查svr和数据库是否存在（还有ldf和mdf文件）
        /// </summary>
        /// <param name="svr"></param>
        /// <param name="dbname"></param>
        /// <returns>1: exist, 2  exist但是未attach, 0: not exist</returns>
        public int CheckDataExists(string svr, string dbname, string cnntype, string dbpath, string usr, string psw)
        {
            // The arguments overwrite the shared fields that ExecsqlScript later reads; the dbpath
            // argument is not stored.
            this.svr = svr;
            this.dbname = dbname;
            this.dbtype = cnntype;
            this.usr = usr;
            this.psw = psw;

            //首先检查mdf和ldf文件在不在

            string newconnstr = "";
            // An MDF file in the class's DataBase folder counts as present: the rewritten string
            // is saved without testing a connection and 1 is returned.
            if (File.Exists(this.dbpath + dbname + ".MDF"))
            {
                // Derives the new string in three replacements: current name to "master", every
                // "master" to dbname, then the first segment's value to svr. For
                // "server=A;database=Old" with svr "B" and dbname "New" this gives
                // "server=B;database=New". The last Replace also hits any other occurrence of the
                // old server text.
                newconnstr = syscnnstring.Replace(getDBName(), "master");
                newconnstr =newconnstr.Replace("master", dbname);
                string[] dbsource = newconnstr.Split(';')[0].Split('=');
                newconnstr = newconnstr.Replace(dbsource[1], svr);

                ConfigurationOperator webConfig = new ConfigurationOperator();
                if (string.IsNullOrEmpty(newconnstr))
                {
                    return 0;
                }
                webConfig.SetConnectionString("SQL", newconnstr);
                webConfig.Save();
                webConfig.Dispose();

                return 1;
            }
            else
            {
                newconnstr= syscnnstring.Replace(getDBName(), "master");
                newconnstr =newconnstr.Replace("master", dbname);
                string[] dbsource = newconnstr.Split(';')[0].Split('=');
                newconnstr = newconnstr.Replace(dbsource[1], svr);
                SqlConnection conn = new SqlConnection(newconnstr);
                // Without an MDF file, the string is saved and 2 returned only when QuickOpen
                // connects and finds the database in sysdatabases; otherwise 0 and configuration
                // is left unchanged.
                if (QuickOpen(conn, 5000, dbname) == 0)
                {
                    ConfigurationOperator webConfig = new ConfigurationOperator();
                    if (string.IsNullOrEmpty(newconnstr))
                    {
                        return 0;
                    }
                    webConfig.SetConnectionString("SQL", newconnstr);
                    webConfig.Save();
                    webConfig.Dispose();

                    return 2;
                }

                return 0;
            }
        }

        /// <summary>
        /// Same steps and return codes as CheckDataExists: 1 when the MDF file exists, 2 when the
        /// database answers without it, 0 otherwise.
        /// </summary>
        public int CheckSQLDataExists(string svr, string dbname, string cnntype, string dbpath, string usr, string psw)
        {
            this.svr = svr;
            this.dbname = dbname;
            this.dbtype = cnntype;
            this.usr = usr;
            this.psw = psw;

            //首先检查mdf和ldf文件在不在

            string newconnstr = "";
            if (File.Exists(this.dbpath + dbname + ".MDF"))
            {
                newconnstr = syscnnstring.Replace(getDBName(), "master");
                newconnstr = newconnstr.Replace("master", dbname);
                string[] dbsource = newconnstr.Split(';')[0].Split('=');
                newconnstr = newconnstr.Replace(dbsource[1], svr);

                ConfigurationOperator webConfig = new ConfigurationOperator();
                if (string.IsNullOrEmpty(newconnstr))
                {
                    return 0;
                }
                webConfig.SetConnectionString("SQL", newconnstr);
                webConfig.Save();
                webConfig.Dispose();

                return 1;
            }
            else
            {
                newconnstr = syscnnstring.Replace(getDBName(), "master");
                newconnstr = newconnstr.Replace("master", dbname);
                string[] dbsource = newconnstr.Split(';')[0].Split('=');
                newconnstr = newconnstr.Replace(dbsource[1], svr);
                SqlConnection conn = new SqlConnection(newconnstr);
                if (QuickOpen(conn, 5000, dbname) == 0)
                {
                    ConfigurationOperator webConfig = new ConfigurationOperator();
                    if (string.IsNullOrEmpty(newconnstr))
                    {
                        return 0;
                    }
                    webConfig.SetConnectionString("SQL", newconnstr);
                    webConfig.Save();
                    webConfig.Dispose();

                    return 2;
                }

                return 0;
            }
        }

        /// <summary>
        /// connect string check
        /// </summary>
        /// <param name="data"></param>
        /// <returns>1: exist, 0: not exist</returns>
        public int ConnectStringCheck(string data)
        {

          
            // Returns 1 only if a connection opens with the given string as written; nothing is
            // saved.
            if (IsDBExist(data))
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// check svr and dbname status
        /// </summary>
        /// <param name="svr"></param>
        /// <param name="dbname"></param>
        /// <returns>1: exist, 0: not exist</returns>
        public int BuildDataCheck(string svr, string dbname, string cnntype, string usr, string psw)
        {
            // Builds the same two string shapes as BuildData, SQL login for "1" and integrated
            // security otherwise, and reports 1 only if a connection opens with it.
            int re = 0;
            string ccstr = "";
            if (cnntype == "1")
            {
                ccstr = "server={0};uid={1};pwd={2};database={3}";
                ccstr = string.Format(ccstr, svr, usr, psw, dbname);
            }
            else
            {
                ccstr = "server={0};database={1};Trusted_Connection=SSPI";
                ccstr = string.Format(ccstr, svr, dbname);
            }


            if (IsDBExist(ccstr))
            {
                return 1;
            }
            return re;
        }

        /// <summary>
        /// 创建数据库连接字符串
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int SaveSQLconnectString(string data)
        {
            // Writes the given string to the "SQL" connection entry unchanged; an empty string or
            // any exception returns 0 and nothing is saved.
            try
            {
                ConfigurationOperator webConfig = new ConfigurationOperator();

                if (string.IsNullOrEmpty(data))
                {
                    return 0;
                }
                webConfig.SetConnectionString("SQL", data);
                webConfig.Save();
                webConfig.Dispose();

                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Unlike BuildData, this chooses integrated security when cnntype contains "Windows", not
        /// when it differs from "1"; a null or empty cnntype returns 0 without writing.
        /// </summary>
        public int SaveSQLconnect(string svr, string dbname, string cnntype, string usr, string psw)
        {
            try
            {
                string ccstr="";
               
                if(!string.IsNullOrEmpty(cnntype))
                {
                    if(cnntype.Contains("Windows"))
                    {
                        if(string.IsNullOrEmpty(svr) || string.IsNullOrEmpty(dbname))
                        {
                            // With any required part missing, it saves a fixed integrated-security
                            // string instead of failing.
                            ccstr = "server=.,1688\\MJ;database=AXData;Trusted_Connection=SSPI";
                        }
                        else
                        {
                            ccstr = "server={0};database={1};Trusted_Connection=SSPI";
                            ccstr = string.Format(ccstr, svr, dbname);
                        }
                       
                    }
                    else
                    {
                        // The SQL-login branch needs all four of server, database, user and
                        // password; otherwise it falls back to the same fixed string as the
                        // Windows branch.
                        if (string.IsNullOrEmpty(svr) || string.IsNullOrEmpty(dbname) || string.IsNullOrEmpty(usr) || string.IsNullOrEmpty(psw))
                        {
                            ccstr = "server=.,1688\\MJ;database=AXData;Trusted_Connection=SSPI";
                        }
                        else
                        {
                            ccstr = "server={0};uid={1};pwd={2};database={3}";
                            ccstr = string.Format(ccstr, svr, usr, psw, dbname);
                        }

                        
                    }

                    ConfigurationOperator webConfig = new ConfigurationOperator();

                    if (string.IsNullOrEmpty(ccstr))
                    {
                        return 0;
                    }
                    webConfig.SetConnectionString("SQL", ccstr);
                    webConfig.Save();
                    webConfig.Dispose();

                    return 1;
                  
                }
                return 0;

            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// 附加数据库
        /// </summary>
        /// <param name="svr"></param>
        /// <param name="dbname"></param>
        /// <param name="cnntype"></param>
        /// <param name="dbpath"></param>
        /// <param name="usr"></param>
        /// <param name="psw"></param>
        /// <returns></returns>
        public bool AttchDataBase(string svr, string dbname, string cnntype, string dbpath, string usr, string psw)
        {
            // The arguments replace the shared fields; the dbpath argument is ignored, and the
            // file paths in the attach script come from the dbpath field.
            this.svr = svr;
            this.dbname = dbname;
            this.dbtype = cnntype;
            this.usr = usr;
            this.psw = psw;

            try
            {
                // Placeholder {0} is the database name and {1} the folder, so with dbname "AppDb"
                // the files are {folder}AppDb.mdf and {folder}AppDb_Log.ldf.
                string data = "exec sp_attach_db  @dbname   =   N'{0}', \r\n" +
                            "                            @filename1   =   N'{1}{0}.mdf',     \r\n" +
                            "                            @filename2   =   N'{1}{0}_Log.ldf'";

                this.dbname = dbname;
                // Single quotes are doubled so a name or folder containing ' stays inside the
                // N'...' literals.
                data = string.Format(data, (dbname ?? "").Replace("'", "''"), (this.dbpath ?? "").Replace("'", "''"));

                // Every attach call overwrites the same tmp.sql in the base directory; the file is
                // truncated before writing so no older, longer content remains.
                string fullpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmp.sql");
                FileStream fs = new FileStream(fullpath, FileMode.Create, FileAccess.ReadWrite);
                StreamWriter sw = new StreamWriter(fs);
                fs.SetLength(0);
                sw.Write(data);
                sw.Close();


                // isCreate true omits -d, so osql runs the attach in the login's default database
                // rather than in the one being attached.
                if (!ExecsqlScript(fullpath, true))
                {
                    SendClient("附加数据库失败！", "1");
                    return false;
                }
                return true;

            }
            catch (Exception ex)
            {
                lastError = ex.StackTrace;
                Logger.Instance.Debug("AttchDataBase " + ex.StackTrace);
                return false;
            }

        }

        /// <summary>
        /// check database connect status
        /// </summary>
        /// <param name="connStr"></param>
        /// <returns></returns>
        private bool IsDBExist(string connStr)
        {
            // Any exception from building or opening the connection, such as a bad string, an
            // unreachable server or a missing database, becomes false.
            try
            {
                using (SqlConnection con = new SqlConnection(connStr))
                {
                    con.Open();
                    return true;
                }
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Returns true for server versions other than the 2000 and 2005 releases, and false for
        /// those, on a null result or on any error; CreateDB then uses the older script.
        /// </summary>
        private bool Is2008(string connStr)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(connStr))
                {
                    con.Open();
                    SqlCommand cmd = new SqlCommand("select @@version", con);
                    cmd.CommandType = CommandType.Text;

                    object obj_re = cmd.ExecuteScalar();

                    cmd.Connection.Close();

                    if (obj_re != null)
                    {
                        var ver = obj_re.ToString();

                        // A year preceded by '.' is ignored so that digits inside a build number
                        // such as x.y.2005 are not taken as a release year.
                        if ((ver.Contains("2000") && !ver.Contains(".2000"))
                        || (ver.Contains("2005") && !ver.Contains(".2005")))
                        {
                            return false;//2005 or 2000
                        }
                        return true;
                    }

                    return false;

                }
            }
            catch
            {
                return false;
            }

        }

        /// <param name="svr"></param>
        /// <param name="dbname"></param>
        /// <returns>false: 失败， true: 成功</returns>
        public bool BuildData(string svr, string dbname, string cnntype, string dbpath, string usr, string psw)
        {
            // The dbpath argument is used only for the MDF existence check here; CreateDB writes
            // file paths from the dbpath field.
            this.svr = svr;
            this.dbname = dbname;
            this.dbtype = cnntype;
            this.usr = usr;
            this.psw = psw;

            bool isBuildSucces = true;
            string con1 = "";

            if (dbtype == "1")
            {
                con1 = "server={0};uid={1};pwd={2};database={3}";
                con1 = string.Format(con1, svr, usr, psw, dbname);
            }
            else
            {
                con1 = "server={0};database={1};Trusted_Connection=SSPI";
                con1 = string.Format(con1, svr, dbname);
            }

            // A database that already accepts connections is not rebuilt: the method returns false
            // and leaves configuration untouched.
            if (IsDBExist(con1))
            {
                return false;
            }

            // Creation runs only when no MDF exists at dbpath; if the file exists, the connection
            // string is still saved and the method returns true.
            if (!File.Exists(dbpath + dbname + ".MDF"))
            {
                //创建数据库文件
                string con2 = "";

                if (dbtype == "1")
                {
                    con2 = "server={0};uid={1};pwd={2};database={3}";
                    con2 = string.Format(con2, svr, usr, psw, "master");
                }
                else
                {
                    con2 = "server={0};database={1};Trusted_Connection=SSPI";
                    con2 = string.Format(con2, svr, "master");
                }

                // CreateDB only writes the creation script into the Build folder; it executes
                // nothing itself.
                CreateDB(Is2008(con2));
                // con2, the master connection, goes in as BuildDB3's first connection, so the
                // first script runs against master; con1 is passed but BuildDB3 does not use it.
                isBuildSucces = BuildDB3(path + "Build\\",con2, con1);
            }

            // Saves con1 even when the build failed, so configuration then points at the intended
            // database.
            ConfigurationOperator webConfig = new ConfigurationOperator();
            if (string.IsNullOrEmpty(con1))
            {
                return false;
            }
            webConfig.SetConnectionString("SQL", con1);
            webConfig.Save();
            webConfig.Dispose();

            return isBuildSucces;
        }

        /// <summary>
        /// Fills a creation-script template and stores it in the Build folder's "001" file for
        /// BuildDB3 to run; failures are only logged and recorded in lastError, never thrown.
        /// </summary>
        private void CreateDB(bool is2008)
        {
            try
            {
                string data = "";

                // The newer-server template uses ALTER DATABASE options; the other uses
                // sp_dboption. Both contain the placeholders @@@@@ (database name) and !!!!! (data
                // folder).
                if (is2008)
                {
                    data = "USE [master]\r\n" +
                    "GO\r\n" +
                    "CREATE DATABASE [@@@@@] ON  PRIMARY \r\n" +
                    "( NAME = N'@@@@@', FILENAME = N'!!!!!@@@@@.MDF' , SIZE = 5120KB , MAXSIZE = UNLIMITED, FILEGROWTH = 10%)\r\n" +
                    " LOG ON \r\n" +
                    "( NAME = N'@@@@@_Log', FILENAME = N'!!!!!@@@@@_Log.LDF' , SIZE = 1024KB , MAXSIZE = 2048GB , FILEGROWTH = 10%)\r\n" +
                    "GO\r\n" +
                    "IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled'))\r\n" +
                    "begin\r\n" +
                    "EXEC [@@@@@].[dbo].[sp_fulltext_database] @action = 'enable'\r\n" +
                    "end\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET ANSI_NULL_DEFAULT OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET ANSI_NULLS OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET ANSI_PADDING OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET ANSI_WARNINGS OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET ARITHABORT OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET AUTO_CLOSE OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET AUTO_CREATE_STATISTICS ON\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET AUTO_SHRINK ON\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET AUTO_UPDATE_STATISTICS ON\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET CURSOR_CLOSE_ON_COMMIT OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET CURSOR_DEFAULT  GLOBAL\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET CONCAT_NULL_YIELDS_NULL OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET NUMERIC_ROUNDABORT OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET QUOTED_IDENTIFIER OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET RECURSIVE_TRIGGERS OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET  ENABLE_BROKER\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET AUTO_UPDATE_STATISTICS_ASYNC OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET DATE_CORRELATION_OPTIMIZATION OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET TRUSTWORTHY OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET ALLOW_SNAPSHOT_ISOLATION OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET PARAMETERIZATION SIMPLE\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET READ_COMMITTED_SNAPSHOT OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET HONOR_BROKER_PRIORITY OFF\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET  READ_WRITE\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET RECOVERY SIMPLE\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET  MULTI_USER\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET PAGE_VERIFY TORN_PAGE_DETECTION\r\n" +
                    "GO\r\n" +
                    "ALTER DATABASE [@@@@@] SET DB_CHAINING OFF\r\n" +
                    "GO\r\n" +
                    "EXEC sys.sp_db_vardecimal_storage_format N'@@@@@', N'ON'\r\n" +
                    "GO\r\n" +
                    "USE [@@@@@]\r\n" +
                    "GO\r\n" +
                    "CREATE USER [NT AUTHORITY\\NETWORK SERVICE] FOR LOGIN [NT AUTHORITY\\NETWORK SERVICE] WITH DEFAULT_SCHEMA=[NT AUTHORITY\\NETWORK SERVICE]\r\n" +
                    "GO\r\n" +
                    "CREATE SCHEMA [NT AUTHORITY\\NETWORK SERVICE] AUTHORIZATION [NT AUTHORITY\\NETWORK SERVICE]\r\n" +
                    "GO";
                }
                else
                {
                    data = "use [master]\r\n" +
                                "                                GO\r\n" +
                                "                                EXEC sp_grantlogin N'NT AUTHORITY\\NETWORK SERVICE'\r\n" +
                                "                                GO\r\n" +
                                "                                EXEC sp_addrolemember 'db_owner', N'IIS APPPOOL\\ASP.NET v4.0'\r\n" +
                                "                                GO   \r\n" +
                                "                                CREATE DATABASE [@@@@@] ON  PRIMARY \r\n" +
                                "                                                    ( NAME = N'@@@@@', FILENAME = N'!!!!!@@@@@.MDF' , SIZE = 3136KB , MAXSIZE = UNLIMITED, FILEGROWTH = 10%)\r\n" +
                                "                                                     LOG ON \r\n" +
                                "                                                    ( NAME = N'@@@@@_Log', FILENAME = N'!!!!!@@@@@_Log.LDF' , SIZE = 1024KB , MAXSIZE = UNLIMITED, FILEGROWTH = 10%)\r\n" +
                                "                                                     COLLATE Chinese_PRC_CI_AS\r\n" +
                                "                                                    GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'autoclose', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'bulkcopy', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'trunc. log', N'true'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'torn page detection', N'true'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'read only', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'dbo use', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'single', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'autoshrink', N'true'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'ANSI null default', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'recursive triggers', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'ANSI nulls', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'concat null yields null', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'cursor close on commit', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'default to local cursor', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'quoted identifier', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'ANSI warnings', N'false'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'auto create statistics', N'true'\r\n" +
                                "                                GO\r\n" +
                                "                                exec sp_dboption N'@@@@@', N'auto update statistics', N'true'\r\n" +
                                "                                GO\r\n" +
                                "                                use [@@@@@]\r\n" +
                                "                                GO\r\n" +
                                "                                EXEC sp_addrolemember 'db_owner', N'NT AUTHORITY\\NETWORK SERVICE'\r\n" +
                                "                                GO\r\n" +
                                "                                use [@@@@@]\r\n" +
                                "                                GO\r\n" +
                                "                                EXEC sp_addrolemember 'db_owner', N'IIS APPPOOL\\ASP.NET v4.0'\r\n" +
                                "                                GO";
                }



                // Creates the data folder first so that CREATE DATABASE can put the MDF and LDF
                // files there.
                if (!Directory.Exists(dbpath))
                {
                    Directory.CreateDirectory(dbpath);
                }

                if (!File.Exists(dbpath + dbname + ".MDF"))
                {
                    string name = dbname ?? "";
                    // Rejects names containing CR or LF because the script is split into batches
                    // by GO lines, and a line break in the name would break that line structure.
                    if (name.IndexOfAny(new[] { '\r', '\n' }) >= 0)
                    {
                        throw new ArgumentException("dbname");
                    }
                    string folder = dbpath ?? "";
                    // The bracketed form comes first in the pattern so "[@@@@@]" is replaced
                    // whole; e.g. name "A]B" becomes "[A]]B]" inside brackets and "A]B" elsewhere,
                    // while quotes are doubled in the name and folder for the N'...' literals.
                    data = Regex.Replace(data, @"\[@@@@@\]|@@@@@|!!!!!", m =>
                    {
                        if (m.Value == "!!!!!")
                        {
                            return folder.Replace("'", "''");
                        }
                        if (m.Value[0] == '[')
                        {
                            return "[" + name.Replace("]", "]]") + "]";
                        }
                        return name.Replace("'", "''");
                    });

                    // Only the first sorted file whose full path contains "001" is overwritten; if
                    // no path matches, the generated script is discarded without error.
                    FileInfo[] files = SortAsFileName(path + "Build\\");

                    for (int i = 0; i < files.Length; i++)
                    {
                        if (files[i].FullName.Contains("001"))
                        {
                            try
                            {
                                FileStream fs = new FileStream(files[i].FullName, FileMode.Open, FileAccess.ReadWrite);
                                // Writes UTF-16 with a byte-order mark; ReadSQL's reader detects
                                // the mark, so the text is read back correctly despite its default
                                // encoding.
                                StreamWriter sw = new StreamWriter(fs, Encoding.Unicode);
                                fs.SetLength(0);
                                sw.Write(data);
                                sw.Close();

                                Debug("TCheckDB", "NorleVo","CreateDB", "");

                                break;
                            }
                            catch (Exception ex)
                            {
                                Error("TCheckDB", "NorleVo", "CreateDB", ex.StackTrace);
                                break;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                lastError = ex.StackTrace;
                Error("TCheckDB", "NorleVo", "CreateDB", "CreateDB " + ex.StackTrace);
            }
        }

        public void Error(string ClassName,string type, string func, string data)
        {
            // Log line format is type|ClassName|func|data, with the type argument first.
            string errInfo = type+"|"+ ClassName + "|" + func + "|" + data;
            Logger.Instance.Error(errInfo);
        }

        public void Debug(string ClassName, string type, string func, string data)
        {
            string errInfo = type + "|" + ClassName + "|" + func + "|" + data;
            Logger.Instance.Debug(errInfo);
        }
        /// <summary>
        /// create database and tables
        /// </summary>
        /// <returns></returns>
        private bool BuildDB(string folderpath)
        {
            // Runs every Build script through osql in name order. Only the first runs without -d,
            // so it must create the database the later scripts target. It stops at the first
            // failure and reports the file name to the callback.
            try
            {
                FileInfo[] files = SortAsFileName(folderpath);
                for (int i = 0; i < files.Length; i++)
                {
                    string fullPath = files[i].FullName;

                    string fn = files[i].Name;
                    // Drops a three-character prefix and the .sql suffix for the failure message,
                    // e.g. "002abc.sql" is reported as "abc".
                    fn = fn.Substring(3);
                    fn = fn.Replace(".sql", "");

                    SendClient(list[i] + "...", "0");
                    // Progress and failure share the callback: the label goes out with code "0"
                    // before the run and the file name with code "1" on failure.
                    if (!ExecsqlScript(fullPath, (i == 0) ? true : false))
                    {
                        SendClient(fn, "1");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                lastError = ex.StackTrace;
                Logger.Instance.Debug("BuildDB " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// create database and tables
        /// </summary>
        /// <returns></returns>
        private bool BuildDB2(string folderpath, string con1, string con2)
        {
            // Like BuildDB, except the first script goes through ExWithGoScript on con1 and only
            // the later scripts use osql with -d.
            try
            {
                FileInfo[] files = SortAsFileName(folderpath);
                for (int i = 0; i < files.Length; i++)
                {
                    string fullPath = files[i].FullName;

                    string fn = files[i].Name;
                    fn = fn.Substring(3);
                    fn = fn.Replace(".sql", "");

                    SendClient(list[i] + "...", "0");

                    if (i == 0)
                    {
                        if (!ExWithGoScript(fullPath, con1, true))
                        {
                            SendClient(fn, "1");
                            return false;
                        }
                    }
                    else
                    {
                        if (!ExecsqlScript(fullPath, false))
                        {
                            SendClient(fn, "1");
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                lastError = ex.StackTrace;
                Logger.Instance.Debug("BuildDB " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Used by BuildData: the first script runs through ExWithGoScript on con1 (the master
        /// connection), and the rest through osql against the dbname field. Progress goes to
        /// SqlCreateLog instead of the callback.
        /// </summary>
        private bool BuildDB3(string folderpath, string con1, string con2)
        {
            try
            {
                FileInfo[] files = SortAsFileName(folderpath);
                for (int i = 0; i < files.Length; i++)
                {
                    string fullPath = files[i].FullName;

                    string fn = files[i].Name;
                    fn = fn.Substring(3);
                    fn = fn.Replace(".sql", "");

                    SqlCreateLog.SetLog(list[i] + "...");

                    if (i == 0)
                    {
                        if (!ExWithGoScript(fullPath, con1, true))
                        {
                            SqlCreateLog.SetLog(fn + "...失败");

                            return false;
                        }
                    }
                    else
                    {
                        if (!ExecsqlScript(fullPath, false))
                        {
                            SqlCreateLog.SetLog(fn + "...失败");

                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                lastError = ex.StackTrace;
                Logger.Instance.Debug("BuildDB " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Stores the build stamp of the namespace-named DLL in bin as the version row with
        /// VersionType 1.
        /// </summary>
        private void InitVersion()
        {
            string BinDir = AppDomain.CurrentDomain.BaseDirectory + "bin\\";
            string nameSpace = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Namespace;//得到类的命名空间
            string exeName = BinDir + nameSpace + ".dll";
            FileInfo fileInfo = new FileInfo(exeName);
            FileVersionInfo vi = FileVersionInfo.GetVersionInfo(exeName);

            string companyName = vi.CompanyName;
            string fileVersion = vi.FileVersion;
            string productVersion = vi.ProductVersion;
            string legalCopyright = vi.LegalCopyright;

            // The file's last write time formatted yyyyMMdd gives an eight-digit number, which is
            // put unquoted into the UPDATE below.
            string version = fileInfo.LastWriteTime.ToString("yyyyMMdd");

            SqlConnection conn = new SqlConnection(syscnnstring);
            conn.Open();

            SqlCommand cmd = new SqlCommand("update TVersion set Version=" + version + " where VersionType=1", conn);
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// check upgrade
        /// </summary>
        /// <returns></returns>
        public bool checkUpdate()
        {
            // Code "2" is sent only when at least one upgrade script ran and all succeeded.
            bool re = BuildUpdate("正在升级数据库 ", path + "Update\\");
            if (re)
            {
                //成功后， 在socket中发2, 使之未写manufacturer时更新界面
                SendClient("", "2");
            }
            return re;
        }

        /// <summary>
        /// build update text
        /// </summary>
        /// <param name="folderpath"></param>
        /// <returns></returns>
        private bool BuildUpdate(string EventType, string folderpath)
        {
            // Counts the scripts actually applied; the method returns true only if that count is
            // above zero and none failed.
            int update_num = 0;
            try
            {
                FileInfo[] files = SortAsFileName(folderpath);
                for (int i = 0; i < files.Length; i++)
                {
                    string fullPath = files[i].FullName;
                    string fn = files[i].Name;
                    fn = fn.Replace(".sql", "");

                    // The version is queried again for every file, so a script that raises
                    // TVersion moves the threshold for the files after it; a non-numeric value
                    // throws and the catch returns false.
                    int verison = Convert.ToInt32(GetLastVerision());

                    //文件版本号要高于数据库当前版本号才进行更新操作
                    int fileVer;
                    // Only files named as a plain integer above the stored version run. With
                    // version 20 and files 19, 21 and 22, only 21 and 22 run. Names are sorted as
                    // text, so 100.sql runs before 21.sql.
                    if (int.TryParse(fn, out fileVer) && fileVer > verison)
                    {
                        update_num++;
                        SendClient(EventType + fn + "...", "0");
                        if (!ExecsqlScript(fullPath, false))
                        {
                            SendClient(fn, "1");
                            return false;
                        }
                    }


                }

                // An empty Update folder counts as nothing to do and returns false, the same as
                // when every file is at or below the stored version.
                if (files.Length <= 0)//如果是零，说明没有升级文件
                {
                    return false;
                }
                if (update_num == 0)//如果是零，说明没有升级文件或者数据库升级文件的版本号已经比需要升级的版本号要高
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                lastError = ex.StackTrace;
                Logger.Instance.Debug("BuildUpdate " + ex.StackTrace);
                return false;
            }
        }


        /// <summary>
        /// Returns the Version of the first VersionType 1 row as text, or "0" when the row is
        /// missing or its value is NULL.
        /// </summary>
        private string GetLastVerision()
        {
            SqlConnection conn = new SqlConnection(syscnnstring);
            conn.Open();
            SqlCommand cmd = new SqlCommand("Select Version from TVersion where VersionType=1", conn);
            SqlDataReader reader = cmd.ExecuteReader();
            ArrayList re = new ArrayList();
            if (reader.Read())
            {
                object tmp = reader[0];

                if (tmp.GetType() == typeof(DBNull))
                {
                    return "0";
                }
                return tmp.ToString();
            }
            return "0";
        }

        private void SendClient(string message, string error)
        {
            // Without a subscribed callback, progress and failure messages are dropped.
            if (build_event != null)
            {
                build_event(message, error);
            }
        }

        private FileInfo[] SortAsFileName(string folderpath)
        {
            DirectoryInfo d = new DirectoryInfo(folderpath);
            // Lists only the top-level *.sql files and sorts them by string comparison of their
            // names, so a numeric prefix needs a fixed width to run in numeric order.
            FileInfo[] files = d.GetFiles("*.sql");
            Array.Sort(files,
            delegate(FileInfo x, FileInfo y)
            {
                return x.Name.CompareTo(y.Name);
            });

            return files;
        }

        private string ReadSQL(string path)
        {
            try
            {
                if (path != "")
                {
                    // Rebuilds the text line by line with CRLF after every line, so any line
                    // ending becomes CRLF and a newline follows the last line. It returns null for
                    // an empty path or a read error.
                    StreamReader sr = new StreamReader(path, Encoding.Default);
                    String line;
                    string re = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        re = re + line.ToString() + "\r\n";
                    }
                    sr.Close();
                    return re;
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

        private bool ExWithGoScript(string sqlPath, string conn, bool isfirst = false)
        {
            try
            {
                bool is_connect = false;
                string strsqlScript = ReadSQL(sqlPath);

                int i = 0;
                // Checks the connection up to 11 times (i from 0 to 10) with a 3-second pause
                // after each failure, so an unreachable server delays the result by about 33
                // seconds.
                do
                {
                    is_connect = SQLHelper.IsConnection3(conn);
                    if (is_connect)
                    {
                        break;
                    }
                    Thread.Sleep(3000);
                    i++;
                } while (i <= 10);

                if (is_connect)
                {
                    // The script text and the isfirst flag go to SQLHelper.ExecuteSqlWithGo, and
                    // its result is returned; any exception gives false.
                    return SQLHelper.ExecuteSqlWithGo(strsqlScript, conn, isfirst);
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// exec sql脚本
        /// </summary>
        /// <param name="sqlPath"></param>
        /// <param name="isCreate">有no exist 属性</param>
        /// <returns></returns>
        private bool ExecsqlScript(string sqlPath, bool isCreate = false)
        {
            // Runs a script file through the bundled osql.exe using the shared svr, dbname,
            // dbtype, usr and psw fields; success means only that the process exit code was 0.
            bool re = false;
            try
            {
                string sqlfile = "\"" + sqlPath + "\"";

                Process p = new Process();

                string dbnametext = "";

                // Without -d, osql uses the login's default database; creation and attach scripts
                // need this because the target database may not exist yet.
                if (!isCreate)
                {
                    dbnametext = " -d " + QuoteArg(dbname) + " ";
                }

                // The server name goes through GetSvr, which drops a ",port" part before the
                // instance name.
                string TheDataSource = QuoteArg(GetSvr(svr));

                p.StartInfo.FileName = "\"" + AppDomain.CurrentDomain.BaseDirectory + "SQL\\OSQL\\osql.exe\"";
                string cnnStr = "";


                // "1" passes -U/-P for SQL login; anything else passes -E for integrated security,
                // as the constructor-only state (dbtype null) does.
                if (dbtype == "1")
                {
                    cnnStr = string.Format("-b -U {0} -P {1} {2} -S {3} -i {4}",
                        QuoteArg(usr), QuoteArg(psw), dbnametext, TheDataSource, sqlfile);
                }
                else
                {
                    cnnStr = string.Format("-b -E -S {0} {1} -i {2}",
                        TheDataSource, dbnametext, sqlfile);
                }

                p.StartInfo.Arguments = cnnStr;

                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();
                // Waits with no timeout, so a hung osql process blocks the caller indefinitely.
                p.WaitForExit();
                int exitCode = p.ExitCode;
                p.Close();

                re = exitCode == 0;


                // Logs whatever lastError held before this call; the run itself does not set it.
                Logger.Instance.Debug("ExecsqlScript " + lastError);
            }
            catch (Exception ex)
            {
                lastError = ex.StackTrace;
                Logger.Instance.Debug("ExecsqlScript " + ex.StackTrace);
            }

            return re;
        }

        /// <summary>
        /// 命令行参数加引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string QuoteArg(string value)
        {
            // Wraps the value in double quotes and escapes inner quotes with a backslash, e.g.
            // ab"c becomes "ab\"c"; null becomes "".
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// 获取svr指定SQL连接时的连接服务器名
        /// </summary>
        /// <param name="svr"></param>
        /// <returns></returns>
        private string GetSvr(string svr)
        {
            // Removes the text from the first comma up to the first backslash: "srv,1234\inst"
            // becomes "srv\inst". A name without a backslash, or with the comma after it, is
            // returned unchanged, and a null name throws.
            int first = svr.IndexOf(",");
            int endpos = svr.IndexOf("\\");
            if (first != -1 && first < endpos)
            {
                svr = svr.Remove(first, endpos - first);
            }
            return svr;
        }

    }
}
