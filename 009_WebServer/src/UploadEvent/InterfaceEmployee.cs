/*
 * Handles employee requests from the external interface. QueryEmployee checks the QueryType, picks
 * a search or a paged query, replaces each row's photo file name with the Base64 image and adds
 * paging totals. EditEmployee sends add, update and delete requests to separate paths. Add and
 * update resolve access, department and job through one four-table query, store Base64 photos as
 * files named after EmpID, save the record and then apply the employee's access list. An update
 * for an EmpID that is not in the database falls back to the add path.
 */
using WebServer;
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

namespace UploadEvent
{
    public class InterfaceEmployee
    {
        private DAInterfaceEmployee dal = new DAInterfaceEmployee();
        /// <summary>
        /// QueryType 0 and 2 read all rows, or rows since LastTime for type 2. Type 1 pages with
        /// PageNo and PageSize. Type 3 searches by EmpID and type 4 does a general search, both
        /// with LikeData. Every type except 1 is forced to page 1 with 50000 rows.
        /// </summary>
        public object QueryEmployee(string json, ref string mess)
        {
            var dataModel = new DataModel();
            var retDataModel = new RetDataModel();
            DataSet ds=null;
            dataModel = JSON.JsonToModel<DataModel>(dataModel, json);
                if (string.IsNullOrEmpty(dataModel.QueryType))
            {
                mess = "未提供参数QueryType";
                return new DataTable();
            }
            else if (dataModel.QueryType != "0" && dataModel.QueryType != "1" && dataModel.QueryType != "2" && dataModel.QueryType != "3" && dataModel.QueryType != "4")
            {
                mess = "参数QueryType的值不符合类型约定";
                return new DataTable();
            }
            if (dataModel.QueryType != "1")
            {
                dataModel.PageNo = "1";
                dataModel.PageSize = "50000";
            }
            if (dataModel.QueryType == "1")
            {
                if (string.IsNullOrEmpty(dataModel.PageNo) || string.IsNullOrEmpty(dataModel.PageSize))
                {
                    mess = "未提供参数PageNo或PageSize";
                    return new DataTable();
                }
            }
            else if(dataModel.QueryType == "2")
            {
                if (string.IsNullOrEmpty(dataModel.LastTime))
                {
                    mess = "未提供参数LastTime";
                    return new DataTable();
                }
            }
            else if(dataModel.QueryType == "3")
            {
                if (string.IsNullOrEmpty(dataModel.LikeData))
                {
                    mess = "未提供参数LikeData";
                    return new DataTable();
                }
                ds = dal.QueryEmployeeEmpID(dataModel.LikeData);
            }
            else if (dataModel.QueryType == "4")
            {
                if (string.IsNullOrEmpty(dataModel.LikeData))
                {
                    mess = "未提供参数LikeData";
                    return new DataTable();
                }
                ds = dal.QueryEmployee(dataModel.LikeData);
            }
            // Types 0, 1 and 2 reach this point with no result set and use the paged query.
            // LastTime may be null for types 0 and 1.
            if (ds==null)
            {
                ds = dal.QueryEmployee(int.Parse(dataModel.PageNo), int.Parse(dataModel.PageSize), dataModel.LastTime);
            }
            if (ds != null)
            {
                byte[] picByte = null;
                string attPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                // The photo file name in each row is replaced by its image encoded as Base64. A
                // row without a name gets "".
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    string name = row["PhotoName"].ToString();
                    if (!string.IsNullOrEmpty(name))
                    {
                        picByte = DataHelper.GetEmployeePhoto(attPath, name);
                        row["PhotoName"] = Convert.ToBase64String(picByte);
                    }
                    else
                    {
                        row["PhotoName"] = "";
                    }
                }
                // The second table must hold the total row count in its first cell. PageCount is
                // rounded up: 101 rows with PageSize 50 gives 2 pages plus 1 for the remainder, 3
                // pages. 100 rows gives 2 pages.
                retDataModel.MaxCount = ds.Tables[1].Rows[0][0].ToString();
                retDataModel.PageCount = (int.Parse(retDataModel.MaxCount) / int.Parse(dataModel.PageSize) + (int.Parse(retDataModel.MaxCount) % int.Parse(dataModel.PageSize) == 0 ? 0 : 1)).ToString();
                retDataModel.PageNo = dataModel.PageNo;
                retDataModel.PageSize = dataModel.PageSize;
                retDataModel.Data = ds.Tables[0];
            }
            else
            {
                mess = "查询异常,请检查提供参数是否符合规范";
                return new DataTable();
            }
            return retDataModel;
        }

