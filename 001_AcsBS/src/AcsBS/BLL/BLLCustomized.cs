/*
 * Business layer over three data-access classes: the acs verification blacklist and in/out
 * records, controller types excluded from connection checks, and palm-vein templates per employee.
 * Most methods forward to a static DAL call, and some encode the result to JSON or reshape it for
 * the caller. The controller-filter class is the one non-static class here, and each instance
 * holds its own DAL object. Inputs that arrive as JSON strings are decoded into Hashtables before
 * their keys are read.
 */
using System;
using System.Collections;
using System.Data;
using WebServer.DAL;

namespace AcsBS.BLL
{
    /// <summary>
    /// 定制3: 门禁验证黑名单/进出记录 → DALCustomizedAcsVerification1
    /// </summary>
    public static class BLLCustomizedAcsVerification
    {
        /// <summary>黑名单(按关键字)</summary>
        public static DataTable QueryACSBlacklist(string key)
        {
            return DALCustomizedAcsVerification1.QueryACSBlacklist(key);
        }

        /// <summary>删除黑名单: empidList 逗号分隔, 返回删除数</summary>
        public static int DeleteACSBlacklist(string empidList)
        {
            // The count includes only ids whose delete call reported success, so a caller can
            // compare it with the number of ids it sent. Null input gives 0, and blank entries are
            // skipped: "3,,5" makes at most 2 delete calls.
            int n = 0;
            foreach (string id in (empidList ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                if (DALCustomizedAcsVerification1.DeleteACSBlacklist(id.Trim()))
                    n++;
            return n;
        }

        /// <summary>各员工最近一次进出(JSON)</summary>
        public static string QueryAcsInOutRecord(object o)
        {
            return APExternal.Encode(DALCustomizedAcsVerification1.QueryAcsInOutRecord());
        }

        /// <summary>进出记录分页 {total, data:DataTable}</summary>
        public static Hashtable QueryAcsInOutRecordList(Hashtable data)
        {
            Hashtable ret = new Hashtable();
            // A null argument becomes an empty Hashtable before it reaches the DAL.
            DataSet ds = DALCustomizedAcsVerification1.QueryAcsInOutRecordList(data ?? new Hashtable());
            // The total comes from the first cell of the first table and the page rows from the
            // second table. A missing DataSet, a missing table or an empty first table gives total
            // 0 and an empty DataTable, so both keys are always set.
            ret["total"] = ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? APExternal.ToInt(ds.Tables[0].Rows[0][0]) : 0;
            ret["data"] = ds != null && ds.Tables.Count > 1 ? ds.Tables[1] : new DataTable();
            return ret;
        }

        /// <summary>门名称列表(JSON)</summary>
        public static string QueryDoorNameList()
        {
            return APExternal.Encode(DALCustomizedAcsVerification1.QueryDoorNameList());
        }
    }

    /// <summary>
    /// 不检测连接的控制器类型 → DAFilterControllerConnect
    /// </summary>
    public class BLLFilterControllerConnect
    {
        /// <summary>
        /// Each instance creates its own DAL object, and the three methods below forward to it
        /// unchanged.
        /// </summary>
        private DAFilterControllerConnect dal = new DAFilterControllerConnect();

        public object QueryFilterControllerConnectList()
        {
            return dal.QueryFilterControllerConnectList();
        }
        public int AddFilterControllerConnect(int typeID)
        {
            return dal.AddFilterControllerConnect(typeID);
        }
        public int DeleteFilterControllerConnect(int typeID)
        {
            return dal.DeleteFilterControllerConnect(typeID);
        }
    }

    /// <summary>
    /// 人员掌静脉 → DALPalmVein; json {EmpID, Palm_vein_template|data}
    /// </summary>
    public static class BLLPalmVein
    {
        public static int AddPalmVein(string json)
        {
            // If the text does not decode to an object, or EmpID is empty, the method returns 0
            // without calling the DAL.
            Hashtable h = APExternal.Decode(json) as Hashtable;
            if (h == null || APExternal.ToString(h["EmpID"], "") == "")
                return 0;
            // The template may arrive under any of three keys, checked in this order. A string is
            // stored as it is, and any other value, such as a JSON array, is encoded to JSON text
            // first.
            object tpl = h["Palm_vein_template"] ?? h["data"] ?? h["DataJson"];
            return DALPalmVein.AddPalmVein(APExternal.ToString(h["EmpID"], ""), tpl is string ? (string)tpl : APExternal.Encode(tpl));
        }
        public static int DaletePalmVein(string json)
        {
            Hashtable h = APExternal.Decode(json) as Hashtable;
            // The employee id comes from EmpID when the text decodes to an object; otherwise the
            // raw argument itself is used as the id.
            string empId = h != null ? APExternal.ToString(h["EmpID"], "") : json;
            return DALPalmVein.DaletePalmVein(empId);
        }
    }
}
