/*
 * Keeps enabled controller rows from TControl, joined with their area name, in memory and answers
 * lookups by ControlID or by Serial. TaskLoad rebuilds all the caches in one pass: first the full
 * keyed dictionary and its flat list, then the subset whose IsPullCmd is 1, and from that subset
 * the face controllers. The serial and ID lookups read the full dictionary. On a miss they query
 * the database for the single row and store it in the inherited Data dictionary. The list methods
 * hand out the current list objects, and a reload replaces those lists rather than editing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Threading.Tasks;
using System.Data.SqlClient;
using WebServer.Controller;
namespace WebServer.MemoryTable
    {
    /// <summary>
    /// 控制器、设备内存加载与操作
    /// </summary>
    public class MemoryControl : MemoryTask
        {
        /// <summary>
        /// Flat list of the full cache, rebuilt from AllControlList on each load. Every caller of
        /// QueryAllControlList and QueryAllControlListControlID shares this instance.
        /// </summary>
        private List<Hashtable> AllList = new List<Hashtable>();
        private List<Hashtable> AllPullList = new List<Hashtable>();
        private List<Hashtable> AllPullFaceList = new List<Hashtable>();
        /// <summary>
        /// Copy of the rows whose IsPullCmd is 1. It is used only to fill AllPullControlList.
        /// </summary>
        private DataTable PullData = new DataTable();
        private Dictionary<string, Hashtable> AllControlList = new Dictionary<string, Hashtable>();//缓存包含控制器所有字段的字典
        /// <summary>
        /// Filled only from the pull rows, so GetPullControl can find only controllers whose
        /// IsPullCmd is 1.
        /// </summary>
        private Dictionary<string, Hashtable> AllPullControlList = new Dictionary<string, Hashtable>();//缓存包含实时控制器,设备所有字段的字段
        public MemoryControl()
            {
            // The order matters. Index 0 must stay ControlID and index 1 must stay Serial, because
            // the lookups read DictionaryName[0] and DictionaryName[1] by position.
            DictionaryName.Add("ControlID");//主键
            DictionaryName.Add("Serial");//设备序列号
            }
        /// <summary>
        /// Returns at once because the reload runs on a separate task. The caches keep their old
        /// contents until TaskLoad finishes.
        /// </summary>
        public override void QueryData()
            {
            Task.Factory.StartNew(TaskLoad);
            }

        private void TaskLoad()
            {
            try
                {

                string sql = " SELECT c.ControlID, c.NetID, c.Code, c.[Name],c.IsReader,\r\n" +
                "           c.[Address], c.Serial, c.[Type], c.[Enable],\r\n" +
                "           c.DuressPIN, c.AreaID, c.www, c.IP,\r\n" +
                "           c.port, c.ByIP, c.LockEach, c.fireTime,\r\n" +
                "           c.AlarmTime, c.AlarmMast, c.[Group],\r\n" +
                "           c.TimeTamp, c.LocalSetup, c.MapIDDooNum,\r\n" +
                "           c.XPoint, c.YPoint, c.MapVisible,\r\n" +
                "           c.[Online], c.DoorOpen, c.FuntionMast,\r\n" +
                "           c.[OutPut], c.[Input], c.is16, c.OpenTime,\r\n" +
                "           c.CloseTime, c.FloorDelay, c.OtherFunction,\r\n" +
                "           c.MXOutPort, c.AESPin, c.UseAES,\r\n" +
                "           c.ICAddress, c.ICisST, c.ConnModel,\r\n" +
                "           c.IsPullCmd, c.ESDSetValues, c.CardsOpenInOut,\r\n" +
                "           c.LiftDoorJson, c.CaptureDeviceID, a.AreaName\r\n" +
                "      FROM TControl c LEFT JOIN TArea a ON c.AreaID = a.AreaID where Enable=1";
                DataTable dt = AcsSystem.APSystem.DataSetToDataTable(DBSys.Query(sql));
                CacheLog.SetLog("MemoryControl:加载数量-" + dt.Rows.Count);
                if (dt == null)
                    return;
                // The full dictionary is cleared and refilled under its own lock. The flat list is
                // derived inside the same lock so that it matches the dictionary just built.
                lock (AllControlList)
                    {
                    AllControlList.Clear();
                    DictionariesCache.Add(ref AllControlList, DictionaryName, dt, 0);
                    // Keeps only the entries whose key contains "ControlID". The list therefore
                    // holds the rows indexed by primary key and leaves out the entries indexed by
                    // Serial.
                    AllList = AllControlList.Where(t => t.Key.Contains("ControlID")).Select(t => t.Value).ToList();
                    }
                // IsPullCmd is compared as text, so only a value that prints as "1" counts. 0,
                // NULL and any other value leave the controller out of the pull caches.
                var rows = dt.AsEnumerable().Where(t => t["IsPullCmd"].ToString() == "1");
                // CopyToDataTable throws on an empty sequence. For that reason the empty case
                // takes the else branch, which resets the pull caches to empty.
                if (rows.Count() > 0)
                    {
                    PullData = rows.CopyToDataTable();
                    lock (AllPullControlList)
                        {
                        AllPullControlList.Clear();
                        DictionariesCache.Add(ref AllPullControlList, DictionaryName, PullData, 0);
                        }
                    // Locks nest with AllPullList taken first and AllPullControlList or
                    // AllPullFaceList taken inside it, here and in the else branch. Other code
                    // that takes more than one of these locks should keep the same order.
                    lock (AllPullList)
                        {
                        lock (AllPullControlList) AllPullList = AllPullControlList.Where(t => t.Key.Contains("ControlID")).Select(t => t.Value).ToList();

                        // Type is read as an integer, and 0 is used when it cannot be converted.
                        // FaceTypeHandle decides from that number whether the controller joins the
                        // face list.
                        lock (AllPullFaceList) AllPullFaceList = AllPullList.Where(t => FaceTypeHandle.IsFaceController(APExternal.ToInt(t["Type"], 0))).ToList();
                        }
                    }
                else
                    {
                    lock (AllPullControlList) AllPullControlList.Clear();
                    lock (AllPullList)
                        {
                        AllPullList = new List<Hashtable>();
                        lock (AllPullFaceList) AllPullFaceList = new List<Hashtable>();
                        }
                    }
                }
            catch (Exception ex)
                {
                // Any failure is logged, and the caches keep whatever state they had reached.
                // Nothing is retried here.
                WebServerLog.SetLog("MemoryControl-QueryData:" + ex.ToString());
                }
            }
        /// <summary>
        /// 根据设备序列号取控制器
        /// </summary>
        public Hashtable GetSerialControl(string serial, bool isClone = true)
            {
            // Looks up by DictionaryName[1], which is Serial. isClone is passed straight through
            // to the cache.
            Hashtable model = DictionariesCache.GetData(AllControlList, DictionaryName[1], serial, isClone);
            if (model == null)
                {
                try
                    {
                    // Fallback query for a single row. Each single quote in the serial is doubled,
                    // so A'B is sent as 'A''B', and a null serial becomes an empty string.
                    string sql = " SELECT c.ControlID, c.NetID, c.Code, c.[Name],\r\n" +
                    "           c.[Address], c.Serial, c.[Type], c.[Enable],\r\n" +
                    "           c.DuressPIN, c.AreaID, c.www, c.IP,\r\n" +
                    "           c.port, c.ByIP, c.LockEach, c.fireTime,\r\n" +
                    "           c.AlarmTime, c.AlarmMast, c.[Group],\r\n" +
                    "           c.TimeTamp, c.LocalSetup, c.MapIDDooNum,\r\n" +
                    "           c.XPoint, c.YPoint, c.MapVisible,\r\n" +
                    "           c.[Online], c.DoorOpen, c.FuntionMast,\r\n" +
                    "           c.[OutPut], c.[Input], c.is16, c.OpenTime,\r\n" +
                    "           c.CloseTime, c.FloorDelay, c.OtherFunction,\r\n" +
                    "           c.MXOutPort, c.AESPin, c.UseAES,\r\n" +
                    "           c.ICAddress, c.ICisST, c.ConnModel,\r\n" +
                    "           c.IsPullCmd, c.ESDSetValues, c.CardsOpenInOut,\r\n" +
                    "           c.LiftDoorJson, c.CaptureDeviceID, a.AreaName\r\n" +
                    "      FROM TControl c LEFT JOIN TArea a ON c.AreaID = a.AreaID where Enable=1" +
                    " and Serial='" + (serial ?? "").Replace("'", "''") + "'";
                    ArrayList arr = DBSys.Select(sql);
                    if (arr.Count > 0)
                        {
                        // Only the first matching row is used. It is stored in the inherited Data
                        // dictionary under a key made of "Serial_" followed by its serial value.
                        model = arr[0] as Hashtable;
                        StringBuilder str = new StringBuilder();
                        string pID = DictionaryName[1];
                        string pIDvalue = APExternal.ToString(model[pID], "");
                        str.Append(pID + "_" + pIDvalue);
                        Data[str.ToString()] = model;
                        }
                    }
                catch (Exception ex)
                    {
                    // A database error is logged and leaves model null, so the not-found message
                    // below is also written.
                    ControllerLog.SetLog(ex.ToString());
                    }
                if (model == null)
                    ControllerLog.SetLog("缓存和数据库中都找不到序列号：" + serial);
                }
            // Null when neither the cache nor the database has an enabled controller with this
            // serial.
            return model;
            }
        /// <summary>
        /// Follows the same flow as GetSerialControl, keyed on ControlID: it checks the cache
        /// first, then fetches one database row, and returns null when both miss.
        /// </summary>
        public Hashtable GetControlIDControl(string controlID, bool isClone = true)
            {
            Hashtable model = DictionariesCache.GetData(AllControlList, DictionaryName[0], controlID, isClone);
            if (model == null)
                {
                try
                    {
                    // controlID goes into the query as an integer. Text that does not convert
                    // becomes 0, so "abc" searches for ControlID 0.
                    string sql = " SELECT c.ControlID, c.NetID, c.Code, c.[Name],\r\n" +
                    "           c.[Address], c.Serial, c.[Type], c.[Enable],\r\n" +
                    "           c.DuressPIN, c.AreaID, c.www, c.IP,\r\n" +
                    "           c.port, c.ByIP, c.LockEach, c.fireTime,\r\n" +
                    "           c.AlarmTime, c.AlarmMast, c.[Group],\r\n" +
                    "           c.TimeTamp, c.LocalSetup, c.MapIDDooNum,\r\n" +
                    "           c.XPoint, c.YPoint, c.MapVisible,\r\n" +
                    "           c.[Online], c.DoorOpen, c.FuntionMast,\r\n" +
                    "           c.[OutPut], c.[Input], c.is16, c.OpenTime,\r\n" +
                    "           c.CloseTime, c.FloorDelay, c.OtherFunction,\r\n" +
                    "           c.MXOutPort, c.AESPin, c.UseAES,\r\n" +
                    "           c.ICAddress, c.ICisST, c.ConnModel,\r\n" +
                    "           c.IsPullCmd, c.ESDSetValues, c.CardsOpenInOut,\r\n" +
                    "           c.LiftDoorJson, c.CaptureDeviceID, a.AreaName\r\n" +
                    "      FROM TControl c LEFT JOIN TArea a ON c.AreaID = a.AreaID where Enable=1" +
                    " and c.ControlID=" + APExternal.ToInt(controlID, 0);
                    ArrayList arr = DBSys.Select(sql);
                    if (arr.Count > 0)
                        {
                        model = arr[0] as Hashtable;
                        StringBuilder str = new StringBuilder();
                        // The fetched row is stored under its Serial key, the same key form
                        // GetSerialControl uses, and not under its ControlID.
                        string pID = DictionaryName[1];
                        string pIDvalue = APExternal.ToString(model[pID], "");
                        str.Append(pID + "_" + pIDvalue);
                        Data[str.ToString()] = model;
                        }
                    }
                catch (Exception ex)
                    {
                    ControllerLog.SetLog(ex.ToString());
                    }
                if (model == null)
                    ControllerLog.SetLog("缓存和数据库中都找不到ID：" + controlID);
                }
            return model;
            }

       

        /// <summary>
        /// Returns the live list of pull controllers, which stays empty until a load finds at least
        /// one. A reload assigns a new list, so a caller keeps the list it already got.
        /// </summary>
        public List<Hashtable> QueryAllPullControlList()
            {
            try
                {
                return AllPullList;
                }
            catch (Exception ex)
                {
                return new List<Hashtable>();
                }
            }
        /// <summary>
        /// Returns the same AllList instance as QueryAllControlListControlID. Changes one caller
        /// makes to it are seen by every other caller until the next load.
        /// </summary>
        public List<Hashtable> QueryAllControlList()
            {
            try
                {
                return AllList;
                }
            catch (Exception ex)
                {
                return new List<Hashtable>();
                }
            }
        public List<Hashtable> QueryAllControlListControlID()
            {
            try
                {
                return AllList;
                }
            catch (Exception ex)
                {
                return new List<Hashtable>();
                }
            }
        public Hashtable GetPullControl(string key, string value)
            {
            // When the full cache is empty, this call runs TaskLoad on the calling thread and
            // waits for it. The first call can therefore block on the database.
            if (AllControlList.Count == 0)
                TaskLoad();
            // Key and value are converted to strings, with "" used for null. Only the pull cache
            // is searched.
            Hashtable model = DictionariesCache.GetData(AllPullControlList, APExternal.ToString(key, ""), APExternal.ToString(value, ""), true);
            // Never returns null, because a miss gives a new empty Hashtable. Callers should test
            // Count rather than null.
            if (model != null)
                return model;
            else
                return new Hashtable();
            }

        /// <summary>
        /// Face controllers among the pull controllers as of the last load. The list is empty when
        /// no pull controller exists.
        /// </summary>
        public List<Hashtable> GetAllPullFaceList()
            {
            return AllPullFaceList;
            }
        }
    }