        /// <summary>
        /// OperationType 1 adds, 2 updates and 3 deletes. Any other non-zero type returns null.
        /// </summary>
        public object EditEmployee(string json, ref string mess)
        {
            var dataModel = new MCurrency.CEmployee();
            dataModel = JSON.JsonToModel<MCurrency.CEmployee>(dataModel, json);
            if (dataModel == null || dataModel.OperationType == 0)
            {
                mess = "未提供参数OperationType";
                return false;
            }else if (dataModel.OperationType == 1)
            {
                return AddEmployee(dataModel.Data, ref mess);
            }else if (dataModel.OperationType == 2)
            {
                return UpdateEmployee(dataModel.Data, mess);
            }else if (dataModel.OperationType == 3)
            {
                // The employee's card, name and code are logged from the in-memory table before
                // the delete. If the employee is not found, only the EmpID is logged.
                var emp = MemoryTBHandle.VEmployee.GetEmpDataEmpID(dataModel.Data.EmpID.ToString());
                if (emp!=null)
                {
                    WebServer.Log.InterfaceEmpUpdateLog.SetLog("人员信息资料(DeleteEmployee)-:卡号" + APExternal.ToString(emp["CardNo"], "")
                                                   + " 名称:" + APExternal.ToString(emp["EmployeeName"], "")
                                                   + " 工号:" + APExternal.ToString(emp["EmployeeCode"], "")
                                                   + "-进行了人员删除");
                }
                else
                {
                    WebServer.Log.InterfaceEmpUpdateLog.SetLog("人员信息资料(DeleteEmployee)-:进行了人员删除(EmpID=" + dataModel.Data.EmpID + ")");
                }
                return dal.DeleteEmployee(dataModel.Data.EmpID);
            }

            return null;
        }

