/*
 * Imports employee rows, and later adds or removes per-employee access entries, with each input
 * row given as a Hashtable of column values. ImportEmployee first loads the existing jobs,
 * departments, access groups and employee rows into name-to-ID dictionaries and creates any
 * missing ones, so each row can be resolved to IDs. It then updates, reuses or inserts an employee
 * record per row and rewrites that employee's access entries. ImportEmployeeAddAcs and
 * ImportEmployeeDeleteAcs find existing employees by code and change their individual access rows.
 * All three clear the import log first, write per-row results to it and push percentage progress
 * to every connected client through SendImportEmployee.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UploadEvent;
using WebServer.Model;
using WebServer.BLL;
using WebServer.Log;

namespace WebServer
{
    /// <summary>
    /// 人员导入业务层
    /// </summary>
    public class BLLEmployee
    {
        /// <summary>
        /// 删除照片
        /// </summary>
        /// <param name="empid"></param>
        /// <returns></returns>
        public static int DeletePhotoFile(object empid)
        {
            // An id that converts to an empty string is treated as nothing to delete and returns
            // 0; otherwise the data layer is called and 1 is returned without checking its
            // outcome.
            string empCode = APExternal.ToString(empid, "");
            if (empCode == "")
                return 0;
            // The converted value is passed as the employee code.
            DALEmployee.DeletePhotoFile(empCode);
            return 1;
        }
        /// <summary>
        /// 添加部门(分为三级部门)
        /// </summary>
        /// <param name="level">级数</param>
        /// <param name="name">部门名称</param>
        /// <param name="id">父部门id</param>
        private static void InsertDept(int level, string name, ref int id)
        {
            // Builds a one-item change set in the shape SaveDepartment takes: a new department
            // ("_state" = "add") at the given level under the parent id, with an empty second
            // list.
            Hashtable htDept = new Hashtable();
            htDept.Add("DeptName", name);
            htDept.Add("_level", level);
            htDept.Add("_state", "add");
            // On entry id holds the parent department ID; for a top-level department the caller
            // passes 0.
            htDept.Add("UpDeptID", id);
            ArrayList arrDept = new ArrayList();
            arrDept.Add(htDept);
            // id is overwritten with the saved department's ID; a result that does not convert to
            // an int becomes 0, which SetInsertDept treats as failure.
            id = APExternal.ToInt(Mediator.GetMediator().SaveDepartment(arrDept, new ArrayList()), 0);
        }
        /// <summary>
        /// 添加职务
        /// </summary>
        /// <param name="DJob"></param>
        /// <param name="name"></param>
        private static void SetJobID(ref Dictionary<string, int> DJob, string name)
        {
            // Only names not already in the map are saved, so each job is created at most once per
            // import.
            if (!DJob.ContainsKey(name))
            {
                Hashtable htJob = new Hashtable();
                htJob.Add("JobName", name);
                ArrayList arrJob = new ArrayList();
                arrJob.Add(htJob);
                string id = Mediator.GetMediator().SaveJob(arrJob);
                // An empty result from SaveJob means the job was not saved; the failure is logged
                // but the loop goes on.
                if (id == "")
                {
                    ImportEmployeeLog.SetLog("职务：" + name + " 添加失败");
                }
                // A failed save is still stored, as ID 0, so the name is not retried, and
                // employees with that job later resolve to 0.
                DJob[name] = APExternal.ToInt(id, 0);
            }
        }
        /// <summary>
        /// 添加权限
        /// </summary>
        /// <param name="DAccess"></param>
        /// <param name="name"></param>
        private static void SetAccessID(ref Dictionary<string, int> DAccess, string name)
        {
            // Same pattern as SetJobID: a name not in the map is saved once as a new access group
            // ("_state" = "add") and the returned ID is cached.
            if (!DAccess.ContainsKey(name))
            {
                Hashtable hs = new Hashtable();
                hs.Add("AccessName", name);
                hs.Add("_state", "add");
                ArrayList array = new ArrayList();
                array.Add(hs);
                string id = Mediator.GetMediator().SaveAccess(array, new ArrayList());
                if (id == "")
                {
                    ImportEmployeeLog.SetLog("权限：" + name + " 添加失败");
                }
                // A failed save is cached as 0, so later lookups of this name give 0.
                DAccess[name] = APExternal.ToInt(id, 0);
            }
        }
        /// <summary>
        /// 准备添加部门
        /// </summary>
        /// <param name="DDept"></param>
        /// <param name="level"></param>
        /// <param name="name"></param>
        /// <param name="path">各级部门名称以_连接,作DDept的键</param>
        /// <param name="upid"></param>
        /// <returns>id=0表示不存在/返回值导入人员确定DeptID</returns>
        private static bool SetInsertDept(ref Dictionary<string, int> DDept, int level, string name, string path, ref int upid)
        {
            // Works on a copy so that upid is only changed on a path that returns; a failed insert
            // leaves the caller's parent ID as it was.
            int id = upid;
            // "0" is the placeholder ImportEmployee uses for an empty level, so the chain stops
            // here and deeper levels are not created.
            if (name == "0")
            {
                upid = 0;
                return false;
            }
            // path is the full chain of names up to this level (for example "A_B" at level 1), so
            // departments with the same name under different parents stay separate.
            if (DDept.ContainsKey(path))
            {
                upid = DDept[path];
                return true;
            }
            // The new department is created under the parent in id; with id still 0 after the
            // call, the level is logged (level 0 shows as "1级") and the caller stops the chain.
            InsertDept(level, name, ref id);
            if (id == 0)
            {
                ImportEmployeeLog.SetLog((level + 1).ToString() + "级部门：" + name + " 添加失败");
                return false;
            }
            // Caching the new ID under its path lets later employee rows with the same chain reuse
            // it, and upid becomes the parent for the next level.
            DDept[path] = id;
            upid = id;
            return true;
        }
        /// <summary>
        /// 从导入人员节点获取部门名称(各级部门名称以_连接)
        /// </summary>
        /// <param name="emp"></param>
        /// <returns></returns>
        private static string GetDeptName(Hashtable emp)
        {
            // Builds the same "_"-joined key that SetInsertDept stores. For example, levels "A",
            // "B", "C" give "A_B_C"; "A", "B" with no third give "A_B".
            string deptName = APExternal.ToString(emp["DeptName1"], "");
            string deptName2 = APExternal.ToString(emp["DeptName2"], "");
            // A third level is only appended when a second exists, so a row with levels 1 and 3
            // but no level 2 resolves to just its first-level department.
            if (deptName2 != "")
            {
                deptName += "_" + deptName2;
                string deptName3 = APExternal.ToString(emp["DeptName3"], "");
                if (deptName3 != "")
                {
                    deptName += "_" + deptName3;
                }
            }
            return deptName;
        }
        /// <summary>
        /// 批量删除工号
        /// </summary>
        /// <param name="empList"></param>
        private static void DeleteEmployeeCode(ArrayList empList)
        {
            // Counts codes in the current batch so the delete runs in groups of 100 instead of
            // once per employee.
            int i = 0;
            StringBuilder sb1 = new StringBuilder();
            string code = "";
            foreach (Hashtable emp in empList)
            {
                ++i;
                string employeecode = APExternal.ToString(emp["EmployeeCode"], "");
                // Each code is wrapped in single quotes with embedded quotes doubled and followed
                // by a comma, forming a SQL-style value list.
                sb1.Append("'" + employeecode.Replace("'", "''") + "',");
                try
                {
                    // At 100 codes the trailing comma is cut off and the batch is sent, then the
                    // counter and builder restart.
                    if (i >= 100)
                    {
                        i = 0;
                        code = sb1.ToString();
                        DALEmployee.DeleteEmployeeCode(code.Substring(0, code.Length - 1));
                        sb1.Clear();
                    }
                }
                catch (Exception e)
                {
                    ImportEmployeeLog.SetLog(string.Format("删除工号：{0},异常错误信息-{1}", employeecode, e.ToString()));
                }
            }
            // Sends the leftover partial batch; with an exact multiple of 100 codes, i is 0 here
            // and no extra call is made.
            if (i > 0)
            {
                code = sb1.ToString();
                DALEmployee.DeleteEmployeeCode(code.Substring(0, code.Length - 1));
            }
        }
        /// <summary>
        ///  导入人员
        /// </summary>
        /// <param name="empList">人员列表</param>
        /// <param name="intCover">是否覆盖</param>
        /// <param name="IsVisitor">是否是访客</param>
        public static void ImportEmployee(ArrayList empList, int intCover = 0, int IsVisitor = 0)
        {
            try
            {
               
                #region 初始化导入数据
                // The log file is cleared before the empty-list check, so even an empty import
                // leaves a fresh log.
                ImportEmployeeLog.DeleteTXT();
                if (empList.Count == 0)
                {
                    return;
                }
                Mediator mediator = Mediator.GetMediator();
                // Snapshots of jobs, departments, access groups and ESD modes are read once and
                // then updated in memory as new items are created.
                ArrayList arrJob = APExternal.ToArrayList(mediator.GetJobs());
                ArrayList arrDept = mediator.GetDept();
                ArrayList arrAccess = APExternal.ToArrayList(mediator.GetAccessList());
                DataTable mode = mediator.GetESDMode();
                // Kept as doubles so SendImportEmployee can divide them directly to get the
                // percentage.
                double emptotal = empList.Count;
                double empindex = 0;
                double CountLeadEmp = 0;
                int intPhoto = 0;
                // dictEmpCode, dictCardno and dictPerson hold employee codes, card numbers and
                // person codes already in use; a row that repeats one is rejected unless intCover
                // is 1.
                Dictionary<string, int> dictEmpCode = new Dictionary<string, int>();
                Dictionary<string, int> dictCardno = new Dictionary<string, int>();
                Dictionary<string, int> dictPerson = new Dictionary<string, int>();
                Dictionary<string, int> insertDept = new Dictionary<string, int>();
                Dictionary<string, int> insertJob = new Dictionary<string, int>();
                Dictionary<string, int> insertEmpAcess = new Dictionary<string, int>();
                // Maps each existing employee code to its EmployeeID, so a row with a known code
                // updates that record instead of adding a new one.
                Dictionary<string, int> dictEmpIDIsCover = new Dictionary<string, int>();
                Dictionary<string, int> DDept = new Dictionary<string, int>();
                // Existing departments go into DDept under their level names joined with "_",
                // mapped to DeptID; departments created below are added to the same map, which
                // later resolves each employee's department ID.
                foreach (Hashtable dept1 in arrDept)
                {
                    string deptPath = APExternal.ToString(dept1["DeptName1"], "-1");
                    if (APExternal.ToString(dept1["DeptName2"], "") != "")
                        deptPath = APExternal.ToString(dept1["DeptName2"], "") + "_" + deptPath;
                    if (APExternal.ToString(dept1["DeptName3"], "") != "")
                        deptPath = APExternal.ToString(dept1["DeptName3"], "") + "_" + deptPath;
                    DDept[deptPath] = APExternal.ToInt(dept1["DeptID"], 0);
                }
                // Job and access maps use the name as key, with "-1" as the fallback key for a
                // missing name, and keep the last ID seen for duplicate names.
                Dictionary<string, int> DJob = new Dictionary<string, int>();
                foreach (Hashtable dept1 in arrJob)
                {
                    DJob[APExternal.ToString(dept1["JobName"], "-1")] = APExternal.ToInt(dept1["JobID"], 0);
                }
                Dictionary<string, int> DAccess = new Dictionary<string, int>();
                foreach (Hashtable dept1 in arrAccess)
                {
                    DAccess[APExternal.ToString(dept1["AccessName"], "-1")] = APExternal.ToInt(dept1["ACCESSID"], 0);
                }
                // Collects the distinct department chains, job names and access names in the
                // input, using "0" as the fallback for each. This way every missing item is
                // created once before any employee is saved.
                foreach (Hashtable emp in empList)
                {
                    string emp1 = APExternal.ToString(emp["DeptName1"], "0") + "_" + APExternal.ToString(emp["DeptName2"], "0") + "_" + APExternal.ToString(emp["DeptName3"], "0");
                    insertDept[emp1] = 0;
                    insertJob[APExternal.ToString(emp["JobName"], "0")] = 0;
                    insertEmpAcess[APExternal.ToString(emp["AccessName"], "0")] = 0;
                }
                // Each key always has three "_"-separated parts because of how it was built above,
                // so indexes 0 to 2 exist.
                foreach (string insertname in insertDept.Keys)
                {
                    string[] instypes = insertname.Split('_');
                    string typeone = instypes[0];
                    string typetow = instypes[1];
                    string typethre = instypes[2];
                    int id = 0;
                    // The levels are created top-down with id carrying the parent ID. If a level
                    // is "0" or fails, the deeper levels of that chain are skipped.
                    if (!SetInsertDept(ref DDept, 0, typeone, typeone, ref id))
                    {
                        continue;
                    }
                    // The level-1 path is "A_B", which matches what GetDeptName builds for a row
                    // with only two levels.
                    if (!SetInsertDept(ref DDept, 1, typetow, typeone + "_" + typetow, ref id))
                    {
                        continue;
                    }
                    // The third level uses the full key "A_B_C"; a placeholder third level
                    // ("A_B_0") returns without creating anything.
                    SetInsertDept(ref DDept, 2, typethre, insertname, ref id);
                }
                // Missing jobs and access groups are created here, so the lookups in the main loop
                // find them or get the cached 0 for a failed save.
                foreach (string insertjob in insertJob.Keys)
                {
                    SetJobID(ref DJob, insertjob);
                }
                foreach (string insertaccess in insertEmpAcess.Keys)
                {
                    SetAccessID(ref DAccess, insertaccess);
                }
                // Loads every employee row, including ones marked deleted.
                DataTable arrEmp = DALEmployee.GetArrEmp();
                Queue<int> queeEMpID = new Queue<int>();
                foreach (DataRow dr in arrEmp.Rows)
                {
                    // Rows flagged Deleted = "1" are not counted as duplicates; their EmployeeIDs
                    // are queued and reused for new employees in the order read.
                    if (APExternal.ToString(dr["Deleted"], "") == "1")
                    {
                        queeEMpID.Enqueue(APExternal.ToInt(dr["EmployeeID"], 0));
                        continue;
                    }
                    string employeecode = APExternal.ToString(dr["EmployeeCode"], "");
                    string cardno = APExternal.ToString(dr["CardNo"], "-1");
                    string code = APExternal.ToString(dr["PersonCode"], "-1");
                    // Stored even for an empty code, while the duplicate maps below skip blank
                    // values.
                    dictEmpIDIsCover[employeecode] = APExternal.ToInt(dr["EmployeeID"], 0);
                    if (employeecode.Trim() != "")
                    {
                        dictEmpCode[employeecode] = 0;
                    }
                    if (cardno.Trim() != "")
                    {
                        dictCardno[cardno] = 0;
                    }
                    if (code.Trim() != "")
                    {
                        dictPerson[code] = 0;
                    }
                }
                #endregion
                #region 添加人员信息
                // Counter for throttling progress messages, separate from empindex.
                int i = 0;

                foreach (Hashtable emp in empList)
                {
                    ++i;
                    // Sends progress on every 11th row, before empindex is advanced. For example,
                    // with 100 rows the 11th row reports 10/100 = "10", the 22nd reports "21".
                    if (i >= 11)
                    {
                        i = 0;
                        SendImportEmployee(emptotal, empindex);
                    }
                    ++empindex;
                    string name = APExternal.ToString(emp["EmployeeName"], "");
                    try
                    {
                        // Rows without an employee code are logged and skipped; they count toward
                        // the total but not toward the successes.
                        string employeecode = APExternal.ToString(emp["EmployeeCode"], "");
                        if (employeecode.Trim() == "")
                        {
                            ImportEmployeeLog.SetLog(string.Format("人员名称：{0},工号{1}工号不能为空", name, employeecode));
                            continue;
                        }
                        // With intCover = 1 a duplicate code is let through and later overwrites
                        // the existing record through dictEmpIDIsCover.
                        if (dictEmpCode.ContainsKey(employeecode) && intCover != 1)
                        {
                            ImportEmployeeLog.SetLog(string.Format("人员名称：{0},工号{1}重复", name, employeecode));
                            continue;
                        }
                        string cardno = APExternal.ToString(emp["CardNo"], "");
                        // Card numbers of 10 or more characters must fit in 32 bits, at most
                        // 4294967295. For example, "4294967296" is rejected. A non-numeric value
                        // makes long.Parse throw, and the row's catch logs it.
                        if (cardno.Length >= 10)
                        {
                            // Shorter card numbers are not range-checked here.
                            long iCardno = long.Parse(cardno);
                            if (iCardno > 4294967295)
                            {
                                ImportEmployeeLog.SetLog(string.Format("人员名称：{0},卡号{1}不规范", name, cardno));
                                continue;
                            }
                        }
                        // The duplicate check runs on the converted card number, so two inputs
                        // that convert to the same value count as duplicates.
                        cardno = DBSys.GetWG34CardNo(cardno);
                        // As with codes, intCover = 1 allows reusing an existing card number or
                        // person code.
                        if (dictCardno.ContainsKey(cardno) && intCover != 1)
                        {
                            ImportEmployeeLog.SetLog(string.Format("人员名称：{0},卡号{1}重复", name, cardno));
                            continue;

                        }
                        string code = APExternal.ToString(emp["PersonCode"], "");
                        if (dictPerson.ContainsKey(code) && intCover != 1)
                        {
                            ImportEmployeeLog.SetLog(string.Format("人员名称：{0},身份证号{1}重复", name, code));
                            continue;

                        }
                        string Sex = APExternal.ToString(emp["Sex"], "");
                        // Sex is stored as "1" for 女, "Female" or "female", and "0" for every
                        // other value including empty.
                        if (Sex == "女" || Sex == "Female" || Sex == "female")
                            Sex = "1";
                        else
                            Sex = "0";
                        string AccessName = APExternal.ToString(emp["AccessName"], "");
                        string[] adtAccessName = new string[] { };
                        // ADMoreLock becomes the employee's ACCESSID. -1 marks a comma-separated
                        // list that gets individual access rows after saving; otherwise it is the
                        // ID of the single named group.
                        int ADMoreLock = 1;
                        // For example, "Gate,Lift" yields -1 plus the names ["Gate", "Lift"],
                        // which are trimmed when looked up later.
                        if (AccessName.Contains(","))
                        {
                            ADMoreLock = -1;
                            adtAccessName = AccessName.Split(',');
                        }
                        else
                        {
                            // A single name is looked up in DAccess with 1 passed as the fallback.
                            ADMoreLock = APExternal.DictionaryToString<string, int>(DAccess, AccessName, 1);
                        }
                        global::UploadEvent.MEmployee employee = new global::UploadEvent.MEmployee();

                        employee.EmployeeCode = employeecode;
                        employee.EmployeeName = name;
                        employee.CardNo = cardno;
                        employee.Sex = Sex;
                        employee.Birthday = APExternal.ToDate(emp["Birthday"], DateTime.Now).ToString(AcsSystem.AcsTime.TimeLongFormat);
                        employee.PersonCode = code;
                        employee.Home = APExternal.ToString(emp["Home"], "");
                        employee.Phone = APExternal.ToString(emp["Phone"], "");
                        // Despite its name, JobName receives the job's ID as a string, with 0
                        // passed as the fallback for an unknown job; DeptName below likewise holds
                        // the department ID.
                        employee.JobName = APExternal.DictionaryToString<string, int>(DJob, APExternal.ToString(emp["JobName"], ""), 0).ToString();
                        // The key from GetDeptName matches the DDept paths built during setup, so
                        // departments created in this run are found.
                        employee.DeptName = APExternal.DictionaryToString<string, int>(DDept, GetDeptName(emp), 0).ToString();
                        employee.EndDate = APExternal.ToDate(emp["EndDate"], DateTime.Now).ToString(AcsSystem.AcsTime.TimeLongFormat);
                        employee.ACCESSID = ADMoreLock.ToString();
                        // A fresh GUID is generated for every row, even when an existing record is
                        // updated; it also names the saved photo.
                        employee.EmpID = Guid.NewGuid().ToString();
                        employee.QRCode = APExternal.ToString(emp["QRCode"], "");
                        employee.MaxCardTimes = APExternal.ToString(emp["MaxCardTimes"], "0");
                        employee.CardTimesNow = APExternal.ToString(emp["CardTimesNow"], "0");
                        employee.ESDMode = "0";
                        string photoFilePath = "";
                        // When a photo source type is configured, the column with that name in the
                        // row supplies the value passed on to GetPhoto with the URL.
                        if (AcsSystem.GlobalAPConfig.PhotoSource.DataModel.Type != "") //照片
                        {
                            photoFilePath = APExternal.ToString(emp[AcsSystem.GlobalAPConfig.PhotoSource.DataModel.Type], "");
                        }
                        if (photoFilePath != "")
                        {
                            // A photo is only fetched when both that column and "imgUrl" are
                            // non-empty; an empty result from GetPhoto or SaveEmpPhoto is logged
                            // and the employee is still imported without PhotoName.
                            string url = APExternal.ToString(emp["imgUrl"], "");
                            if (url != "")
                            {
                                string img = ACSWorkerRealName.ImgHandle.GetPhoto(url, photoFilePath);
                                if (img == "")
                                {
                                    ImportEmployeeLog.SetLog(string.Format("人员名称：{0},根据提供的路径获取不到照片", name));
                                }
                                else
                                {
                                    // PhotoName and the photo counter are only set when
                                    // SaveEmpPhoto returns a non-empty name.
                                    photoFilePath = GlobalData.empPhoto.SaveEmpPhoto(employee.EmpID, img, emp);
                                    if (photoFilePath == "")
                                        ImportEmployeeLog.SetLog(string.Format("人员名称：{0},照片保存失败", name));
                                    else
                                    {
                                        employee.PhotoName = photoFilePath;
                                        ++intPhoto;
                                    }
                                }
                            }
                        }
                        // ESDMode stays "0" unless a name is given and, in the non-GESD case,
                        // found in the mode table.
                        string DDName = APExternal.ToString(emp["ESDName"], "");
                        if (DDName != "")
                        {
                            // With IsGESD = "1" the name is stored as given; otherwise it is
                            // turned into the matching row's Number.
                            if (AcsSystem.GlobalAPConfig.HomeLoad.DataModel.IsGESD == "1")
                            {
                                employee.ESDMode = DDName;
                            }
                            else
                            {
                                // Single quotes are doubled so the name is a valid literal in the
                                // DataTable.Select filter expression.
                                DataRow[] dr = mode.Select("Name='" + DDName.Replace("'", "''") + "'");
                                if (dr != null && dr.Length > 0)
                                {
                                    employee.ESDMode = APExternal.ToString(dr[0]["Number"], "0");
                                }

                            }
                        }
                        if (IsVisitor == 1)
                        {
                            employee.isVisitor = "1";
                        }
                        // The record is saved in one of three ways: update the record with the
                        // same code, reuse a deleted row's EmployeeID, or insert a new row; a
                        // result above 0 counts as success.
                        int empCoverResult = 0;
                        // Only possible for a duplicate code when intCover is 1, since otherwise
                        // such rows were skipped above.
                        if (dictEmpIDIsCover.ContainsKey(employee.EmployeeCode))
                        {
                            employee.EmployeeID = dictEmpIDIsCover[employee.EmployeeCode];
                            empCoverResult = DALEmployee.UpdateEmployee(employee);
                        }
                        else if (queeEMpID.Count > 0)
                        {
                            // Each deleted row is reused once because Dequeue removes it from the
                            // queue.
                            employee.EmployeeID = queeEMpID.Dequeue();
                            empCoverResult = DALEmployee.UpdateEmployee(employee);
                        }
                        else
                        {
                            // After an insert the new EmployeeID is read back by code, because the
                            // access rows written below need it.
                            empCoverResult = DALEmployee.AddEmployee(employee);
                            if (empCoverResult > 0)
                            {
                                // If the read-back finds no row, EmployeeID keeps its default,
                                // which is then used for the access changes.
                                DataTable dt = DALEmployee.GetOneEmp(employee.EmployeeCode);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    employee.EmployeeID = APExternal.ToInt(dt.Rows[0]["EmployeeID"], 0);
                                }
                            }
                        }
                        // Access entries and the duplicate maps are only touched after a
                        // successful save.
                        if (empCoverResult > 0)
                        {
                            ImportEmployeeLog.SetLog(string.Format("工号：{0},人员名称：{1} 导入人员成功", employeecode, name));
                            // For a comma list, the employee's existing individual access rows are
                            // deleted and one row is inserted per recognized name; names that
                            // resolve to 0 are dropped.
                            if (ADMoreLock == -1)
                            {
                                //不使用部门权限
                                DALAccess.DeleteTEmpAccess(employee.EmployeeID, false);
                                // Entries are gathered into one list so they are written in a
                                // single batch call.
                                List<MTEmpAccess> adtEmpAccess = new List<MTEmpAccess>();
                                foreach (string access in adtAccessName)
                                {
                                    // Names are trimmed here, so "Gate, Lift" matches both groups.
                                    int accessid = APExternal.DictionaryToString<string, int>(DAccess, access.Trim(), 0);
                                    if (accessid > 0)
                                    {
                                        MTEmpAccess empAccess = new MTEmpAccess();
                                        empAccess.AccessNID = accessid;
                                        empAccess.EmployeeID = employee.EmployeeID;
                                        empAccess.Type = 0;
                                        adtEmpAccess.Add(empAccess);
                                    }
                                }
                                // Called even when the list is empty, for example when none of the
                                // names matched.
                                DALAccess.BatchInsertEmpAccess(adtEmpAccess);

                            }
                            else
                            {
                                //使用部门权限
                                DALAccess.DeleteEmpAccess(employee.EmployeeID);
                                // With a single access group, any individually set access of this
                                // employee is removed and the cleanup is written to the authority
                                // log.
                                AuthorityUpdateLog.SetLog("由于导入人员,名称=" + name + "的单独设置权限被清理");
                            }
                            // Visitor imports also write a visitor record built from the saved
                            // employee fields.
                            if (IsVisitor == 1)
                            {
                                // The visitor fields reuse employee values, such as PersonCode for
                                // VisitorPerson and Phone for VisitorPhone; dept, job and host
                                // employee ID are left empty.
                                Hashtable htAddVsitorEmployee = new Hashtable();
                                htAddVsitorEmployee["EmpID"] = employee.EmpID;
                                htAddVsitorEmployee["EmployeeCode"] = employee.EmployeeCode;
                                htAddVsitorEmployee["EmployeeName"] = employee.EmployeeName;
                                htAddVsitorEmployee["CardNo"] = employee.CardNo;
                                htAddVsitorEmployee["QRCode"] = employee.QRCode;
                                htAddVsitorEmployee["Sex"] = employee.Sex;
                                htAddVsitorEmployee["PersonCode"] = employee.PersonCode;
                                htAddVsitorEmployee["RegDate"] = employee.RegDate;
                                htAddVsitorEmployee["EndDate"] = employee.EndDate;
                                htAddVsitorEmployee["MaxCardTimes"] = employee.MaxCardTimes;
                                htAddVsitorEmployee["VisitorPerson"] = employee.PersonCode;
                                htAddVsitorEmployee["VisitorPhone"] = employee.Phone;
                                htAddVsitorEmployee["VisitorSex"] = employee.Sex;
                                htAddVsitorEmployee["VisitorDept"]="";
                                htAddVsitorEmployee["VisitorJob"] = "";
                                htAddVsitorEmployee["VisitorPersonEmpID"] = "";
                                DALEmployee.InsertVisitorEmployee(htAddVsitorEmployee);
                            }

                            // Recording the saved values means a later row in the same input with
                            // the same code, card or person code is rejected as a duplicate unless
                            // intCover is 1.
                            dictEmpCode[employeecode] = 0;
                            dictCardno[APExternal.ToString(cardno, "-1")] = 0;
                            dictPerson[APExternal.ToString(code, "-1")] = 0;
                            ++CountLeadEmp;
                        }
                        else
                        {
                            ImportEmployeeLog.SetLog(string.Format("人员名称：{0},保存到数据库失败", name));

                        }
                    }
                    catch (Exception e)
                    {
                        ImportEmployeeLog.SetLog(string.Format("人员名称：{0},异常错误信息-{1}", name, e.ToString()));
                    }
                }
                // Forces a final 100% progress message after the loop, whatever the outcome of
                // each row.
                SendImportEmployee(emptotal, emptotal);
                // The summary compares all input rows with the rows saved successfully and the
                // photos saved.
                string result = string.Format("本次导入共有{0}条人员信息,其中成功导入人员共{1}条,成功导入照片共{2}张", emptotal.ToString("0"), CountLeadEmp.ToString("0"), intPhoto);
                ImportEmployeeLog.SetLog(result);
                #endregion
            }
            catch (Exception ew)
            {
                // Any exception outside the per-row try, such as while loading the reference data,
                // ends the import; only the log records it and no final progress is sent.
                ImportEmployeeLog.SetLog(ew.ToString());
            }
        }
        /// <summary>
        /// 批量导入权限
        /// </summary>
        /// <param name="empList"></param>
        public static void ImportEmployeeAddAcs(ArrayList empList)
        {
            try
            {
                // Clears the log before the empty-list check; an empty list returns inside the
                // try, so the final 100% message at the end is not sent.
                ImportEmployeeLog.DeleteTXT();
                #region 初始化导入数据
                if (empList.Count == 0)
                {
                    return;
                }
                Mediator mediator = Mediator.GetMediator();
                int TotalCount = empList.Count;
                int index = 0;
                ArrayList arrAccess = APExternal.ToArrayList(mediator.GetAccessList());
                Dictionary<string, int> DAccess = new Dictionary<string, int>();
                foreach (Hashtable dept1 in arrAccess)
                {
                    DAccess[APExternal.ToString(dept1["AccessName"], "-1")] = APExternal.ToInt(dept1["ACCESSID"], 0);
                }
                // Every existing individual access row is read once and used below to skip pairs
                // that already exist.
                DataTable dtAllTEmpAccess = DALAccess.QueryAllTEmpAccess();
                #endregion

                foreach (Hashtable emp in empList)
                {
                    string EmployeeCode = "";
                    try
                    {
                        index++;
                        #region 更加工号获取人员数据开始
                        EmployeeCode = APExternal.ToString(emp["EmployeeCode"], "");
                        if (string.IsNullOrEmpty(EmployeeCode))
                        {
                            ImportEmployeeLog.SetLog("ImportEmployeeAddAcs_工号不存在：" + EmployeeCode);
                            continue;
                        }
                        // Employees are found by code through MemoryTBHandle; codes with no match
                        // are logged and skipped.
                        Hashtable hiEmp = MemoryTBHandle.VEmployee.GetEmployeeByCode("EmployeeCode", EmployeeCode, true);
                        if (hiEmp == null || hiEmp.Count == 0)
                        {
                            ImportEmployeeLog.SetLog("ImportEmployeeAddAcs_人员不存在：" + EmployeeCode);
                            continue;
                        }
                        #endregion
                        #region 获取导入设备信息
                        // ACCESSID -1 means the employee already uses individual access rows; any
                        // other value is the single group currently assigned.
                        int EmployeeID = APExternal.ToInt(hiEmp["EmployeeID"], 0);
                        int ACCESSID = APExternal.ToInt(hiEmp["ACCESSID"], 0);
                        List<MTEmpAccess> arrEmpAcess = new List<MTEmpAccess>();
                        Dictionary<int, int> dictAcess = new Dictionary<int, int>();
                        List<int> NewAccessID = new List<int>();
                        string AccessName = APExternal.ToString(emp["AccessName"], "");
                        string[] adtAccessName = new string[] { };
                        // Each name, comma-separated or single, is turned into an ID; unknown
                        // names give 0. The dictionary removes duplicate IDs while NewAccessID
                        // keeps the full list for the log.
                        if (AccessName.Contains(","))
                        {
                            adtAccessName = AccessName.Split(',');
                            foreach (string access in adtAccessName)
                            {
                                int accessid = APExternal.DictionaryToString<string, int>(DAccess, access.Trim(), 0);
                                dictAcess[accessid] = EmployeeID;
                                NewAccessID.Add(accessid);
                            }
                        }
                        else
                        {
                            int accessid = APExternal.DictionaryToString<string, int>(DAccess, AccessName, 0);
                            dictAcess[accessid] = EmployeeID;
                            NewAccessID.Add(accessid);
                        }
                        #endregion
                        // The authority log records the requested IDs before any change is made.
                        string LogStr = BLLAuthorityUpdateLog.GetAuthorityUpdateString(EmployeeID, NewAccessID);
                        AuthorityUpdateLog.SetLog("ImportEmployeeAddAcs-" + AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp2", "Backstage", "") + ":" + AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp8", "Backstage", "") + APExternal.ToString(hiEmp["CardNo"], "") + " " + AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp3", "Backstage", "") + ":" + APExternal.ToString(hiEmp["EmployeeName"], "") + " " + AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp9", "Backstage", "") + ":" + APExternal.ToString(hiEmp["EmployeeCode"], "") + "-" + AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp14", "Backstage", "")
                                  + "," + LogStr);
                        // An employee still on a single group is switched to individual access
                        // (-1), existing individual rows are cleared, and the old group is carried
                        // over. This way the new names are added to what the employee had instead
                        // of replacing it.
                        if (ACCESSID != -1)
                        {
                            //不使用部门权限
                            DALAccess.UpdateEmpAcs(EmployeeID, -1);
                            DALAccess.DeleteTEmpAccess(EmployeeID, false);
                            // For example, an employee on group 5 importing "7,8" ends with rows
                            // for 5, 7 and 8.
                            dictAcess[ACCESSID] = EmployeeID;
                        }
                        foreach (int accessid in dictAcess.Keys)
                        {
                            // IDs 0 and 1 never get a row; 0 is what an unknown name resolves to.
                            if (accessid == 1 || accessid == 0)
                                continue;
                            // Skips pairs already present in the snapshot taken before the loop;
                            // rows written during this call are not part of that snapshot.
                            var q = dtAllTEmpAccess.AsEnumerable().Where(t => t["EmployeeID"].ToString() == EmployeeID.ToString() && t["AccessNID"].ToString() == accessid.ToString());
                            if (q.Count() == 0)
                            {
                                MTEmpAccess empAccess = new MTEmpAccess();
                                empAccess.AccessNID = accessid;
                                empAccess.EmployeeID = EmployeeID;
                                empAccess.Type = 0;
                                arrEmpAcess.Add(empAccess);
                            }
                        }
                        // One batch insert per employee.
                        DALAccess.BatchInsertEmpAccess(arrEmpAcess);
                        // Progress is sent every 10 employees, counting skipped ones, since index
                        // advances before the checks.
                        if (index % 10 == 0)
                        {
                            SendImportEmployee(TotalCount, index);
                        }
                    }
                    catch (Exception e2)
                    {
                        ImportEmployeeLog.SetLog("EmployeeCode:" + EmployeeCode + "," + e2.ToString());

                    }
                }
            }
            catch (Exception e1)
            {
                ImportEmployeeLog.SetLog("1:" + e1.ToString());
            }
            // Runs after both success and a logged outer exception, but not after the early return
            // for an empty list.
            SendImportEmployee(100, 100);
        }
        /// <summary>
        /// 批量删除部分权限
        /// </summary>
        /// <param name="empList"></param>
        public static void ImportEmployeeDeleteAcs(ArrayList empList)
        {
            try
            {
                ImportEmployeeLog.DeleteTXT();
                #region 初始化导入数据
                if (empList.Count == 0)
                {
                    return;
                }
                Mediator mediator = Mediator.GetMediator();
                int TotalCount = empList.Count;
                int index = 0;
                ArrayList arrAccess = APExternal.ToArrayList(mediator.GetAccessList());
                Dictionary<string, int> DAccess = new Dictionary<string, int>();
                foreach (Hashtable dept1 in arrAccess)
                {
                    DAccess[APExternal.ToString(dept1["AccessName"], "-1")] = APExternal.ToInt(dept1["ACCESSID"], 0);
                }
                #endregion
                foreach (Hashtable emp in empList)
                {
                    string EmployeeCode = "";
                    try
                    {
                        index++;
                        #region 更加工号获取人员数据开始
                        EmployeeCode = APExternal.ToString(emp["EmployeeCode"], "");
                        if (string.IsNullOrEmpty(EmployeeCode))
                        {
                            ImportEmployeeLog.SetLog("ImportEmployeeAddAcs_工号不存在：" + EmployeeCode);
                            continue;
                        }
                        // Same lookup as ImportEmployeeAddAcs: the employee must already exist by
                        // code.
                        Hashtable hiEmp = MemoryTBHandle.VEmployee.GetEmployeeByCode("EmployeeCode", EmployeeCode, true);
                        if (hiEmp == null || hiEmp.Count == 0)
                        {
                            ImportEmployeeLog.SetLog("ImportEmployeeAddAcs_人员不存在：" + EmployeeCode);
                            continue;
                        }
                        #endregion
                        // The removal is logged before the ACCESSID check, so employees skipped by
                        // that check are still logged.
                        AuthorityUpdateLog.SetLog("ImportEmployeeDeleteAcs-" + AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp2", "Backstage", "") + ":" + AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp8", "Backstage", "") + APExternal.ToString(hiEmp["CardNo"], "") + " " + AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp3", "Backstage", "") + ":" + APExternal.ToString(hiEmp["EmployeeName"], "") + " " + AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp9", "Backstage", "") + ":" + APExternal.ToString(hiEmp["EmployeeCode"], "") + "-" + AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp15", "Backstage", ""));
                        #region 获取导入设备信息
                        int EmployeeID = APExternal.ToInt(hiEmp["EmployeeID"], 0);
                        int ACCESSID = APExternal.ToInt(hiEmp["ACCESSID"], 0);
                        Dictionary<int, int> dictAcess = new Dictionary<int, int>();
                        // Only employees on individual access (-1) have rows to remove; anyone on
                        // a single group is skipped unchanged.
                        if (ACCESSID != -1)
                        {
                            continue;
                        }
                        string AccessName = APExternal.ToString(emp["AccessName"], "");
                        string[] adtAccessName = new string[] { };
                        if (AccessName.Contains(","))
                        {
                            adtAccessName = AccessName.Split(',');
                            foreach (string access in adtAccessName)
                            {
                                int accessid = APExternal.DictionaryToString<string, int>(DAccess, access.Trim(), 0);
                                dictAcess[accessid] = EmployeeID;
                            }
                        }
                        else
                        {
                            int accessid = APExternal.DictionaryToString<string, int>(DAccess, AccessName, 0);
                            dictAcess[accessid] = EmployeeID;

                        }
                        #endregion
                        // Builds a comma-separated ID list, for example "7,8" from "Gate, Lift";
                        // an unknown name adds 0 to the list.
                        StringBuilder sb = new StringBuilder();
                        foreach (int accessid in dictAcess.Keys)
                        {
                            sb.Append(accessid.ToString() + ",");
                        }
                        string accN = sb.ToString();
                        // Cuts the trailing comma; the dictionary always has at least one key
                        // here, so the string is never empty.
                        accN = accN.Substring(0, accN.Length - 1);
                        // Only the listed IDs are removed for this employee; other individual
                        // access rows stay.
                        DALAccess.DeleteArrTEmpAccess(EmployeeID, accN);
                        if (index % 10 == 0)
                        {
                            SendImportEmployee(TotalCount, index);
                        }
                    }
                    catch (Exception e2)
                    {
                        ImportEmployeeLog.SetLog("EmployeeCode:" + EmployeeCode + "," + e2.ToString());

                    }
                }
            }
            catch (Exception e1)
            {
                ImportEmployeeLog.SetLog("1:" + e1.ToString());

            }
            SendImportEmployee(100, 100);
        }
        /// <summary>
        /// 反馈导入情况给客户端
        /// </summary>
        /// <param name="count"></param>
        /// <param name="index"></param>
        private static void SendImportEmployee(double count, double index)
        {
            // Type 1 marks the message as import progress; the payload is a percent string from 0
            // to 100.
            Hashtable hs = new Hashtable();
            hs.Add("type", 1);
            string progress = "100";
            try
            {
                // Percentage is index / count × 100 rounded to a whole number, for example 25 of
                // 250 gives "10"; "100" is the value used when the try fails.
                progress = (index / count * 100).ToString("0");
            }
            catch
            {

            }
            hs.Add("percent", progress);
            // The Hashtable is encoded, wrapped as an "Event" message and broadcast to every
            // connected client.
            string sendmsg = APExternal.Encode(hs);
            string sRet = Mediator.GetMediator().buildStr2Send("", "Event", sendmsg);
            // Sending to every client lets any open import screen update its progress bar.
            Mediator.GetMediator().send2AllClient(sRet, 5);
        }
    }
}
