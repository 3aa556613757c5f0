/*
 * Reads and writes employee rows in TEmployee, sending every statement through SQLHelper. The
 * query methods return DataSets whose first table holds employee rows joined with department, job
 * and access names, followed by a count or by looked-up IDs. The add and update methods run
 * parameterized statements. When a row changes they also add the EmpID to MemoryTBHandle.VEmployee
 * and pass it to ControllerAddDistribute.AddEmployeeDistribute; DeleteEmployee passes the numeric
 * EmployeeID to the distribution instead, and the photo-name update does neither. Every write
 * method catches all exceptions, logs them with UploadLog.SetLog and returns 0, so a 0 can mean
 * either that no row matched or that the call failed.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WebServer;

namespace UploadEvent
{
    /// <summary>
    /// 员工
    /// </summary>
    public class DAInterfaceEmployee
    {

        /// <summary>
        /// 查询员工
        /// </summary>
        /// <param name="PageNo"></param>
        /// <param name="PageSize"></param>
        /// <param name="LastTime"></param>
        /// <returns></returns>
        public DataSet QueryEmployee(int PageNo, int PageSize, string LastTime)
        {
            // Pages through employees with a non-empty EmpID in EmployeeID order. PageNo counts
            // from 1, and PageSize is the number of rows per page.
            string strWhere = "";
            if (!string.IsNullOrEmpty(LastTime))
            {
                // With LastTime set, only rows updated at or after that moment are included. The
                // same clause goes into the skip subquery, the page and the count, so all three
                // agree. DateTime.Parse throws on text it cannot read, and this method does not
                // catch it.
                strWhere = " and LastUpdate>='" + DateTime.Parse(LastTime).ToString(AcsTime.TimeLongFormat) + "'";
            }
            // Paging skips the first (PageNo-1)*PageSize IDs with NOT IN and takes the next
            // PageSize. For example, PageNo=3 and PageSize=20 exclude the first 40 IDs and return
            // the 41st to 60th rows. PageNo=1 gives TOP 0, so nothing is skipped; a PageNo of 0 or
            // below gives a negative TOP, which SQL Server rejects.
            string sql = "SELECT top " + PageSize.ToString() + @" EmployeeID,EmployeeCode,EmployeeName,Pin,EnglishName,CardNo,CONVERT(VARCHAR,EmpEnable) as EmpEnable,CONVERT(VARCHAR,Sex) as Sex,CONVERT(varchar(50), Birthday, 20) AS Birthday,PersonCode,Home,isVisitor,Phone,Email,TEmployee.JobID,TEmployee.DeptID,CONVERT(varchar(50), RegDate, 20) AS RegDate,CONVERT(varchar(50), EndDate, 20) AS EndDate,TEmployee.ACCESSID,CONVERT(VARCHAR,Deleted) as [Deleted],Note1,Note2,Note4,EmpID,QRCode,isnull(TDeptA.Deptcode,'') AS Deptcode,isnull(TDeptA.DeptName,'') AS DeptName,isnull(TJob.JobName,'') AS JobName,isnull(TACCESS.AccessName,'') AS AccessName,TEmployee.PhotoName FROM TEmployee 
  LEFT JOIN TDeptA ON TEmployee.DeptID=TDeptA.DeptID
  LEFT JOIN TJob ON TEmployee.JobID = TJob.JobID
  LEFT JOIN TACCESS ON TEmployee.ACCESSID=TACCESS.ACCESSID where EmployeeID not in(select top " + ((PageNo - 1) * PageSize).ToString() + " EmployeeID FROM TEmployee where EmpID<>''" + strWhere + " order BY TEmployee.EmployeeID ) and EmpID<>''" + strWhere + " ORDER BY TEmployee.EmployeeID"
            + @" SELECT COUNT(EmployeeID) FROM TEmployee WHERE EmpID<>''" + strWhere;
            // Tables[0] holds the page rows and Tables[1] a single count, because the batch runs
            // two SELECT statements.
            DataSet ds = SQLHelper.Query(sql);
            return ds;
        }

        /// <summary>
        /// 查询员工
        /// </summary>
        /// <param name="like"></param>
        /// <returns></returns>
        public DataSet QueryEmployee(string like)
        {
            // Searches employees with a non-empty EmpID whose code, name, card number or
            // PersonCode contains the text. The four LIKE tests are ORed inside one bracketed
            // clause so that they combine with the EmpID test by AND.
            StringBuilder sbWhere = new StringBuilder();
            sbWhere.Append(" and(");
            // SqlSafe only doubles single quotes, so any % or _ in the text keeps its LIKE
            // wildcard meaning. A null or empty text becomes '%%', which matches every non-null
            // value.
            sbWhere.Append("EmployeeCode LIKE '%" + SqlSafe(like) + "%'");
            sbWhere.Append(" or EmployeeName LIKE '%" + SqlSafe(like) + "%'");
            sbWhere.Append(" or CardNo LIKE '%" + SqlSafe(like) + "%'");
            sbWhere.Append(" or PersonCode LIKE '%" + SqlSafe(like) + "%'");
            sbWhere.Append(")");
            string sql = @"SELECT EmployeeID,EmployeeCode,EmployeeName,EnglishName,CardNo,Pin,CONVERT(VARCHAR,EmpEnable) as EmpEnable,CONVERT(VARCHAR,Sex) as Sex,CONVERT(varchar(50), Birthday, 20) AS Birthday,PersonCode,Home,Phone,Email,TEmployee.JobID,TEmployee.DeptID,CONVERT(varchar(50), RegDate, 20) AS RegDate,CONVERT(varchar(50), EndDate, 20) AS EndDate,TEmployee.ACCESSID,CONVERT(VARCHAR,Deleted) as [Deleted],Note1,Note2,Note4,EmpID,QRCode,isVisitor,isnull(TDeptA.Deptcode,'') AS Deptcode,isnull(TDeptA.DeptName,'') AS DeptName,isnull(TJob.JobName,'') AS JobName,isnull(TACCESS.AccessName,'') AS AccessName,TEmployee.PhotoName FROM TEmployee 
  LEFT JOIN TDeptA ON TEmployee.DeptID=TDeptA.DeptID
  LEFT JOIN TJob ON TEmployee.JobID = TJob.JobID
  LEFT JOIN TACCESS ON TEmployee.ACCESSID=TACCESS.ACCESSID where EmpID<>''" + sbWhere.ToString() + " ORDER BY TEmployee.EmployeeID SELECT COUNT(EmployeeID) FROM TEmployee WHERE EmpID<>''";
            // Tables[0] holds the matching rows in EmployeeID order; the second SELECT in the
            // batch adds Tables[1].
            DataSet ds = SQLHelper.Query(sql);
            return ds;
        }

        /// <summary>
        /// Returns the same columns and two-table shape as the search, but matches EmpID exactly.
        /// The value is quoted after SqlSafe doubles any single quote, so "a'b" is sent as 'a''b'.
        /// </summary>
        public DataSet QueryEmployeeEmpID(string like)
        {
            string sbWhere = " and EmpID='" + SqlSafe(like) + "'";
            string sql = @"SELECT EmployeeID,EmployeeCode,EmployeeName,EnglishName,CardNo,Pin,CONVERT(VARCHAR,EmpEnable) as EmpEnable,CONVERT(VARCHAR,Sex) as Sex,CONVERT(varchar(50), Birthday, 20) AS Birthday,PersonCode,Home,Phone,Email,TEmployee.JobID,TEmployee.DeptID,CONVERT(varchar(50), RegDate, 20) AS RegDate,CONVERT(varchar(50), EndDate, 20) AS EndDate,TEmployee.ACCESSID,CONVERT(VARCHAR,Deleted) as [Deleted],Note1,Note2,Note4,EmpID,QRCode,isVisitor,isnull(TDeptA.Deptcode,'') AS Deptcode,isnull(TDeptA.DeptName,'') AS DeptName,isnull(TJob.JobName,'') AS JobName,isnull(TACCESS.AccessName,'') AS AccessName,TEmployee.PhotoName FROM TEmployee 
  LEFT JOIN TDeptA ON TEmployee.DeptID=TDeptA.DeptID
  LEFT JOIN TJob ON TEmployee.JobID = TJob.JobID
  LEFT JOIN TACCESS ON TEmployee.ACCESSID=TACCESS.ACCESSID where EmpID<>''" + sbWhere + " ORDER BY TEmployee.EmployeeID SELECT COUNT(EmployeeID) FROM TEmployee WHERE EmpID<>''";
            DataSet ds = SQLHelper.Query(sql);
            return ds;
        }

        /// <summary>
        /// Inserts one employee from the model and returns 1 when the insert affected a row,
        /// otherwise 0. Only after a successful write does the EmpID go into
        /// MemoryTBHandle.VEmployee and then to AddEmployeeDistribute.
        /// </summary>
        public int AddEmployee(MEmployee m)
        {
            try
            {
                // LastUpdate takes the server time from GETDATE(), and every new row starts with
                // DELETED=0 and an empty Car, so these columns are not read from the model.
                string sql = @"INSERT INTO TEmployee(EmployeeCode,EmployeeName,CardNo,EmpEnable,Sex,Birthday,PersonCode,Home,Phone,Email,JobID,DeptID,RegDate,EndDate,ACCESSID,Note4,EmpID,QRCode,PhotoName,LastUpdate,pin,ESDMode,DELETED,Car,Note1,Note2)
                VALUES(@EmployeeCode,@EmployeeName,@CardNo,@EmpEnable,@Sex,@Birthday,@PersonCode,@Home,@Phone,@Email,@JobID,@DeptID,@RegDate,@EndDate,@ACCESSID,@Note4,@EmpID,@QRCode,@PhotoName,GETDATE(),@pin,@ESDMode,0,'',@Note1,@Note2)";
                // Values are assigned below by array index, so inserting or reordering an entry
                // here shifts every index after it. The names themselves bind to the SQL by name.
                SqlParameter[] para ={
                                         new SqlParameter("@EmployeeCode", SqlDbType.NVarChar,50),                                        
                                         new SqlParameter("@EmployeeName", SqlDbType.NVarChar,50),                                        
                                         new SqlParameter("@CardNo", SqlDbType.NVarChar,50),                                        
                                         new SqlParameter("@EmpEnable",SqlDbType.Int),                                        
                                         new SqlParameter("@Sex", SqlDbType.Int),
                                         new SqlParameter("@Birthday", SqlDbType.DateTime),                                        
                                         new SqlParameter("@PersonCode", SqlDbType.NVarChar,50),                                        
                                         new SqlParameter("@Home", SqlDbType.NVarChar,100),                                        
                                         new SqlParameter("@Phone", SqlDbType.NVarChar,50),                                        
                                         new SqlParameter("@Email", SqlDbType.NVarChar,50),                                        
                                         new SqlParameter("@JobID", SqlDbType.Int),
                                         new SqlParameter("@DeptID", SqlDbType.Int),
                                         new SqlParameter("@RegDate", SqlDbType.DateTime),
                                         new SqlParameter("@EndDate", SqlDbType.DateTime),
                                         new SqlParameter("@ACCESSID", SqlDbType.Int),                                        
                                         new SqlParameter("@Note4", SqlDbType.NVarChar,50),                                        
                                         new SqlParameter("@EmpID", SqlDbType.NVarChar,40),
                                         new SqlParameter("@QRCode", SqlDbType.NVarChar,100),                                  
                                         new SqlParameter("@PhotoName", SqlDbType.NVarChar,50),
                                         new SqlParameter("@ESDMode", SqlDbType.VarChar,50),
                                         new SqlParameter("@Note1", SqlDbType.NVarChar,50),
                                         new SqlParameter("@Note2", SqlDbType.NVarChar,50),
                                         new SqlParameter("@pin", SqlDbType.NVarChar,10)
                                     };
                para[0].Value = m.EmployeeCode;
                para[1].Value = m.EmployeeName;
                para[2].Value = m.CardNo;
                para[3].Value = m.EmpEnable;
                para[4].Value = m.Sex;
                para[5].Value = m.Birthday;
                para[6].Value = m.PersonCode;
                para[7].Value = m.Home;
                para[8].Value = m.Phone;
                para[9].Value = m.Email;
                para[10].Value = m.JobName;
                para[11].Value = m.DeptName;
                para[12].Value = m.RegDate;
                para[13].Value = m.EndDate;
                para[14].Value = m.ACCESSID;
                para[15].Value = m.Note4;
                para[16].Value = m.EmpID;
                para[17].Value = m.QRCode;
                para[18].Value = m.PhotoName;
                para[19].Value = APExternal.ToString(m.ESDMode, "");
                para[20].Value = m.Note1;
                para[21].Value = m.Note2;
                para[22].Value = m.Pin;
                // Any positive affected-row count becomes 1, so callers only ever see 1 for a
                // change or 0 for none.
                int Rows = SQLHelper.ExecuteSql(sql, para) > 0 ? 1 : 0;
                if (Rows == 1)
                {
                    MemoryTBHandle.VEmployee.Add(m.EmpID);
                    WebServer.ControllerDistribute.ControllerAddDistribute.AddEmployeeDistribute(m.EmpID);
                }
                return Rows;
            }
            catch (Exception e)
            {
                // The error is logged with the method name as prefix and falls through to return
                // 0; nothing is rethrown.
                UploadLog.SetLog("AddEmployee：" + e.Message);
            }
            return 0;
        }

        /// <summary>
        /// Overwrites every listed column, including EmpID, of the row whose integer EmployeeID
        /// matches. It returns 1 or 0 and runs the same cache and distribution steps on success as
        /// AddEmployee.
        /// </summary>
        public int UpdateEmployee(MEmployee m)
        {
            try
            {
                // DELETED is forced back to 0 and Car to empty, so updating a row marked deleted
                // clears its deleted flag.
                string sql = @"UPDATE TEmployee SET EmployeeCode = @EmployeeCode,EmployeeName = @EmployeeName,CardNo = @CardNo,EmpEnable = @EmpEnable,Sex = @Sex,Birthday = @Birthday,PersonCode = @PersonCode,Home = @Home,Phone = @Phone,Email = @Email,JobID = @JobID,DeptID = @DeptID,RegDate = @RegDate,EndDate = @EndDate,ACCESSID = @ACCESSID,Note4=@Note4,QRCode=@QRCode,PhotoName = @PhotoName,LastUpdate = GETDATE(),EmpID=@EmpID,pin=@pin,DELETED=0,Car='',ESDMode=@ESDMode,Note1=@Note1,Note2=@Note2 WHERE EmployeeID=@EmployeeID";
                // This array carries @EmployeeID at index 19, so from there the indices differ
                // from AddEmployee's; for example, ESDMode is 20 and pin is 23 here.
                SqlParameter[] para ={
                                     new SqlParameter("@EmployeeCode", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@EmployeeName", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@CardNo", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@EmpEnable",SqlDbType.Int),                                        
                                     new SqlParameter("@Sex", SqlDbType.Int),
                                     new SqlParameter("@Birthday", SqlDbType.DateTime),                                        
                                     new SqlParameter("@PersonCode", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@Home", SqlDbType.NVarChar,100),                                        
                                     new SqlParameter("@Phone", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@Email", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@JobID", SqlDbType.Int),
                                     new SqlParameter("@DeptID", SqlDbType.Int),
                                     new SqlParameter("@RegDate", SqlDbType.DateTime),
                                     new SqlParameter("@EndDate", SqlDbType.DateTime),
                                     new SqlParameter("@ACCESSID", SqlDbType.Int),                                        
                                     new SqlParameter("@Note4", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@EmpID", SqlDbType.NVarChar,40),
                                     new SqlParameter("@QRCode", SqlDbType.NVarChar,100),  
                                     new SqlParameter("@PhotoName", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@EmployeeID", SqlDbType.Int),
                                     new SqlParameter("@ESDMode", SqlDbType.VarChar,50),
                                     new SqlParameter("@Note1", SqlDbType.NVarChar,50),
                                     new SqlParameter("@Note2", SqlDbType.NVarChar,50),
                                     new SqlParameter("@pin", SqlDbType.NVarChar,10)
                                     };
                para[0].Value = m.EmployeeCode;
                para[1].Value = m.EmployeeName;
                para[2].Value = m.CardNo;
                para[3].Value = m.EmpEnable;
                para[4].Value = m.Sex;
                para[5].Value = m.Birthday;
                para[6].Value = m.PersonCode;
                para[7].Value = m.Home;
                para[8].Value = m.Phone;
                para[9].Value = m.Email;
                para[10].Value = m.JobName;
                para[11].Value = m.DeptName;
                para[12].Value = m.RegDate;
                para[13].Value = m.EndDate;
                para[14].Value = m.ACCESSID;
                para[15].Value = m.Note4;
                para[16].Value = m.EmpID;
                para[17].Value = m.QRCode;
                para[18].Value = m.PhotoName;
                para[19].Value = m.EmployeeID;
                para[20].Value = APExternal.ToString(m.ESDMode, "");
                para[21].Value = m.Note1;
                para[22].Value = m.Note2;
                para[23].Value = m.Pin;

                int Rows = SQLHelper.ExecuteSql(sql, para) > 0 ? 1 : 0;
                if (Rows == 1)
                {
                    MemoryTBHandle.VEmployee.Add(m.EmpID);
                    WebServer.ControllerDistribute.ControllerAddDistribute.AddEmployeeDistribute(m.EmpID);
                }
                return Rows;
            }
            catch (Exception e)
            {
                UploadLog.SetLog("UpdateEmployee：" + e.Message);
            }
            return 0;
        }
        /// <summary>
        /// Updates the row found by EmpID instead of EmployeeID. PhotoName, DELETED and Car are
        /// left as they are, and ACCESSID only changes when the model asks for it.
        /// </summary>
        public int UpdateEmployeeEmp(MEmployee m)
        {

            try
            {
                string ACCESSIDSQL = "";
                // An ACCESSID of "-1" leaves the stored access unchanged. Any other value must
                // parse as an integer, or the method returns 0 before touching the database; a
                // null value also fails the parse and returns 0.
                if (m.ACCESSID != "-1")
                {
                    int accessId;
                    if (!int.TryParse(m.ACCESSID, out accessId))
                    {
                        return 0;
                    }
                    // The parsed integer is written straight into the SET list, so "5" becomes
                    // ",ACCESSID=5" right after EmployeeName.
                    ACCESSIDSQL = ",ACCESSID=" + accessId;
                }
                string sql = @"UPDATE TEmployee SET EmployeeCode = @EmployeeCode,EmployeeName = @EmployeeName" + ACCESSIDSQL + ",CardNo = @CardNo,EmpEnable = @EmpEnable,Sex = @Sex,Birthday = @Birthday,PersonCode = @PersonCode,Home = @Home,Phone = @Phone,Email = @Email,JobID = @JobID,DeptID = @DeptID,RegDate = @RegDate,EndDate = @EndDate,Note4=@Note4,QRCode=@QRCode,LastUpdate = GETDATE(),ESDMode=@ESDMode,Note1=@Note1,Note2=@Note2,pin=@pin WHERE EmpID=@EmpID";
                SqlParameter[] para ={
                                     new SqlParameter("@EmployeeCode", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@EmployeeName", SqlDbType.NVarChar,50),                                                                               
                                     new SqlParameter("@CardNo", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@EmpEnable",SqlDbType.Int),                                        
                                     new SqlParameter("@Sex", SqlDbType.Int),
                                     new SqlParameter("@Birthday", SqlDbType.DateTime),                                        
                                     new SqlParameter("@PersonCode", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@Home", SqlDbType.NVarChar,100),                                        
                                     new SqlParameter("@Phone", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@Email", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@JobID", SqlDbType.Int),
                                     new SqlParameter("@DeptID", SqlDbType.Int),
                                     new SqlParameter("@RegDate", SqlDbType.DateTime),
                                     new SqlParameter("@EndDate", SqlDbType.DateTime),                                                                               
                                     new SqlParameter("@Note4", SqlDbType.NVarChar,50),                                        
                                     new SqlParameter("@EmpID", SqlDbType.NVarChar,40),
                                     new SqlParameter("@QRCode", SqlDbType.NVarChar,100),    
                                     new SqlParameter("@ESDMode", SqlDbType.VarChar,50),
                                     new SqlParameter("@Note1", SqlDbType.NVarChar,50),
                                     new SqlParameter("@Note2", SqlDbType.NVarChar,50),
                                     new SqlParameter("@pin", SqlDbType.NVarChar,10)
                                     };
                para[0].Value = m.EmployeeCode;
                para[1].Value = m.EmployeeName;
                para[2].Value = m.CardNo;
                para[3].Value = m.EmpEnable;
                para[4].Value = m.Sex;
                para[5].Value = m.Birthday;
                para[6].Value = m.PersonCode;
                para[7].Value = m.Home;
                para[8].Value = m.Phone;
                para[9].Value = m.Email;
                para[10].Value = m.JobName;
                para[11].Value = m.DeptName;
                para[12].Value = m.RegDate;
                para[13].Value = m.EndDate;
                para[14].Value = m.Note4;
                para[15].Value = m.EmpID;
                para[16].Value = m.QRCode;
                para[17].Value = APExternal.ToString(m.ESDMode, "");
                para[18].Value = m.Note1;
                para[19].Value = m.Note2;
                para[20].Value = m.Pin;
                int Rows = SQLHelper.ExecuteSql(sql, para) > 0 ? 1 : 0;
                if (Rows == 1)
                {
                    MemoryTBHandle.VEmployee.Add(m.EmpID);
                    WebServer.ControllerDistribute.ControllerAddDistribute.AddEmployeeDistribute(m.EmpID);
                }
                return Rows;
            }
            catch (Exception e)
            {
                UploadLog.SetLog("UpdateEmployeeEmp：" + e.Message);
            }
            return 0;
        }

        /// <summary>
        /// Changes only the PhotoName of the row with the given EmpID. Unlike the other writes, it
        /// neither touches MemoryTBHandle.VEmployee nor calls the distribution.
        /// </summary>
        public int UpdateEmployeeEmpPhotoName(MEmployee m)
        {
            try
            {
                string sql = @"UPDATE TEmployee SET PhotoName = @PhotoName WHERE EmpID=@EmpID";
                // The array order differs from the parameter order in the SQL, which works because
                // SqlClient binds parameters by name.
                SqlParameter[] para ={
                                     new SqlParameter("@EmpID", SqlDbType.NVarChar,40),
                                     new SqlParameter("@PhotoName", SqlDbType.NVarChar,50)
                                     };
                para[0].Value = m.EmpID;
                para[1].Value = m.PhotoName;
                int Rows = SQLHelper.ExecuteSql(sql, para) > 0 ? 1 : 0;
                return Rows;
            }
            catch (Exception e)
            {
                UploadLog.SetLog("UpdateEmployeeEmpPhotoName：" + e.Message);
            }
            return 0;
        }

        /// <summary>
        /// Removes the employee's tempaccess rows and blanks the TEmployee row rather than deleting
        /// it. Personal fields are emptied, Deleted becomes 1 and EmpEnable 0, while the EmployeeID
        /// stays in place.
        /// </summary>
        public int DeleteEmployee(string EmpID)
        {
            try
            {
                // Both statements run as one batch. The tempaccess delete must come first because
                // it finds the employee through EmpID, which the following update sets to an empty
                // string.
                string sql = @"delete from tempaccess where employeeID in(SELECT EmployeeID FROM TEmployee WHERE EmpID=@EmpID1) update TEmployee set EmployeeName='', EmployeeCode='',EnglishName='',CardNo='',pin='',EmpID='',Deleted=1,EmpEnable=0,
                            CardTimesNow=0,MaxCardTimes=0,LastUpdate = '',ESDMode='', PersonCode='',Home='',Phone ='',Email='',Car='', Note1='', Note2='', Note3='',
                            Note4='', Note5='' where EmpID = @EmpID ";
                SqlParameter[] para ={
                                     new SqlParameter("@EmpID", SqlDbType.NVarChar,40),
                                     new SqlParameter("@EmpID1", SqlDbType.NVarChar,40)
                                     };
                // @EmpID1 and @EmpID carry the same value, one for each statement in the batch.
                para[0].Value = EmpID;
                para[1].Value = EmpID;


                // The in-memory store is updated first and returns the employee's entry. The
                // numeric EmployeeID is read from it here because after the update the row no
                // longer carries its EmpID.
                Hashtable htemp = MemoryTBHandle.VEmployee.EditEmpEnable(EmpID, 0);
                int EmployeeID = APExternal.ToInt(htemp["EmployeeID"], 0);


                int Rows = SQLHelper.ExecuteSql(sql, para) > 0 ? 1 : 0;
                if (Rows > 0)
                {
                    // The distribution receives the numeric EmployeeID as text, whereas add and
                    // update pass the EmpID; the row's EmpID is empty by this point.
                    WebServer.ControllerDistribute.ControllerAddDistribute.AddEmployeeDistribute(EmployeeID.ToString());

                    // VEmployee.Add is called with the original EmpID after the distribution, the
                    // reverse of the order used in add and update.
                    MemoryTBHandle.VEmployee.Add(EmpID);
                }
                return Rows;
            }
            catch (Exception e)
            {
                UploadLog.SetLog("DeleteEmployee：" + e.Message);
            }
            return 0;
        }

        /// <summary>
        /// 查询权限、部门、工种
        /// </summary>
        /// <param name="ACCESSName"></param>
        /// <param name="DeptName"></param>
        /// <param name="JobName"></param>
        /// <returns></returns>
        public DataSet QueryACCESSDeptJob(string ACCESSName, string Deptcode, string DeptName, string JobName)
        {
            // Looks up IDs by name in one batch of four SELECTs. Tables[0] gets ACCESSID by
            // AccessName, Tables[1] DeptID by DeptName, and Tables[2] JobID by JobName. Tables[3]
            // gets one TEmployee row with Deleted = 1, with its EmployeeID given twice, as
            // EmployeeID and as id; there is no ORDER BY, so the server picks which row. Each
            // table can hold zero or several rows.
            try
            {
                string dep = "";
                // With a Deptcode, a department matches on either its name or its code, for
                // example DeptName 'Sales' or Deptcode 'D01'. An empty Deptcode leaves only the
                // name test.
                if (!string.IsNullOrEmpty(Deptcode))
                {
                    dep = " or ta.Deptcode='" + SqlSafe(Deptcode) + "'";
                }
                string sql = @"SELECT t.ACCESSID FROM TACCESS t WHERE t.AccessName='" + SqlSafe(ACCESSName) + @"'
SELECT ta.DeptID FROM TDeptA ta WHERE ta.DeptName='" + SqlSafe(DeptName) + @"'" + dep + @"
SELECT t.JobID FROM TJob t WHERE t.JobName='" + SqlSafe(JobName) + @"'
 SELECT top 1 EmployeeID,EmployeeID as id from TEmployee where Deleted = 1";
                DataSet ds = SQLHelper.Query(sql);
                return ds;
            }
            catch (Exception e)
            {
                UploadLog.SetLog("QueryACCESSDeptJob：" + e.Message);
            }
            // On an exception the result is a DataSet with no tables, so reading Tables[0] from it
            // throws IndexOutOfRangeException.
            return new DataSet();
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted T-SQL literal, for example a'b
        /// becomes a''b; null becomes an empty string.
        /// </summary>
        private static string SqlSafe(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
