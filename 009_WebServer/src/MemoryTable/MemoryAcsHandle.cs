/*
 * Holds the employee access, access tree, access item and door time tables in memory. It answers
 * which door time rows apply to one employee, or to one access ID, at one door. QueryData reloads
 * all four tables from a single batched query on a background task. Both lookups expand access IDs
 * down the UpAccessID tree before matching doors; GetDoorTime matches by door alone, while
 * GetDoorTime2 also requires the time item granted for that door.
 */
using AcsSystem;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace WebServer.MemoryTable
{
    public class MemoryAcsHandle: MemoryTask
    {
        /// <summary>
        /// Four SELECT statements run in one batch, and their result tables arrive in this order.
        /// QueryData reads them by index 0 to 3, so reordering the statements changes which field
        /// gets which table.
        /// </summary>
        private string strSql= "SELECT EmployeeID, DoorID, AccessNID, [Type],TzItem FROM TEmpAccess SELECT ACCESSID, UpAccessID FROM TACCESS SELECT AccessID, DoorID,TzItem FROM TAccessItems SELECT * FROM TDoorTime WHERE[Deleted] = 0";
        private DataSet ds = null;
        private DataTable TEmpAccess = null;
        private DataTable TACCESS = null;
        private DataTable TAccessItems = null;
        private DataTable TDoorTime = null;
        public override void QueryData()
        {
            Task.Factory.StartNew(() =>
            {
                ds = DBSys.Query(strSql, null);
                // A null result keeps the tables from the previous load. Until a first load
                // succeeds, ds stays null and both lookups return null.
                if (ds == null) return;
                TEmpAccess =ds.Tables[0];
                TACCESS = ds.Tables[1];
                TAccessItems = ds.Tables[2];
                TDoorTime =ds.Tables[3];
                CacheLog.SetLog("MemoryAcsHandle:更新"+ TEmpAccess.Rows.Count.ToString() + "," + TACCESS.Rows.Count.ToString() + "," + TAccessItems.Rows.Count.ToString() + "," + TDoorTime.Rows.Count.ToString());
            });
        }

        /// <summary>
        /// An accessID of -1 means starting from the employee's own grants in TEmpAccess: Type 0
        /// rows give access IDs and Type 1 rows give door IDs directly. Any other accessID is used
        /// as the only starting access. A non-numeric EmployeeID makes int.Parse throw, and the
        /// caught error returns null.
        /// </summary>
        public DataTable GetDoorTime(int accessID, int employeeID, int DoorID)
        {
            try
            {
                if (ds == null)return null;

                List<int> acsidAll = new List<int>();
                List<int> dooridList = new List<int>();


                List<int> lMAccess = new List<int>();
                if (accessID == -1)
                {//获取全部权限
                    var vEmpAccess = TEmpAccess.AsEnumerable().Where(t => int.Parse(t["EmployeeID"].ToString()) == employeeID);
                    lMAccess = vEmpAccess.Where(t => APExternal.ToInt(t["Type"], 0) == 0).Select(t => APExternal.ToInt(t["AccessNID"], 0)).ToList();
                    dooridList = vEmpAccess.Where(t => APExternal.ToInt(t["Type"], 0) == 1).Select(t => APExternal.ToInt(t["DoorID"], 0)).ToList();
                    acsidAll.AddRange(lMAccess);
                }
                else
                {//门对应的权限
                    lMAccess.Add(accessID);
                    acsidAll.Add(accessID);
                }
                // Walks down the access tree one level per pass, collecting children whose
                // UpAccessID is in the current level, until a level has none. If access 1 has
                // child 2 and 2 has child 3, acsidAll ends as 1, 2, 3.
                while (true)
                {
                    if(lMAccess == null || lMAccess.Count <= 0)break;
                    List<int> lChildren=new List<int>();

                    foreach (int tmpID in lMAccess)
                    {//获取子权限
                        List<int> vChildren = TACCESS.AsEnumerable().Where(t => APExternal.ToInt(t["UpAccessID"], 0) == tmpID).Select(t => APExternal.ToInt(t["ACCESSID"], 0)).ToList();
                        lChildren.AddRange(vChildren);
                    }

                    acsidAll.AddRange(lChildren);

                    if (lChildren.Count <= 0) break;
                    lMAccess = lChildren;
                }

                if (acsidAll.Count > 0)
                {
                    List<int> nDoorids = TAccessItems.AsEnumerable().Where(t=> acsidAll.Contains(APExternal.ToInt(t["AccessID"],0))).Select(t=>APExternal.ToInt(t["DoorID"],0)).ToList();

                    dooridList.AddRange(nDoorids);
                }
                // Only the requested door is kept, so the result is every TDoorTime row for DoorID
                // when any grant reaches that door, whatever its time item, and null otherwise.
                // CopyToDataTable gives a new table detached from the cache.
                dooridList = dooridList.Where(t=>t== DoorID).ToList();

                var vTDoorTime = TDoorTime.AsEnumerable().Where(t => dooridList.Contains(APExternal.ToInt(t["DoorID"], 0)));

                if(vTDoorTime.Count() > 0)
                {
                    return vTDoorTime.CopyToDataTable();
                }
            }
            catch (Exception Err) {}
            return null;

        }


        /// <summary>
        /// Works like GetDoorTime, but it gathers TzItem values for the requested door from direct
        /// Type 1 grants and from the TAccessItems rows of the collected access IDs. It returns
        /// only the TDoorTime rows of that door whose Item is among them. Every empty stage is
        /// written to ControllerHTTPLog, and each null return, including one after an exception,
        /// ends with the ret null log line.
        /// </summary>
        public DataTable GetDoorTime2(int accessID, int employeeID, int DoorID)
        {
            try
            {
                if (ds == null)
                {
                    ControllerHTTPLog.SetLog("MemoryAcsHandle-GetDoorTime2:ds is null");
                    return null;
                }
                else
                {
                    List<int> acsidAll = new List<int>();


                    List<int> lMAccess = new List<int>();
                    List<int> dooridTzItemList = new List<int>();
                    if (accessID == -1)
                    {//获取全部权限
                        var vEmpAccess = TEmpAccess.AsEnumerable().Where(t => int.Parse(t["EmployeeID"].ToString()) == employeeID);
                        lMAccess = vEmpAccess.Where(t => APExternal.ToInt(t["Type"], 0) == 0).Select(t => APExternal.ToInt(t["AccessNID"], 0)).ToList();
                        var lsdoorItem = vEmpAccess.Where(t => APExternal.ToInt(t["Type"], 0) == 1 && APExternal.ToInt(t["DoorID"], 0) == DoorID);
                        dooridTzItemList = lsdoorItem.Select(t => APExternal.ToInt(t["TzItem"], 0)).ToList();
                        acsidAll.AddRange(lMAccess);
                    }
                    else
                    {//门对应的权限
                        lMAccess.Add(accessID);
                        acsidAll.Add(accessID);
                    }
                    while (true)
                    {
                        if (lMAccess == null || lMAccess.Count <= 0) break;
                        List<int> lChildren = new List<int>();

                        foreach (int tmpID in lMAccess)
                        {//获取子权限
                            List<int> vChildren = TACCESS.AsEnumerable().Where(t => APExternal.ToInt(t["UpAccessID"], 0) == tmpID).Select(t => APExternal.ToInt(t["ACCESSID"], 0)).ToList();
                            lChildren.AddRange(vChildren);
                        }

                        acsidAll.AddRange(lChildren);

                        if (lChildren.Count <= 0) break;
                        lMAccess = lChildren;
                    }

                    if (acsidAll.Count > 0)
                    {
                        var vAccessItem=TAccessItems.AsEnumerable().Where(t => acsidAll.Contains(APExternal.ToInt(t["AccessID"], 0)) && APExternal.ToInt(t["DoorID"], 0) == DoorID);

                        List<int> nDoorids = vAccessItem.Select(t => APExternal.ToInt(t["TzItem"], 0)).ToList();
                        if (nDoorids.Count == 0)
                        {
                            ControllerHTTPLog.SetLog("MemoryAcsHandle-GetDoorTime2:lsdoorItem.Count==0");
                        }
                        dooridTzItemList.AddRange(nDoorids);
                    }
                    else
                    {
                        ControllerHTTPLog.SetLog("MemoryAcsHandle-GetDoorTime2:acsidAll.Count==0");
                    }

                    var vTDoorTime = TDoorTime.AsEnumerable().Where(t=>APExternal.ToInt(t["DoorID"],0)== DoorID && dooridTzItemList.Contains(APExternal.ToInt(t["Item"], 0)));

                    if (vTDoorTime.Count() > 0)
                    {
                        return vTDoorTime.CopyToDataTable();
                    }
                    else
                    {
                        ControllerHTTPLog.SetLog("MemoryAcsHandle-GetDoorTime2:vTDoorTime.Count()==0");
                    }
                 }
            }
            catch (Exception Err) {
                ControllerHTTPLog.SetLog("MemoryAcsHandle-GetDoorTime2:" + Err.ToString());
            }
            ControllerHTTPLog.SetLog("MemoryAcsHandle-GetDoorTime2:ret null");
            return null;

        }

    }
}
