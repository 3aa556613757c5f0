/*
 * Runs the table queries and inserts used for door time zones, employee access and door records.
 * The time-zone and access queries return raw DataTables for the permission calculation to join in
 * memory. DADoor supplies an empty column layout, inserts its rows one statement at a time, and
 * lists a controller's doors.
 */
using System.Data;

namespace WebServer
{
    /// <summary>
    /// 门时区与人员权限（设备权限计算用）
    /// </summary>
    public static class DALDoorTime
    {
        /// <summary>人员权限：EmployeeID, Type, ID, AccessNID</summary>
        public static DataTable GetEmpAccess()
        {
            // A NULL Type is returned as 0, and EmpAcsID is renamed to ID.
            return DBSys.QueryDataTable("SELECT EmployeeID, ISNULL(Type,0) AS Type, EmpAcsID AS ID, AccessNID FROM TEmpAccess");
        }

        /// <summary>控制器各门的时区：ID, DoorAddress, Item</summary>
        public static DataTable GetDoorTime(int ControlID)
        {
            // The inner join drops time zones whose door no longer exists, and a NULL Deleted
            // counts as not deleted.
            return DBSys.QueryDataTable("SELECT dt.ID, d.DoorAddress, dt.Item FROM TDoorTime dt INNER JOIN TDoor d ON d.DoorID = dt.DoorID WHERE dt.ControlID=" + ControlID + " AND ISNULL(dt.Deleted,0)=0");
        }

        /// <summary>权限组对应的门时区：ID(门时区), AccessID</summary>
        public static DataTable GetAccessItemsAndDoorTime()
        {
            // A row appears only when an access item's door and time-zone item both match a
            // TDoorTime row.
            return DBSys.QueryDataTable("SELECT dt.ID, ai.AccessID FROM TAccessItems ai INNER JOIN TDoorTime dt ON dt.DoorID = ai.DoorID AND dt.Item = ai.TzItem");
        }
    }

    /// <summary>
    /// 门表 TDoor
    /// </summary>
    public static class DADoor
    {
        /// <summary>TDoor 的空表（列结构）</summary>
        public static DataTable GetDoorStructure()
        {
            // TOP 0 returns the columns with no rows; the loop below adds any missing column as
            // object, so a failed query still yields the full layout.
            DataTable dt = DBSys.QueryDataTable("SELECT TOP 0 ControlID, DoorName, DoorAddress, OpenTime, CloseOutTime, DoorAlerm2Long, PassBack, DoorEnable, AlarmMast, AlarmTime, isKQ, MCardsOpen, MCardsOpenInOut FROM TDoor");
            if (dt == null) dt = new DataTable();
            foreach (string c in new string[] { "ControlID", "DoorName", "DoorAddress", "OpenTime", "CloseOutTime", "DoorAlerm2Long", "PassBack", "DoorEnable", "AlarmMast", "AlarmTime", "isKQ", "MCardsOpen", "MCardsOpenInOut" })
            {
                if (!dt.Columns.Contains(c)) dt.Columns.Add(c, typeof(object));
            }
            return dt;
        }

        /// <summary>批量插入门</summary>
        public static bool BatchAddDoor(DataTable doors)
        {
            bool ok = true;
            foreach (DataRow r in doors.Rows)
            {
                // Single quotes in DoorName are doubled and the N prefix keeps Unicode text.
                // Defaults match GetSetDoor, for example an OpenTime of 5.
                string sql = "INSERT INTO TDoor (ControlID, DoorName, DoorAddress, OpenTime, CloseOutTime, DoorAlerm2Long, PassBack, DoorEnable, AlarmMast, AlarmTime, isKQ, MCardsOpen, MCardsOpenInOut) VALUES ("
                    + APExternal.ToInt(r["ControlID"], 0) + ",N'" + APExternal.ToString(r["DoorName"], "").Replace("'", "''") + "'," + APExternal.ToInt(r["DoorAddress"], 0) + ","
                    + APExternal.ToInt(r["OpenTime"], 5) + "," + APExternal.ToInt(r["CloseOutTime"], 0) + "," + (APExternal.ToBoolean(r["DoorAlerm2Long"]) ? 1 : 0) + ","
                    + (APExternal.ToBoolean(r["PassBack"]) ? 1 : 0) + "," + (APExternal.ToBoolean(r["DoorEnable"]) ? 1 : 0) + "," + APExternal.ToInt(r["AlarmMast"], 0) + ","
                    + APExternal.ToInt(r["AlarmTime"], 0) + "," + (APExternal.ToBoolean(r["isKQ"]) ? 1 : 0) + "," + APExternal.ToInt(r["MCardsOpen"], 0) + "," + APExternal.ToInt(r["MCardsOpenInOut"], 0) + ")";
                // Every row is attempted, and the result is false if any one insert returned
                // false.
                ok &= DBSys.Execute(sql);
            }
            return ok;
        }

        /// <summary>控制器的门</summary>
        public static DataTable QueryDoorList(string ControlID)
        {
            // A ControlID that is not numeric becomes 0.
            return DBSys.QueryDataTable("SELECT * FROM TDoor WHERE ControlID=" + APExternal.ToInt(ControlID, 0) + " ORDER BY DoorAddress");
        }
    }
}
