/*
 * Reads and saves door access for one employee. The access is either a single access group id or a
 * list of door and time-zone picks. SaveEmpAcsUp expands each pick by looking up its TDoorTime row
 * to get the controller, door, door address and area. The DAL then receives one int-typed
 * DataTable with a row for each pick that resolved.
 */
using System.Collections;
using System.Data;
using WebServer;
using WebServer.DAL;

namespace AcsBS.BLL
{
    /// <summary>
    /// 人员单独门禁(门+开门时区) → DAEmpAcsUp
    /// </summary>
    public static class BLLEmpAcsUp
    {
        /// <summary>
        /// One static DAL instance is shared by every call to this class.
        /// </summary>
        private static DAEmpAcsUp dal = new DAEmpAcsUp();

        public static DataTable QueryAllAcs(string key)
        {
            return dal.QueryAllAcs(key ?? "");
        }
        public static DataTable QueryAllDoorTime(string key)
        {
            return dal.QueryAllDoorTime(key ?? "");
        }
        public static DataTable QueryEmpAcs(string EmployeeID)
        {
            // The employee id arrives as text and is converted to int before the query.
            return dal.QueryEmpAcs(APExternal.ToInt(EmployeeID));
        }

        /// <summary>
        /// 保存: {EmployeeID, ACCESSID(&gt;0 用权限组), data:[{AccessNID,Type,DoorTimeID}]}; 返回是否成功
        /// </summary>
        public static bool SaveEmpAcsUp(string json)
        {
            Hashtable h = APExternal.Decode(json) as Hashtable;
            if (h == null)
                return false;
            int empId = APExternal.ToInt(h["EmployeeID"]);
            if (empId <= 0)
                return false;
            int accessId = APExternal.ToInt(h["ACCESSID"]);
            // A positive ACCESSID takes precedence: the per-door list in data is ignored and only
            // the group id is saved.
            if (accessId > 0)
                return dal.SaveEmpAcsUp(empId, accessId);
            DataTable dt = new DataTable();
            // All eight columns are typed int to match the converted values written below, and the
            // table is passed on even if it stays empty.
            foreach (string c in new[] { "EmployeeID", "AreaID", "ControlID", "DoorID", "DoorIndex", "TzItem", "AccessNID", "Type" })
                dt.Columns.Add(c, typeof(int));
            ArrayList rows = h["data"] as ArrayList ?? new ArrayList();
            foreach (object o in rows)
            {
                Hashtable r = o as Hashtable;
                if (r == null)
                    continue;
                Hashtable param = new Hashtable();
                param["ID"] = APExternal.ToInt(r["DoorTimeID"]);
                // DoorIndex is the door's DoorAddress, and AreaID comes from the owning
                // controller. The left joins keep the time row even when the door or controller
                // row is missing, and those fields come back empty.
                ArrayList tz = DBSys.Select("select t.ControlID,t.DoorID,t.Item,d.DoorIndex,c.AreaID from TDoorTime t left join (select DoorID, DoorAddress as DoorIndex from TDoor) d on d.DoorID=t.DoorID left join TControl c on c.ControlID=t.ControlID where t.ID=@ID", param);
                // A DoorTimeID with no TDoorTime row adds nothing, so that pick is dropped instead
                // of failing the save.
                if (tz.Count == 0)
                    continue;
                Hashtable t = (Hashtable)tz[0];
                DataRow dr = dt.NewRow();
                dr["EmployeeID"] = empId;
                dr["AreaID"] = APExternal.ToInt(t["AreaID"]);
                dr["ControlID"] = APExternal.ToInt(t["ControlID"]);
                dr["DoorID"] = APExternal.ToInt(t["DoorID"]);
                dr["DoorIndex"] = APExternal.ToInt(t["DoorIndex"]);
                dr["TzItem"] = APExternal.ToInt(t["Item"]);
                dr["AccessNID"] = APExternal.ToInt(r["AccessNID"]);
                dr["Type"] = APExternal.ToInt(r["Type"]);
                dt.Rows.Add(dr);
            }
            // The table goes to the DAL even when no pick resolved. For example, data
            // [{DoorTimeID:99}] with no matching TDoorTime row saves a table with zero rows.
            return dal.SaveEmpAcsUp(empId, dt);
        }
    }
}
