/*
 * Provides the data-access routines for employee records and the tables around them (VEmployee
 * view, TVisitor, TEmpDeleted, Blcklist, BindWXUser/WXUser, TEmpAccess, TFingerprint), running SQL
 * through DBSys and returning Hashtables, ArrayLists or DataTables. Most write paths run in the
 * same order: build a parameter Hashtable from the caller's record, execute the SQL, refresh the
 * MemoryTBHandle.VEmployee cache, then queue EmployeeIDs with ControllerAddDistribute. Deletion is
 * soft: a snapshot is archived to TEmpDeleted (and Blcklist when blacklisting), the TEmployee row
 * is blanked with Deleted=1, and InsertEmployee later recycles such rows. Paged searches send a
 * count statement and a TOP-N page in one batch and read them back as Tables[0] and Tables[1].
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;

using WebServer.GlobalDataHandle;
using AcsTcp;
using WebServer.ControllerDistribute;
using AcsLanguage;
using Util = WebServer.DBUtil;
using NorleVo;
using WebServer.DAL;

namespace WebServer
{
    /// <summary>
    /// Holds no fields and every member is static, so all shared state lives in the database and in
    /// the MemoryTBHandle caches.
    /// </summary>
    public class DALEmployee
    {
        /// <summary>
        /// Maps the GUID-style EmpID to the numeric EmployeeID. It returns an empty string when no
        /// row matches, and only the first row's value when several share the EmpID. InsertEmployee
        /// uses it to learn the EmployeeID of the row it has just inserted.
        /// </summary>
        public static string QueryEmployeeID(string strEmpID)
        {
            string sql = "select EmployeeID from TEmployee where EmpID=@EmpID";
            ArrayList list = DBSys.Select(sql, new Hashtable { { "EmpID", strEmpID } });
            if (list.Count == 0)
                return "";
            Hashtable ht = list[0] as Hashtable;
            return APExternal.ToString(ht["EmployeeID"],"");
        }
        /// <summary>
        /// Gives each TEmployee row whose EMPID is empty or NULL a new server-generated GUID, so
        /// later EmpID lookups and cache keys can find it; rows that already have an EmpID are not
        /// touched.
        /// </summary>
        public static void ReInitID()
        {
            string sql = "UPDATE TEmployee SET EMPID = NEWID() WHERE EMPID = '' OR EMPID IS NULL";
            DBSys.Execute(sql, null);
        }
        /// <summary>
        /// Matches on the numeric EmployeeID and returns the first row of the view joined to
        /// ESDMode. The result is the snapshot that RemoveEmp, AddBlackListEmp and RemoveEmpESD
        /// archive, so its column list must cover every @-name used by AddEmployeeToDeleteTable and
        /// AddEmployeeToBlcklistTable.
        /// </summary>
        public static Hashtable GetEmployeeById(string id)
        {
            string sql = @"SELECT EmployeeID,EmpID,EmployeeCode, EmployeeName, EnglishName, CardNo,CardNo as OriginalCardNo,HexCard,Card8,Card5, 
                            pin, EmpEnable,Sex,Birthday, PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate,  
                            EndDate,ACCESSID, Deleted,Leave,LeaveDate, BeKQ, LastEventID, DeptName,JobName,AccessName,isVisitor,EmpStrategyID,
                            Note1,Note2,Note3,Note4,Note5,PhotoName,PhotoName2,QRCode,v.ESDMode,OLDACCESSID,Remark1, Remark2, Remark3, Remark4, Remark5, Remark6, Remark7, Remark8, Remark9, Remark10, EmployeeID as id,v.IsAdmin from VEmployee v 
                            left join ESDMode e on v.ESDMode=e.Number where EmployeeID = @id";
            ArrayList list = DBSys.Select(sql, new Hashtable { { "id", id } });
            // Decrypts PersonCode in place through the ref list before the first row is taken, so
            // callers see the readable value; GetEmployeeByEmp and the list queries below skip
            // this step.
            WebServer.GlobalDataHandle.EmpIdentityDataHandle.DecryptArrayList(ref list, "PersonCode");
            // OriginalCardNo is a second copy of CardNo that is not passed to CardFormatArrayList,
            // so it keeps the value exactly as read while CardNo is reformatted.
            DBSys.CardFormatArrayList(list, "CardNo");
            return Util.GetFirstRec(list);
        }
        /// <summary>
        /// Pages the WXUser accounts, excluding the OpenID '-1' row, with an optional key filter.
        /// The count statement and the page statement run as one batch, and the result is the
        /// Hashtable built by DBUtil.GetSelectRs.
        /// </summary>
        public static Hashtable GetWeChatEmp(APPage page)
        {
            try
            {
                // A page size of 0 becomes 50000 so the TOP clause still receives a number.
                if (page.Size == 0)
                {
                    page.Size = 50000;
                }
                // Each of the three statements gets the same key filter through SearchWeChatEmp,
                // so the total, the page and the skip list all cover the same rows.
                string sqlcount = "SELECT count(OpenID) FROM WXUser where (openID!='-1')";
                sqlcount = SearchWeChatEmp(sqlcount, page);
                string sql = "select top {0} OpenID,Sex,NickName,FollowTime from WXUser where (openID!='-1') {1}";
                sql = SearchWeChatEmp(sql, page);
                sql = sqlcount + sql;
                // Builds the skip list: the first Index*Size OpenIDs of the filtered set, later
                // wrapped in NOT IN. Example: Index 2, Size 20 gives TOP 40, so the page starts at
                // the 41st row. Index 0 gives TOP 0, which excludes nothing.
                string strWhere = "SELECT top " + (page.Index * page.Size).ToString() + " OpenID from WXUser where (openID!='-1') ";
                strWhere = SearchWeChatEmp(strWhere, page);
                strWhere = "and OpenID not in (" + strWhere + ")";
                // {0} receives the page size and {1} the exclusion clause; the count statement in
                // front has no placeholders, so formatting the joined batch leaves it unchanged.
                sql = string.Format(sql, page.Size, strWhere);

                DataSet ds = DBSys.Query(sql, null);
                DataTable dt = ds.Tables[1];
                // The first cell of the count table is the total across all pages; GetSelectRs
                // pairs it with the page rows, and the resulting "data" entry holds the DataTable.
                Hashtable page_ref = DBUtil.GetSelectRs(dt, Int32.Parse(ds.Tables[0].Rows[0][0].ToString()));
                DataTable dtList = page_ref["data"] as DataTable;
                page_ref["data"] = dtList;

                return page_ref;
            }
            catch (Exception)
            {
                // Any failure, including a count table with no rows, returns an empty Hashtable
                // rather than throwing, so callers must allow for a missing "data" key.
                return new Hashtable();
            }
        }

        /// <summary>
        /// Returns the WXUser accounts bound to every EmpID in the comma-separated list, which is
        /// an intersection, not a union. Example: "A,B" selects OpenIDs bound to A that also appear
        /// among B's bindings. An empty string, or no common OpenID, yields an empty DataTable with
        /// no columns.
        /// </summary>
        public static DataTable GetBindEmp(object emp)
        {
            string empStr = emp.ToString();
            if (!string.IsNullOrEmpty(empStr))
            {
                // Each EmpID is embedded inside single quotes with any single quote doubled, which
                // is the escaping SQL string literals require.
                string[] EmpData = empStr.Split(',');
                string sql = "select OpenID from BindWXUser where EmpID in ('{0}') ";
                if(EmpData.Length == 1)
                {
                    sql = string.Format(sql, EmpData[0].Replace("'", "''"));
                }
                else
                {
  
                    sql = string.Format(sql, EmpData[0].Replace("'", "''"));
                    // The loop runs from 0 to Length-2 and reads element i+1, so it adds one AND …
                    // IN subquery for each EmpID after the first.
                    for(var i =0;i< EmpData.Length - 1;i++)
                    {
                        string str = "  AND OPENID IN (select OpenID FROM BindWXUser WHERE EmpID IN ('{0}'))";
                        string linksql = string.Format(str,EmpData[i + 1].Replace("'", "''"));
                        sql += linksql;
                    }

                    
                }
                
                ArrayList list = DBSys.Select(sql,null);
                string openidStr = "";
                if (list.Count > 0)
                {
                    foreach (Hashtable item in list)
                    {
                        // Collects the found OpenIDs into a quoted, escaped IN list; the trailing
                        // comma is removed next, which is safe because this branch runs only when
                        // at least one row came back.
                        openidStr += "'"+item["OpenID"].ToString().Replace("'", "''")+"'"+",";
                    }

                    openidStr = openidStr.Substring(0, openidStr.Length - 1);
                    string sql2 = "select OpenID,Sex,NickName,FollowTime from WXUser where OpenID IN({0})";
                    sql2 = string.Format(sql2, openidStr);
                    DataTable dataTable = DBSys.QueryDataTable(sql2);
                    return dataTable;
                }
            }
            return new DataTable();
        }

        /// <summary>
        /// 绑定openid
        /// </summary>
        /// <param name="emp"></param>
        /// <param name="wechatEmp"></param>
        public static string BindWechatID(object emp ,object wechatEmp)
        {
            // For each EmpID in the comma list and each object in the wechatEmp JSON array,
            // inserts the (EmpID, OpenID) pair unless it already exists, so repeating a bind adds
            // no duplicates. It returns "1" on success and "" if anything throws; pairs written
            // before a failure stay in place.
            try
            {
                string empStr = emp.ToString();
                string[] EmpData = empStr.Split(',');
                // wechatEmp is expected to be a JSON array whose objects each carry an OpenID key;
                // an object without it throws when ToString is called and ends in the empty-string
                // result.
                ArrayList list = APExternal.ToArrayList(wechatEmp.ToString());
                Hashtable openidHt = AcsSystem.APJson.JsonToModel<Hashtable>(wechatEmp.ToString());
                for (int i = 0; i < EmpData.Length; i++)
                {
                    foreach (Hashtable item in list)
                    {
                        string sql = "insert into BindWXUser (EmpID,OpenID) values (@EmpID,@OpenID)";
                        string str = "SELECT * FROM BindWXUser WHERE EmpID=@EmpID AND OpenID=@OpenID";
                        // The existence check goes through QueryDataTable with SqlParameter
                        // objects, while DBSys.Execute takes a Hashtable keyed without the @ sign,
                        // so the same two values are prepared in both forms.
                        SqlParameter[] parameter = new SqlParameter[]
                        {
                            new SqlParameter("@EmpID", EmpData[i]),
                            new SqlParameter("@OpenID", item["OpenID"].ToString()),
                        };
                        Hashtable sqlParams = new Hashtable();
                        sqlParams["EmpID"] = EmpData[i];
                        sqlParams["OpenID"] = item["OpenID"].ToString();
                        DataTable dataTable = DBSys.QueryDataTable(str, parameter);
                        // The insert runs only when the lookup found no row for this pair.
                        if(dataTable.Rows.Count == 0)
                        {
                            DBSys.Execute(sql, sqlParams);
                        }
                        
                    }
                }
                return "1";
            }
            catch (Exception)
            {
                    
            }
            return "";
            
        }

        /// <summary>
        /// 解绑openId
        /// </summary>
        /// <param name="emp"></param>
        /// <param name="wechatEmp"></param>
        public static void UntiedWechat(object emp, object wechatEmp)
        {
            // Deletes each (EmpID, OpenID) pair formed from the comma list and the JSON array; a
            // pair that is not bound matches no row. Without a try/catch, a JSON parse failure or
            // a null argument reaches the caller.
            string empStr = emp.ToString();
            string[] EmpData = empStr.Split(',');
            ArrayList list = APExternal.ToArrayList(wechatEmp.ToString());
            Hashtable openidHt = AcsSystem.APJson.JsonToModel<Hashtable>(wechatEmp.ToString());
            for (int i = 0; i < EmpData.Length; i++)
            {
                foreach (Hashtable item in list)
                {
                    string sql = "delete from BindWXUser where OpenID=@OpenID AND EmpID=@EmpID";
                    Hashtable sqlParams = new Hashtable();
                    sqlParams["OpenID"] = item["OpenID"].ToString();
                    sqlParams["EmpID"] = EmpData[i];
                    DBSys.Execute(sql, sqlParams);
                }
            }
        }
        /// <summary>
        /// 查询黑名单人员通过Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Hashtable GetBlcklistByid(string id)
        {
            
            // The id is placed into the SQL text unquoted, so it has to be a numeric BlcklistId;
            // the first matching row is returned.
            string sql = string.Format(@"select * from Blcklist where BlcklistId = {0}",id);
            ArrayList list = DBSys.Select(sql, null);
            DBSys.CardFormatArrayList(list, "BlcklistId");
            return Util.GetFirstRec(list);
        }

        /// <summary>
        /// Looks a row up either by EmpID, compared as a quoted string, or by EmployeeID, compared
        /// as a bare value, and returns the first match. Unlike GetEmployeeById, PersonCode is
        /// returned as stored, without decryption.
        /// </summary>
        public static Hashtable GetEmployeeByEmp(string EmpID)
        {
            string sql = @"SELECT EmployeeID,EmpID,EmployeeCode, EmployeeName, EnglishName, CardNo,CardNo as OriginalCardNo,HexCard,Card8,Card5, 
                            pin, EmpEnable,Sex,Birthday, PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate,  
                            EndDate,ACCESSID, Deleted,Leave,LeaveDate, BeKQ, LastEventID, DeptName,JobName,AccessName,
                            Note1,Note2,Note3,Note4,Note5,PhotoName,PhotoName2,QRCode,v.ESDMode,OLDACCESSID, EmployeeID as id from VEmployee v 
                            left join ESDMode e on v.ESDMode=e.Number where EmpID = '" + EmpID + "' or EmployeeID=" + EmpID;
            ArrayList list = DBSys.Select(sql, null);
            DBSys.CardFormatArrayList(list, "CardNo");
            return Util.GetFirstRec(list);
        }
        /// <summary>
        /// Reads from the in-memory VEmployee cache instead of the database. A string that parses
        /// to a positive integer is treated as an EmployeeID; anything else, including "0" and GUID
        /// text, is treated as an EmpID. Example: "42" is looked up as EmployeeID 42. Exceptions
        /// from the cache produce an empty Hashtable.
        /// </summary>
        public static Hashtable GetEmployeeDoById(string id)
        {
            try
            {
                int ID = APExternal.ToInt(id, 0);
                if (ID > 0)
                {
                    return MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(ID.ToString());
                }
                else
                {
                    return MemoryTBHandle.VEmployee.GetEmpDataEmpID(id);
                }
            }
            catch (Exception)
            {
                return new Hashtable();
            }

        }
        /// <summary>
        /// strID is a comma-separated list of EmployeeIDs inserted into IN (…). Here ESDMode is the
        /// TestValue joined from the ESDMode table and GESDMode is the raw code from the view,
        /// whereas GetEmployeeById returns the raw code under the name ESDMode.
        /// </summary>
        public static ArrayList GetEmployeeDoByIdList(string strID)
        {
            string sql = @"SELECT EmployeeID,EmpID,EmployeeCode, EmployeeName, EnglishName, CardNo,HexCard,Card8,Card5, 
                            pin, EmpEnable,Sex,Birthday, PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate,  
                            EndDate,ACCESSID, Deleted,Leave,LeaveDate, BeKQ, LastEventID, DeptName,JobName,AccessName,
                            Note1,Note2,Note3,Note4,Note5,PhotoName,PhotoName2,QRCode,e.TestValue as ESDMode,v.ESDMode as GESDMode, OLDACCESSID,isVisitor, EmployeeID as id,IsAdmin from VEmployee v 
                            left join ESDMode e on v.ESDMode=e.Number where EmployeeID in(" + strID + ")";
            ArrayList list = DBSys.Select(sql, null);
            DBSys.CardFormatArrayList(list, "CardNo");
            return list;
        }
        /// <summary>
        /// Returns every employee, deleted rows included, whose ACCESSID equals the value, which is
        /// inserted into the SQL unquoted; ESDMode is again the joined TestValue.
        /// </summary>
        public static ArrayList GetEmployeeDoByIdACCESSID(string ACCESSID)
        {
            string sql = @"SELECT EmployeeID,EmpID,EmployeeCode, EmployeeName, EnglishName, CardNo,HexCard,Card8,Card5, 
                            pin, EmpEnable,Sex,Birthday, PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate,  
                            EndDate,ACCESSID, Deleted,Leave,LeaveDate, BeKQ, LastEventID, DeptName,JobName,AccessName,
                            Note1,Note2,Note3,Note4,Note5,PhotoName,PhotoName2,QRCode,e.TestValue as ESDMode,OLDACCESSID, EmployeeID as id from VEmployee v 
                            left join ESDMode e on v.ESDMode=e.Number where ACCESSID = " + ACCESSID;
            ArrayList list = DBSys.Select(sql, null);
            DBSys.CardFormatArrayList(list, "CardNo");
            return list;
        }
        /// <summary>
        /// Reports whether another TEmployee row, skipping EmployeeID id when id is non-zero, has
        /// column Key equal to Value. Key is formatted in as a column name and so must be a real
        /// column; Value is bound as a parameter, with null sent as "". Deleted rows are not
        /// excluded.
        /// </summary>
        public static bool GetEmployeeIDByKey(uint id, string Key, string Value, ref string ID)
        {
            string sql = "SELECT EmployeeID,isVisitor  from TEmployee where {0}=@Value";
            // The exclusion is appended before string.Format; it contains no braces, so the only
            // placeholder filled is the column name.
            if (id != 0) sql = sql + " and EmployeeID<>" + id.ToString();
            sql = string.Format(sql, Key);
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@Value", Value ?? ""),
            };
            DataTable dt = DBSys.QueryDataTable(sql, parameter);
            if (dt.Rows.Count > 0)
            {
                // ID ends up describing the last row scanned: its EmployeeID if that row is a
                // visitor, otherwise "-1". Example: rows (5, visitor) then (9, non-visitor) leave
                // ID as "-1". When nothing matches, ID keeps the caller's value.
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["isVisitor"].ToString() == "1")
                    {
                        ID = dr["EmployeeID"].ToString();
                    }
                    else
                    {
                        ID = "-1";
                    }
                }
            }
            return dt.Rows.Count > 0;
        }
        /// <summary>
        /// 获取黑名单列表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetBlacklist()
        {
            string sql = "select * from Blcklist";
            DataTable dataTable = DBSys.QueryDataTable(sql);
            return dataTable;
        }
        /// <summary>
        /// Duplicate check against Blcklist: key names the column, value is parameterised, and the
        /// row whose EmployeeID equals id is skipped when id is non-zero. Returns true on any
        /// match.
        /// </summary>
        public static bool GetBlacklistIDByKey(uint id, string key, string value)
        {

            string sql = string.Format("select EmployeeID from Blcklist where {0} = @Value", key);

            if (id != 0)
            {
                sql += " and EmployeeID <> " + id.ToString();
            }
            sql = string.Format(sql, key);
            ArrayList list = DBSys.Select(sql, new Hashtable { { "Value", value } });
            return list.Count > 0;
        }
        /// <summary>
        /// Only non-deleted rows are checked. A null QRCode is sent as "", so it matches any other
        /// live row whose QRCode is empty. A null DataTable is reported as no clash.
        /// </summary>
        public static bool GetEmployeeIDByQRCode(uint id, string QRCode)
        {
            string sql = "SELECT EmployeeID from TEmployee where Deleted=0 and QRCode=@QRCode";
            if (id != 0) sql = sql + " and EmployeeID<>" + id.ToString();
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@QRCode", QRCode ?? ""),
            };
            DataTable dt = DBSys.QueryDataTable(sql, parameter);
            return dt != null && dt.Rows.Count > 0;
        }
        /// <summary>
        /// ANDs together whichever criteria are non-empty, so a row must match card, code and
        /// person code together when all three are given. Empty criteria leave the WHERE clause but
        /// their parameters are still passed. With all three empty, any row other than id with
        /// EmployeeID&gt;0 matches, deleted rows included.
        /// </summary>
        public static bool GetEmployeeByCondition(uint id, string Cardno, string Code, string PersonCode)
        {
            string sql = @"SELECT EmployeeID,EmployeeCode, EmployeeName, EnglishName, CardNo,  Deleted,
                            EmployeeID as id from  TEmployee where EmployeeID>0 ";
            if (id != 0) sql = sql + " and EmployeeID<>" + id.ToString();
            if (!string.IsNullOrEmpty(Cardno))
            {
                sql = sql + " and Cardno=@Cardno";
            }
            if (!string.IsNullOrEmpty(Code)) sql = sql + " and EmployeeCode=@Code";
            if (!string.IsNullOrEmpty(PersonCode)) sql = sql + " and PersonCode=@PersonCode";
            ArrayList list = DBSys.Select(sql, new Hashtable { { "Cardno", Cardno }, { "Code", Code }, { "PersonCode", PersonCode } });
            DBSys.CardFormatArrayList(list, "CardNo");
            return list.Count > 0;
        }
        /// <summary>
        /// Key is formatted in as a column name and Value is bound; only non-deleted rows are
        /// searched, and the first match is returned with ESDMode as the joined TestValue.
        /// </summary>
        public static Hashtable GetEmployeeByKey(string Key, string Value)
        {
            string sql = @"SELECT EmployeeID,EmpID,EmployeeCode, EmployeeName, EnglishName, CardNo,HexCard,Card8,Card5,  
                            pin, EmpEnable, Sex,Birthday, PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate, 
                            EndDate,ACCESSID, Deleted,Leave,LeaveDate, BeKQ, LastEventID,CardTimesNow,MaxCardTimes,
                            DeptName, JobName, AccessName,Note1,Note2,Note3,Note4,Note5,PhotoName, EmployeeID as id,e.testValue as ESDMode from
                             VEmployee left join ESDMode e on VEmployee.ESDMode=e.Number where (Deleted=0) and {0} = @Value";
            sql = string.Format(sql, Key);
            ArrayList list = DBSys.Select(sql, new Hashtable { { "Value", Value } });
            DBSys.CardFormatArrayList(list, "CardNo");
            return Util.GetFirstRec(list);
        }
        /// <summary>
        /// Returns every row in ascending EmployeeID order, deleted ones included; ESDMode is the
        /// joined TestValue and GESDMode the raw code.
        /// </summary>
        public static ArrayList GetEmployeeOrderById()
        {
            string sql = @"SELECT EmployeeID,EmployeeCode, EmployeeName, CardNo , QRCode,PersonCode, pin, EmpEnable,
                            JobID, DeptID, RegDate, EndDate,CardTimesNow,MaxCardTimes,PhotoName, 
                            ACCESSID, Deleted,e.testValue as ESDMode, EmployeeID as id,v.ESDMode as GESDMode,IsAdmin from VEmployee v 
                            left join ESDMode e on v.ESDMode=e.Number order by EmployeeID";
            ArrayList list = DBSys.Select(sql, null);
            DBSys.CardFormatArrayList(list, "CardNo");
            return list;
        }

        public static void UpdateAcsIdByEmployeeId(string EmpID, int AcsID)
        {

            Hashtable emp = GetEmployeeById(EmpID);
            // OLDACCESSID = ACCESSID reads the value from before this statement, because SQL
            // Server evaluates every SET expression against the row as it was before the update;
            // the previous access id is therefore kept.
            string sql = "update TEmployee set ACCESSID = @ACCESSID,OLDACCESSID = ACCESSID where EmployeeID = @EmployeeID ";

            Hashtable ht = new Hashtable();
            ht["ACCESSID"] = AcsID;
            ht["EmployeeID"] = EmpID;

            DBSys.Execute(sql, ht);

            // Clears this employee's tempaccess rows after the access change; the id is inserted
            // into the SQL unquoted, so it must be numeric.
            string sql2 = "delete from tempaccess where employeeID=" + EmpID;
            DBSys.Execute(sql2, null);
            // The cache receives only the ACCESSID and EmployeeID entries in ht; OLDACCESSID is
            // not pushed to it.
            MemoryTBHandle.VEmployee.Update(EmpID, ht);
        }
        /// <summary>
        /// Overwrites the editable columns of the employee identified by Emp["id"], leaving
        /// PhotoName untouched, setting IsUpload=0 and moving the old ACCESSID into OLDACCESSID.
        /// The return value reports only whether an exception occurred: when Execute returns false,
        /// the follow-up steps are skipped but the method still returns true.
        /// </summary>
        public static bool UpdateEmpNoPhoto(Hashtable Emp, bool asNew)
        {
            try
            {
                string sql = @"update TEmployee set EmployeeName = @EmployeeName, EmployeeCode = @EmployeeCode,
                                EnglishName= @EnglishName, CardNo = @CardNo,QRCode=@QRCode,pin = @pin,
                                Sex=@Sex, Birthday = @Birthday, PersonCode = @PersonCode, Home= @Home, 
                                Phone = @Phone, Email= @Email, Car= @Car, DeptID = @DeptID,JobID = @JobID,  
                                RegDate = @RegDate, EndDate= @EndDate, ACCESSID = @ACCESSID,EmpEnable = @EmpEnable,
                                ESDMode=@ESDMode,Note1 = @Note1, Note2= @Note2, Note3= @Note3, Note4= @Note4,LastUpdate = GETDATE(),
                                Note5= @Note5,OLDACCESSID = ACCESSID,Remark1=@Remark1,Remark2=@Remark2,Remark3=@Remark3,Remark4=@Remark4,Remark5=@Remark5,Remark6=@Remark6,Remark7=@Remark7,Remark8=@Remark8,Remark9=@Remark9,Remark10=@Remark10,IsUpload=0,EmpStrategyID=@EmpStrategyID,IsAdmin=@IsAdmin where EmployeeID = @id";
                if (asNew) sql = string.Format(sql, "EmpID=@EmpID,");
                else sql = string.Format(sql, "");
                // With asNew and no EmpID, SetSQLParam creates a GUID and writes it back into Emp
                // as well; the statement itself has no EmpID column.
                Hashtable sqlParams = SetSQLParam(Emp, asNew);
                if (DBSys.Execute(sql, sqlParams))
                {
                    // Visitors also get their TVisitor row refreshed; it is passed the caller's
                    // Emp, not the normalised sqlParams, so values there are used as supplied.
                    if (APExternal.ToString(Emp["isVisitor"], "") == "1")
                    {
                        UpdateVisitorEmployee(Emp);
                    }
                    // The cache is keyed by EmpID while the distribution queue takes the numeric
                    // id, so both keys must be present in Emp.
                    MemoryTBHandle.VEmployee.UpdateEmp(sqlParams["EmpID"].ToString(), sqlParams);
                    ArrayList list = new ArrayList();
                    list.Add(Emp["id"].ToString());
                    ControllerAddDistribute.AddEmployeeDistribute(list);

                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Full rewrite of an existing TEmployee row, used for edits and by InsertEmployee to
        /// recycle a deleted or expired row. It resets Deleted=0, CardTimesNow=0 and InAndOut=1,
        /// sets IsUpload=0, moves ACCESSID into OLDACCESSID, and can download a photo first.
        /// Exceptions return false.
        /// </summary>
        public static bool UpdateEmpWithPhoto(Hashtable Emp, bool asNew)
        {
            try
            {
                string EmployeeID = Emp["id"].ToString();
                Hashtable OldEmp = GetEmployeeById(EmployeeID);
                string OldDept = APExternal.ToString(Emp["DeptID"], "0");
                string OldJob = APExternal.ToString(Emp["JobID"], "0");


                string sql = @"update TEmployee set {0} EmployeeName = @EmployeeName, EmployeeCode = @EmployeeCode,
                                EnglishName= @EnglishName,CardNo = @CardNo,pin = @pin,Sex=@Sex, Birthday = @Birthday,
                                PersonCode = @PersonCode, Home= @Home, Phone = @Phone, Email= @Email, Car= @Car,QRCode= @QRCode,   
                                DeptID = @DeptID,JobID = @JobID, RegDate = @RegDate, EndDate= @EndDate, ACCESSID = @ACCESSID,
                                EmpEnable = @EmpEnable, Deleted=0, Note1 = @Note1, Note2= @Note2, Note3= @Note3, Note4= @Note4,
                                Note5= @Note5,PhotoName=@PhotoName, ESDMode=@ESDMode,OLDACCESSID = ACCESSID,Remark1=@Remark1,Remark2=@Remark2,Remark3=@Remark3,Remark4=@Remark4,Remark5=@Remark5,Remark6=@Remark6,Remark7=@Remark7,Remark8=@Remark8,Remark9=@Remark9,Remark10=@Remark10,IsUpload=0,isVisitor=@isVisitor,MaxCardTimes=@MaxCardTimes,CardTimesNow=0,EmpStrategyID=@EmpStrategyID,InAndOut=1 where EmployeeID = @id";
                // With asNew the {0} slot becomes "EmpID=@EmpID," so a recycled row receives the
                // new EmpID; otherwise the slot is empty and the stored EmpID stays.
                if (asNew) sql = string.Format(sql, "EmpID=@EmpID,");
                else sql = string.Format(sql, "");
                Hashtable sqlParams = SetSQLParam(Emp, asNew);
                // PhotoName is not among SetSQLParam's keys, so it is copied across here; SetImg
                // may then replace it with the name of a downloaded photo before the UPDATE runs.
                sqlParams["PhotoName"] = Emp["PhotoName"];
                SetImg(sqlParams, sqlParams["EmpID"].ToString());


                bool bRet = DBSys.Execute(sql, sqlParams);

                // For visitors a new TVisitor row is inserted, not updated, and this runs whether
                // or not the UPDATE succeeded.
                if (sqlParams["isVisitor"].ToString() == "1")
                {
                    InsertVisitorEmployee(sqlParams);
                }


                //Delete old img
                GlobalData.empPhoto.DeletePhotoFile(sqlParams["EmpID"].ToString());
                // Writes the EmpID, possibly newly generated, back into Emp so that callers such
                // as InsertEmployee can read it.
                Emp["EmpID"] = sqlParams["EmpID"].ToString();
                // The cache is told about the row through Add with the EmpID, the same call the
                // plain insert path makes.
                MemoryTBHandle.VEmployee.Add(sqlParams["EmpID"].ToString());
                ArrayList list = new ArrayList();
                list.Add(Emp["id"].ToString());
                ControllerAddDistribute.AddEmployeeDistribute(list);
                return bRet;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Converts a caller's employee Hashtable into the parameter table used by both update
        /// methods. When asNew is set and EmpID is missing or empty, a GUID is generated and also
        /// written back into Emp; otherwise Emp["EmpID"] and Emp["id"] must be present, because
        /// ToString on a missing key throws.
        /// </summary>
        private static Hashtable SetSQLParam(Hashtable Emp, bool asNew)
        {
            Hashtable sqlParams = new Hashtable();
            // The two conditions share asNew and are checked left to right, so a null EmpID is
            // caught by the first before ToString is reached.
            if ((asNew && Emp["EmpID"] == null) || (asNew && Emp["EmpID"].ToString() == ""))
            {
                sqlParams["EmpID"] = Guid.NewGuid().ToString();
                Emp["EmpID"] = sqlParams["EmpID"].ToString();
            }
            else
            {
                sqlParams["EmpID"] = Emp["EmpID"].ToString();
            }

            sqlParams["EmployeeCode"] = Emp["EmployeeCode"];
            sqlParams["EmployeeName"] = Emp["EmployeeName"];
            sqlParams["EnglishName"] = Emp["EnglishName"];
            sqlParams["CardNo"] = APExternal.ToString(Emp["CardNo"],"");
            sqlParams["pin"] = Emp["pin"];
            sqlParams["QRCode"] = Emp["QRCode"];
            // EmpEnable and Sex go through ToBooleanValueInt, so boolean or textual flags arrive
            // as integers, whereas InsertEmployee sends Sex through Convert.ToBoolean.
            sqlParams["EmpEnable"] = APExternal.ToBooleanValueInt(Emp["EmpEnable"]);
            sqlParams["Sex"] = APExternal.ToBooleanValueInt(Emp["Sex"]);
            sqlParams["Birthday"] = Emp["Birthday"];
            sqlParams["PersonCode"] = Emp["PersonCode"];
            sqlParams["Home"] = Emp["Home"];
            sqlParams["Phone"] = Emp["Phone"];
            sqlParams["Email"] = Emp["Email"];
            sqlParams["Car"] = Emp["Car"];
            sqlParams["JobID"] = Emp["JobID"];
            sqlParams["DeptID"] = Emp["DeptID"];
            sqlParams["RegDate"] = Emp["RegDate"];
            sqlParams["EndDate"] = Emp["EndDate"];
            sqlParams["ACCESSID"] = Emp["ACCESSID"];
            sqlParams["Note1"] = Emp["Note1"];
            sqlParams["Note2"] = Emp["Note2"];
            sqlParams["Note3"] = Emp["Note3"];
            sqlParams["Note4"] = Emp["Note4"];
            sqlParams["Note5"] = Emp["Note5"];
            sqlParams["MaxCardTimes"] = Emp["MaxCardTimes"];
            // The visitor fields are carried along so the same table can feed
            // InsertVisitorEmployee or UpdateVisitorEmployee without another copy.
            sqlParams["isVisitor"] = Emp["isVisitor"];
            sqlParams["VisitorPerson"] = Emp["VisitorPerson"];
            sqlParams["VisitorPhone"] = Emp["VisitorPhone"];
            sqlParams["VisitorSex"] = Emp["VisitorSex"];
            sqlParams["VisitorDept"] = Emp["VisitorDept"];
            sqlParams["VisitorJob"] = Emp["VisitorJob"];
            sqlParams["VisitorPersonEmpID"] = Emp["VisitorPersonEmpID"];

            sqlParams["Remark1"] = APExternal.ToString(Emp["Remark1"], "");
            sqlParams["Remark2"] = APExternal.ToString(Emp["Remark2"], "");
            sqlParams["Remark3"] = APExternal.ToString(Emp["Remark3"], "");
            sqlParams["Remark4"] = APExternal.ToString(Emp["Remark4"], "");
            sqlParams["Remark5"] = APExternal.ToString(Emp["Remark5"], "");
            sqlParams["Remark6"] = APExternal.ToString(Emp["Remark6"], "");
            sqlParams["Remark7"] = APExternal.ToString(Emp["Remark7"], "");
            sqlParams["Remark8"] = APExternal.ToString(Emp["Remark8"], "");
            sqlParams["Remark9"] = APExternal.ToString(Emp["Remark9"], "");
            sqlParams["Remark10"] = APExternal.ToString(Emp["Remark10"], "");
            // imgUrl is not a column; it is read only by SetImg to fetch a photo.
            sqlParams["imgUrl"] = APExternal.ToString(Emp["imgUrl"], "");
            // These three fall back to "0" when absent, and the Remark fields fall back to "", so
            // the UPDATE always has a value to bind for them.
            sqlParams["EmpStrategyID"] = APExternal.ToString(Emp["EmpStrategyID"], "0");
            sqlParams["IsAdmin"] = APExternal.ToString(Emp["IsAdmin"], "0");
            sqlParams["ESDMode"] = APExternal.ToString(Emp["ESDMode"], "0");
            sqlParams["id"] = Emp["id"].ToString();
            return sqlParams;
        }

        /// <summary>
        /// Despite the parameter name, id is matched against EmpID. The cache is refreshed with a
        /// table holding only PhotoName and EmpID, and only when the update reports success;
        /// filename is returned either way.
        /// </summary>
        public static string UpdatePhotoNameById(string id,string filename)
        {
            string sql = "update TEmployee set PhotoName=@PhotoName where empid=@EmpID";
            Hashtable sqlParam = new Hashtable();
            sqlParam["PhotoName"] = filename;
            sqlParam["EmpID"] = id;

            if (DBSys.Execute(sql, sqlParam))
            {
                MemoryTBHandle.VEmployee.Update(sqlParam["EmpID"].ToString(), sqlParam);
            }
            return filename;
        }

        /// <summary>
        /// type picks the key: 1 means id is an EmpID, 2 means id is a numeric EmployeeID. Any
        /// other type returns filename without writing anything. Example: type 2 with id "17"
        /// updates EmployeeID 17 and refreshes the cache entry found under that row's EmpID.
        /// </summary>
        public static string UpdatePhotoNameByeEmp(string id, string filename,int type)
        {
            string where = "";
            string empId = "";
            if (type == 1)
            {
                empId = id;
                where = "where EmpID=@EmpID"; //使用EmpID
            }
            else if (type == 2)
            {
                // The EmpID is fetched from the cache because the later cache refresh is keyed by
                // EmpID even when the update is keyed by EmployeeID.
                Hashtable empData = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(id);
                empId = APExternal.ToString(empData["EmpID"], "");
                where = "where EmployeeID=@EmployeeID";//使用EmployeeID
            }
            else
            {
                return filename;
            }

            string sql = "update TEmployee set PhotoName=@Photo " + where;
            Hashtable ht = new Hashtable();
            ht["Photo"] = filename;
            if (type == 1) ht["EmpID"] = id;
            else ht["EmployeeID"] = id;
            DBSys.Execute(sql, ht);
            // After the update the change is logged, the cache entry is refreshed with no data
            // table, and id is queued for controller distribution.
            Mediator.GetMediator().SaveLog("update photo", AcsLanguage.ChangeLang.GetBackstageString("UpdateEmp", "Backstage", ""), true);
            ArrayList list = new ArrayList();
            list.Add(id);
            MemoryTBHandle.VEmployee.UpdateEmp(empId, null);
            ControllerAddDistribute.AddEmployeeDistribute(list);
            
            return filename;

        }

        /// <summary>
        /// Bulk-loads the rows of dt into TEmployee in a single call and returns DBSys's success
        /// flag; no EmpID generation, cache refresh or distribution follows, unlike InsertEmployee.
        /// </summary>
        public static bool BatchInsertEmp(DataTable dt)
        {
            return DBSys.SqlBulkCopyByDatatable("TEmployee", dt);
        }

        /// <summary>
        /// Passes dt to DBSys.SqlBatchUpdate under the name Tmp; the CreateTmpTable and
        /// DropTmpTable wrappers below also just delegate to DBSys.
        /// </summary>
        public static bool BatchUpdateEmp(DataTable dt)
        {
            return DBSys.SqlBatchUpdate("Tmp", dt);
        }
        public static bool CreateTmpTable()
        {
            return DBSys.CreateTmpTable();
        }

        public static bool DropTmpTable()
        {
            return DBSys.DropTmpTable();
        }
        /// <summary>
        /// 从图片地址获取人员照片并保存
        /// </summary>
        /// <param name="hs"></param>
        /// <param name="empid"></param>
        private static void SetImg(Hashtable hs, string empid)
        {
            // Without an imgUrl nothing happens and PhotoName keeps whatever the caller supplied.
            string Url = APExternal.ToString(hs["imgUrl"], "");
            if (Url != "")
            {
                // The lookup key sent along with the URL is CardNo by default; when the configured
                // PhotoSource type names another field, that field's value is sent instead, and an
                // empty value stops the fetch.
                string cardNo = hs["CardNo"].ToString();
                if (AcsSystem.GlobalAPConfig.PhotoSource.DataModel.Type != "")
                {
                    cardNo = APExternal.ToString(hs[AcsSystem.GlobalAPConfig.PhotoSource.DataModel.Type], "");
                    if (cardNo == "")
                        return;
                }
                // The photo comes back as base64 and is saved by empPhoto under the EmpID; the
                // name it returns is stored in PhotoName, with cardNo reused to hold it. Callers
                // must run this before their INSERT or UPDATE so the name gets written.
                string imgbase64 = ACSWorkerRealName.ImgHandle.GetPhoto(Url, cardNo);
                cardNo = GlobalData.empPhoto.SaveEmpPhoto(empid, imgbase64, hs);
                hs["PhotoName"] = cardNo;
            }
        }



        /// <summary>
        /// Inserts the visitor details into TVisitor, taking every @-name in the statement from the
        /// Hashtable passed in, which is why both parameter builders copy the Visitor* keys.
        /// Exceptions become false, but the callers shown ignore the result.
        /// </summary>
        public static bool InsertVisitorEmployee(Hashtable Emp)
        {
            try
            {
                string sql = @"insert into TVisitor(EmpID,EmployeeCode, EmployeeName, CardNo,QRCode, Sex,
                               PersonCode, Phone, RegDate, EndDate,MaxCardTimes,VisitorPerson,VisitorPhone,VisitorSex,VisitorDept,VisitorJob,VisitorPersonEmpID,Note1
                               )values(@EmpID,@EmployeeCode, @EmployeeName,
                                @CardNo,@QRCode, @Sex, @PersonCode, @Phone, @RegDate, @EndDate,@MaxCardTimes,@VisitorPerson,@VisitorPhone,@VisitorSex,@VisitorDept,@VisitorJob,@VisitorPersonEmpID,@Note1)";
                DBSys.Execute(sql, Emp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Updates the TVisitor row matched by EmpID with the visitor fields from Emp; exceptions
        /// become false.
        /// </summary>
        public static bool UpdateVisitorEmployee(Hashtable Emp)
        {
            try
            {
                string sql = @"update TVisitor set EmployeeCode=@EmployeeCode, EmployeeName=@EmployeeName, CardNo=@CardNo,QRCode=@QRCode, Sex=@Sex,
                               PersonCode=@PersonCode, Phone=@Phone, RegDate=@RegDate, EndDate=@EndDate,MaxCardTimes=@MaxCardTimes,VisitorPerson=@VisitorPerson,
                                 VisitorPhone=@VisitorPhone,VisitorSex=@VisitorSex,VisitorDept=@VisitorDept,VisitorJob=@VisitorJob,VisitorPersonEmpID=@VisitorPersonEmpID,Note1=@Note1 where EmpID=@EmpID";
                DBSys.Execute(sql, Emp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the card number is free and false when any row, deleted or not,
        /// already holds it, which is the opposite sense to the Get…ByKey checks.
        /// DeleteEmployeeById blanks CardNo, so deleted rows clash only with an empty card; a null
        /// card is sent as "".
        /// </summary>
        public static bool CheckCardNo(string cardno)
        {
            string sql = "select CardNo from TEmployee where CardNo=@CardNo";
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@CardNo", cardno ?? ""),
            };
            DataTable dt = DBSys.QueryDataTable(sql, parameter);
            if (dt.Rows.Count > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Proposes the next card number as one above the largest numeric CardNo. Example: a
        /// maximum of 1000000042 gives 1000000043. With no non-null card the MAX is NULL, read as
        /// "", and the result is 1000000001. The CAST makes every CardNo, blanked ones included,
        /// convert to BIGINT; SQL Server converts an empty string to 0.
        /// </summary>
        public static ulong GetNewMaxCardNo()
        {
            
            string sql = "SELECT MAX(CAST(CardNo AS BIGINT)) AS MaxCardNo FROM TEmployee;";
            DataTable dt = DBSys.QueryDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                string v = dt.Rows[0][0].ToString();
                if(v == "")
                {
                    v = "1000000000";
                }
                return ulong.Parse(v) + 1;
            }
            else
            {
                return ulong.Parse("1000000000");
            }
        }

        /// <summary>
        /// ORs the three keys, so any one of them matching is enough, and returns EmployeeID with
        /// the visitor flag for each hit. Nulls are sent as "", so a null criterion matches every
        /// row where that column is empty, which includes all blanked deleted rows.
        /// </summary>
        public static DataTable CheckVisitorOrNormal(string PersonCode,string CardNo,string EmployeeCode)
        {
            string sql = "select EmployeeID,isVisitor  from TEmployee where (PersonCode=@PersonCode or CardNo=@CardNo or EmployeeCode=@EmployeeCode) ";
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@PersonCode", PersonCode ?? ""),
                new SqlParameter("@CardNo", CardNo ?? ""),
                new SqlParameter("@EmployeeCode", EmployeeCode ?? ""),
            };
            DataTable dt = DBSys.QueryDataTable(sql, parameter);
            return dt;
        }

        /// <summary>
        /// Adds an employee, preferring to reuse a row. A non-empty coverID turns the call into an
        /// update of that row; otherwise the first deleted or expired-visitor row from
        /// GetTop1DeleteId is overwritten with UpdateEmpWithPhoto(asNew: true). Only when neither
        /// applies is a new row inserted. Exceptions return false.
        /// </summary>
        public static bool InsertEmployee(Hashtable Emp)
        {
            try
            {
                string sql = @"insert TEmployee(EmpID,EmployeeCode, EmployeeName, EnglishName, CardNo,QRCode, pin, EmpEnable, Sex,
                                Birthday, PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate, EndDate, Deleted,ACCESSID,
                                Note1, Note2, Note3, Note4, Note5,PhotoName,LastUpdate, ESDMode,Remark1,Remark2,Remark3,Remark4,Remark5,Remark6,Remark7,Remark8,Remark9,Remark10,isVisitor,MaxCardTimes,CardTimesNow,EmpStrategyID,InAndOut,IsAdmin)values(@EmpID,@EmployeeCode, @EmployeeName,@EnglishName,
                                @CardNo,@QRCode, @pin, @EmpEnable, @Sex,@Birthday, @PersonCode, @Home, @Phone, @Email, @Car, @JobID,
                                @DeptID, @RegDate, @EndDate,0, @ACCESSID, @Note1, @Note2, @Note3, @Note4, @Note5,@PhotoName,@LastUpdate, @ESDMode,@Remark1,@Remark2,@Remark3,@Remark4,@Remark5,@Remark6,@Remark7,@Remark8,@Remark9,@Remark10,@isVisitor,@MaxCardTimes,0,@EmpStrategyID,@InAndOut,@IsAdmin)";

                // Returns before the isVisitor default below is applied, so on this path Emp must
                // already carry isVisitor for UpdateEmpWithPhoto to read it.
                if(Emp["coverID"] != null)
                {
                    if(!string.IsNullOrEmpty(Emp["coverID"].ToString()))
                    {
                        Emp["id"] = Emp["coverID"].ToString();
                        return UpdateEmpWithPhoto(Emp, true);
                    }
                }
                // Defaulting isVisitor here serves both the recycling path and the new-row path,
                // which read it with ToString.
                if (Emp["isVisitor"] == null)
                {
                    Emp["isVisitor"] = "0";
                }

                // A positive id means a reusable row exists; 0 means none was found and a new row
                // is needed.
                int topdeleteid = GetTop1DeleteId();
                if(topdeleteid > 0)
                {
                    Emp["id"] = topdeleteid;
                    return UpdateEmpWithPhoto(Emp, true);
                }

                Hashtable sqlParams = new Hashtable();
                // A missing or empty EmpID gets a new GUID that is also written back into Emp; a
                // non-empty EmpID is kept as given.
                if ((Emp["EmpID"] == null) || (Emp["EmpID"].ToString() == ""))
                {
                    sqlParams["EmpID"] = Guid.NewGuid().ToString();
                    Emp["EmpID"] = sqlParams["EmpID"].ToString();
                }
                else if (Emp["EmpID"].ToString() != "")
                {
                    sqlParams["EmpID"] = Emp["EmpID"];
                }
                else
                {
                    sqlParams["EmpID"] = Guid.NewGuid().ToString();
                    Emp["EmpID"] = sqlParams["EmpID"].ToString();
                }

                sqlParams["EmployeeCode"] = Emp["EmployeeCode"];
                sqlParams["EmployeeName"] = Emp["EmployeeName"];
                sqlParams["EnglishName"] = Emp["EnglishName"];
                // Only this new-row path passes the card through DBSys.GetWG34CardNo; the
                // recycling path stores CardNo through SetSQLParam unchanged.
                sqlParams["CardNo"] = DBSys.GetWG34CardNo(APExternal.ToString(Emp["CardNo"],""));
                sqlParams["pin"] = Emp["pin"];
                sqlParams["QRCode"] = Emp["QRCode"];
                sqlParams["EmpEnable"] = Emp["EmpEnable"];
                // Convert.ToBoolean turns null into false and accepts true/false values or
                // "True"/"False" text, but throws on "1"; that ends in the catch and a false
                // result.
                sqlParams["Sex"] = Convert.ToBoolean(Emp["Sex"]);
                sqlParams["Birthday"] = Emp["Birthday"];
                sqlParams["PersonCode"] = Emp["PersonCode"];
                sqlParams["Home"] = Emp["Home"];
                sqlParams["Phone"] = Emp["Phone"];
                sqlParams["Email"] = Emp["Email"];
                sqlParams["Car"] = Emp["Car"];
                sqlParams["JobID"] = Emp["JobID"];
                sqlParams["DeptID"] = Emp["DeptID"];
                sqlParams["RegDate"] = Emp["RegDate"];
                sqlParams["EndDate"] = Emp["EndDate"];
                sqlParams["ACCESSID"] = Emp["ACCESSID"];
                sqlParams["Note1"] = Emp["Note1"];
                sqlParams["Note2"] = Emp["Note2"];
                sqlParams["Note3"] = Emp["Note3"];
                sqlParams["Note4"] = Emp["Note4"];
                sqlParams["Note5"] = Emp["Note5"];
                sqlParams["PhotoName"] = Emp["PhotoName"];
                sqlParams["ESDMode"] = APExternal.ToString(Emp["ESDMode"], "0");
                // LastUpdate is stamped from the application clock in TimeLongFormat, whereas the
                // update paths use the database's GETDATE().
                sqlParams["LastUpdate"] = DateTime.Now.ToString(global::AcsSystem.AcsTime.TimeLongFormat);
                sqlParams["MaxCardTimes"] = Emp["MaxCardTimes"];
                sqlParams["isVisitor"] = Emp["isVisitor"];
                sqlParams["VisitorPerson"] = Emp["VisitorPerson"];
                sqlParams["VisitorPhone"] = Emp["VisitorPhone"];
                sqlParams["VisitorSex"] = Emp["VisitorSex"];
                sqlParams["VisitorDept"] = Emp["VisitorDept"];
                sqlParams["VisitorJob"] = Emp["VisitorJob"];
                sqlParams["VisitorPersonEmpID"] = Emp["VisitorPersonEmpID"];

                sqlParams["Remark1"] = APExternal.ToString(Emp["Remark1"], "");
                sqlParams["Remark2"] = APExternal.ToString(Emp["Remark2"], "");
                sqlParams["Remark3"] = APExternal.ToString(Emp["Remark3"], "");
                sqlParams["Remark4"] = APExternal.ToString(Emp["Remark4"], "");
                sqlParams["Remark5"] = APExternal.ToString(Emp["Remark5"], "");
                sqlParams["Remark6"] = APExternal.ToString(Emp["Remark6"], "");
                sqlParams["Remark7"] = APExternal.ToString(Emp["Remark7"], "");
                sqlParams["Remark8"] = APExternal.ToString(Emp["Remark8"], "");
                sqlParams["Remark9"] = APExternal.ToString(Emp["Remark9"], "");
                sqlParams["Remark10"] = APExternal.ToString(Emp["Remark10"], "");
                sqlParams["imgUrl"] = APExternal.ToString(Emp["imgUrl"], "");
                sqlParams["IsAdmin"] = APExternal.ToString(Emp["IsAdmin"], "0");
                sqlParams["EmpStrategyID"] = APExternal.ToString(Emp["EmpStrategyID"], "0");
                // New rows start with InAndOut=1, the same value UpdateEmpWithPhoto writes;
                // GeteMPInCount counts only InAndOut=0 as inside.
                sqlParams["InAndOut"] = 1;
                // Runs before the INSERT so that a downloaded photo's name ends up in the
                // PhotoName column.
                SetImg(sqlParams, sqlParams["EmpID"].ToString());
                bool bRet = DBSys.Execute(sql, sqlParams);
                // The visitor row is written even when the TEmployee insert reported failure.
                if (sqlParams["isVisitor"].ToString() == "1")
                {
                    InsertVisitorEmployee(sqlParams);
                }

                Emp["EmpID"] = sqlParams["EmpID"].ToString();
                MemoryTBHandle.VEmployee.Add(sqlParams["EmpID"].ToString());
                ArrayList list = new ArrayList();
                // The distribution queue needs the numeric EmployeeID, which the INSERT does not
                // return, so it is read back by EmpID.
                list.Add(QueryEmployeeID(sqlParams["EmpID"].ToString()));
                ControllerAddDistribute.AddEmployeeDistribute(list);
                return bRet;
            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Deletes ProjectData/EmpPhoto/&lt;photoName&gt; under the application's physical path if
        /// the file exists; an empty name returns early. It reads HttpContext.Current, so it needs
        /// an active request.
        /// </summary>
        public static void DeletEmpPhoto(string photoName)
        {
            if (photoName == "")
                return;
            string path = HttpContext.Current.Request.PhysicalApplicationPath;
            string strFile = path + "ProjectData/EmpPhoto/" + photoName;
            if(System.IO.File.Exists(strFile))
            {
                System.IO.File.Delete(strFile);
            }
            
        }
        /// <summary>
        /// Finds the employee by PersonCode in the memory cache and passes its EmployeeID to
        /// RemoveEmp. It returns true once RemoveEmp has been called, even when RemoveEmp declines
        /// to delete an enabled non-visitor; false means an empty PersonCode or no cached match.
        /// </summary>
        public static bool ApiRemoveVisitorEmp(string PersonCode)
        {
            if (string.IsNullOrEmpty(PersonCode))
                return false;
            Hashtable empdata = MemoryTBHandle.VEmployee.GetEmpPersonCodeData(PersonCode);
            if (empdata == null || empdata.Count == 0)
            {
                return false;
            }
            string EmpId = APExternal.ToString(empdata["EmployeeID"], "");
            RemoveEmp(EmpId);
            return true;
        }

        /// <summary>
        /// Logs the request, then deletes only employees that are disabled or are visitors; enabled
        /// regular staff are left untouched. The order matters: the snapshot is archived before
        /// DeleteEmployeeById blanks the row, and the EmpID and PhotoName used afterwards come from
        /// that snapshot because the row's own values are gone by then.
        /// </summary>
        public static void RemoveEmp(string EmployeeID)
        {
            if (string.IsNullOrEmpty(EmployeeID))
                return;
            Hashtable empdata = GetEmployeeById(EmployeeID);
            Mediator.GetMediator().SaveLog("Delete personnel:" + APExternal.ToString(empdata["EmployeeName"], ""), true, new ArrayList(), new Hashtable());

            // The eligibility test: EmpEnable false, or isVisitor "1".
            if (!APExternal.ToBoolean(empdata["EmpEnable"]) || APExternal.ToString(empdata["isVisitor"], "") == "1")
            {
                AddEmployeeToDeleteTable(empdata);
                DeleteEmployeeById(EmployeeID);
                DeletVisitor(empdata["EmpID"].ToString());
                GlobalData.empPhoto.DeletePhotoNamePhotoFile(APExternal.ToString(empdata["PhotoName"], ""));
                DeleteEmpAccess(EmployeeID);
            }
        }

        /// <summary>
        /// Clears PhotoName for the EmpID, removes the photo files held for that EmpID, then calls
        /// the cache's Add with the EmpID, as the insert paths do after writing a row. An empty
        /// EmpID returns at once.
        /// </summary>
        public static void DeletePhotoFile(string EmpID)
        {
            if (string.IsNullOrEmpty(EmpID))
                return;
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@EmpID",SqlDbType.NVarChar,50),
            };
            parameter[0].Value = EmpID;
            string deleteSql = "UPDATE TEmployee SET PhotoName = '' WHERE EmpID=@EmpID";
            DBSys.ExecuteParameter(deleteSql, parameter);
            GlobalData.empPhoto.DeleteEmpIDPhotoFile(EmpID);
            MemoryTBHandle.VEmployee.Add(EmpID);
        }

        /// <summary>
        /// Removes every per-employee access row for the id, which is inserted into the SQL
        /// unquoted and must be numeric. EditEmpAllDatabyAcs calls it before rebuilding an
        /// employee's rows.
        /// </summary>
        public static void DeleteEmpAccess(string employeeID)
        {
            string strSql = "delete from TEmpAccess where EmployeeID=" + employeeID;
            DBSys.Execute(strSql, null);
        }
        /// <summary>
        /// A null empid is sent as "", so it would match TVisitor rows whose EmpID is empty.
        /// </summary>
        public static void DeletVisitor(string empid)
        {
            string strSql = "delete from TVisitor where EmpID=@EmpID";
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@EmpID", empid ?? ""),
            };
            DBSys.ExecuteParameter(strSql, parameter);
        }


        /// <summary>
        /// Ends access by card: sets EndDate to the application's current time, written into the
        /// SQL text as yyyy-MM-dd HH:mm:ss, on every row holding that CardNo, visitor or not; the
        /// card is a bound parameter.
        /// </summary>
        public static bool SetVisitorExpire(string CardNo)
        {
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@CardNo",SqlDbType.NVarChar,50),
            };
            parameter[0].Value = CardNo;
            string strSql = string.Format("UPDATE TEmployee SET EndDate = '{0:yyyy-MM-dd HH:mm:ss}' WHERE CardNo=@CardNo", DateTime.Now);
            return DBSys.ExecuteParameter(strSql, parameter);
        }

        /// <summary>
        /// Uses the same eligibility rule as RemoveEmp (disabled or visitor). The snapshot is
        /// archived to both TEmpDeleted and Blcklist before the row is blanked. Unlike RemoveEmp it
        /// leaves TVisitor and TEmpAccess rows alone and deletes the photo by file name under
        /// ProjectData/EmpPhoto.
        /// </summary>
        public static void AddBlackListEmp(string EmpID, string user)
        {
            if (string.IsNullOrEmpty(EmpID))
                return;
            Hashtable empdata = GetEmployeeById(EmpID);
            // UserID is added to the snapshot because the Blcklist insert binds @UserID, which
            // GetEmployeeById does not return.
            empdata["UserID"] = user;
            if (!APExternal.ToBoolean(empdata["EmpEnable"]) || APExternal.ToString(empdata["isVisitor"], "") == "1")
            {
               
                AddEmployeeToDeleteTable(empdata);
                AddBlcklist(empdata);
                DeleteEmployeeById(EmpID);
                DeletEmpPhoto(APExternal.ToString(empdata["PhotoName"],""));
            }
        }

        
        /// <summary>
        /// 判断人员是否已经在黑名单
        /// </summary>
        /// <param name="PersonCode"></param>
        /// <returns></returns>
        public static bool IsEmpBlackList(string PersonCode)
        {
            // An empty PersonCode and a null query result both return true, the same answer as a
            // real match.
            if (string.IsNullOrEmpty(PersonCode))
                return true;
            // Compares the plain value: Blcklist rows are written from GetEmployeeById snapshots,
            // whose PersonCode has already been decrypted.
            string sql = "SELECT * FROM Blcklist AS b WHERE b.PersonCode=@PersonCode";
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@PersonCode",SqlDbType.NVarChar,50),
            };
            parameter[0].Value = PersonCode;
            DataTable dt = DBSys.QueryDataTable(sql, parameter);
            if (dt == null)
            {
                return true;
            }
            if (dt.Rows.Count > 0)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// 拖出黑名单 等于删除黑名单列表选中的id
        /// </summary>
        /// <param name="bIDid"></param>
        public static void RemoveBlcklist(string bIDid)
        {

            if (string.IsNullOrEmpty(bIDid))
                return;
            // Loads the Blcklist row first and deletes it using the BlcklistId read back from that
            // row.
            Hashtable empData = GetBlcklistByid(bIDid);
            DeleteBlclist(empData);
        }
        /// <summary>
        /// 拖进黑名单
        /// </summary>
        /// <param name="voidmp"></param>
        public static void AddBlcklist(Hashtable voidmp)
        {
            
            AddEmployeeToBlcklistTable(voidmp);
            
        }

        /// <summary>
        /// Unconditional form of RemoveEmp: it archives and blanks the row without the
        /// disabled-or-visitor check, and does not touch TVisitor, TEmpAccess or photo files.
        /// </summary>
        public static void RemoveEmpESD(string EmployeeID)
        {
            if (string.IsNullOrEmpty(EmployeeID))
                return;
            Hashtable empdata = GetEmployeeById(EmployeeID);
            AddEmployeeToDeleteTable(empdata);
            DeleteEmployeeById(EmployeeID);

        }

        /// <summary>
        /// 查询已删除或已过期访客的第一个id
        /// </summary>
        /// <returns></returns>
        private static int GetTop1DeleteId()
        {
            // Picks one row that is either soft-deleted or a visitor whose EndDate has passed;
            // with no ORDER BY, the database decides which one when several qualify.
            string strSql = "SELECT top 1 EmployeeID,EmployeeID as id from TEmployee where Deleted = 1 OR (EndDate<GETDATE() AND isVisitor=1 )";
            ArrayList list = DBSys.Select(strSql, null);
            int resultInt = 0;
            if (list.Count == 1)
            {
                Hashtable ht = (Hashtable)list[0];
                resultInt = Convert.ToInt32(ht["EmployeeID"]);
            }
            // 0 means no reusable row, which InsertEmployee takes as the signal to insert a new
            // one.
            return resultInt;
        }

        private static int GetTop1ExpiredId()
        {
            string strSql = "SELECT top 1 EmployeeID,EmployeeID as id from TEmployee where EndDate<GETDATE() and isVisitor=1";
            ArrayList list = DBSys.Select(strSql, null);
            int resultInt = 0;
            if (list.Count == 1)
            {
                Hashtable ht = (Hashtable)list[0];
                resultInt = Convert.ToInt32(ht["EmployeeID"]);
            }
            return resultInt;
        }

        /// <summary>
        /// Archives a snapshot into TEmpDeleted with Deleted forced to 1 and MapVisible and
        /// ShowCardNo set to 0; all other values come from voldEmp, whose keys must match the
        /// @-names, as GetEmployeeById's columns do.
        /// </summary>
        private static void AddEmployeeToDeleteTable(Hashtable voldEmp)
        {
            string sql = @"insert  TEmpDeleted(EmployeeID,EmpID,EmployeeCode, EmployeeName, EnglishName, CardNo, pin, EmpEnable, Sex,
                            Birthday, PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate, EndDate, Deleted,Leave,LeaveDate,BeKQ,
                            ACCESSID, Note1, Note2, Note3, Note4, Note5,PhotoName,PhotoName2,MapVisible,ShowCardNo)values(@EmployeeID,@EmpID,@EmployeeCode,
                            @EmployeeName, @EnglishName, @CardNo, @pin, @EmpEnable, @Sex,@Birthday, @PersonCode, @Home, @Phone, @Email, 
                            @Car, @JobID, @DeptID, @RegDate, @EndDate,1,@Leave,@LeaveDate,@BeKQ, @ACCESSID, @Note1, @Note2, @Note3, @Note4,
                            @Note5,@PhotoName,@PhotoName2,0,0)";
            DBSys.Execute(sql, voldEmp);
        }
        /// <summary>
        /// Archives the same snapshot into Blcklist, adding UserID, JobName, DeptName and
        /// AccessName and stamping BlcklistTime with the database's current time.
        /// </summary>
        private static void AddEmployeeToBlcklistTable(Hashtable voldEmp)
        {
            string sql = string.Format(@"insert Blcklist(UserID,EmployeeID,EmpID,EmployeeCode, EmployeeName, EnglishName, CardNo, pin, EmpEnable, Sex,
                            Birthday, PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate, EndDate, Deleted, Leave, LeaveDate, BeKQ,
                            ACCESSID, Note1, Note2, Note3, Note4, Note5, PhotoName, PhotoName2, MapVisible, ShowCardNo,JobName,DeptName,AccessName,BlcklistTime)
                            values(@UserID,@EmployeeID, @EmpID, @EmployeeCode,
                                @EmployeeName, @EnglishName, @CardNo, @pin, @EmpEnable, @Sex, @Birthday, @PersonCode, @Home, @Phone, @Email,
                                @Car, @JobID, @DeptID, @RegDate, @EndDate, 1, @Leave, @LeaveDate, @BeKQ, @ACCESSID, @Note1, @Note2, @Note3, @Note4,
                                @Note5, @PhotoName, @PhotoName2, 0, 0,@JobName,@DeptName,@AccessName,getdate())");
            DBSys.Execute(sql, voldEmp);
        }
        private static void DeleteBlclist(Hashtable bid)
        {
            // The id is inserted into the statement text, so the Hashtable passed to Execute
            // supplies no parameter the statement needs.
            string sql = string.Format("delete from Blcklist where BlcklistId={0}", APExternal.ToString(bid["BlcklistId"], ""));
            DBSys.Execute(sql, bid);
        }
        /// <summary>
        /// Soft delete: the row keeps its EmployeeID, but its identifying columns, EmpID included,
        /// are blanked and Deleted=1 is set, so GetTop1DeleteId can later hand the row to
        /// InsertEmployee.
        /// </summary>
        private static void DeleteEmployeeById(string EmployeeId)
        {
            string sql = @"update TEmployee set EmployeeName='', EmployeeCode='',EnglishName='',CardNo='',pin='',QRCode='',Deleted=1,EmpEnable=0,
                            CardTimesNow=0,MaxCardTimes=0, PersonCode='',Home='',Phone ='',Email='',Car='', Note1='', Note2='', Note3='',
                            Note4='', Note5='',InAndOut='',LastUpdate='',LastEventID='',PhotoName='',IsUpload=0,isVisitor=0,EmpID='',Remark11='',Remark12=''  where EmployeeID = @id";
            Hashtable ht = new Hashtable();
            ht["id"] = EmployeeId;
            // The cached record is read first because after the UPDATE the name, card and EmpID no
            // longer exist anywhere else; the log line and the map-count cleanup both depend on
            // it.
            Hashtable emp = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(EmployeeId);
            string empid = APExternal.ToString(emp["EmpID"], "");
            EmpUpdateLog.SetLog("删除人员:卡号" + APExternal.ToString(emp["CardNo"], "") + "名称:" + APExternal.ToString(emp["EmployeeName"], "") + "工号:" + APExternal.ToString(emp["EmployeeCode"], ""));
            // Controllers are told about the deletion and the cache entry is dropped before the
            // database row is blanked.
            ControllerAddDistribute.DeletedEmployeeDistribute(EmployeeId);
            MemoryTBHandle.VEmployee.Delete(EmployeeId,true);
            DBSys.Execute(sql, ht);
            // Map counts are cleared by the EmpID captured before blanking, since the row's EmpID
            // is empty at this point.
            MapCountHandble.DeleteAllMapObjOneEmpCount(empid);
            DeleteTFingerprint(EmployeeId);
        }

        /// <summary>
        /// A single batch selects an employee's fingerprint rows and then deletes them; the SELECT
        /// result comes back as the DataTable, so the IDs of the deleted rows are still known and
        /// are removed from the online comparison set. Any exception is ignored.
        /// </summary>
        private static void DeleteTFingerprint(string EmployeeId)
        {
            try
            {
                string sql = "SELECT * FROM TFingerprint t WHERE t.EmployeeID=" + EmployeeId + " DELETE FROM TFingerprint WHERE EmployeeID=" + EmployeeId;

                Hashtable tableData = new Hashtable();
                DataTable dt = DBSys.QueryDataTable(sql);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        global::WebServer.Fingerprint.ZK.OnlineComparison.DeleteOneDBFinger(APExternal.ToInt(dr["ID"], 0));
                    }
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Minimal insert for card-only enrolment: pin is empty, RegDate is the current time, both
        /// counters are 0, and the card goes through GetWG34CardNo. Emp["EmpID"] is used as given,
        /// with no GUID created, and no cache refresh or distribution follows.
        /// </summary>
        public static void InsertEmployeeByCard(Hashtable Emp)
        {
            string sql = @"insert TEmployee(EmpID,EmployeeCode, EmployeeName, CardNo, pin, EmpEnable,  RegDate, EndDate, Deleted, 
                            ACCESSID,CardTimesNow,MaxCardTimes) values(@EmpID,@EmployeeCode, @EmployeeName, @CardNo, @pin, @EmpEnable,
                            @RegDate, @EndDate,0,  @ACCESSID,0,0)";

            Hashtable sqlParams = new Hashtable
            {
                ["EmpID"] = Emp["EmpID"],
                ["EmployeeCode"] = Emp["EmployeeCode"],
                ["EmployeeName"] = Emp["EmployeeName"],
                ["CardNo"] = DBSys.GetWG34CardNo(APExternal.ToString(Emp["CardNo"],"")),
                ["pin"] = "",
                ["EmpEnable"] = Emp["EmpEnable"],
                ["RegDate"] = DateTime.Now,
                ["EndDate"] = Emp["EndDate"],
                ["ACCESSID"] = Emp["ACCESSID"],
            };
            DBSys.Execute(sql, sqlParams);
        }

        public static void UpdateEmployeeByCard(Hashtable Emp, bool asNew)
        {
            string EmployeeID = Emp["id"].ToString();
            // asNew always replaces the EmpID with a fresh GUID, even when one is present, and
            // also lets the statement update EmployeeCode.
            if (asNew) Emp["EmpID"] = Guid.NewGuid().ToString();
            Hashtable OldEmp = GetEmployeeById(EmployeeID);
            string sql = @"update TEmployee set {0} CardNo = @CardNo, EndDate= @EndDate, 
                        ACCESSID = @ACCESSID, EmpEnable = @EmpEnable,IsUpload=0 where EmployeeID = @id ";
            // The {0} slot adds the EmpID and EmployeeCode assignments only for asNew; otherwise
            // only card, end date, access id and the enable flag change.
            if (asNew) sql = string.Format(sql, "EmpID=@EmpID,EmployeeCode = @EmployeeCode,");
            else sql = string.Format(sql, "");
            Hashtable sqlParams = new Hashtable();
            if (asNew)
            {
                sqlParams["EmpID"] = Emp["EmpID"];
                sqlParams["EmployeeCode"] = Emp["EmployeeCode"];
            }
            sqlParams["CardNo"] = DBSys.GetWG34CardNo(APExternal.ToString(Emp["CardNo"],""));
            sqlParams["EmpEnable"] = Emp["EmpEnable"];
            sqlParams["EndDate"] = Emp["EndDate"];
            sqlParams["ACCESSID"] = Emp["ACCESSID"];
            sqlParams["id"] = EmployeeID;

            DBSys.Execute(sql, sqlParams);
        }

        /// <summary>
        /// An empty card becomes "0" and an empty code a single space, so this update never writes
        /// the empty strings that DeleteEmployeeById uses for blanked rows.
        /// </summary>
        public static void UpdateEmployeeCardById(string id, string newCard, string NewCode)
        {
            if (string.IsNullOrEmpty(newCard))
                newCard = "0";
            if (string.IsNullOrEmpty(NewCode))
                NewCode = " ";
            	
            string sql = "update TEmployee set CardNo =@CardNo,EmployeeCode = @EmployeeCode ,IsUpload=0 where EmployeeID = @id";
            Hashtable sqlParams = new Hashtable();
            sqlParams["CardNo"] = newCard;
            sqlParams["EmployeeCode"] = NewCode;
            sqlParams["id"] = id;
            DBSys.Execute(sql, sqlParams);
        }

        /// <summary>
        /// Sets one column, named by Key and formatted into the SQL, to Value for non-deleted
        /// employees, optionally narrowed by an EmployeeID list and by departments; DeptList "0"
        /// means no department filter. With neither filter, every non-deleted employee is updated.
        /// It always returns true.
        /// </summary>
        public static bool EditEmpData(string Key, object Value, string UserID,string IDSelect,string DeptList)
        {
            string sql = @"update TEmployee set {0}=@Object,IsUpload=0 where (deleted=0) ";
            if(!string.IsNullOrEmpty(IDSelect))
            {
                sql = sql + " and (EmployeeID  in(" + IDSelect + "))";
                // The cache is batch-updated only when explicit ids are given, and before the
                // database write; department-only edits leave the cache unchanged.
                MemoryTBHandle.VEmployee.BatchUpdate(IDSelect, Key, Value);
            }
            if(!string.IsNullOrEmpty(DeptList))
            {
                if(DeptList != "0")
                {
                    sql = sql + " and (DeptID in(" + DeptList+"))";
                }
            }
            
                 
            sql = string.Format(sql, Key);
            Hashtable sqlParams = new Hashtable();
            sqlParams["Object"] = Value;
            DBSys.Execute(sql, sqlParams);
            return true;
        }
        /// <summary>
        /// 一键浏览信息 采访权限类型 1=人员信息 2=部门信息 3=职位信息
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        /// <param name="UserID"></param>
        /// <param name="deptid"></param>
        /// <param name="jobid"></param>
        /// <param name="complex"></param>
        /// <returns></returns>
        public static bool EditEmpAllData(string Key, object Value, string UserID,string deptid,string jobid,string complex)
        {
            // complex picks the scope: "1" means all non-deleted employees, "2" the departments
            // listed in deptid, "3" the single job jobid. A missing id for "2" or "3" returns
            // false with nothing written; any other complex value updates every non-deleted
            // employee.
            string sql = @"update TEmployee set {0}=@Object,IsUpload=0 where (deleted=0) ";
            if (complex=="1")
            {
                //说明是一键浏览数据
            }
            else if (complex=="2")
            {
                if (!string.IsNullOrEmpty(deptid))
                {
                    sql = sql + " and DeptID in( " + deptid + ")";
                    if(Key== "ACCESSID")
                    {
                        // When ACCESSID is being set for a department, that department's
                        // per-employee TEmpAccess rows are removed first, so none remain alongside
                        // the new group value.
                        string sql2 = " delete from TEmpAccess where EmployeeID IN ( SELECT EmployeeID FROM TEmployee where DeptID IN ( " + deptid + "))";
                        DBSys.Execute(sql2, null);
                    }
                }
                else
                {
                    return false;
                }
            }
            else if (complex=="3")
            {
                if (!string.IsNullOrEmpty(jobid))
                {
                    sql = sql + " and JobID = " + jobid;
                    if (Key == "ACCESSID")
                    {
                        // Same cleanup for the job scope; the "1" scope removes no TEmpAccess
                        // rows.
                        string sql2 = " delete from TEmpAccess where EmployeeID IN ( SELECT EmployeeID FROM TEmployee where JobID =" + jobid + ")";
                        DBSys.Execute(sql2, null);
                    }
                }
                else
                {
                    return false;
                }
            }
            sql = string.Format(sql, Key);
            Hashtable sqlParams = new Hashtable();
            sqlParams["Object"] = Value;
            DBSys.Execute(sql, sqlParams);

            return true;
        }

        /// <summary>
        /// Assigns access for a whole scope (complex "1" all, "2" one department, "3" one job) from
        /// a list of acs/door selections in o. A single acs selection writes that id into column
        /// Key. Any other selection writes -1 and rebuilds each employee's TEmpAccess rows from the
        /// selections. Returns false when nothing is selected or a required scope id is missing;
        /// exceptions are rethrown.
        /// </summary>
        public static bool EditEmpAllDatabyAcs(string Key, object Value, string UserID, string deptid, string jobid, string complex,object o)
        {
            string sql = "update TEmployee set {0}=@Object,IsUpload=0 where (deleted=0) ";
            ArrayList acsList = new ArrayList();
            ArrayList otherList = new ArrayList();
            // emplist collects the employees in scope so that their TEmpAccess rows can be
            // rebuilt; the department scope here uses = rather than IN, so deptid must be a single
            // id.
            string sql2 = "select * from temployee where (deleted=0)";
            ArrayList emplist = new ArrayList();
            ArrayList objectList = AcsSystem.APSystem.ToArrayList(o);
            string controll = "";
            try
            {
                if (complex == "1")
                {
                    //说明是一键浏览数据
                    emplist = DBSys.Select(sql2, null);
                }
                else if (complex == "2")
                {
                    if (!string.IsNullOrEmpty(deptid))
                    {
                        sql = sql + " and DeptID = " + deptid;
                        sql2 = sql2 + " and DeptID=" + deptid;
                        emplist = DBSys.Select(sql2, null);
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (complex == "3")
                {
                    if (!string.IsNullOrEmpty(jobid))
                    {
                        sql = sql + " and JobID = " + jobid;
                        sql2 = sql2 + " and JobID = " + jobid;
                        emplist = DBSys.Select(sql2, null);
                    }
                    else
                    {
                        return false;
                    }
                }

                // iController encodes the outcome: a positive access id means one group
                // assignment, and -1 means per-employee rows.
                int iController = 1;
                if (objectList != null)
                {
                    acsList = objectList;
                }

                int dunum = 0;
                // Normalises each selection's value to an integer before it is compared or stored.
                foreach (Hashtable hs in acsList)
                {
                    hs["value"] = APExternal.AcsIDToInt(hs["value"], 0);
                }
                // Two or more selections always mean per-employee rows; a single selection means a
                // group id for "acs" and per-employee rows for "door".
                if(acsList.Count > 1)
                {
                    iController = -1;
                }
                else if(acsList.Count == 1)
                {
                    Hashtable acsdata = acsList[0] as Hashtable;
                    if (APExternal.ToString(acsdata["otype"], "") == "acs")
                    {
                        iController = APExternal.ToInt(acsdata["value"], 0);
                    }
                    else if (APExternal.ToString(acsdata["otype"], "") == "door")
                    {
                        iController = -1;
                    }
                }
                if (acsList.Count > 0)
                {
                    ArrayList tz0_2 = new ArrayList();
                    foreach (Hashtable hs in acsList)
                    {
                        Hashtable a = new Hashtable();
                        // A lone acs selection is not added to otherList; it becomes the group
                        // value assigned later through Value.
                        if (acsList.Count == 1)
                        {
                            if (APExternal.ToString(hs["otype"], "") == "acs")
                            {
                                iController = APExternal.ToInt(hs["value"], 0);
                                a["AccessNID"] = iController;
                            }
                            else if (APExternal.ToString(hs["otype"], "") == "door")
                            {
                                iController = -1;
                                otherList.Add(hs);
                            }
                        }
                        if (acsList.Count > 1)
                        {
                            iController = -1;
                            // With several selections, entries that have a Type key go straight to
                            // otherList, and those without one are set aside in tz0_2 and counted.
                            if (hs["Type"] == null)
                            {
                                dunum++;
                                tz0_2.Add(hs);
                            }
                            else
                            {
                                otherList.Add(hs);
                            }
                        }

                    }

                    // The set-aside entries are added only when there are at least two of them; a
                    // single untyped entry among several is not added to otherList.
                    if (dunum > 1)
                    {
                        iController = -1;
                        foreach (Hashtable hs in tz0_2)
                        {
                            otherList.Add(hs);
                        }

                        dunum = 0;
                    }

                    // controll holds the outcome as text; it stays empty only when the list was
                    // empty or iController was 0.
                    if (iController != 0)
                    {
                        controll = iController.ToString();
                    }
                }
                if (objectList != null && objectList.Count > 0)
                    {

                    if (emplist != null && emplist.Count > 0)
                    {
                        foreach (Hashtable ht in emplist)
                        {
                            int empid = APExternal.ToInt(ht["EmployeeID"],0);
                            // Every employee in scope loses its existing TEmpAccess rows, even
                            // when a group id is being assigned.
                            DeleteEmpAccess(empid.ToString());
                            if (otherList != null)
                            {
                                if (iController == -1)
                                {
                                    // -1 in ACCESSID is the marker that SearchEmpsByConditionPage
                                    // shows with the IndependentSettings label.
                                    Value = -1;
                                    DataTable EmpAccess = GetEmpAccessTableStructure();
                                    foreach (Hashtable hs in otherList)
                                    {


                                        DataRow dr = EmpAccess.NewRow();
                                        dr["EmployeeID"] = empid;
                                        dr["AreaID"] = DBNull.Value;
                                        dr["DoorID"] = DBNull.Value;
                                        dr["DoorIndex"] = DBNull.Value;
                                        dr["TzItem"] = DBNull.Value;
                                        dr["AccessNID"] = DBNull.Value;
                                        dr["STDoor"] = DBNull.Value;
                                        int controllid = APExternal.ToInt(hs["value"], 0);
                                        // An acs selection becomes a row with AccessNID and Type
                                        // 0; a door selection becomes a row with area, door, door
                                        // address and TzItem taken from the door's time-zone data
                                        // and Type 1, or is skipped when that data is missing.
                                        if (APExternal.ToString(hs["otype"], "") == "acs")
                                        {
                                            dr["AccessNID"] = (object)controllid;
                                            dr["Type"] = 0;
                                            EmpAccess.Rows.Add(dr);
                                        }
                                        else if (APExternal.ToString(hs["otype"], "") == "door")
                                        {
                                            Hashtable DType = MemoryTBHandle.TDoorTime.GetDoorOneTZ(controllid.ToString());
                                            if (DType != null)
                                            {
                                                dr["AreaID"] = APExternal.ToInt(DType["AreaID"], 0);
                                                dr["DoorID"] = APExternal.ToInt(DType["DoorID"], 0);
                                                dr["DoorIndex"] = APExternal.ToInt(DType["DoorAddress"], 0);
                                                dr["TzItem"] = APExternal.ToInt(DType["TzItem"], 0);
                                                dr["Type"] = 1;
                                                EmpAccess.Rows.Add(dr);
                                            }
                                        }
                                    }
                                    if (EmpAccess.Rows.Count > 0)
                                    {
                                        // Rows are inserted per employee, and only when at least
                                        // one was built.
                                        DALAccess.InsertDoorTZ(EmpAccess);
                                    }
                                }
                            }
                        }
                        // For a single acs selection the group id becomes the value written into
                        // the column Key.
                        if (!(iController == -1))
                        {
                            Value = iController;
                        }
                    }
                }
                else
                {
                    if (controll != "")
                    {
                        Value = AcsSystem.APSystem.ToInt(controll, 0);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }


            // The final UPDATE reuses the scope filter built above, so it covers the same
            // employees whose TEmpAccess rows were cleared.
            sql = string.Format(sql, Key);
            Hashtable sqlParams = new Hashtable();
            sqlParams["Object"] = Value;
            DBSys.Execute(sql, sqlParams);

            return true;
        }

        /// <summary>
        /// Column layout for the rows passed to DALAccess.InsertDoorTZ; EditEmpAllDatabyAcs never
        /// sets ControlID, so that column stays DBNull.
        /// </summary>
        private static DataTable GetEmpAccessTableStructure()
        {
            DataTable EmpAccess = new DataTable();
            EmpAccess.Columns.Add("EmployeeID", Type.GetType("System.Int32"));
            EmpAccess.Columns.Add("AreaID", Type.GetType("System.Int32"));
            EmpAccess.Columns.Add("ControlID", Type.GetType("System.Int32"));
            EmpAccess.Columns.Add("DoorID", Type.GetType("System.Int32"));
            EmpAccess.Columns.Add("DoorIndex", Type.GetType("System.Int32"));
            EmpAccess.Columns.Add("TzItem", Type.GetType("System.Int32"));
            EmpAccess.Columns.Add("AccessNID", Type.GetType("System.Int32"));
            EmpAccess.Columns.Add("STDoor", Type.GetType("System.String"));
            EmpAccess.Columns.Add("Type", Type.GetType("System.Int32"));
            return EmpAccess;
        }

        /// <summary>
        /// 按身份证号码查询外部人员信息
        /// </summary>
        /// <param name="PersonCode"></param>
        /// <returns></returns>
        public static Hashtable getXMPensonCode(string PersonCode)
        {

            // Queries V_Customerinfo through DBUtilXM, with the value quoted directly into the SQL
            // text, and returns the first row whose idcardno matches.
            string sql = "SELECT *  from V_Customerinfo where idcardno ='" + PersonCode + "'";
            ArrayList list = DBUtilXM.Select(sql);

            return Util.GetFirstRec(list);
        }
        /// <summary>
        /// 按卡号查询外部人员信息
        /// </summary>
        /// <param name="card"></param>
        /// <returns></returns>
        public static Hashtable getXMCard(string card)
        {

            // Same lookup through DBUtilXM, keyed by the scardsnr column.
            string sql = "SELECT *  from V_Customerinfo where scardsnr ='" + card + "'";
            ArrayList list = DBUtilXM.Select(sql);

            return Util.GetFirstRec(list);
        }
        
        /// <summary>
        /// Searches non-deleted employees through SearchEmpData, which applies the filters, sorting
        /// and paging in memory.
        /// </summary>
        public static Hashtable SearchEmpsByCondition(APPage page, string DeptSelect, string DeptList)
        {
            string sql = @"SELECT EmployeeID,EmployeeCode,EmpID, EmployeeName, EnglishName, CardNo,HexCard,Card8,Card5, pin, EmpEnable, Sex,
                     Birthday, QRCode,PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate, EndDate, 
                     ACCESSID, Deleted,Leave,LeaveDate, BeKQ, LastEventID,CardTimesNow,MaxCardTimes,
                     DeptName, JobName, AccessName,Note1,Note2,Note3,Note4,Note5,PhotoName,
                     EmployeeID as id,ESDName,ESDMode,EventTime from VEmployee where (Deleted=0)";
            return SearchEmpData(sql, page, DeptSelect, DeptList);
        }
        /// <summary>
        /// Pages TVisitor history using the same count-plus-page batch as the employee searches. A
        /// RegDate BETWEEN filter is added only when both times are given, with their quotes
        /// doubled. Failures return an empty Hashtable.
        /// </summary>
        public static Hashtable SearchVisitorNote( APPage page, string DeptSelect, string DeptList, string frotime,string endtime, int isDesc = 0)
        {
            try
            {
                string wheretime = "";
                if (!string.IsNullOrEmpty(frotime)&&!string.IsNullOrEmpty(endtime))
                {
                    wheretime = " RegDate BETWEEN '{0}' and '{1}' and ";
                    wheretime = string.Format(wheretime, frotime.Replace("'", "''"), endtime.Replace("'", "''"));
                }
                // A page size of 0 means all rows: the size becomes 50000 and the index is reset
                // to the first page.
                if (page.Size == 0)
                {
                    page.Size = 50000;
                    page.Index = 0;
                }
                // The sort direction comes from page.Sortorder: "desc" gives 1, anything else 0.
                isDesc = page.Sortorder == "desc" ? 1 : 0;
                string sqlcount = "SELECT count(EmployeeCode) FROM TVisitor where " + wheretime + " (EmployeeCode is not null)";
                // Mode 2 adds the key filter but no ORDER BY, because SQL Server rejects ORDER BY
                // on a non-aggregated column in a COUNT query.
                sqlcount = SearchVisitorNotePage(sqlcount, page, DeptSelect, DeptList, 2);
                string sql = @" SELECT top {0} EmployeeCode,EmpID, EmployeeName,CardNo,Sex,Phone,
                    QRCode,PersonCode,RegDate,EndDate
                    ,MaxCardTimes,
                  BetweenTime,VisitorDept,VisitorPerson,VisitorPhone,VisitorSex,OutTime,VisitorJob,Note1 
                     from TVisitor  where " + wheretime + "  (EmployeeCode is not null){1}";
                sql = SearchVisitorNotePage(sql, page, DeptSelect, DeptList, isDesc);
                sql = sqlcount + sql;
                // Skips the first Index*Size EmployeeCodes in the same order; e.g. Index 1, Size
                // 50 excludes 50 codes and returns the next 50.
                string strWhere = "SELECT top " + (page.Index * page.Size).ToString() + " EmployeeCode  from TVisitor where (EmployeeCode is not null)";
                strWhere = SearchVisitorNotePage(strWhere, page, DeptSelect, DeptList, isDesc);
                strWhere = "and EmployeeCode not in (" + strWhere + ")";
                sql = string.Format(sql, page.Size, strWhere);
                DataSet ds = DBSys.Query(sql, null);
                DataTable dt = ds.Tables[1];


                Hashtable page_ref = DBUtil.GetSelectRs(dt, Int32.Parse(ds.Tables[0].Rows[0][0].ToString()));
                DataTable dtList = page_ref["data"] as DataTable;
                page_ref["data"] = dtList;
                return page_ref;
            }
            catch
            {
                return new Hashtable();
            }
        }
        /// <summary>
        /// Lists today's visitors, joined with their TVisitor details and paged by EmployeeID.
        /// Failures return an empty Hashtable.
        /// </summary>
        public static Hashtable SearchVisitor(APPage page, string DeptSelect, string DeptList, int isDesc = 0)
        {
            try
            {
                if (page.Size == 0)
                {
                    page.Size = 50000;
                }
                isDesc = page.Sortorder == "desc" ? 1 : 0;
                // The default window is the current day from 00:00:00 to 23:59:59 by the
                // application clock.
                string startTime = DateTime.Now.ToString(AcsSystem.AcsTime.TimeShortFormat) + " 00:00:00";
                string endTime = DateTime.Now.ToString(AcsSystem.AcsTime.TimeShortFormat) + " 23:59:59";
                string sqlcount = "SELECT count(EmployeeID) FROM VEmployee where (Deleted=0 and isVisitor=1)";
                sqlcount = SearchEmpDataPage(sqlcount, page, DeptSelect, DeptList, 2);
                string cjson = page.Json;
                if(!string.IsNullOrEmpty(cjson))
                {
                    // page.Json may carry startTime and/or endTime; each one overrides its bound,
                    // with the default as fallback, and is rewritten in TimeLongFormat before
                    // being quoted into the SQL.
                    Hashtable jsonData = APExternal.Decode(cjson) as Hashtable;
                    if(jsonData != null)
                    {
                        startTime = APExternal.ToDate(jsonData["startTime"], DateTime.Parse(startTime)).ToString(AcsSystem.AcsTime.TimeLongFormat);
                        endTime = APExternal.ToDate(jsonData["endTime"], DateTime.Parse(endTime)).ToString(AcsSystem.AcsTime.TimeLongFormat);
                    }
                }
                sqlcount = sqlcount + " and RegDate BETWEEN '" + startTime + "' AND '"+ endTime + "'";
                // Columns that exist in both VEmployee and TVisitor carry a v. or t. prefix so the
                // join is unambiguous.
                string sql = @" SELECT top " + page.Size.ToString() + @" EmployeeID,v.EmployeeCode,v.EmpID, v.EmployeeName, EnglishName, v.CardNo,HexCard,Card8,Card5, pin, EmpEnable,v. Sex,
                     Birthday, v.QRCode,v.PersonCode, Home,v. Phone, Email, Car, JobID, DeptID,v.RegDate, v.EndDate, 
                     ACCESSID, Deleted,Leave,LeaveDate, BeKQ, LastEventID,CardTimesNow,v.MaxCardTimes,
                     DeptName, JobName, AccessName,v.Note1,v.Note2,v.Note3,Note4,Note5,PhotoName,t.BetweenTime,t.VisitorDept,t.VisitorPerson,t.VisitorPhone,t.VisitorJob,t.VisitorSex,t.OutTime,
                     EmployeeID as id,ESDName,ESDMode from VEmployee v left join TVisitor t on t.EmpID=v.EmpID where (Deleted=0 and isVisitor=1) and v.RegDate BETWEEN '" + startTime + "' AND '" + endTime + "'";
                string strWhere = "SELECT top " + (page.Index*page.Size).ToString() + " EmployeeID from VEmployee where ((Deleted=0 and isVisitor=1))  and RegDate BETWEEN '" + startTime + "' AND '" + endTime + "'";
                strWhere = SearchVisitorEmpDataPage(strWhere, page, DeptSelect, DeptList,"",isDesc);
                strWhere = "and v.EmployeeID not in (" + strWhere + ")";
                // The page statement is fully concatenated with no {1} slot, so the exclusion
                // clause is passed in as AddWhere and placed before ORDER BY.
                sql = SearchVisitorEmpDataPage(sql, page, DeptSelect, DeptList, strWhere,isDesc);
                sql = sqlcount + sql;
                DataSet ds = DBSys.Query(sql, null);
                DataTable dt = ds.Tables[1];


                Hashtable page_ref = DBUtil.GetSelectRs(dt, Int32.Parse(ds.Tables[0].Rows[0][0].ToString()));
                DataTable dtList = page_ref["data"] as DataTable;
                page_ref["data"] = dtList;
                return page_ref;
            }
            catch
            {
                return new Hashtable();
            }
        }

        /// <summary>
        /// 人员设备搜索
        /// </summary>
        /// <param name="page"></param>
        /// <param name="DeptSelect"></param>
        /// <param name="DeptList"></param>
        /// <param name="isDesc">1=倒序 0=正序 2上页数据</param>
        /// <returns></returns>
        public static Hashtable SearchEmpsByConditionPage(APPage page, string DeptSelect, string DeptList,bool OnlyInside,bool OnlylogOff,string empodeStr, int isDesc = 0)
        {
            try
            {
                // A non-empty empodeStr switches to the bulk EmployeeCode lookup and ignores
                // paging and the other filters.
                if (empodeStr != "")
                {
                    Hashtable EmpcodeData = SearchPatchEmpCode(empodeStr);
                    return EmpcodeData;
                }
                if (page.Size == 0)
                {
                    page.Size = 50000;
                    page.Index = 0;
                }
                string Key = APExternal.ToString(page.Key, "");
                // If the search key converts to a WG34 card number, page.CardNo is set so that
                // SearchEmpDataPage matches CardNo against the converted form while the other
                // columns use the raw key.
                if (Key.Length > 0)
                {
                    string cardno = DBSys.GetWG34CardNo(Key);
                    if (cardno != "")
                    {
                        page.CardNo = cardno;
                    }
                    
                }
                string wheresql = "";
                // OnlyInside keeps employees with InAndOut=0, the value GeteMPInCount counts as
                // inside; OnlylogOff keeps disabled ones.
                if (OnlyInside)
                {
                    wheresql += " and InAndOut=0 ";
                }
                if (OnlylogOff)
                {
                    wheresql += " and EmpEnable=0 ";
                }
                isDesc = page.Sortorder == "desc" ? 1 : 0;
                // Regular staff are rows whose isVisitor is 0 or NULL; the same condition and
                // wheresql are repeated in all three statements so the total, the page and the
                // skip list agree.
                string sqlcount = "SELECT count(EmployeeID) FROM VEmployee where (Deleted=0 and (isVisitor=0 OR isVisitor IS NULL))"+wheresql;
                sqlcount = SearchEmpDataPage(sqlcount, page, DeptSelect, DeptList, 2);
                string sql = @" SELECT top {0} EmployeeID,EmployeeCode,EmpID, EmployeeName, EnglishName, CardNo,HexCard,Card8,Card5, pin, EmpEnable, Sex,
                     Birthday, QRCode,PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate, EndDate, 
                     ACCESSID, Deleted,Leave,LeaveDate, BeKQ, LastEventID,CardTimesNow,MaxCardTimes,
                     DeptName, JobName, AccessName,Note1,Note2,Note3,Note4,Note5,PhotoName,EmpStrategyID,
                     EmployeeID as id,ESDName,ESDMode,EventTime,FPCount,IsFPAdmin from VEmployee where (Deleted=0 and (isVisitor=0 OR isVisitor IS NULL)) "+ wheresql +"{1}";
                sql = SearchEmpDataPage(sql, page, DeptSelect, DeptList, isDesc);
                sql = sqlcount + sql;
                // The skip subquery gets the same ORDER BY as the page, so TOP picks the same
                // leading ids; SQL Server allows ORDER BY in a subquery only together with TOP,
                // which both statements have.
                string strWhere = "SELECT top " + (page.Index * page.Size).ToString() + " EmployeeID from VEmployee where (Deleted=0 and (isVisitor=0 OR isVisitor IS NULL))"+wheresql;
                strWhere = SearchEmpDataPage(strWhere, page, DeptSelect, DeptList, isDesc);
                strWhere = "and EmployeeID not in (" + strWhere + ")";
                // Example: Size 20 and Index 3 give SELECT TOP 20 … AND EmployeeID NOT IN (SELECT
                // TOP 60 …), which returns rows 61–80.
                sql = string.Format(sql, page.Size, strWhere);
                DataSet ds = DBSys.Query(sql, null);
                DataTable dt = ds.Tables[1];
                AcsLanguage.ClassLan lan = new ClassLan("DALEmployee");
                foreach (DataRow dr in dt.Rows)
                {
                    // ACCESSID -1 marks individually assigned access, so the displayed name is
                    // replaced with a localised label.
                    if (APExternal.ToString(dr["ACCESSID"], "") == "-1")
                        dr["AccessName"] = lan.GetValue("IndependentSettings", "单独设置");
                }

                Hashtable page_ref = DBUtil.GetSelectRs(dt, Int32.Parse(ds.Tables[0].Rows[0][0].ToString()));
                DataTable dtList = page_ref["data"] as DataTable;
                DBSys.CardFormatArrayList(dtList, "CardNo");
                page_ref["data"] = dtList;
                return page_ref;
            }
            catch
            {
                return new Hashtable();
            }
        }

        /// <summary>
        /// 根据工号数组查询已经录入的数据
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static Hashtable SearchPatchEmpCode(string json)
        {
            try
            {
                // Codes are bound as separate parameters @Code0, @Code1, … in chunks of at most
                // 100; each chunk's query numbers its parameters from 0 again.
                int IDLimit = 100;
                string sql = @" SELECT  EmployeeID,EmployeeCode,EmpID, EmployeeName, EnglishName, CardNo,HexCard,Card8,Card5, pin, EmpEnable, Sex,
                     Birthday, QRCode,PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate, EndDate, 
                     ACCESSID, Deleted,Leave,LeaveDate, BeKQ, LastEventID,CardTimesNow,MaxCardTimes,
                     DeptName, JobName, AccessName,Note1,Note2,Note3,Note4,Note5,PhotoName,EmpStrategyID,
                     EmployeeID as id,ESDName,ESDMode,EventTime,FPCount,IsFPAdmin from VEmployee where (Deleted=0 and (isVisitor=0 OR isVisitor IS NULL)) and EmployeeCode in ({0}) ";

                string[] EmpCodeList = APExternal.JsonToModel<string[]>(json);
                if(EmpCodeList != null)
                {
                    // Fewer than 100 codes run as one query. An empty array leaves whereID empty,
                    // so the Substring call throws and the catch returns an empty Hashtable.
                    if(EmpCodeList.Length < IDLimit)
                    {
                        string whereID = "";
                        Hashtable args = new Hashtable();
                        for (int i = 0; i < EmpCodeList.Length; i++)
                        {
                            whereID = whereID + "@Code" + i + ",";
                            args["Code" + i] = EmpCodeList[i];
                        }
                        whereID = whereID.Substring(0, whereID.Length - 1);
                        string sqlid = string.Format(sql , whereID);
                        DataTable dt = DBSys.QueryDataTable(sqlid, args);
                        foreach (DataRow dr in dt.Rows)
                        {
                            if (APExternal.ToString(dr["ACCESSID"], "") == "-1")
                                dr["AccessName"] = ChangeLang.GetBackstageString("DoeditEmpAcsUp", "Employee", "");
                        }
                        Hashtable page_ref = DBUtil.GetSelectRs(dt, 0);
                        DataTable dtList = page_ref["data"] as DataTable;
                        DBSys.CardFormatArrayList(dtList, "CardNo");
                        page_ref["data"] = dtList;
                        return page_ref;
                    }
                    else
                    {
                        // Example: 230 codes give filenum 2 and islognum 30, so the queries cover
                        // codes 0–99, 100–199 and 200–229, and their results are joined in that
                        // order. Exactly 100 codes give one full chunk and no remainder.
                        int filenum = EmpCodeList.Length / IDLimit;
                        int islognum = EmpCodeList.Length % IDLimit;
                        ArrayList list = new ArrayList();
                        for (int f = 0; f < filenum; f++)
                        {
                            string[] StrList = EmpCodeList.Skip(f * IDLimit).Take(IDLimit).ToArray();
                            string whereID = "";
                            Hashtable args = new Hashtable();
                            for (int i = 0; i < StrList.Length; i++)
                            {
                                whereID = whereID + "@Code" + i + ",";
                                args["Code" + i] = StrList[i];
                            }
                            whereID = whereID.Substring(0, whereID.Length - 1);
                            string sqlid = string.Format(sql, whereID);
                            ArrayList list1 = DBSys.Select(sqlid, args);
                            list.AddRange(list1);

                        }
                        if (islognum > 0)
                        {
                            string whereID2 = "";
                            Hashtable args2 = new Hashtable();
                            string[] StrList2 = EmpCodeList.Skip(filenum * IDLimit).Take(islognum).ToArray();
                            for (int i = 0; i < StrList2.Length; i++)
                            {
                                whereID2 = whereID2 + "@Code" + i + ",";
                                args2["Code" + i] = StrList2[i];
                            }
                            whereID2 = whereID2.Substring(0, whereID2.Length - 1);
                            string sqlid2 = string.Format(sql, whereID2);
                            ArrayList list2 = DBSys.Select(sqlid2, args2);
                            list.AddRange(list2);
                        }
                        foreach (Hashtable hs in list)
                        {
                            if (APExternal.ToString(hs["ACCESSID"], "") == "-1")
                                hs["AccessName"] = ChangeLang.GetBackstageString("DoeditEmpAcsUp", "Employee", "");
                        }
                        DBSys.CardFormatArrayList(list, "CardNo");
                        // The total passed to GetSelectRs is 0, as in the single-query branch,
                        // since no count statement is run here.
                        Hashtable page_ref = DBUtil.GetSelectRs(list, 0);
                        return page_ref;
                    }
                }
                // A JSON string that does not parse to an array returns an empty Hashtable.
                return new Hashtable();
            }
            catch
            {
                return new Hashtable();
            }
        }

        /// <summary>
        /// Same paging as SearchEmpsByConditionPage without the inside and disabled filters, with
        /// an optional comma list of JobIDs passed to SearchEmpDataPage as JobSelect.
        /// </summary>
        public static Hashtable SearchEmpsByConditionPageReport1(APPage page, string DeptSelect, string DeptList, int isDesc = 0, string JobSelect = null)
        {
            try
            {
                if (page.Size == 0)
                {
                    page.Size = 50000;
                    page.Index = 0;
                }
                isDesc = page.Sortorder == "desc" ? 1 : 0;
                string sqlcount = "SELECT count(EmployeeID) FROM VEmployee where (Deleted=0 and (isVisitor=0 OR isVisitor IS NULL))";
                sqlcount = SearchEmpDataPage(sqlcount, page, DeptSelect, DeptList, 2, JobSelect);
                string sql = @" SELECT top {0} EmployeeID,EmployeeCode,EmpID, EmployeeName, EnglishName, CardNo,HexCard,Card8,Card5, pin, EmpEnable, Sex,
                     Birthday, QRCode,PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate, EndDate, 
                     ACCESSID, Deleted,Leave,LeaveDate, BeKQ, LastEventID,CardTimesNow,MaxCardTimes,
                     DeptName, JobName, AccessName,Note1,Note2,Note3,Note4,Note5,PhotoName,
                     EmployeeID as id,ESDName,ESDMode,EventTime,FPCount,IsFPAdmin from VEmployee where (Deleted=0 and (isVisitor=0 OR isVisitor IS NULL)){1}";
                sql = SearchEmpDataPage(sql, page, DeptSelect, DeptList, isDesc, JobSelect);
                sql = sqlcount + sql;
                string strWhere = "SELECT top " + (page.Index * page.Size).ToString() + " EmployeeID from VEmployee where (Deleted=0 and (isVisitor=0 OR isVisitor IS NULL))";
                strWhere = SearchEmpDataPage(strWhere, page, DeptSelect, DeptList, isDesc, JobSelect);
                strWhere = "and EmployeeID not in (" + strWhere + ")";
                sql = string.Format(sql, page.Size, strWhere);
                DataSet ds = DBSys.Query(sql, null);
                DataTable dt = ds.Tables[1];
                foreach (DataRow dr in dt.Rows)
                {
                    if (APExternal.ToString(dr["ACCESSID"], "") == "-1")
                        dr["AccessName"] = ChangeLang.GetBackstageString("DoeditEmpAcsUp", "Employee", "");
                }

                Hashtable page_ref = DBUtil.GetSelectRs(dt, Int32.Parse(ds.Tables[0].Rows[0][0].ToString()));
                DataTable dtList = page_ref["data"] as DataTable;
                DBSys.CardFormatArrayList(dtList, "CardNo");
                page_ref["data"] = dtList;
                return page_ref;
            }
            catch
            {
                return new Hashtable();
            }
        }
        /// <summary>
        /// Variant of the report query whose page statement has no TOP clause; its only
        /// placeholder, {0}, receives the exclusion clause.
        /// </summary>
        public static Hashtable SearchEmpsByConditionPageReport2(APPage page, string DeptSelect, string DeptList, int isDesc = 0, string JobSelect = null)
        {
            try
            {
                if (page.Size == 0)
                {
                    page.Size = 50000;
                    page.Index = 0;
                }
                isDesc = page.Sortorder == "desc" ? 1 : 0;
                string sqlcount = "SELECT count(EmployeeID) FROM VEmployee where (Deleted=0 and (isVisitor=0 OR isVisitor IS NULL))";
                sqlcount = SearchEmpDataPage(sqlcount, page, DeptSelect, DeptList, 2, JobSelect);
                string sql = @" SELECT  EmployeeID,EmployeeCode,EmpID, EmployeeName, EnglishName, CardNo,HexCard,Card8,Card5, pin, EmpEnable, Sex,
                     Birthday, QRCode,PersonCode, Home, Phone, Email, Car, JobID, DeptID, RegDate, EndDate, 
                     ACCESSID, Deleted,Leave,LeaveDate, BeKQ, LastEventID,CardTimesNow,MaxCardTimes,
                     DeptName, JobName, AccessName,Note1,Note2,Note3,Note4,Note5,PhotoName,
                     EmployeeID as id,ESDName,ESDMode,EventTime,FPCount,IsFPAdmin from VEmployee where (Deleted=0 and (isVisitor=0 OR isVisitor IS NULL)){0}";
                sql = SearchEmpDataPage(sql, page, DeptSelect, DeptList, isDesc, JobSelect);
                sql = sqlcount + sql;
                string strWhere = "SELECT top  EmployeeID from VEmployee where (Deleted=0 and (isVisitor=0 OR isVisitor IS NULL))";
                strWhere = SearchEmpDataPage(strWhere, page, DeptSelect, DeptList, isDesc, JobSelect);
                strWhere = "and EmployeeID not in (" + strWhere + ")";
                sql = string.Format(sql, strWhere);
                DataSet ds = DBSys.Query(sql, null);
                DataTable dt = ds.Tables[1];
                foreach (DataRow dr in dt.Rows)
                {
                    if (APExternal.ToString(dr["ACCESSID"], "") == "-1")
                        dr["AccessName"] = ChangeLang.GetBackstageString("DoeditEmpAcsUp", "Employee", "");
                }

                Hashtable page_ref = DBUtil.GetSelectRs(dt, Int32.Parse(ds.Tables[0].Rows[0][0].ToString()));
                DataTable dtList = page_ref["data"] as DataTable;
                DBSys.CardFormatArrayList(dtList, "CardNo");
                page_ref["data"] = dtList;
                return page_ref;
            }
            catch
            {
                return new Hashtable();
            }
        }
        /// <summary>
        /// Short-column search over non-deleted employees, run through SearchEmpData like
        /// SearchEmpsByCondition.
        /// </summary>
        public static Hashtable SearchEmpSm(APPage page, string DeptSelect, string DeptList)
        {
            string sql = @"SELECT EmployeeID,EmployeeCode,EmployeeName,CardNo,  HexCard,Card8,Card5,EmpEnable,Sex,
                     JobID,DeptID,EndDate,DeptName,JobName,AccessName,EmployeeID as id from VEmployee where (Deleted=0)";
            return SearchEmpData(sql, page, DeptSelect, DeptList);
        }
        /// <summary>
        /// 微信账号搜索
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        private static string SearchWeChatEmp(string sql, APPage page)
        {
            // Matches the key anywhere within OpenID or NickName, with single quotes doubled; the
            // same clause is appended to the count, the page and the skip list.
            if (!string.IsNullOrEmpty(page.Key))
            {
                string key = page.Key.Replace("'", "''");
                sql = sql + " and((OpenID like '%" + key + "%') or (NickName like '%" + key + "%'))";
            }
            return sql;
        }
        /// <summary>
        /// Appends the shared filters and ordering to the employee paging statements. isDesc 1
        /// sorts descending, 2 adds no ORDER BY (for counts), and any other value sorts ascending.
        /// DeptSelect, DeptList and JobSelect are comma lists placed into IN (…); DeptList "0"
        /// means all departments, and two department filters together give their intersection.
        /// </summary>
        private static string SearchEmpDataPage(string sql, APPage page, string DeptSelect, string DeptList,int isDesc=0,string JobSelect=null)
        {
            if (!string.IsNullOrEmpty(DeptSelect)) sql = sql + " and (DeptID in(" + DeptSelect + "))";
            if (!string.IsNullOrEmpty(DeptList)) if ( DeptList != "0") sql = sql + " and (DeptID in(" + DeptList + "))";
            if(!string.IsNullOrEmpty(JobSelect)) sql = sql + " and (JobID in(" + JobSelect + "))";
            if (!string.IsNullOrEmpty(page.Key))
            {
                string key = page.Key.Replace("'", "''");
                // PersonCode is compared with the encrypted key, matching how GetEmployeeById
                // decrypts that column after reading; CardNo uses page.CardNo when
                // SearchEmpsByConditionPage set it, otherwise the raw key.
                sql = sql + @" and ( (EmployeeName  like  '%" + key + @"%') or (EmployeeCode like '%" + key + @"%'
) or (EnglishName like '%" + key + @"%'
) or (CardNo like '%" + (page.CardNo == "" ? key : page.CardNo) + @"%'
) or (Phone  like '%" + key + @"%'
) or (PersonCode like '%" + WebServer.GlobalDataHandle.EmpIdentityDataHandle.Encrypt(page.Key) + @"%'
) or (Car like '%" + key + @"%'
) or (DeptName like '%" + key + @"%'
) or (JobName like '%" + key + @"%'
) or (AccessName like '%" + key + @"%'
) or (Note1 like '%" + key + @"%'
) or (Home like '%" + key + @"%'))";
            }
            // An empty result from SafeField is taken as an unusable sort field, and EmployeeID is
            // used instead; a usable field is kept as given. Example: "EmployeeName" with isDesc 1
            // appends ORDER BY EmployeeName DESC.
            if (DBUtil.SafeField(page.Sortfield) == "")
            {
                page.Sortfield = "EmployeeID";
            }
            if (isDesc == 1)
            {
                sql = sql + @" ORDER BY " + page.Sortfield + " DESC";
            }
            else
            {
                if (isDesc == 2)
                {
                    return sql;//上一页无排序
                }
                sql = sql + @" ORDER BY " + page.Sortfield;
            }
            return sql;
        }
        /// <summary>
        /// Same role for TVisitor statements: the key is matched against the visitor columns with
        /// quotes doubled, and the sort defaults to RegDate with the same isDesc modes.
        /// </summary>
        private static string SearchVisitorNotePage(string sql, APPage page, string DeptSelect, string DeptList, int isDesc = 0)
        {
                if (!string.IsNullOrEmpty(page.Key))
                {
                    string key = page.Key.Replace("'", "''");
                    sql = sql + @" and ( (EmployeeName  like  '%" + key + @"%') or (EmployeeCode like '%" + key + @"%'
) or (CardNo like '%" + key + @"%'
) or (Phone like '%" + key + @"%'
) or (PersonCode like '%" + key + @"%'
) or (VisitorPerson like '%" + key + @"%'
) or (VisitorDept like '%" + key + @"%'
) or (VisitorJob like '%" + key + @"%'
) or (VisitorPhone like '%" + key + @"%'
))";
                }
                if (DBUtil.SafeField(page.Sortfield) == "")
                {
                    page.Sortfield = "RegDate";
                }
                if (isDesc == 1)
                {
                sql = sql + @" ORDER BY " + page.Sortfield + " DESC";
                }
                else
                {
                    if (isDesc == 2)
                    {
                        return sql;//上一页无排序
                    }
                    sql = sql + @" ORDER BY " + page.Sortfield;
                }
                return sql;
        }

        /// <summary>
        /// Filter builder for the VEmployee-TVisitor join: shared columns carry the v. prefix, the
        /// card condition comes from DBSys.GetVisitorCardQuery, and AddWhere is placed after the
        /// key filter but before ORDER BY.
        /// </summary>
        private static string SearchVisitorEmpDataPage(string sql, APPage page, string DeptSelect, string DeptList,string AddWhere = "", int isDesc = 0)
        {
            if (!string.IsNullOrEmpty(DeptSelect)) sql = sql + " and (DeptID in(" + DeptSelect + "))";
            if (!string.IsNullOrEmpty(DeptList)) if (DeptList != "0") sql = sql + " and (DeptID in(" + DeptList + "))";
            if (!string.IsNullOrEmpty(page.Key))
            {
                string key = page.Key.Replace("'", "''");
                sql = sql + @" and ( (v.EmployeeName  like  '%" + key + @"%') or (v.EmployeeCode like '%" + key + @"%' 
) or (EnglishName like '%" + key + @"%'
)"+ DBSys.GetVisitorCardQuery(page.Key) + @" or (v.Phone  like '%" + key + @"%'
) or (v.PersonCode like '%" + WebServer.GlobalDataHandle.EmpIdentityDataHandle.Encrypt(page.Key) + @"%'
) or (Car like '%" + key + @"%'
) or (VisitorDept like '%" + key + @"%'
) or (VisitorJob like '%" + key + @"%'
) or (AccessName like '%" + key + @"%'
) or (v.Note1 like '%" + key + @"%'
) or (Home like '%" + key + @"%'))";
            }
            sql+= AddWhere;

            if (DBUtil.SafeField(page.Sortfield) == "")
            {
                page.Sortfield = "v.RegDate";
            }
            // The sort field is written with a v. prefix, so it is taken from the view side of the
            // join.
            if (isDesc == 1)
            {
                sql = sql + @" ORDER BY v." + page.Sortfield + " DESC";
            }
            else
            {
                if (isDesc == 2)
                {
                    return sql;//上一页无排序
                }
                sql = sql + @" ORDER BY v." + page.Sortfield;
            }
            return sql;
        }

        /// <summary>
        /// Filters like SearchEmpDataPage, with card matching supplied by DBSys.GetCardQuery and
        /// PersonCode compared with the raw key. All matching rows are then fetched, and DBUtil
        /// sorts and pages them using page.
        /// </summary>
        public static Hashtable SearchEmpData(string sql, APPage page, string DeptSelect, string DeptList)
        {
            if (!string.IsNullOrEmpty(DeptSelect)) sql = sql + " and (DeptID in(" + DeptSelect + "))";
            if (!string.IsNullOrEmpty(DeptList)) if (DeptList != "0") sql = sql + " and (DeptID in(" + DeptList + "))";
            if (!string.IsNullOrEmpty(page.Key))
            {
                string key = page.Key.Replace("'", "''");
                sql = sql + @" and ( (EmployeeName  like  '%" + key + @"%') or (EmployeeCode like '%" + key + @"%'
) or (EnglishName like '%" + key + @"%'
)"+ DBSys.GetCardQuery(page.Key) + @" or (Phone  like '%" + key + @"%'
) or (PersonCode like '%" + key + @"%'
) or (Car like '%" + key + @"%'
) or (DeptName like '%" + key + @"%'
) or (JobName like '%" + key + @"%'
) or (AccessName like '%" + key + @"%'
) or (Home like '%" + key + @"%'))";
            }

            #region order card
            page.Sortfield = DBSys.GetCardOrder(page.Sortfield);
            #endregion
            // Sorting is fixed on EmployeeID whatever field the caller asked for.
            page.Sortfield = "EmployeeID";
            sql = DBUtil.GetsortOrder(sql, page,"EmployeeID");
            DataTable list = DBSys.Query(sql, null).Tables[0];
            Hashtable page_ref = DBUtil.GetSelectRs(list, page);
            DataTable dtList = page_ref["data"] as DataTable;
            DBSys.CardFormatArrayList(dtList, "CardNo");
            page_ref["data"] = dtList;
            return page_ref;

        }
        /// <summary>
        /// Returns the code, card, person code and visitor flag of every non-deleted employee, with
        /// CardNo reformatted by CardFormatArrayList.
        /// </summary>
        public static ArrayList GetEmpCodeList()
        {
            string strSql = "Select EmployeeID,EmployeeCode,CardNo,PersonCode,isVisitor from TEmployee where deleted=0";
            ArrayList list = DBSys.Select(strSql, null);
            DBSys.CardFormatArrayList(list, "CardNo");
            return list;
        }

        /// <summary>
        /// jsonData is a JSON array of EmployeeIDs; one UPDATE runs per id, reusing the same
        /// parameter table with only EmployeeID changed. IsUpload is reset to 0 and the cache is
        /// not refreshed.
        /// </summary>
        public static void BatchEditEmpsESDMode(string Mode, string jsonData)
        {
            ArrayList list = AcsSystem.APSystem.ToArrayList(jsonData);
            string sql = "UPDATE TEmployee SET ESDMode = @ESDMode,IsUpload=0 WHERE EmployeeID=@EmployeeID";
            Hashtable data = new Hashtable();
            data["ESDMode"] = Mode;
            foreach (object o in list)
            {
                data["EmployeeID"] = o;
                DBSys.Execute(sql, data);
            }

        }

        /// <summary>
        /// Records presence for one employee; GeteMPInCount counts InAndOut=0 as inside.
        /// </summary>
        public static void UpdateInAndOut(int EmployeeID, int InAndOut)
        {
            string sql = "UPDATE TEmployee SET InAndOut = @InAndOut WHERE EmployeeID=@EmployeeID";
            Hashtable data = new Hashtable();
            data["EmployeeID"] = EmployeeID;
            data["InAndOut"] = InAndOut;
            DBSys.Execute(sql, data);
        }

        /// <summary>
        /// Adds a fingerprint through the TFingerprint_Add procedure. A non-zero value returned by
        /// RunProcedure is used as the new fingerprint's id in the online comparison set; the
        /// caller receives the out value.
        /// </summary>
        public static int SetTFingerprint(MFingerprint m)
        {
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@EmployeeID",SqlDbType.Int),
                new SqlParameter("@FPIndex",SqlDbType.Int),
                new SqlParameter("@Fingerprint",SqlDbType.Text),
                new SqlParameter("@IsAdmin",SqlDbType.Int),
            };
            parameter[0].Value = m.EmployeeID;
            parameter[1].Value = m.FPIndex;
            parameter[2].Value = m.Fingerprint;
            parameter[3].Value = m.IsAdmin;
            int rout;
            int retTfpID = DBSys.RunProcedure("TFingerprint_Add", parameter, out rout);
            if (retTfpID != 0)
            {
                global::WebServer.Fingerprint.ZK.OnlineComparison.AddOneDBFinger(retTfpID, m.EmployeeID, m.Fingerprint);
            }
            return rout;
        }

        /// <summary>
        /// Changes the admin flag of one finger through TFingerprint_UpdateAdmin and returns the
        /// procedure's out value.
        /// </summary>
        public static int UpdataTFingerprintAdmin(MFingerprint m)
        {
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@EmployeeID",SqlDbType.Int),
                new SqlParameter("@FPIndex",SqlDbType.Int),
                new SqlParameter("@IsAdmin",SqlDbType.Int),
            };
            parameter[0].Value = m.EmployeeID;
            parameter[1].Value = m.FPIndex;
            parameter[2].Value = m.IsAdmin;
            int rout;
            DBSys.RunProcedure("TFingerprint_UpdateAdmin", parameter, out rout);
            return rout;
        }
        /// <summary>
        /// Removes one finger (employee and finger index) with a select-then-delete batch; the same
        /// two values are bound under two sets of names, one for each statement.
        /// </summary>
        public static void DeleteTFingerprint(MFingerprint m)
        {
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@EmployeeID",SqlDbType.Int),
                new SqlParameter("@FPIndex",SqlDbType.Int),
                new SqlParameter("@EmployeeID1",SqlDbType.Int),
                new SqlParameter("@FPIndex1",SqlDbType.Int),
            };
            parameter[0].Value = m.EmployeeID;
            parameter[1].Value = m.FPIndex;
            parameter[2].Value = m.EmployeeID;
            parameter[3].Value = m.FPIndex;
            string sql = "SELECT * FROM TFingerprint WHERE EmployeeID=@EmployeeID AND FPIndex=@FPIndex DELETE FROM TFingerprint WHERE EmployeeID=@EmployeeID1 AND FPIndex=@FPIndex1";


            DataTable dt = DBSys.QueryDataTable(sql, parameter);
            // The selected rows describe the deleted fingerprints, so their IDs are removed from
            // the online comparison set too.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    global::WebServer.Fingerprint.ZK.OnlineComparison.DeleteOneDBFinger(APExternal.ToInt(dr["ID"], 0));
                }
            }
        }

        /// <summary>
        /// Returns every stored fingerprint row.
        /// </summary>
        public static DataTable QueryFingerprint()
        {
            string sql = "SELECT * FROM TFingerprint t";
            DataTable dt = DBSys.QueryDataTable(sql);
            return dt;
        }

       

        /// <summary>
        /// Updates the basic personal fields of the row matched by EmpID. A missing Sex becomes 0,
        /// missing text becomes "", and a missing Birthday becomes the current time. PersonCode is
        /// written as received, with no encryption step here.
        /// </summary>
        public static bool WXAppletUpdateEmpBase(string empID ,Hashtable data)
        {
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@EmployeeName",SqlDbType.NVarChar,50),
                new SqlParameter("@Sex",SqlDbType.Int),
                new SqlParameter("@Birthday",SqlDbType.DateTime),
                new SqlParameter("@PersonCode",SqlDbType.NVarChar,50),
                new SqlParameter("@Home",SqlDbType.NVarChar,50),
                new SqlParameter("@Phone",SqlDbType.NVarChar,50),
                new SqlParameter("@Email",SqlDbType.NVarChar, 50),
                new SqlParameter("@EmpID", SqlDbType.NVarChar, 50),
            };
            parameter[0].Value = APExternal.ToString(data["EmployeeName"], "");
            parameter[1].Value = APExternal.ToInt(data["Sex"], 0);
            parameter[2].Value = APExternal.ToDate(data["Birthday"], DateTime.Now);
            parameter[3].Value = APExternal.ToString(data["PersonCode"], "");
            parameter[4].Value = APExternal.ToString(data["Home"], "");
            parameter[5].Value = APExternal.ToString(data["Phone"], "");
            parameter[6].Value = APExternal.ToString(data["Email"], "");
            parameter[7].Value = APExternal.ToString(empID, "");
            string sql = "UPDATE TEmployee SET EmployeeName = @EmployeeName," +
                             "Sex = @Sex,Birthday = @Birthday, PersonCode = @PersonCode,"+
                             "Home = @Home,Phone = @Phone,Email = @Email WHERE EmpID=@EmpID";
            return DBSys.ExecuteParameter(sql,parameter);
        }


    

        /// <summary>
        /// Returns every row, deleted ones included; Deleted is converted to INT so the column
        /// holds integers.
        /// </summary>
        public static DataTable GetArrEmp()
        {
            string strSql =
                "SELECT t.EmployeeCode, t.EmployeeID, t.CardNo,CONVERT(INT,t.Deleted) AS  Deleted, t.PersonCode FROM TEmployee t";
            DataTable dt = DBSys.QueryDataTable(strSql);
            return dt;
        }
       
        /// <summary>
        /// Inserts an imported employee through NorleVo.SQLHelper, setting pin and Car to '',
        /// DELETED to 0 and LastUpdate to the database's current time. It returns 1 when a row was
        /// written and 0 otherwise; exceptions are logged to ImportEmployeeLog and also give 0.
        /// </summary>
        public static int AddEmployee(global::UploadEvent.MEmployee m)
        {
            try
            {
                string sql = "INSERT INTO TEmployee(EmployeeCode,EmployeeName,CardNo,EmpEnable,Sex,Birthday,PersonCode,Home,Phone,Email,JobID,DeptID,RegDate,EndDate,ACCESSID,Note4,EmpID,QRCode,PhotoName,LastUpdate,pin,DELETED,Car,MaxCardTimes,CardTimesNow,ESDMode,isVisitor) VALUES(@EmployeeCode,@EmployeeName,@CardNo,@EmpEnable,@Sex,@Birthday,@PersonCode,@Home,@Phone,@Email,@JobID,@DeptID,@RegDate,@EndDate,@ACCESSID,@Note4,@EmpID,@QRCode,@PhotoName,GETDATE(),'',0,'',@MaxCardTimes,@CardTimesNow,@ESDMode,@isVisitor)";

                SqlParameter[] parameter = new SqlParameter[]
                {
                    new SqlParameter("@EmployeeCode",SqlDbType.NVarChar,50),
                    new SqlParameter("@EmployeeName",SqlDbType.NVarChar,50),
                    new SqlParameter("@CardNo",SqlDbType.NVarChar,50),
                    new SqlParameter("@EmpEnable",SqlDbType.Int),
                    new SqlParameter("@Sex",SqlDbType.Int),
                    new SqlParameter("@Birthday",SqlDbType.DateTime),
                    new SqlParameter("@PersonCode",SqlDbType.NVarChar,50),
                    new SqlParameter("@Home",SqlDbType.NVarChar,100),
                    new SqlParameter("@Phone",SqlDbType.NVarChar,50),
                    new SqlParameter("@Email",SqlDbType.NVarChar,50),
                    new SqlParameter("@JobID",SqlDbType.Int),
                    new SqlParameter("@DeptID",SqlDbType.Int),
                    new SqlParameter("@RegDate",SqlDbType.DateTime),
                    new SqlParameter("@EndDate",SqlDbType.DateTime),
                    new SqlParameter("@ACCESSID",SqlDbType.Int),
                    new SqlParameter("@Note4",SqlDbType.NVarChar,50),
                    new SqlParameter("@EmpID",SqlDbType.NVarChar, 40),
                    new SqlParameter("@QRCode", SqlDbType.NVarChar, 100),
                    new SqlParameter("@PhotoName", SqlDbType.NVarChar, 50),
                    new SqlParameter("@MaxCardTimes", SqlDbType.Int),
                    new SqlParameter("@CardTimesNow", SqlDbType.Int),
                    new SqlParameter("@ESDMode", SqlDbType.VarChar, 50),
                    new SqlParameter("@isVisitor", SqlDbType.Int),
                };
                parameter[0].Value = m.EmployeeCode;
                parameter[1].Value = m.EmployeeName;
                parameter[2].Value = m.CardNo;
                parameter[3].Value = m.EmpEnable;
                parameter[4].Value = m.Sex;
                parameter[5].Value = m.Birthday;
                parameter[6].Value = m.PersonCode;
                parameter[7].Value = m.Home;
                parameter[8].Value = m.Phone;
                parameter[9].Value = m.Email;
                parameter[10].Value = m.JobName;
                parameter[11].Value = m.DeptName;
                parameter[12].Value = m.RegDate;
                parameter[13].Value = m.EndDate;
                parameter[14].Value = m.ACCESSID;
                parameter[15].Value = m.Note4;
                parameter[16].Value = m.EmpID;
                parameter[17].Value = m.QRCode;
                parameter[18].Value = m.PhotoName;
                parameter[19].Value = m.MaxCardTimes;
                parameter[20].Value = m.CardTimesNow;
                parameter[21].Value = m.ESDMode;
                parameter[22].Value = m.isVisitor;
                return NorleVo.SQLHelper.ExecuteSql(sql, parameter) > 0 ? 1 : 0;
            }
            catch (Exception e)
            {
                ImportEmployeeLog.SetLog("AddEmployee：" + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Overwrites the row with EmployeeID m.EmployeeID from an imported record, forcing
        /// DELETED=0 and replacing EmpID, so a soft-deleted row becomes live again. It returns 1 or
        /// 0 and logs exceptions.
        /// </summary>
        public static int UpdateEmployee(global::UploadEvent.MEmployee m)
        {
            try
            {
                string sql = "UPDATE TEmployee SET EmployeeCode = @EmployeeCode,EmployeeName = @EmployeeName,CardNo = @CardNo,EmpEnable = @EmpEnable,Sex = @Sex,Birthday = @Birthday,PersonCode = @PersonCode,Home = @Home,Phone = @Phone,Email = @Email,JobID = @JobID,DeptID = @DeptID,RegDate = @RegDate,EndDate = @EndDate,ACCESSID = @ACCESSID,Note4=@Note4,QRCode=@QRCode,PhotoName = @PhotoName,LastUpdate = GETDATE(),EmpID=@EmpID,pin='',DELETED=0,Car='',MaxCardTimes=@MaxCardTimes,CardTimesNow=@CardTimesNow,ESDMode=@ESDMode,isVisitor=@isVisitor WHERE EmployeeID=@EmployeeID";

                SqlParameter[] parameter = new SqlParameter[]
                {
                    new SqlParameter("@EmployeeCode",SqlDbType.NVarChar,50),
                    new SqlParameter("@EmployeeName",SqlDbType.NVarChar,50),
                    new SqlParameter("@CardNo",SqlDbType.NVarChar,50),
                    new SqlParameter("@EmpEnable",SqlDbType.Int),
                    new SqlParameter("@Sex",SqlDbType.Int),
                    new SqlParameter("@Birthday",SqlDbType.DateTime),
                    new SqlParameter("@PersonCode",SqlDbType.NVarChar,50),
                    new SqlParameter("@Home",SqlDbType.NVarChar,100),
                    new SqlParameter("@Phone",SqlDbType.NVarChar,50),
                    new SqlParameter("@Email",SqlDbType.NVarChar,50),
                    new SqlParameter("@JobID",SqlDbType.Int),
                    new SqlParameter("@DeptID",SqlDbType.Int),
                    new SqlParameter("@RegDate",SqlDbType.DateTime),
                    new SqlParameter("@EndDate",SqlDbType.DateTime),
                    new SqlParameter("@ACCESSID",SqlDbType.Int),
                    new SqlParameter("@Note4",SqlDbType.NVarChar,50),
                    new SqlParameter("@EmpID",SqlDbType.NVarChar, 40),
                    new SqlParameter("@QRCode", SqlDbType.NVarChar, 100),
                    new SqlParameter("@PhotoName", SqlDbType.NVarChar, 50),
                    new SqlParameter("@EmployeeID", SqlDbType.Int),
                    new SqlParameter("@MaxCardTimes", SqlDbType.Int),
                    new SqlParameter("@CardTimesNow", SqlDbType.Int),
                    new SqlParameter("@ESDMode", SqlDbType.VarChar, 50),
                    new SqlParameter("@isVisitor", SqlDbType.Int),
                };
                parameter[0].Value = m.EmployeeCode;
                parameter[1].Value = m.EmployeeName;
                parameter[2].Value = m.CardNo;
                parameter[3].Value = m.EmpEnable;
                parameter[4].Value = m.Sex;
                parameter[5].Value = m.Birthday;
                parameter[6].Value = m.PersonCode;
                parameter[7].Value = m.Home;
                parameter[8].Value = m.Phone;
                parameter[9].Value = m.Email;
                parameter[10].Value = m.JobName;
                parameter[11].Value = m.DeptName;
                parameter[12].Value = m.RegDate;
                parameter[13].Value = m.EndDate;
                parameter[14].Value = m.ACCESSID;
                parameter[15].Value = m.Note4;
                parameter[16].Value = m.EmpID;
                parameter[17].Value = m.QRCode;
                parameter[18].Value = m.PhotoName;
                parameter[19].Value = m.EmployeeID;
                parameter[20].Value = m.MaxCardTimes;
                parameter[21].Value = m.CardTimesNow;
                parameter[22].Value = m.ESDMode;
                parameter[23].Value = m.isVisitor;
                return NorleVo.SQLHelper.ExecuteSql(sql, parameter) > 0 ? 1 : 0;
            }
            catch (Exception e)
            {
                ImportEmployeeLog.SetLog("UpdateEmployee：" + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Bulk soft delete by EmployeeCode: the list goes into IN (…) as given, so codes must
        /// arrive already quoted, e.g. 'A01','A02'. It also resets ESDMode to '0', but skips the
        /// archiving, cache, distribution and fingerprint steps of DeleteEmployeeById.
        /// </summary>
        public static void DeleteEmployeeCode(string strEmployeeCode)
        {
            string sql = "update TEmployee set EmployeeName='', EmployeeCode='',EnglishName='',CardNo='',pin='',Deleted=1,EmpEnable=0,"+
                            "CardTimesNow=0,MaxCardTimes=0, PersonCode='',Home='',Phone ='',PhotoName='',Email='',Car='', Note1='', Note2='', Note3='',ESDMode='0',"+
                            "Note4='', Note5='',InAndOut='',LastUpdate='',LastEventID='',IsUpload=0,isVisitor=0,EmpID=''  where EmployeeCode in(" + strEmployeeCode + ")";
            DBSys.Execute(sql, null);
        }
        #region 服务
        /// <summary>
        /// Resets the usage counter on every row, deleted ones included, and returns DBSys's
        /// success flag.
        /// </summary>
        public static bool CardTimesNowClear()
        {
            string sql = "UPDATE TEmployee SET CardTimesNow = 0";
            return DBSys.Execute(sql, null);
        }
        /// <summary>
        /// Disables enabled employees whose Note1 holds a fixed marker value and whose last event,
        /// found through LastEventID in TEvent, happened before time. The inner JOIN drops
        /// employees with no matching event, so they stay enabled.
        /// </summary>
        public static bool TimeoutCancellation(string time)
        {
            string sql = "UPDATE TEmployee SET EmpEnable = 0 WHERE EmpID IN(SELECT a.EmpID FROM(SELECT EmpID,LastEventID FROM TEmployee WHERE EmpEnable=1 AND Note1='注销管控')a JOIN TEvent AS t ON t.EventID = a.LastEventID WHERE t.EventTime<@time)";
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@time", time ?? ""),
            };
            return DBSys.ExecuteParameter(sql, parameter);
        }

        #endregion
        /// <summary>
        /// 设置人员的启用状态
        /// </summary>
        /// <param name="EmpID"></param>
        /// <param name="EmpEnable"></param>
        /// <returns></returns>
        public static bool SetEmpEnable(string EmpID,int EmpEnable)
        {
            // Sets the enable flag of the row matched by EmpID; the cache is not refreshed.
            string sql = "UPDATE TEmployee SET EmpEnable = @EmpEnable WHERE EmpID=@EmpID";
            SqlParameter[] parameter = {
                new SqlParameter("@EmpID",SqlDbType.NVarChar,40),
                new SqlParameter("@EmpEnable",SqlDbType.Int),
               };
            parameter[0].Value = EmpID;
            parameter[1].Value = EmpEnable;
            return DBSys.ExecuteParameter(sql, parameter);
        }
        /// <summary>
        /// 查出表格中的员工信息
        /// </summary>
        /// <param name="strEmployeeCode"></param>
        /// <returns></returns>
        public static DataTable GetOneEmp(String strEmployeeCode)
        {
            // Returns every row with that code, deleted ones included; a null code is sent as "",
            // which matches blanked rows.
            String strSql = "SELECT * FROM TEmployee t WHERE t.EmployeeCode=@EmployeeCode";
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@EmployeeCode", strEmployeeCode ?? ""),
            };
            DataTable dt = DBSys.QueryDataTable(strSql, parameter);
            return dt;
        }
        /// <summary>
        /// 查询已到期的来访人员
        /// </summary>
        /// <returns></returns>
        public static DataTable GetEndDateVisitor()
        {
            // Lists expired visitors that still have a photo name, the input for clearing their
            // photos.
            string strSql = "SELECT t.PhotoName,t.EmpID FROM TEmployee t WHERE t.isVisitor=1 AND t.EndDate< GETDATE() AND t.PhotoName<>''";
            DataTable dt = DBSys.QueryDataTable(strSql);
            return dt;
        }
        public static void CardEndDateVisitorPhotoName(string empid)
        {
            // Only the PhotoName column is cleared; removing the file itself is not part of this
            // method.
            string sql = "UPDATE TEmployee SET PhotoName = '' WHERE EmpID=@EmpID";
            SqlParameter[] parameter = new SqlParameter[]
            {
                new SqlParameter("@EmpID", empid ?? ""),
            };
            DBSys.ExecuteParameter(sql, parameter);
        }

        /// <summary>
        /// 总-场内人数
        /// </summary>
        /// <returns></returns>
        public static int GeteMPInCount()
        {
            // Counts non-deleted employees marked inside (InAndOut=0); a null result gives -1.
            string sql = "select COUNT(*) FROM TEmployee WHERE [Deleted]=0 AND InAndOut=0";
            DataTable dt = DBSys.QueryDataTable(sql);
            if (dt == null)
            {
                return -1;
            }
            return APExternal.ToInt(dt.Rows[0][0], -1);
        }

        /// <summary>
        /// 查询各部门的在职人数
        /// </summary>
        /// <returns></returns>
        public static DataTable GetEmpCountDept(string depts = "")
        {
            // Returns one row holding a single combined count of non-deleted employees in the
            // listed departments, or in all departments when depts is empty.
            string sql = "SELECT count(EmployeeID) FROM TEmployee WHERE [Deleted]=0";
            if(depts != "")
            {
                sql = sql + " AND DeptID IN(" + depts + ")";
            }
            DataTable dt = DBSys.QueryDataTable(sql);
            return dt;
        }

    }
}