        /// <summary>
        /// Returns a list holding one EmpID hashtable after a save that changed exactly one row. It
        /// returns false, with a message, for a bad lookup or a duplicate. Exceptions are logged
        /// and give false.
        /// </summary>
        private object AddEmployee(MEmployee m, ref string mess)
        {
            try
            {
                // Expects four tables in this order: access ID, department name, job name and an
                // existing employee ID. Any other count rejects the request.
                var ds = dal.QueryACCESSDeptJob(m.ACCESSID, m.DeptCode, m.DeptName, m.JobName);
                if (ds.Tables.Count!=4)
                {
                    mess = "参数提供不正确";
                    return false;
                }
                // The defaults are used when a lookup table has no row: access "1", department and
                // job "0", and employee ID 0, which means no existing row.
                string acid = "1";
                string deptname = "0";
                string jobname = "0";
                int employeeid = 0;

                DataTable dt_acid = ds.Tables[0];
                DataTable dt_deptname = ds.Tables[1];
                DataTable dt_jobname = ds.Tables[2];
                DataTable dt_employeeid = ds.Tables[3];
                if (dt_acid.Rows.Count > 0)
                {
                    acid = dt_acid.Rows[0][0].ToString();
                }
                if (dt_deptname.Rows.Count > 0)
                {
                    deptname = dt_deptname.Rows[0][0].ToString();
                }
                if (dt_jobname.Rows.Count > 0)
                {
                    jobname = dt_jobname.Rows[0][0].ToString();
                }
                if (dt_employeeid.Rows.Count > 0)
                {
                    employeeid = int.Parse(dt_employeeid.Rows[0][0].ToString());
                }
                
                WebServer.Log.InterfaceEmpUpdateLog.SetLog("人员信息资料(AddEmployee)-:卡号" + APExternal.ToString(m.CardNo, "")
                                              + " 名称:" + APExternal.ToString(m.EmployeeName, "")
                                              + " 工号:" + APExternal.ToString(m.EmployeeCode, "")
                                              + "-进行了人员信息修改");

                // An EmpID that is already in the in-memory employee table is rejected. A CardNo
                // that already exists is rejected in the next step.
                if (APExternal.ToString(m.EmpID, "") !="")
                {
                    var dic = MemoryTBHandle.VEmployee.GetEmpDataEmpID(APExternal.ToString(m.EmpID, ""));
                    if (dic !=null && dic.Count > 0)
                    {
                        mess = "人员不允许重复添加(EmpID相同)";
                        return false;
                    }
                }
                var hash = MemoryTBHandle.VEmployee.GetEmployeeByCodeDB("CardNo", APExternal.ToString(m.CardNo,""),true);
                if (hash !=null && hash.Count > 0)
                {
                    mess = "卡号不允许重复";
                    return false;
                }
                if (!string.IsNullOrEmpty(m.PhotoName))
                {
                    // A PhotoName longer than 20 characters is treated as Base64 image data.
                    // Shorter values are stored unchanged. EmpID is filled in first, so the saved
                    // file name matches the EmpID stored with the record.
                    if (m.PhotoName.Length> 20)
                    {
                        if (string.IsNullOrEmpty(m.EmpID))
                        {
                            m.EmpID = Guid.NewGuid().ToString();
                        }
                        byte[] picByte = Convert.FromBase64String(m.PhotoName);
                        m.PhotoName = SaveEmpPhotoBytes(picByte, m.EmpID);
                    }
                }
                m.ACCESSID =acid;
                m.DeptName = deptname;
                m.JobName = jobname;
                var hashTable = new ArrayList();
                // A positive ID from the fourth lookup table makes the add update that existing
                // row instead of inserting a new one.
                if (employeeid>0)
                {
                    m.EmployeeID = employeeid;
                    if (dal.UpdateEmployee(m) == 1)
                    {
                        Hashtable h = new Hashtable();
                        h["EmpID"] = m.EmpID;
                        hashTable.Add(h);
                        // Access from AcslistName is applied only after the save has changed
                        // exactly one row.
                        WebServer.ExternalData.SetBatchEmpAcs.SetAcs(m.EmpID,m.AcslistName);
                    }
                    
                }
                else
                {
                    if (string.IsNullOrEmpty(m.EmpID))
                    {
                        m.EmpID = Guid.NewGuid().ToString();
                    }
                    if (dal.AddEmployee(m) == 1)
                    {
                        Hashtable h = new Hashtable();
                        h["EmpID"] = m.EmpID;
                        hashTable.Add(h);
                        WebServer.ExternalData.SetBatchEmpAcs.SetAcs(m.EmpID,m.AcslistName);
                    }
                }                
                return hashTable;
            }catch(Exception e)
            {
                UploadLog.SetLog("AddEmployee：" + e.Message);
            }
            return false;
        }
        /// <summary>
        /// The missing-record check comes before the EmpID check, so an empty EmpID also goes to
        /// AddEmployee when the lookup finds nothing.
        /// </summary>
        private object UpdateEmployee(MEmployee m, string mess)
        {
            try
            {
                var dic = MemoryTBHandle.VEmployee.GetEmployeeByCodeDB("EmpID", m.EmpID, true);
                if (dic == null || dic.Count == 0)
                {
                    return AddEmployee(m, ref mess);
                }
                if (string.IsNullOrEmpty(m.EmpID))
                {
                    mess = "未提供EmpID";
                    return false;
                }
                var ds = dal.QueryACCESSDeptJob(m.ACCESSID, m.DeptCode, m.DeptName, m.JobName);
                if (ds.Tables.Count != 4)
                {
                    mess = "参数提供不正确";
                    return false;
                }
                
                WebServer.Log.InterfaceEmpUpdateLog.SetLog("人员信息资料(UpdateEmployee)-:卡号" + APExternal.ToString(m.CardNo, "")
                                              + " 名称:" + APExternal.ToString(m.EmployeeName, "")
                                              + " 工号:" + APExternal.ToString(m.EmployeeCode, "")
                                              + "-进行了人员信息修改");

                // When the lookup finds no access row, "-1" is used here, while AddEmployee uses
                // "1".
                string acid ="-1";
                string deptname = "0";
                string jobname = "0";

                DataTable dt_acid = ds.Tables[0];
                DataTable dt_deptname = ds.Tables[1];
                DataTable dt_jobname = ds.Tables[2];
                if (dt_acid.Rows.Count > 0)
                {
                    acid = dt_acid.Rows[0][0].ToString();
                }
                if (dt_deptname.Rows.Count > 0)
                {
                    deptname = dt_deptname.Rows[0][0].ToString();
                }
                if (dt_jobname.Rows.Count > 0)
                {
                    jobname = dt_jobname.Rows[0][0].ToString();
                }
                
                // Any non-empty PhotoName is written with its own update. A long Base64 value is
                // first saved as a file and replaced by the file name. A short value is written as
                // given.
                if (!string.IsNullOrEmpty(m.PhotoName))
                {
                    if (m.PhotoName.Length > 20)
                    {
                        byte[] picByte = Convert.FromBase64String(m.PhotoName);
                        m.PhotoName = SaveEmpPhotoBytes(picByte, m.EmpID);
                    }
                    dal.UpdateEmployeeEmpPhotoName(m);
                }
                m.ACCESSID = acid;
                m.DeptName = deptname;
                m.JobName = jobname;
                var hashTable = new ArrayList();
                if (dal.UpdateEmployeeEmp(m) == 1)
                {
                    Hashtable h = new Hashtable();
                    h["EmpID"] = m.EmpID;
                    hashTable.Add(h);
                    WebServer.ExternalData.SetBatchEmpAcs.SetAcs(m.EmpID, m.AcslistName);
                }                
                return hashTable;
            }
            catch (Exception e)
            {
                UploadLog.SetLog("UpdateEmployee：" + e.Message);
            }
            return false;
        }
        /// <summary>
        /// Saves the bytes as a .jpg file in ProjectData\EmpPhoto under the application base. The
        /// file name comes from GetFileName on the given name, so any directory part is dropped.
        /// The name is returned even when nothing was written: for empty bytes, or when the write
        /// threw and the error was ignored.
        /// </summary>
        private string SaveEmpPhotoBytes(byte[] value, string name)
        {
            string attPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            string picName = System.IO.Path.GetFileName(name) + ".jpg";
            string picPath = string .Format("{0}{1}", attPath, @"ProjectData\EmpPhoto\" + picName);
            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream(value);//创建指定的对象的内存流

                if (value.Length != 0)
                {
                    using (System.IO.FileStream fs = System.IO.File.Create(picPath))
                    {
                        fs.Write(value, 0, value.Length);//将字节块写入文件流中
                        fs.Close();

                    }
                }
            }catch
            {
            }
            return picName;

        }

        private class DataModel
        {
            public string QueryType { get; set; }
            public string PageNo { get; set; }
            public string PageSize { get; set; }
            public string LastTime { get; set; }
            public string LikeData { get; set; }
        }

        private class RetDataModel
        {
            public string MaxCount { get; set; }
            public string PageNo { get; set; }
            public string PageSize { get; set; }
            public string PageCount { get; set; }
            public DataTable Data { get; set; }
        }
    }
}
