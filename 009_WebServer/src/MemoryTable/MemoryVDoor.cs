/*
 * Caches door rows from VDoor joined with their controller in the base class's Data dictionary.
 * Each row is indexed three ways: ControlID with DoorAddress, DoorID alone, and Serial with
 * DoorAddress. QueryData loads on a background task, after which LoadCache derives AllDoorList
 * and, on a second task, AllWXDoorList, whose door IDs are encrypted through GlobalData.wXConfig.
 * The GetCacheVDoor lookups fall back to a database query on a cache miss and store the row they
 * find; SetDoorData uses the cache to fill door, controller and area fields on an access event.
 * Door names holding an In/Out JSON object are split per reader throughout.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using WebServer.Controller;

namespace WebServer.MemoryTable
{
    public class MemoryVDoor : MemoryTask
    {
        /// <summary>
        /// One entry per door, taken from the DoorID-keyed cache entries after each load.
        /// </summary>
        List<Hashtable> AllDoorList = new List<Hashtable>();
        /// <summary>
        /// Pairs of doorName and encrypted doorID, two per door when the name has In and Out parts.
        /// </summary>
        List<Hashtable> AllWXDoorList = new List<Hashtable>();
        string key = "";
        /// <summary>
        /// Known controller types, read once at construction; SetDoorData ignores doors whose
        /// controller Type is not a key here.
        /// </summary>
        Hashtable type = DBUtil.GetControllerTypeHashtable();

        public MemoryVDoor() : base()
        {
            // Each string array defines one key layout, so every loaded row is stored under three
            // keys; filtering on keys that contain "DoorID" picks out one entry per door.
            DictionaryListName.Add(new string[] { "ControlID", "DoorAddress" });
            DictionaryListName.Add(new string[] { "DoorID" });
            DictionaryListName.Add(new string[] { "Serial", "DoorAddress" });
        }

        public override void QueryData()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // Aliases DoorID as id and exposes the controller's Serial and ControlID as
                // ControlSerial and TControlID, so they sit alongside VDoor's own columns after
                // the join.
                string strSql = "select  *,DoorID as id,t.Serial AS ControlSerial,t.ControlID AS TControlID from VDoor JOIN TControl t ON t.ControlID=VDoor.ControlID";
                DataTable dt = APSystem.DataSetToDataTable(DBSys.Query(strSql));
                CacheLog.SetLog("MemoryVDoor:加载数量-" + dt.Rows.Count.ToString());
                LoadCache(dt);
            });
        }

        void LoadCache(DataTable dt)
        {
            try
            {
                // Clearing before the refill leaves a window in which lookups miss and fall back
                // to the database.
                Data.Clear();
                DictionariesCache.Add(ref Data, DictionaryListName, dt);
                lock (Data)
                {
                    // Only the DoorID-keyed entries are taken, since the other two key layouts
                    // would list each door again.
                    AllDoorList = Data.Where(t => t.Key.Contains("DoorID")).Select(t => t.Value).ToList();
                }
            }
            catch (Exception)
            {
            }

            // The encrypted list is built on its own task after the cache; it stays empty between
            // Clear and the end of SetWXDoorList.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                AllWXDoorList.Clear();
                SetWXDoorList(dt);
            });
        }

        void SetWXDoorList(DataTable dt)
        {
            //排除二代控制器和WIEGAND
            var data = dt.AsEnumerable().Where(t => !FaceTypeHandle.IsFaceController(APExternal.ToInt(t["Type"]))) ; //排除二代控制器
            // Type 5 rows are dropped after face controllers have been filtered out.
            data = data.Where(t => APExternal.ToInt(t["Type"]) != 5); //排除WIEGAND
            if (data.Count() > 0)
            {
                Hashtable hashtable;
                foreach (var item in data)
                {
                    string DoorName = item["DoorName"].ToString();
                    // Serial and DoorID are joined and then suffixed with _0 or _1 before
                    // encryption; Serial S1 with DoorID 7 gives S1_7_0 for the In side and S1_7_1
                    // for Out.
                    string ControlID_DoorID = item["Serial"].ToString()+"_" + item["DoorID"].ToString();

                    //门锁带出门开关
                    if (IsJson(DoorName))
                    {
                        // JSON names yield two entries, In then Out, while plain names yield one
                        // entry with suffix _0.
                        Hashtable arrHashtable = APExternal.ToHashtable(DoorName);
                        hashtable = new Hashtable();
                        hashtable["doorName"] = APExternal.ToString(arrHashtable["In"]);
                        hashtable["doorID"] = GlobalData.wXConfig.DataAesEncrypt(ControlID_DoorID + "_0");
                        AllWXDoorList.Add(hashtable);


                        hashtable = new Hashtable();
                        hashtable["doorName"] = APExternal.ToString(arrHashtable["Out"]);
                        hashtable["doorID"] = GlobalData.wXConfig.DataAesEncrypt(ControlID_DoorID + "_1");
                        AllWXDoorList.Add(hashtable);
                    }
                    else
                    {
                        hashtable = new Hashtable();
                        hashtable["doorName"] = DoorName;
                        hashtable["doorID"] = GlobalData.wXConfig.DataAesEncrypt(ControlID_DoorID + "_0");
                        AllWXDoorList.Add(hashtable);
                    }
                }
            }
        }

        public List<Hashtable> GetAllWXDoorList()
        {
            return AllWXDoorList;
        }

        /// <summary>
        /// Treats any name containing both braces as JSON, without parsing it.
        /// </summary>
        bool IsJson(string DoorName)
        {
            return DoorName.Contains("{") && DoorName.Contains("}");
        }

        static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Reader 0 selects the In name and any other reader the Out name; a name without braces is
        /// returned unchanged.
        /// </summary>
        public string GetDoorName(string p, int Reader = 0)
        {
            if (IsJson(p))
            {
                Hashtable arrHashtable = APExternal.ToHashtable(p);
                if (Reader == 0)
                {
                    return APExternal.ToString(arrHashtable["In"]);
                }
                else
                {
                    return APExternal.ToString(arrHashtable["Out"]);
                }
            }
            return p;
        }
        public string GetDoorName(int DoorID, int Reader = 0)
        {
            // Looks up the DoorID in the cache only, with no database fallback; an unknown door
            // gives an empty string.
            Hashtable arrHashtable = DictionariesCache.GetData(Data, "DoorID", DoorID.ToString());
            if (arrHashtable == null)
            {
                return "";
            }
            string DoorName = APExternal.ToString(arrHashtable["DoorName"], "");
            if (IsJson(DoorName))
            {
                Hashtable data = APExternal.ToHashtable(DoorName);
                if (Reader == 0)
                {
                    return APExternal.ToString(data["In"]);
                }
                else
                {
                    return APExternal.ToString(data["Out"]);
                }
            }
            return DoorName;
        }

        public Hashtable GetCacheVDoor(string ControlID, string DoorAddress)
        {
            try
            {
                // DictionaryListName[0] is the ControlID and DoorAddress key layout.
                Hashtable findHashtable = DictionariesCache.GetData(Data, DictionaryListName[0], new string[] { ControlID, DoorAddress });
                if (findHashtable != null)
                {
                    return findHashtable;
                }
                else
                {
                    // On a cache miss the row is read from the database, and only the first match
                    // is used.
                    string strSql = "select  *,DoorID as id from VDoor JOIN TControl t ON t.ControlID=VDoor.ControlID where VDoor.ControlID='" + EscapeSql(ControlID) + "' and DoorAddress='" + EscapeSql(DoorAddress) + "'";
                    ArrayList ha = DBSys.Select(strSql);
                    if (ha.Count > 0)
                    {
                        findHashtable = ha[0] as Hashtable;
                        StringBuilder key = new StringBuilder();
                        // Builds the cache key by joining each field name, an underscore and its
                        // value; ControlID 3 with DoorAddress 0 gives ControlID_3DoorAddress_0, so
                        // later calls for that door hit the cache.
                        foreach (var item in DictionaryListName[0])
                        {
                            string value = APExternal.ToString(findHashtable[item], "");
                            key.Append(item + "_" + value);
                        }
                        Data[key.ToString()] = findHashtable;
                        return findHashtable;
                    }

                    if (findHashtable == null)
                    {
                        BaseLog.SetLog("GetCacheVDoor:缓存和数据库中找不到门信息");
                    }
                }
            }
            catch (Exception ex)
            {
                TestLog.SetLog(ex.ToString());
            }
            // A missing door and a failure both return an empty Hashtable rather than null.
            return new Hashtable();
        }

        /// <summary>
        /// 获取门的数据
        /// </summary>
        /// <param name="controlID"></param>
        /// <returns></returns>
        public List<Hashtable> GetVDoorDataTable(string controlID = "")
        {
            try
            {
                if (Data.Count == 0)
                {
                    return new List<Hashtable>();
                }
                List<Hashtable> ht = new List<Hashtable>();
                // A controlID narrows the result by key prefix; under the key layout built in
                // GetCacheVDoor, the appended D is the first letter of DoorAddress and marks where
                // the ID ends, so ID 1 is not confused with 12. This path returns the cached rows
                // themselves.
                if (!string.IsNullOrEmpty(controlID))
                {
                    ht = DictionariesCache.GetDataLike(Data, "ControlID", controlID + "D");
                    if (ht == null)
                    {
                        return new List<Hashtable>();
                    }
                    return ht;
                }


                // Each door is cloned so callers can change the returned tables without touching
                // the cache; Hashtable.Clone is shallow, so the values inside are shared.
                foreach (var item in Data.Where(t => t.Key.Contains("DoorID")).Select(t => t.Value))
                {
                    ht.Add(item.Clone() as Hashtable);
                }
                return ht;
            }
            catch (Exception)
            {
                return new List<Hashtable>();
            }
        }

        /// <summary>
        /// 获取所有门名称
        /// </summary>
        /// <returns></returns>
        public List<Hashtable> GetAllDoorList()
        {
            try
            {
                List<Hashtable> ht = new List<Hashtable>();
                // Returns clones of AllDoorList entries so callers cannot change the cached list.
                foreach (var item in AllDoorList)
                {
                    ht.Add(item.Clone() as Hashtable);
                }
                return ht;
            }
            catch (Exception)
            {
                return new List<Hashtable>();
            }
        }

        public void SetDoorData(ref RAcsEvent re, string Serial, int Door, Mediator mediator, string ControlID = "")
        {
            try
            {
                Hashtable findHashtable = null;
                // With a ControlID, Door is treated as one-based and turned into a zero-based
                // DoorAddress; Door 0 is raised to 1 first, so Doors 0 and 1 both look up address
                // 0 and Door 2 looks up address 1.
                if (ControlID != "")
                {
                    if (Door == 0)
                    {
                        Door++;
                    }

                    findHashtable = GetCacheVDoor(ControlID, (Door - 1).ToString());
                }
                else
                {
                    // Without a ControlID, Door is taken as a DoorID.
                    findHashtable = DictionariesCache.GetData(Data, "DoorID", Door.ToString());
                }
                // GetCacheVDoor returns an empty table rather than null on a miss, hence the Count
                // check; the fallback reads by controller Serial and takes the first row, which
                // may be any door of that controller.
                if (findHashtable == null || findHashtable.Count == 0)
                {
                    string strSql = "select Serial, NetID,Type,d.ControlID,DoorName,Name,DoorID,c.AreaID,AreaName from TControl c LEFT JOIN TDoor d on c.ControlID=d.controlID left join TArea a on a.AreaID=c.AreaID  where Serial='" + EscapeSql(Serial) + "'";
                    ArrayList ha = DBSys.Select(strSql);
                    if (ha.Count > 0)
                    {
                        findHashtable = ha[0] as Hashtable;
                    }
                    else
                    {
                        TestLog.SetLog("在MemoryVDoor.cs的SetDoorData(), 数据库中找不到此控制器序列号：" + Serial);
                    }
                }

                if (findHashtable == null)
                {
                    return;
                }
                // A row whose NetID is anything but 0, or whose controller type is missing from
                // the type table, leaves the event untouched.
                if (APExternal.ToString(findHashtable["NetID"]) != "0")
                {
                    return;
                }
                if (type[APExternal.ToString(findHashtable["Type"])] == null)
                {
                    return;
                }

                if (findHashtable.Count > 0)
                {
                    // These fields are reset to 0 first, so an exception later in this block
                    // leaves zeros rather than values from an earlier event.
                    re.DoorID = "0";
                    re.ControlID = "0";
                    re.AreaID = "0";
                    re.ControlID = APExternal.ToString(findHashtable["ControlID"]);
                    // The door name comes from the controller's own ITcpCmd handler, found by
                    // ControlID through the mediator, and depends on the event's Reader.
                    APControl con = mediator.GetHardwareByIDNoLock(re.ControlID);
                    ITcpCmd tcpCmd = (ITcpCmd)con.hardwareType;
                    re.DoorName = tcpCmd.GetDoorName(APExternal.ToString(findHashtable["DoorName"]),re.Reader);

                    re.ControlName = APExternal.ToString(findHashtable["Name"]);
                    re.DoorID = APExternal.ToString(findHashtable["DoorID"]);
                    re.AreaID = APExternal.ToString(findHashtable["AreaID"]);
                    re.AreaName = APExternal.ToString(findHashtable["AreaName"]);
                    re.Serial = Serial;
                }
            }
            catch (Exception ex)
            {
                WebSocketLog.SetLog("SetDoorData-" + ex.ToString());
            }
        }

        /// <summary>
        /// 获取门名称列表
        /// </summary>
        /// <returns></returns>
        public List<Hashtable> GetDoorNameList()
        {
            // Builds the list from DoorID-keyed entries: JSON names give two entries (In, then
            // Out) sharing one DoorID, plain names give one, and an empty cache gives an empty
            // list.
            List<Hashtable> listHashtable = new List<Hashtable>();
            if (Data.Count > 0)
            {
                Hashtable hashtable;
                foreach (var item in Data.Where(t => t.Key.Contains("DoorID")).Select(t => t.Value))
                {
                    string DoorName = item["DoorName"].ToString();
                    string DoorID = item["DoorID"].ToString();
                    //门锁带出门开关
                    if (IsJson(DoorName))
                    {
                        Hashtable arrHashtable = APExternal.ToHashtable(DoorName);
                        hashtable = new Hashtable();
                        hashtable["DoorName"] = APExternal.ToString(arrHashtable["In"]);
                        hashtable["DoorID"] = DoorID;
                        hashtable["ControlID"] = item["TControlID"].ToString();
                        hashtable["Serial"] = item["Serial"].ToString();
                        listHashtable.Add(hashtable);


                        hashtable = new Hashtable();
                        hashtable["DoorName"] = APExternal.ToString(arrHashtable["Out"]);
                        hashtable["DoorID"] = DoorID;
                        hashtable["ControlID"] = item["TControlID"].ToString();
                        hashtable["Serial"] = item["Serial"].ToString();
                        listHashtable.Add(hashtable);
                    }
                    else
                    {
                        hashtable = new Hashtable();
                        hashtable["DoorName"] = DoorName;
                        hashtable["DoorID"] = DoorID;
                        hashtable["ControlID"] = item["TControlID"].ToString();
                        hashtable["Serial"] = item["Serial"].ToString();
                        listHashtable.Add(hashtable);
                    }
                }
            }
            return listHashtable;
        }
        public Hashtable GetCacheVDoor(string DoorID)
        {
            try
            {
                // DictionaryListName[1][0] is the DoorID field.
                Hashtable findHashtable = DictionariesCache.GetData(Data, DictionaryListName[1][0], DoorID);
                if (findHashtable != null)
                {
                    return findHashtable;
                }
                else
                {
                    string strSql = "select  *,DoorID as id from VDoor JOIN TControl t ON t.ControlID=VDoor.ControlID where VDoor.DoorID='" + EscapeSql(DoorID) + "'";
                    ArrayList ha = DBSys.Select(strSql);
                    if (ha.Count > 0)
                    {
                        findHashtable = ha[0] as Hashtable;
                        StringBuilder key = new StringBuilder();
                        // The row fetched by DoorID is stored under the ControlID and DoorAddress
                        // key layout, as in the other overload.
                        foreach (var item in DictionaryListName[0])
                        {
                            string value = APExternal.ToString(findHashtable[item], "");
                            key.Append(item + "_" + value);
                        }
                        Data[key.ToString()] = findHashtable;
                        return findHashtable;
                    }

                    if (findHashtable == null)
                    {
                        BaseLog.SetLog("GetCacheVDoor:缓存和数据库中找不到门信息");
                    }
                }
            }
            catch (Exception ex)
            {
                TestLog.SetLog(ex.ToString());
            }
            return new Hashtable();
        }
    }
}
