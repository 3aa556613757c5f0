/*
 * Assigns access permissions to employees from outside requests, either as a JSON batch or as one
 * employee with a list of access names. Names are resolved to ACCESSID values through TACCESS, and
 * each change is logged with a readable description. An employee with exactly one access ID has it
 * written straight to the employee record. Any other count goes through SaveEmpAcsID, which clears
 * and rewrites the employee's access rows from a DataTable when the list is not empty. SetBatchAcs
 * returns 1 once the model is read and 0 for a null model or an exception; SetAcs returns 0 for an
 * empty name list or an exception.
 */
using NorleVo;
using AcsSystem;
using AcsLanguage;
using System;
using System.Collections;
using System.Collections.Generic;
using WebServer.BLL;
using WebServer.ExternalData.Model;
using WebServer.Log;

namespace WebServer.ExternalData
{
    public class SetBatchEmpAcs
    {

        /// <summary>
        /// 使用json批量添权限
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static int SetBatchAcs(string json)
        {

            try
            {
                // Each DataItem carries its own employees, access entries and AcsType. For "0",
                // the entries are used as IDs. For "1", they are resolved as names and unknown
                // names are dropped. For any other type, the ID list stays empty.
                MBatchEmpAcs c = APJson.JsonToModel<MBatchEmpAcs>(json);
                if (c != null)
                {
                    foreach (DataItem v in c.Data)
                    {
                        List<string> userMsgArrayList = new List<string>();
                        List<string> deptMsgArrayList = new List<string>();
                        List<string> acsListID = new List<string>();
                        //循环员工
                        foreach (string d in v.EmpIDList)
                        {
                            userMsgArrayList.Add(d);
                        }
                        //循环权限
                        foreach (string d in v.AcsList)
                        {
                            deptMsgArrayList.Add(d);
                        }
                        if (v.AcsType == "0")
                        {
                            acsListID = deptMsgArrayList;
                        }
                        else if (v.AcsType == "1")
                        {
                            foreach (string a in deptMsgArrayList)
                            {
                                string d = GetAcsIDByName(a);
                                if (d != "")
                                {
                                    acsListID.Add(d);
                                }
                            }
                        }
                        //循账号
                        foreach (string d in userMsgArrayList)
                        {
                            // Employees are matched by EmpID, and an ID without a row is skipped.
                            Hashtable dr = MemoryTBHandle.VEmployee.GetEmpDataEmpID(d);
                            if (dr != null)
                            {
                                // The change description is built before anything is written, so
                                // it reflects the access state before this update.
                                string strAuthorityUpdateString = BLLAuthorityUpdateLog.GetAuthorityUpdateString(APSystem.ToInt(dr["EmployeeID"], 0), acsListID);
                                InterfaceEmpUpdateLog.SetLog(ChangeLang.GetBackstageString("BLLEmpAcsUp10", "Backstage", "")+"(SetBatchAcs)-:" + ChangeLang.GetBackstageString("BLLEmpAcsUp8", "Backstage", "") + APExternal.ToString(dr["CardNo"], "") + " " + ChangeLang.GetBackstageString("BLLEmpAcsUp3", "Backstage", "") + ":" + APExternal.ToString(dr["EmployeeName"], "") + " " + ChangeLang.GetBackstageString("BLLEmpAcsUp8", "Backstage", "") + ":" + APExternal.ToString(dr["EmployeeCode"], "") + "-" + ChangeLang.GetBackstageString("BLLEmpAcsUp11", "Backstage", "")+ strAuthorityUpdateString);
                                // Exactly one ID is stored directly on the employee. Zero or
                                // several IDs go through SaveEmpAcsID, which writes nothing for an
                                // empty list.
                                if (acsListID.Count == 1)
                                {
                                    DALEmployee.UpdateAcsIdByEmployeeId(APSystem.ToString(dr["EmployeeID"]), APSystem.ToInt(acsListID[0], 0));
                                }
                                else
                                {
                                    SaveEmpAcsID(acsListID, APSystem.ToString(dr["EmployeeID"]));
                                }

                            }
                        }
                    }
                    // Returns 1 even when no employee or access entry matched.
                    return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                return 0;
            }


        }

        /// <summary>
        /// Single-employee variant that takes access names only. Unknown names are dropped, and 1
        /// is returned even when the employee isn't found. Unlike SetBatchAcs, exceptions are
        /// written to the interface log.
        /// </summary>
        public static int SetAcs(string empid, List<string> acslistName)
        {
            try
            {
                if (acslistName == null || acslistName.Count == 0)
                {
                    return 0;
                }
                List<string> acsListID = new List<string>();
                foreach (string a in acslistName)
                {
                    string d = GetAcsIDByName(a);
                    if (d != "")
                    {
                        acsListID.Add(d);
                    }
                }
                Hashtable dr = MemoryTBHandle.VEmployee.GetEmpDataEmpID(empid);
                if (dr != null)
                {
                    string strAuthorityUpdateString = BLLAuthorityUpdateLog.GetAuthorityUpdateString(APSystem.ToInt(dr["EmployeeID"], 0), acsListID);
                    InterfaceEmpUpdateLog.SetLog(ChangeLang.GetBackstageString("BLLEmpAcsUp10", "Backstage", "")+"(SetBatchEmpAcs-SetAcs)-:" + ChangeLang.GetBackstageString("BLLEmpAcsUp8", "Backstage", "") + APExternal.ToString(dr["CardNo"], "") + " " + ChangeLang.GetBackstageString("BLLEmpAcsUp3", "Backstage", "") + ":" + APExternal.ToString(dr["EmployeeName"], "") + " " + ChangeLang.GetBackstageString("BLLEmpAcsUp9", "Backstage", "") + ":" + APExternal.ToString(dr["EmployeeCode"], "") + "-" + ChangeLang.GetBackstageString("BLLEmpAcsUp11", "Backstage", "") + strAuthorityUpdateString);
                    if (acsListID.Count == 1)
                    {
                        //再更新人员表
                        DALEmployee.UpdateAcsIdByEmployeeId(APSystem.ToString(dr["EmployeeID"]), APSystem.ToInt(acsListID[0], 0));
                    }
                    else
                    {
                        SaveEmpAcsID(acsListID, APSystem.ToString(dr["EmployeeID"]));
                    }

                }
                return 1;
            }
            catch (Exception ex)
            {
                InterfaceLog.SetLog(ex.ToString());
                return 0;
            }
        }


        /// <summary>
        /// Finds an access by its exact name, with single quotes doubled inside the SQL literal and
        /// a null name treated as empty. It returns the first row's ACCESSID, or "" when nothing
        /// matches, which callers use to drop the name.
        /// </summary>
        private static string GetAcsIDByName(string name)
        {
            string sql = "select * from TACCESS WHERE AccessName='" + (name ?? "").Replace("'", "''") + "'";
            ArrayList array = DBSys.Select(sql, null);
            string result = "";
            if (array.Count > 0)
            {
                foreach (Hashtable dr in array)
                {
                    result = dr["ACCESSID"].ToString();
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Column layout of the employee access rows passed to DALAccess.InsertDoorTZ.
        /// </summary>
        private static System.Data.DataTable GetEmpAccessTableStructure()
        {
            System.Data.DataTable empDoorTzDataTable = new System.Data.DataTable();
            empDoorTzDataTable.Columns.Add("EmployeeID", System.Type.GetType("System.Int32"));
            empDoorTzDataTable.Columns.Add("AreaID", System.Type.GetType("System.Int32"));
            empDoorTzDataTable.Columns.Add("ControlID", System.Type.GetType("System.Int32"));
            empDoorTzDataTable.Columns.Add("DoorID", System.Type.GetType("System.Int32"));
            empDoorTzDataTable.Columns.Add("DoorIndex", System.Type.GetType("System.Int32"));
            empDoorTzDataTable.Columns.Add("TzItem", System.Type.GetType("System.Int32"));
            empDoorTzDataTable.Columns.Add("AccessNID", System.Type.GetType("System.Int32"));
            empDoorTzDataTable.Columns.Add("STDoor", System.Type.GetType("System.String"));
            empDoorTzDataTable.Columns.Add("Type", System.Type.GetType("System.Int32"));
            return empDoorTzDataTable;
        }

        /// <summary>
        /// Replaces an employee's access set. Each ID becomes one row with AccessNID set to the ID
        /// (non-numeric text becomes 0) and Type 0. The other columns are null, and ControlID is
        /// left unset. Example: IDs "4" and "7" give two rows, with AccessNID 4 and 7.
        /// </summary>
        private static string SaveEmpAcsID(List<string> vAcsID, string ID)
        {
            if (string.IsNullOrEmpty(ID))
            {
                return "";
            }
            List<int> intArray = new List<int>();
            foreach (string item in vAcsID)
            {
                intArray.Add(APSystem.ToInt(item, 0));
            }
            System.Data.DataTable EmpDoorTz = GetEmpAccessTableStructure();
            foreach (int it in intArray)
            {
                System.Data.DataRow dr = EmpDoorTz.NewRow();
                dr["EmployeeID"] = ID;
                dr["AreaID"] = System.DBNull.Value;
                dr["DoorID"] = System.DBNull.Value;
                dr["DoorIndex"] = System.DBNull.Value;
                dr["TzItem"] = System.DBNull.Value;
                dr["AccessNID"] = System.DBNull.Value;
                dr["STDoor"] = System.DBNull.Value;
                dr["AccessNID"] = it;
                dr["Type"] = 0;
                EmpDoorTz.Rows.Add(dr);
            }
            // The reset with -1 followed by the insert happens only when there are rows, so an
            // empty list keeps the employee's current access.
            if (EmpDoorTz.Rows.Count > 0)
            {
                DALEmployee.UpdateAcsIdByEmployeeId(ID, -1);//先把权限统一清空再写入
                DALAccess.InsertDoorTZ(EmpDoorTz);
            }
            return "";
        }
        private void SetAcsByID()
        {
        }
    }
}
