/*
 * Changes employee permissions from external JSON. SetEmpAcs turns AcsList into permission group
 * names, looking names up in TACCESS when AcsType is "0", and hands them to SetBatchEmpAcs.SetAcs.
 * SetEmpAcsDownload runs that and then queues the employee for download to the controllers.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using WebServer.ControllerDistribute;

namespace WebServer.ExternalData
{
    /// <summary>
    /// 外部接口：查询权限组、修改人员权限（可同时下载到控制器）
    /// </summary>
    public class UpdateEmpAcs
    {
        /// <summary>
        /// 全部权限组 (ACCESSID, AccessName)
        /// </summary>
        public static DataTable QueryTACCESS()
        {
            return DBSys.QueryDataTable("select ACCESSID, AccessName from TACCESS order by ACCESSID");
        }

        /// <summary>
        /// 修改人员权限：json {EmpID, AcsList:[...], AcsType:"0"(权限组ID)/"1"(权限组名称)}。成功返回 1
        /// </summary>
        public static int SetEmpAcs(string json)
        {
            Hashtable data = APExternal.Decode(json) as Hashtable;
            if (data == null) return 0;
            string empID = APExternal.ToString(data["EmpID"], "");
            ArrayList acs = data["AcsList"] as ArrayList;
            // The call is rejected with 0 when the JSON cannot be read, EmpID is empty, or AcsList
            // is missing or empty.
            if (empID == "" || acs == null || acs.Count == 0) return 0;
            List<string> names = new List<string>();
            // If AcsType is missing, it is read as "1", so the values are treated as names.
            bool byID = APExternal.ToString(data["AcsType"], "1") == "0";
            // The group table is read once and used for every ID.
            DataTable all = byID ? QueryTACCESS() : null;
            foreach (object a in acs)
            {
                string v = APExternal.ToString(a, "");
                if (!byID) { names.Add(v); continue; }
                // An ID with no matching row adds nothing, so the name list passed on may be
                // shorter than AcsList, or empty.
                foreach (DataRow dr in all.Rows)
                    if (APExternal.ToString(dr["ACCESSID"], "") == v) names.Add(APExternal.ToString(dr["AccessName"], ""));
            }
            return SetBatchEmpAcs.SetAcs(empID, names);
        }

        /// <summary>
        /// 修改人员权限并下载到控制器。成功返回 1
        /// </summary>
        public static int SetEmpAcsDownload(string json)
        {
            int ret = SetEmpAcs(json);
            // Any result other than 1 is returned as is, and nothing is downloaded.
            if (ret != 1) return ret;
            // The JSON is decoded again; it decoded once in SetEmpAcs, so data is not null here.
            Hashtable data = APExternal.Decode(json) as Hashtable;
            Hashtable emp = MemoryTBHandle.VEmployee.GetEmpDataEmpID(APExternal.ToString(data["EmpID"], ""));
            // If the employee is not in the memory table, 0 is returned even though the
            // permissions were already saved.
            if (emp == null) return 0;
            ControllerAddDistribute.AddEmployeeDistribute(APExternal.ToString(emp["EmployeeID"], ""));
            return 1;
        }
    }
}
