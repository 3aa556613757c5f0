/*
 * Acts as one process-wide hub that owns the web server's collaborators and exposes their
 * operations as thin pass-through methods, so callers only need to hold the mediator. The
 * collaborators include the hardware list, event pool, map, filter, users, employees, reports,
 * access rules, attendance handlers and logging. The single instance is built lazily under
 * double-checked locking. Its constructor starts the websocket layer and wires the core objects in
 * dependency order, then a named background thread creates the remaining handlers and finally sets
 * Inited. Websocket broadcasts are gated on Inited, so anything sent before that thread finishes
 * is dropped rather than queued. Most members forward results unchanged or encode them to JSON
 * with APExternal.Encode, while the batch employee edits add their own SQL, logging and controller
 * distribution.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Text;

using System.Windows.Forms;
using System.Threading;
using System.Data;
using AcsSystem;
using NorleVo;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using System.Threading;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace WebServer
{
    /// <summary>
    /// Every collaborator except user lives in a static field that the private constructor or its
    /// background thread assigns, so they all belong to the one instance built by
    /// CreateSingleInstance. A new collaborator should go before the thread if the synchronous
    /// constructor steps or early callers need it. It can go inside the thread if it may stay null
    /// until Inited turns true.
    /// </summary>
    public class Mediator
    {
        /// <summary>
        /// Passed as the cmd argument of buildStr2Send when onDataBase_event forwards a database
        /// build notification to all websocket clients. Because it is a public instance field, it
        /// can be changed after construction and later notifications use the new value.
        /// </summary>
        public string db_cmd = "buildStep";
        /// <summary>
        /// Set to true only as the very last step of the background initialization thread, after
        /// every collaborator created there exists and InitConfigItem has returned. The send
        /// helpers do nothing while it is false, and buildStr2Send returns an empty string. If the
        /// constructor throws before the thread is started, it stays false for the life of the
        /// process.
        /// </summary>
        public bool Inited = false;
        
        /// <summary>
        /// Per-instance, unlike the static collaborators further down. It is created synchronously
        /// in the constructor, before the map and the hardware list, and is returned by GetUser,
        /// which every login and user method goes through.
        /// </summary>
        APUser user;
        /// <summary>
        /// Only CreateSingleInstance calls this, while holding _lock. The order matters: code must
        /// exist before the event pool, which receives it, and the pool must exist before the
        /// hardware list. The filter must be attached before the map loads its items, and the
        /// hardware list must exist before its SentEmpAcsData is handed to code. Everything here
        /// runs on the caller's thread, and the remaining handlers are created afterwards on the
        /// background thread.
        /// </summary>
        private Mediator()
        {
            try
            {

                
                // The websocket layer starts before any collaborator exists. Clients can connect
                // while the rest is still being built, but nothing is broadcast to them until
                // Inited becomes true.
                WebSocketHandle.Start();
                APExternal.Debug("Mediator", "Server", "Init", "Init WebSocket finish");
                code = new APCode(this);
                
                APExternal.Debug("Mediator", "Server", "Init", "Init APCode finish");
                
                // From here on every database build notification reaches onDataBase_event, which
                // re-broadcasts it to websocket clients once initialization is complete.
                APExternal.APDataBase.build_event += new BuildNotifyEvent(onDataBase_event);
                
                // The pool receives both this mediator and the code object created just above,
                // which is why code is built first.
                pool = new WebServer.EventPool(this, code);
                
                user = new APUser(this);
                
                APExternal.Debug("Mediator", "Server", "Init", "Init APUser finish");
                
                map = new TMap(this);
                
                APExternal.Debug("Mediator", "Server", "Init", "Init map finish");
                
                APExternal.Debug("Mediator", "Server", "Init", "Init pool finish");
                // The hardware list receives the pool, so it must come after it. The OEM code is
                // pushed immediately and falls back to the fixed default from GetOEMCode when the
                // configuration cannot be read.
                controllist = new THardwareList(this, pool);
                controllist.SetOEMCode(GetOEMCode());
                
                APExternal.Debug("Mediator", "Server", "Init", "Init controllist finish");
                apfilter = new APFilter(this);
                
                APExternal.Debug("Mediator", "Server", "Init", "Init apfilter finish");
                // The filter is attached before LoadMapItem so that loading map items can already
                // use it. SetMapRealDataSend repeats this order when it builds the map lazily.
                map.Filter = apfilter;
                map.LoadMapItem();
                APExternal.Debug("Mediator", "Server", "Init", "map LoadMapItem finish");
                // Hands the hardware list's SentEmpAcsData to code as a delegate, so controllist
                // must be assigned before this line. After this, code can push employee access
                // data to controllers directly.
                code.SetDownLoadEmp(controllist.SentEmpAcsData);
                employee = new APEmp(this);
                APExternal.Debug("Mediator", "Server", "Init", "Init APEmp finish");
                httpEvent = new HttpEvent(this);
                APExternal.Debug("Mediator", "Server", "Init", "Init HttpEvent finish");

                ExternalData.DoorDataHandle.Start();

                // The remaining collaborators are built on a separate thread so that the
                // constructor, and the lock held around it, are released quickly. Until the thread
                // assigns them, report, access, accessItem, area, log, job, dept, _event, video
                // and the attendance handlers are null, and the pass-through methods that use them
                // throw. The constructor's catch block does not cover this lambda, because it runs
                // on another thread.
                Thread thread = new Thread(() =>
                {
                    report = new APReport(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init report finish");
                    access = new APAccess(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init access finish");
                    accessItem = new AcsAccessItem(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init accessItem finish");
                    area = new AcsSystem.APArea(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init area finish");
                    log = new TSysLog(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init log finish");
                    job = new AcsSystem.APJob(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init job finish");
                    dept = new AcsSystem.APDept(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init dept finish");
                    _event = new APEvent(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init _event finish");
                    video = new TVideoSnap(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init video finish");
                    kqInfo = new KQInfo(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init kqInfo finish");
                    timestand = new TimeStand(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init timestand finish");
                    timesystem = new TimeSystem(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init timesystem finish");
                    timestandfield = new TimeStandField(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init timestandfield finish");
                    askrecess = new AskRecess(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init askrecess finish");
                    evect = new Evect(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init evect finish");
                    kqpo = new KQPo(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init kqpo finish");
                    kqoption = new KQOption(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init kqoption finish");
                    holiday = new THoliday(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init holiday finish");
                    kqhandle = new KQHandle(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init kqhandle finish");
                    scheduling = new SchedulingHandle(this);
                    APExternal.Debug("Mediator", "Server", "Init", "Init scheduling finish");

                    // Runs after every collaborator exists, and Inited is set only once it
                    // returns, so work placed in InitConfigItem can rely on all fields being
                    // assigned.
                    InitConfigItem();
                    APExternal.Debug("Mediator", "Server", "Init", "Init InitConfigItem finish");
                    // This is the only assignment that makes Inited true. It opens every send path
                    // below, including the database notification broadcast.
                    Inited = true;
                });
                // The thread name identifies this work in debuggers and thread listings. Because
                // it is a background thread, it does not keep the process alive at shutdown.
                thread.Name = "Mediator";
                thread.IsBackground = true;
                thread.Start();

            }
            catch (Exception ex)
            {
                // Any exception from the synchronous steps is logged with its message and stack
                // trace and then swallowed. The constructor therefore still returns and
                // CreateSingleInstance stores a partly built instance: fields after the failing
                // step stay null, the background thread is never started, and Inited remains
                // false.
                WebServerLog.SetLog("Mediator:" + ex.Message);
                APExternal.Error("Mediator", "Server", "Init", ex.StackTrace);
            }
        }
        /// <summary>
        /// Reads the OEM code from the global configuration view. Any exception on that path, for
        /// example an unset view or data model, is swallowed and the fixed fallback 23456 is
        /// returned instead, so the constructor call that sets the hardware list's OEM code cannot
        /// throw here.
        /// </summary>
        public int GetOEMCode()
        {
            try
            {
                return GlobalAPConfig.View.DataModel.OEMCode;
            }
            catch (Exception ex)
            {
            }
            return 23456;
        }
        /// <summary>
        /// Written only inside CreateSingleInstance while _lock is held. Once set, it is never
        /// replaced.
        /// </summary>
        private static Mediator instance = null;
        /// <summary>
        /// Dedicated lock object that serializes the first construction of the singleton.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Entry point for callers. The unlocked null check is only a fast path:
        /// CreateSingleInstance repeats it under the lock, so two threads arriving together still
        /// get the same instance.
        /// </summary>
        public static Mediator GetMediator()
        {
            if (instance == null)
                CreateSingleInstance();
            return instance;
        }
        /// <summary>
        /// A null user is only logged at debug level and then returned. Login, SingleSignLogin and
        /// the user, area and department methods that call this throw when the constructor stopped
        /// before creating the user handler.
        /// </summary>
        public APUser GetUser()
        {
            if (user == null)
                APExternal.Debug("Mediator", "Server", "GetUser", "");
            return user;
        }
        /// <summary>
        /// Packs the message and error into a two-key table, encodes it as JSON and wraps it under
        /// db_cmd with an empty index. It is then broadcast to every client with type 0. Before
        /// Inited is true, buildStr2Send returns an empty string and send2AllClient does nothing,
        /// so notifications raised during startup are lost.
        /// </summary>
        private void onDataBase_event(string message, string error)
        {
            
                Hashtable json = new Hashtable();
                json["message"] = message;
                json["error"] = error;

                string value = buildStr2Send("", db_cmd, APExternal.Encode(json));
                send2AllClient(value, 0);
            
        }


        /// <summary>
        /// The static collaborator fields are assigned once by the constructor or its background
        /// thread and afterwards only read. The exceptions are map and apfilter, which
        /// SetMapRealDataSend creates when map is still null.
        /// </summary>
        private static THardwareList controllist;
        private static HttpEvent httpEvent;
        private static TMap map;
        private static APCode code;
        private static EventPool pool;
        private static APEmp employee;
        private static APReport report;
        private static APAccess access;
        private static AcsSystem.APArea area;
        private static AcsAccessItem accessItem;
        private static TSysLog log;
        private static AcsSystem.APJob job;
        private static AcsSystem.APDept dept;
        private static APFilter apfilter;
        private static APEvent _event;
        private static TVideoSnap video;
        private static TAPWeatherBase weather;
        private static KQInfo kqInfo;
        private static TimeStand timestand;
        private static TimeSystem timesystem;
        private static TimeStandField timestandfield;
        private static AskRecess askrecess;
        private static Evect evect;
        private static KQPo kqpo;
        private static KQOption kqoption;
        private static THoliday holiday;
        private static KQHandle kqhandle;
        private static SchedulingHandle scheduling;
        /// <summary>
        /// Returns the pool created in the constructor, or null when construction stopped before
        /// it.
        /// </summary>
        public EventPool GetPool()
        {
            return pool;
        }
        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner check stops a thread that waited on _lock from building a second Mediator. The
        /// synchronous part of the constructor, including starting the websocket layer, runs while
        /// the lock is held, so concurrent first callers wait for it. The background part continues
        /// after the lock is released.
        /// </summary>
        public static Mediator CreateSingleInstance()
        {
            if (instance == null)
            {
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new Mediator();
                        // Runs exactly once, right after the instance is created. Every later call
                        // skips the whole block and just returns the stored instance.
                        RecordPCTimeLog.SetLog("0");
                    }
                }
            }
            return instance;
        }
        private void InitConfigItem()
        {
            try
            {
            }
            catch (Exception ex)
            {
                APExternal.Error("Mediator", "Server", "InitConfigItem", ex.StackTrace);
            }
        }
        /// <summary>
        /// Forwards the HTTP status JSON to the HttpEvent handler and logs both the request and the
        /// handler's reply at debug level. GetSearchCardAcs below forwards without logging.
        /// </summary>
        public string OnHttpStatusChange(string json)
        {
            string ret = httpEvent.OnHttpStatusChange(json);
            APExternal.Debug("Mediator", "Server", "OnHttpStatusChange", "param:" + json+" return:" + ret);
            return ret;
        }

        public string GetSearchCardAcs(string json)
        {
            string ret = httpEvent.GetSearchCardAcs(json);
            return ret;
        }

        /// <summary>
        /// Access checks and event saving both go through the code object. AcsOK is whatever
        /// code.SelectEmpACS sets, and the returned table is passed back unchanged.
        /// </summary>
        public Hashtable SelectEmpACS(TCodeType type, Hashtable emp, string Card, string ControlID, string Door, byte Reader, out bool AcsOK)
        {
            return code.SelectEmpACS(type, emp, Card, ControlID, Door, Reader, out AcsOK);
        }
        public void OnSaveEvent(TCodeType type, Hashtable emp, string Serial, DateTime Datetime, string CardNo, string RealCard, int Door, byte EventType, ushort CardIndex, byte reader)
        {
            code.OnSaveEvent(type, emp, Serial, Datetime, CardNo, RealCard, Door, EventType, CardIndex, reader);
        }
        /// <summary>
        /// The map methods from here on forward to the TMap built in the constructor and throw if
        /// it was never created. GetMapRealData and SetMapRealDataSend are the only ones that check
        /// map for null.
        /// </summary>
        public string GetLiveFilter(string userid)
        {
            return map.GetLiveFilter(userid);
        }
        public string GetWeixAtListAll(string userid, object Id)
        {
            return map.GetWeixAtListAll(userid, Id);
        }

        public void CheckResultValue()
        {
            map.CheckResultValue();
        }

        /// <summary>
        /// Takes the ArrayList of the user's maps from TMap and returns it as JSON text.
        /// </summary>
        public string GetUserMapArry(string userid)
        {
            ArrayList ret = map.GetUserMapArry(userid);

            return APExternal.Encode(ret);
        }

        /// <summary>
        /// This string overload reads the record through DALMap directly, while GetOneMap(object)
        /// further down asks TMap. C# picks the overload from the argument's static type, so a
        /// string variable lands here and an object-typed variable goes to TMap.
        /// </summary>
        public string GetOneMap(string id)
        {
            Hashtable ret = DALMap.GetMapById(id);
            return APExternal.Encode(ret);
        }
        /// <summary>
        /// Returns an empty string whatever SetSize does, so callers cannot tell from the result
        /// whether the size was stored.
        /// </summary>
        public string UpdateMapSize(string userid, object Id, object MapSize)
        {
            map.SetSize(userid, Id, MapSize);
            return "";
        }
        public string InsertUserMap(string UserId, object mapType, object mapString, object name, object vColumn)
        {
            return map.AddMapObj(UserId, mapType, mapString, name, vColumn);
        }
        public string GetOneMapTempRec(string UserId, object Id, object mapType)
        {
            return map.GetOneMapTempRec(UserId, Id, mapType);
        }
        public string GetMSMLeftNum(object Id)
        {
            TAPSms msSms = new TAPSms(null, null);
            return msSms.GetSmsNum();
        }
        public string GetMSMTest(object Id)
        {
            TAPSms msSms = new TAPSms(null, null);
            return msSms.GetMSMTest();
        }
        public string GetMBTest(object GD, object user, object Pin, object List)
        {
            string name = APExternal.ToString(GD, "");
            string Notel = APExternal.ToString(user, "");
            string type = APExternal.ToString(Pin, "");
            string mustsendlist = APExternal.ToString(List, "");
            ArrayList arry = APExternal.ToArrayList(mustsendlist);
            string ret = "";
            Hashtable hs = new Hashtable();
            hs["data"] = ret;
            return APExternal.Encode(hs);
        }
        public string ReSendMBInfo(object Id)
        {
            string smsid = APExternal.ToString(Id, "");
            if (smsid == "")
                return "";
            else
            {
                string ret = "";
                Hashtable hs = new Hashtable();
                hs["data"] = ret;
                return APExternal.Encode(hs);

            }
        }

        public string GetMapObject(string UserId, object mapType)
        {
            return map.GetMapObject(UserId, mapType);
        }
        public TMapItem[] GetCountLabelBJItem(string userid)
        {
            return map.GetCountLabelBJItem(userid);
        }
        public string SaveMap(object Data)
        {
            return map.SaveMap(Data);
        }
        public string UpdateUserMapRows(string UserId, object Id, object mapType, object rows)
        {
            return map.UpdateUserMapRows(UserId, Id, mapType, rows);
        }
        public string SaveMapPhoto(string FilePath, object FData, object Id)
        {
            return map.EditBGImage(FilePath, FData, Id);
        }
        public string SaveMapPhoto1(string FilePath, object FData, object Id, object base64)
        {
            return map.EditBGImage1(FilePath, FData, Id, base64);
        }
        public string SaveMapSlider(string Userid, string FilePath, object FData, object Id)
        {
            return map.SaveMapSlider(Userid, FilePath, FData, Id);
        }
        public string SaveMapAlarmPhoto(string Userid, string FilePath, object FData, object Id, object Index)
        {
            return map.SaveMapAlarmPhoto(Userid, FilePath, FData, Id, Index);
        }
        public string SaveMapImgPhoto(string Userid, string FilePath, object FData, object Id)
        {
            return map.SaveMapImgPhoto(Userid, FilePath, FData, Id);
        }

        public string GetOneMap(object Id)
        {
            return map.GetOneMap(Id);
        }
        public string EditUserMapZIndex(string UserId, object Id, object Add)
        {
            return map.EditUserMapZIndex(UserId, Id, Add);
        }
        public string UpdateMapItemShare(string UserId, object Id, object shareUser)
        {
            return map.UpdateMapItemShare(UserId, Id, shareUser);
        }
        /// <summary>
        /// A null Id becomes an empty string before removal, and the method always returns an empty
        /// string.
        /// </summary>
        public string RemoveUserMap(string UserId, object Id)
        {
            map.RemoveItem(UserId, APExternal.ToString(Id, ""));
            return "";
        }
        public string getProvinces()
        {
            Hashtable hs = new Hashtable();
            return APExternal.Encode(hs);
        }
        public string getDistricts(object Id)
        {
            string id = APExternal.ToString(Id, "");
            if (id == "")
                return "";
            Hashtable hs = new Hashtable();
            return APExternal.Encode(hs);
        }
        public string getCitys(object Id)
        {
            string id = APExternal.ToString(Id, "");
            if (id == "")
                return "";
            Hashtable hs = new Hashtable();
            return APExternal.Encode(hs);
        }
        public string GetWetherTest(object Id1, object Id2, object Id3)
        {
            string id1 = APExternal.ToString(Id1, "");
            string id2 = APExternal.ToString(Id2, "");
            string id3 = APExternal.ToString(Id3, "");
            Hashtable hs = new Hashtable();
            return APExternal.Encode(hs);
        }
        /// <summary>
        /// Both map reset methods convert Id with an empty-string default and always return an
        /// empty string. empid is optional and is passed to the map as null when omitted.
        /// </summary>
        public string MapObjInit(object Id)
        {
            map.ReInitMapObj(APExternal.ToString(Id, ""));
            return "";
        }
        public string MapObjZeroClearing(object Id, string empid = null)
        {
            map.ReMapObjZeroClearing(APExternal.ToString(Id, ""), empid);
            return "";
        }
        public string UpdateMapItemSize(string userid, object id, object MapSize)
        {
            return map.UpdateMapItemSize(userid, id, MapSize);
        }
        /// <summary>
        /// Returns TMap's in-memory map object for the id as JSON, unlike the string GetOneMap,
        /// which reads through DALMap.
        /// </summary>
        public string GetUserOneMap(string id)
        {
            Hashtable ret = map.GetMapObj(id);

            return APExternal.Encode(ret);
        }
        public string GetUserOneMap(string UserId, object EventType, object Id)
        {
            return map.GetUserOneMap(UserId, EventType, Id);
        }
        /// <summary>
        /// The argument order differs from the three-argument overload above: mType comes first
        /// here. It is forwarded with an empty user id, so GetOneMapTempRec("2", "15") calls the
        /// map with user "", Id "15" and mapType "2".
        /// </summary>
        public string GetOneMapTempRec(string mType, string ObjID)
        {
            return map.GetOneMapTempRec("", ObjID, mType);
        }
        public string UpdateUserMap(string UserId, object Id, object mapType, object mapString, object name, object vColumn, object Data)
        {
            map.EditItem(UserId, Id, mapType, mapString, name, vColumn, Data);
            return "";
        }
        public void SetStrMapSize(string mapSize)
        {
            map.setStrMapSize(mapSize);
        }
        public void RemoveUserMapTemp(string userid, string path, object field)
        {
            map.RemoveUserMapTemp(userid, path, field);
        }
        public void UpdateRealFilter(string userid, string id, string filter, string field)
        {
            map.UpdateRealFilter(userid, id, filter, field);
        }
        public bool EventDispatch(ref RAcsEvent Data, string fhead)
        {
            return map.EventDispatch(Data, fhead);
        }

        /// <summary>
        /// Each call constructs a new TAPWeather3 from the given province, district, city and
        /// index. Nothing is cached or stored by the mediator.
        /// </summary>
        public TAPWeatherBase InitWeather(string Province, string District, string city, int index)
        {
            return new TAPWeather3(Province, District, city, index);
        }
        public ArrayList GetMapRealDoorData(string userid, string CtrlID)
        {
            return map.GetMapRealDoorData(userid, CtrlID);
        }
        /// <summary>
        /// Returns an empty list instead of throwing when the map does not exist, so callers can
        /// iterate the result without a null check.
        /// </summary>
        public ArrayList GetMapRealData(string userid)
        {
            if (map != null)
            {
                return map.GetMapRealData(userid);
            }
            return new ArrayList();
        }
        /// <summary>
        /// When the map was never built, it is created here in the same order as in the
        /// constructor. A missing filter is created and attached first, then the map items are
        /// loaded, and only then is real-time sending enabled.
        /// </summary>
        public void SetMapRealDataSend()
        {
            if (map == null)
            {
                map = new TMap(this);
                if (apfilter == null)
                {
                    apfilter = new APFilter(this);
                    map.Filter = apfilter;
                }
                map.LoadMapItem();
            }
            map.SetMapRealDataSend();

        }
        public void SetMapObjHide(string strMapObjID, bool isHide)
        {
            map.SetMapObjHide(strMapObjID, isHide);
        }
        /// <summary>
        /// The controller and area commands below forward to THardwareList and return its strings
        /// unchanged. They throw if construction stopped before controllist was created.
        /// </summary>
        public string SetAreaLong(object AreaSel, string LoginUserID)
        {
            return controllist.SetAreaLong(AreaSel, LoginUserID);
        }
        public string SetAreaDoor(object data, object AreaSel, string LoginUserID)
        {
            return controllist.SetAreaDoor(data, AreaSel, LoginUserID);
        }
        public string SetAreaLock(object data, object AreaSel, string LoginUserID)
        {
            return controllist.SetAreaLock(data, AreaSel, LoginUserID);
        }
        public string SetAreaFire(object data, object AreaSel, string LoginUserID)
        {
            return controllist.SetAreaFire(data, AreaSel, LoginUserID);
        }
        public string SetAreaAlarm(object data, object AreaSel, string LoginUserID)
        {
            return controllist.SetAreaAlarm(data, AreaSel, LoginUserID);
        }

        public string SetFire(object Serial, object ControlID, object data)
        {
            return controllist.SetFire(Serial, ControlID, data);
        }
        public string SetAlarm(object Serial, object ControlID, object data)
        {
            return controllist.SetAlarm(Serial, ControlID, data);
        }
        public string OpenDoor(object Serial, object ControlID, object DoorAddress)
        {
            return controllist.OpenDoor(Serial, ControlID, DoorAddress);
        }
        public string CloseDoor(object Serial, object ControlID, object DoorAddress)
        {
            return controllist.CloseDoor(Serial, ControlID, DoorAddress);
        }
        public string LockORUnlock(object Serial, object ControlID, object DoorAddress, bool boolI)
        {
            return controllist.LockORUnlock(Serial, ControlID, DoorAddress, boolI);
        }
        public string ReSet(object Serial)
        {
            return controllist.ReSet(Serial);
        }
        public string SetDownloadEmp(object data, object AreaSel, string LoginUserID)
        {
            return controllist.SetDownloadEmp(data, AreaSel, LoginUserID);
        }
        public string SetDownloadSendPara(object data, object AreaSel, string LoginUserID)
        {
            return controllist.SetDownloadSendPara(data, AreaSel, LoginUserID);
        }
        public string OpenDoorLong(object Serial, object ControlID, object DoorAddress)
        {
            return controllist.OpenDoorLong(Serial, ControlID, DoorAddress);
        }
        public bool DownloadCard(string serial)
        {
            return controllist.DownloadCard(serial);
        }

        public bool SendPara(string serial)
        {
            return controllist.SendPara(serial);
        }
        public string Restart(object obj)
        {
            return controllist.Restart(obj);
        }
        /// 按配置 Server.Server/Port 重新开启控制器监听
        public void StartListener()
        {
            controllist.StartListener();
        }
        public APControl GetControlBySerial(string serial)
        {
            return controllist.GetHardwareBySerial(serial);
        }
        public APControl GetControlByID(string id)
        {
            return controllist.GetHardwareByID(id);
        }
        public System.Collections.Generic.Dictionary<int, APControl> GetAllHardware()
        {

            return controllist.GetAllHardware();
        }
        /// 无锁查询控制器方法
        public APControl GetHardwareByIDNoLock(string id)
        {
            return controllist.GetHardwareByIDNoLock(id);
        }
        public string SaveHardware(object data)
        {
            return controllist.Save(data);
        }

        public void DoorNameFilter(ref ArrayList dataAll, string field)
        {
            controllist.DoorNameFilter(ref dataAll, field);
        }
        public void LiftDoorNameFilter(ref ArrayList dataAll, string field)
        {
            controllist.LiftDoorNameFilter(ref dataAll, field);
        }
        /// <summary>
        /// Looks up the controller by ID and asks that controller for its own door list, encoding
        /// the resulting table as JSON. The lookup result is used without a null check, so id must
        /// name an existing controller.
        /// </summary>
        public string GetDoorList(string id, byte DoorStatus, bool Online)
        {
            APControl ctl = controllist.GetHardwareByID(id);
            Hashtable d = ctl.GetDoorList(id, DoorStatus, Online);

            return APExternal.Encode(d);
        }

        /// <summary>
        /// SentEmpAcsData is the same hardware-list method that the constructor handed to code as a
        /// delegate. SendEmpToControl below is a separate entry point on the hardware list.
        /// </summary>
        public void SentEmpAcsData(string ControlID, string Serial, ArrayList table)
        {
            controllist.SentEmpAcsData(ControlID, Serial, table);
        }

        public void SendEmpToControl(string ControlID, string Serial, ArrayList table)
        {

            controllist.SendEmpToControl(ControlID, Serial, table);
        }

        public void SandDownloadPreparation(string Serial)
        {
            controllist.SandDownloadPreparation(Serial);
        }

        public bool GetIsFaceControl(ArrayList controlList)
        {
            return controllist.GetIsFaceControl(controlList);
        }

        /// <summary>
        /// Alarm events go to the event pool rather than the hardware list, so they follow the
        /// pool's dispatch path.
        /// </summary>
        public void OnAlarmEvent(string Serial, DateTime Datetime, byte Door, byte EventType, byte reader)
        {
            pool.OnAlarmEvent(Serial, Datetime, Door, EventType, reader);
        }
        public void SetDoorData(ref RAcsEvent data, string Serial, string Door)
        {
            controllist.SetDoorData(ref data, Serial, Door);
        }
        public string GetStatusByID(string ControlID)
        {
            return controllist.GetStatusByID(ControlID);
        }


        /// <summary>
        /// Resolves the controller in one of two ways. With a non-empty ControlID such as "12", the
        /// controller is found by ID and its stored serial replaces the serial argument. With the
        /// default empty ControlID, the controller is found by serial. The pass command is then
        /// issued through that controller's hardwareType, and the found controller is not checked
        /// for null.
        /// </summary>
        public bool SetPass(string serial, byte Door, byte Reader, bool Pass, byte all = 0, string ControlID = "", byte Groups = 0)
        {
            APControl control;
            if (ControlID != "")
            {
                control = controllist.GetHardwareByID(ControlID);
                serial = control.Data.Serial;
            }
            else
            {
                control = controllist.GetHardwareBySerial(serial);
            }
            return control.hardwareType.SetPass(serial, Door, Reader, Pass, all, Groups);
        }
        public string SaveDoor(object Id, object data, object idoor)
        {
            return controllist.SaveDoor(Id, data, idoor);
        }

        public string GetDoorTZ(string id, string cid, string did)
        {
            return controllist.GetDoorTZ(id, cid, did);
        }

        public string GetDoorTZList(string Doorid, string controlid)
        {
            return controllist.GetDoorTZList(Doorid, controlid);
        }

        public string SaveDoorTZ(object data, string id, string cid, string did)
        {
            return controllist.SaveDoorTZ(data, id, cid, did);
        }

        /// <summary>
        /// Collects the status of all controllers and sends it to the single websocket client id.
        /// This path does not check Inited, unlike the broadcast helpers further down.
        /// </summary>
        public void SendControlStatus(string id)
        {
            string value = controllist.GetAllStatus();
            WebSocketHandle.websocket.SendControlStatus(id, value);
        }


        /// <summary>
        /// Also bypasses the Inited check and sends straight through the main websocket.
        /// </summary>
        public void SendAllControlData(string json)
        {
            WebSocketHandle.websocket.SendAllControl(json);
        }
        public void StartSearch()
        {
            controllist.SearchControl();
        }
        public string Searchs(APPage page, object AreaSelect, bool Includedis, bool onlyEnble, bool isNoEnable)
        {

            return controllist.Searchs(page, AreaSelect, Includedis, onlyEnble, isNoEnable);
        }

        public string SearchsPage(APPage page, object AreaSelect, bool Includedis, bool onlyEnble, bool isNoEnable)
        {

            return controllist.SearchsPage(page, AreaSelect, Includedis, onlyEnble, isNoEnable);
        }

        public Hashtable SearchsDT(APPage page, object AreaSelect, bool Includedis, bool onlyEnble, bool isNoEnable)
        {

            return controllist.SearchsDT(page, AreaSelect, Includedis, onlyEnble, isNoEnable);
        }

        public string RemoveController(object Serial)
        {
            return controllist.Remove(Serial);
        }
        public string UpdateControllerA(object data)
        {
            return controllist.EditParam(data);
        }

        public void EditESDParam(string ControlID, string EsdData)
        {
            controllist.EditESDParam(ControlID, EsdData);
        }


        public string SearchChinaController(string UserID, string type)
        {
            return controllist.SearchChinaController(UserID, type);
        }

        public string CheckSerial(int id, string serial)
        {
            return controllist.CheckSerial(id, serial);
        }


        public string SearchDoors(APPage page, object AreaSelect, bool Includedis)
        {
            return controllist.SearchDoors(page, AreaSelect, Includedis);
        }
        public string GetDoor(string data)
        {
            return controllist.GetDoor(data);
        }

        public string GetDoorList(string arID)
        {
            return controllist.GetDoorList(arID);
        }

        public string GetLiftDoorList(string arID)
        {
            return controllist.GetLiftDoorList(arID);
        }

        /// <summary>
        /// SendAllToClient and send2AllClientEvent use websocket8013, while both send2AllClient
        /// overloads and buildStr2Send use the main websocket. All four send nothing until Inited
        /// is true.
        /// </summary>
        public void SendAllToClient(string value)
        {
            if (Inited)
                WebSocketHandle.websocket8013.SendAllToClient(value);
        }
        /// <summary>
        /// The two send2AllClient overloads are told apart by parameter order: (string, int) sends
        /// a message with a type, and (int, string) sends for a controller ID.
        /// </summary>
        public void send2AllClient(string msg,int type=0)
        {
            if(Inited)
            WebSocketHandle.websocket.SendToAllClients( msg, type);
        }
        public void send2AllClient(int ControllerID, string str)
        {
            if (Inited)
                WebSocketHandle.websocket.SendToAllClients(ControllerID, str);
        }
        public void send2AllClientEvent(string msg)
        {
            if (Inited)
            {
                WebSocketHandle.websocket8013.SendToAllClients(msg, 0);
            }
        }

        /// <summary>
        /// Before Inited it returns an empty string instead of a framed message, so callers such as
        /// onDataBase_event would pass an empty value to a send helper that itself does nothing
        /// yet.
        /// </summary>
        public string buildStr2Send(string index, string cmd, string value)
        {
            if(Inited)
            return WebSocketHandle.websocket.BuildStrToSend(index, cmd, value);
            return "";
        }
        /// <summary>
        /// The filter methods forward to the APFilter created in the constructor, or in
        /// SetMapRealDataSend when the map is built there.
        /// </summary>
        public ArrayList GetFilterData(string idfield, string sql, string key, string selstr, bool selected, string sortField, string sortOrder)
        {
            return apfilter.GetFilterData(idfield, sql, key, selstr, selected, sortField, sortOrder);
        }

        public bool Filter(string filter, RAcsEvent Data)
        {
            return apfilter.Filter(filter, Data);
        }
        public Hashtable GetFilterHash()
        {
            return apfilter.GetFilterHash();
        }
        public Hashtable GetOneUserFilter(string UserID, string MapType)
        {
            return apfilter.GetOneUserFilter(UserID, MapType);
        }
        /// <summary>
        /// Two GetFilter overloads exist. This one takes a user, type and id as strings, and the
        /// one below takes a paging object and a selection flag.
        /// </summary>
        public string GetFilter(string userid, string type, string id)
        {
            return apfilter.GetFilter(userid, type, id);
        }
        public string GetFieldFilter(string filter, string type)
        {
            return apfilter.GetFieldFilter(filter, type);
        }
        public void SaveFilter(string userid, object EventType, object Id, object Filter, string Field)
        {
            apfilter.SaveFilter(userid, EventType, Id, Filter, Field);
        }
        public string GetFilter(APPage page, object EventType, object Id, string objType, bool Selected)
        {
            return apfilter.GetFilter(page, EventType, Id, objType, Selected);
        }

        /// <summary>
        /// The access methods forward to the APAccess created on the background thread, so they
        /// throw until that thread has run. Collaborator results that are tables or lists are
        /// encoded to JSON here.
        /// </summary>
        public string GetAccessList()
        {
            return APExternal.Encode(access.GetAllData());
        }
        public string GetAccessListEmp()
        {
            return APExternal.Encode(access.GetAllDataEmp());
        }
        public string AddEmpToGetAccessList(string userid)
        {
            return APExternal.Encode(access.AddEmpToGetAccessList(userid));
        }

        public string GetAccess(APPage page, object AcsID, object AreaSel)
        {
            return access.GetAccess(page, AcsID, AreaSel);
        }
        public string SaveAccess(object data, object Removed)
        {
            return access.SaveData(data, Removed);
        }
        public string GetAcsAndDoor()
        {
            return APExternal.Encode(access.GetAcsAndDoor());
        }
        public string GetAcsDoorByEmp(string id)
        {
            return APExternal.Encode(access.GetAcsDoorByEmp(id));
        }
        public string GetAllAccessDoor(APPage page, object AcsID, object AreaSel, object action)
        {
            return access.GetAllAccessDoor(page, AcsID, AreaSel, action);
        }
        public string GetAllLiftAccessDoor(APPage page, object AcsID, object AreaSel, object action)
        {
            return access.GetAllLiftAccessDoor(page, AcsID, AreaSel, action);
        }
        public string GetAccessAllTzs(string UserID, object acsID, object areasel)
        {

            return access.GetAccessAllTzs(UserID, acsID, areasel);
        }
        public string GetLiftAccessAllTzs(string UserID, object acsID, object areasel)
        {
            return access.GetLiftAccessAllTzs(UserID, acsID, areasel);
        }
        public string GetAcsDoorsTz(APPage page, object acsID, object AcsList)
        {
            return access.GetAcsDoorsTz(page, acsID, AcsList);
        }
        /// <summary>
        /// Saving door time zones and initializing door access go to AcsAccessItem, not APAccess,
        /// even though the read methods above use APAccess.
        /// </summary>
        public string SaveAccessAllDoorTz(APPage page, object acsID, object selist, object AreaSel)
        {
            return accessItem.SaveData(page, acsID, selist, AreaSel);
        }

        public string SaveDataLiftAcsTzIDTrees(APPage page, object acsID, object selist, object AreaSel,
            string DoorTzListJosn)
        {
            return accessItem.SaveDataLiftAcsTzIDTrees(page, acsID, selist, AreaSel, DoorTzListJosn);
        }
        public string InitDoorAccess(Hashtable data)
        {
            return accessItem.InitDoorAccess(data);
        }

        public string InitLiftDoorAccess(Hashtable data)
        {
            return accessItem.InitLiftDoorAccess(data);
        }
        public string InitLiftDoorAccessTZ(Hashtable data)
        {
            return accessItem.InitLiftDoorAccessTZ(data);
        }

        /// <summary>
        /// Converts the raw area selection with APSystem.GetAreaSelect and searches with an empty
        /// key before calling the same tree builder that GetAcsTzIDTrees uses.
        /// </summary>
        public ArrayList GetAccessAllTzStr(string UserID, int AcsID, string AreaSel)
        {

            return access.GetAcsTzIDTrees(UserID, "", AcsID, APSystem.GetAreaSelect(AreaSel));
        }
        public ArrayList GetAcsTzIDTrees(string UserID, string key, int AcsID, string AreaSelect)
        {
            return access.GetAcsTzIDTrees(UserID, key, AcsID, AreaSelect);
        }


        /// <summary>
        /// Calls the same access.GetAcsTzIDTrees as GetAcsTzIDTrees above, so both return the same
        /// result for the same arguments.
        /// </summary>
        public ArrayList GetLiftAcsTzIDTrees1(string UserID, string key, int AcsID, string AreaSelect)
        {
             return access.GetAcsTzIDTrees(UserID, key, AcsID, AreaSelect);
        }


        /// <summary>
        /// The pool methods in this group forward the event data, progress value, log text and UI
        /// message to EventPool unchanged.
        /// </summary>
        public void SetEventData(ref RAcsEvent data, byte Event)
        {
            pool.SetEventData(ref  data, Event);
        }
        public void SetProgressbarValue(int value)
        {
            pool.SetProgressbarValue(value);
        }
        public void ShowLog(string value, int type = 0)
        {
            pool.ShowLog(value, type);
        }

        public void RealTimeEvent(string value)
        {
            pool.RealTimeEvent(value);
        }

        public void ShowUIMessage(string eventName, string controlName, string Serial, string IP, string type)
        {
            pool.ShowUIMessage(eventName, controlName, Serial, IP, type);
        }
        /// <summary>
        /// Wraps the single status in a one-element array, because the pool takes an array, and
        /// passes 0 for both trailing arguments.
        /// </summary>
        public void Send2OtherObject(String id, APControlStatus vStatus)
        {
            APControlStatus[] StatusArray = new APControlStatus[1] { vStatus };
            pool.Send2OtherObject(id, StatusArray, 0, 0);
        }

        /// <summary>
        /// The event methods forward to APEvent, which is created on the background thread and is
        /// null before that thread reaches it.
        /// </summary>
        public string GetAlarmEvent(object Id, object PhotoFileName, object EventTime)
        {
            return _event.GetAlarmEvent(Id, PhotoFileName, EventTime);
        }

        public string GetAlarmEventSaveTimeStamp(object TimeStamp)
        {
            return _event.GetAlarmEventSaveTimeStamp(TimeStamp);
        }

        public void SaveAlarmEvent(RAcsEvent data)
        {
            _event.SaveAlarmEvent(data);
        }
        public void SaveCardEvent(RAcsEvent data, string RealCard)
        {
            _event.SaveCardEvent(data, RealCard);
        }
        public bool EventIsNeedDown(byte Event)
        {
            return _event.EventIsNeedDown(Event);
        }
        public byte GetEventOutTime(byte Reader)
        {
            return _event.GetEventOutTime(Reader);
        }
        public string EventIsInStr()
        {
            return _event.EventIsInStr();
        }
        public string EventIsInOutStr()
        {
            return _event.EventIsInOutStr();
        }
        public bool EventIsIn(string Event)
        {
            return _event.EventIsIn(Event);
        }
        public bool EventIsOut(string Event)
        {
            return _event.EventIsOut(Event);
        }
        public bool EventIsOutOrIn(string Event)
        {
            return _event.EventIsOutOrIn(Event);
        }
        public byte GetEventInOut(byte Reader)
        {
            return _event.GetEventInOut(Reader);
        }

        public Hashtable SearchEventType(string id)
        {
            return _event.SearchEventType(id);
        }

        public ArrayList GetMapObjCardEvent(string where)
        {
            return _event.GetMapObjCardEvent(where);
        }
        /// <summary>
        /// The object argument is converted to a string with an empty-string default, so a null Id
        /// or time stamp reaches APEvent as "".
        /// </summary>
        public string GetCardEvent(object Id)
        {
            return _event.GetCardEvent(APExternal.ToString(Id, ""));
        }
        public string GetCardEventTimeStamp(object vTimeStamp)
        {
            return _event.GetCardEventTimeStamp(APExternal.ToString(vTimeStamp, ""));
        }

        /// <summary>
        /// This SearchCardEvent overload takes separate object arguments and returns
        /// report.SearchCardEventD's JSON string. The Hashtable overload further down returns a
        /// Hashtable from report.SearchCardEvent.
        /// </summary>
        public string SearchCardEvent(APPage page, object vType, object vFrmDate, object vToDate, object vEmployeeID)
        {
            return report.SearchCardEventD(page, vType, vFrmDate, vToDate, vEmployeeID);
        }
        public string SearchNumsOfCard(APPage page, Hashtable hs)
        {
            return report.SearchNumsOfCard(page, hs);
        }
        public string SearchNumsOfDoor(APPage page, Hashtable hs)
        {
            return report.SearchNumsOfDoor(page, hs);
        }
        public string SearchNumsOfMonth(APPage page, Hashtable hs)
        {
            return report.SearchNumsOfMonth(page, hs);
        }
        public string SearchNumsOfDay(APPage page, Hashtable hs)
        {
            return report.SearchNumsOfDay(page, hs);
        }

        public Hashtable SearchCardEvent(APPage page, Hashtable hs)
        {
            return report.SearchCardEvent(page, hs);
        }

        public Hashtable SearchCardEventDT(APPage page, string FrmDate, string ToDate, int ControlID)
        {
            return report.SearchCardEventDT(page, FrmDate, ToDate, ControlID);
        }

        public string GetEmployeeBlackliInfo(APPage page, Hashtable hs)
        {
            return report.GetEmployeeBlackliInfo(page, hs);
        }

        /// <summary>
        /// Each work-time query creates a new DayWorkTime bound to this mediator, so no state
        /// carries over between calls.
        /// </summary>
        public string SearchDayWorkTime(APPage page, Hashtable hs)
        {
            return new DayWorkTime(this).SearchDayWorkTime(page, hs);
        }

        public string SearchDayWorkTimeArea(APPage page, Hashtable hs)
        {
            return new DayWorkTime(this).SearchDayWorkTimeArea(page, hs);
        }
        public string SearchDayWorkTimeInOut(APPage page, Hashtable hs)
        {
            return new DayWorkTime(this).SearchDayWorkTimeInOut(page, hs);
        }

        public string SearcWorkTimeReport(APPage page, Hashtable hs)
        {
            return new DayWorkTime(this).SearcWorkTimeReport(page, hs);
        }

        public ArrayList QueryWorkCountData(string json, Hashtable pdata)
        {
            return new DayWorkTime(this).QueryWorkCountData(json, pdata);
        }
        public ArrayList QueryWorkCountDataBytime(string json, Hashtable pdata)
        {
            return new DayWorkTime(this).QueryWorkCountDataBytime(json, pdata);
        }

        /// <summary>
        /// Forwards to SearchCardEventFistLast1 on a fresh DayWorkTime.
        /// </summary>
        public string SearchCardEventFistLast(APPage page, Hashtable hs)
        {
            return new DayWorkTime(this).SearchCardEventFistLast1(page, hs);
        }

        public string SearchAlarmEvent(APPage page, Hashtable hs)
        {
            return report.SearchAlarmEvent(page, hs);
        }
        /// <summary>
        /// The employee methods forward to the APEmp created in the constructor, unless noted
        /// otherwise.
        /// </summary>
        public REmpDownload SetEmployee(REmpDownload vEmp, uint id, Hashtable Emp, DateTime date)
        {
            return employee.SetEmployee(vEmp, id, Emp, date);
        }
        public string RemoveEmp(object Id)
        {
            return employee.Remove(Id);
        }
        public string AddBlackList(object Id, string user)
        {
            return employee.AddBlackList(Id, user);
        }
        public string RemoveBlcklist(object BlcklistId)
        {
            return employee.RemoveBlcklist(BlcklistId);
        }

        public string SearchEmps(APPage page, object DeptSelect, object inside, object onlylogOff, object patchEmpCode, int isDesc = 0)
        {
            return employee.SearchEmps(page, DeptSelect, inside, onlylogOff, patchEmpCode, isDesc);
        }

        public Hashtable GetEmp(string id)
        {
            return employee.GetEmp(id);
        }

        public Hashtable GetWeChatEmp(APPage page)
        {
            return employee.GetWeChatEmp(page);
        }

        public string BindWechatID(object emp, object wechatEmp)
        {
            return employee.BindWechatID(emp, wechatEmp);
        }

        public Hashtable GetEmployeeDoById(string id)
        {
            return employee.GetEmployeeDoById(id);
        }

        /// <summary>
        /// Goes straight to DALEmployee instead of the APEmp handler, so anything APEmp does around
        /// the same lookup does not apply here.
        /// </summary>
        public ArrayList GetEmployeeDoByIdList(string id)
        {
            return DALEmployee.GetEmployeeDoByIdList(id);
        }
        public ArrayList GetEmpCodeList()
        {
            return employee.GetEmpCodeList();
        }
        public string SearchEmpSm(APPage page, object DeptSelect)
        {
            return employee.SearchEmpSm(page, DeptSelect);
        }
        /// <summary>
        /// Forwards to SaveEmployeePhotoA with a fixed final argument of 1.
        /// </summary>
        public string SaveEmployeePhoto(object vData, object Id, string filePath)
        {
            return employee.SaveEmployeePhotoA(vData, Id, filePath, 1);
        }
        /// <summary>
        /// Applies one or more bulk field edits to the employees of the chosen departments, each
        /// enabled by a "1" flag in the data. After a logout or end-date change that finished with
        /// "0", it pushes the affected employees to the controllers. It returns "0" or "1" for the
        /// last edit that ran, or an empty string when no flag was "1".
        /// </summary>
        public string BatchAllEmp(string userid, object data, object DeptList)
        {
            
            // Round-trips data through APJson so that whatever shape the caller passed becomes a
            // Hashtable keyed by field name. The Hashtable indexer returns null for an absent key,
            // so every key read below must be present or its ToString call throws.
            string value = AcsSystem.APJson.Encode(data);
            Hashtable dataresult = AcsSystem.APJson.Decode(value) as Hashtable;

            string complex = dataresult["complexPatch"].ToString();
            
            string deptid = dataresult["DeptID"].ToString();
            string jobid = dataresult["JobID"].ToString();
            string edate = dataresult["EDate"].ToString();
            string max = dataresult["maxtext"].ToString();
            string acsid = dataresult["ACCESSID"].ToString();
            string esdmode = dataresult["ESDMode"].ToString();
            string Ecomplex = dataresult["complexJobID"].ToString();
            
            // Joins the department list into a comma-separated string and trims the trailing
            // comma. For example ["3","7"] builds "3,7," and leaves "3,7". A null or empty list
            // leaves an empty string.
            ArrayList arry = AcsSystem.APSystem.ToArrayList(DeptList);
            string deptids = "";
            if (arry != null)
            {
                foreach (var item in arry)
                {
                    deptids = deptids + item.ToString() + ",";
                }
            }

            if (deptids != "")
            {
                deptids = deptids.Substring(0, deptids.Length - 1);
            }
            ArrayList empid = new ArrayList();
            string retdata = "";
            // Each enabled flag runs one bulk edit, and retdata is overwritten every time. The
            // result therefore reflects only the last edit performed. With dept and job both
            // enabled, a successful department edit followed by a failed job edit returns "1", and
            // the reverse returns "0".
            if (dataresult["dept"].ToString() == "1")
            {
                retdata = employee.BatchEditALLEmps<String>("DeptID", deptid, userid, deptids, Ecomplex, complex).ToString()=="True" ? "0" : "1";
            }

            if (dataresult["job"].ToString() == "1")
            {
                retdata = employee.BatchEditALLEmps<String>("JobID", jobid, userid, deptids, Ecomplex, complex).ToString() == "True" ? "0" : "1";
            }

            if (dataresult["maxNum"].ToString() == "1")
            {
                retdata = employee.BatchEditALLEmps<String>("MaxCardTimes", max, userid, deptids, Ecomplex, complex).ToString() == "True" ? "0" : "1";
            }

            if (dataresult["clean"].ToString() == "1")
            {
                // The clear operation is logged with the user, departments and complex values
                // before CardTimesNow is reset to "0".
                new BaseHandleLog("BatchAllEmpLog", 0).SetLog("CardTimesNow:" + userid + "," + deptids + "," + Ecomplex + "," + complex, true, false);
                retdata = employee.BatchEditALLEmps<String>("CardTimesNow", "0", userid, deptids, Ecomplex, complex).ToString() == "True" ? "0" : "1";
            }

            if (dataresult["ValidTime"].ToString() == "1")
            {
                retdata = employee.BatchEditALLEmps<String>("EndDate", edate, userid, deptids, Ecomplex, complex).ToString() == "True" ? "0" : "1";
            }

            // Logging employees out is a bulk edit that sets EmpEnable to "0".
            if (dataresult["logout"].ToString() == "1")
            {
                retdata = employee.BatchEditALLEmps<String>("EmpEnable", "0", userid, deptids, Ecomplex, complex).ToString()=="True" ? "0" : "1";
            }

            if (dataresult["acs"].ToString() == "1")
            {
                retdata = employee.BatchEditALLEmps<String>("ACCESSID", acsid, userid, deptids, Ecomplex, complex).ToString() == "True" ? "0" : "1";
            }

            if (dataresult["GESDMode"].ToString() == "1")
            {
                retdata = employee.BatchEditALLEmps<String>("ESDMode", esdmode, userid, deptids, Ecomplex, complex).ToString() == "True" ? "0" : "1";
            }
            // Redistribution happens only when logout or validity was requested and the last edit
            // reported "0". The employee query receives complexJobID as its job argument and
            // complexPatch as its complex flag.
            if ((dataresult["logout"].ToString() == "1" || dataresult["ValidTime"].ToString() == "1") && retdata == "0")
            {
                DataTable dr=GetEmployeeIDbYouself(deptids, Ecomplex, complex);
                foreach (DataRow dt in dr.Rows)
                {
                    empid.Add(dt["EmployeeID"].ToString());
                }
               
                // The collected EmployeeID strings are queued for distribution to the controllers.
                WebServer.ControllerDistribute.ControllerAddDistribute.AddEmployeeDistribute(empid);
            }
            return retdata;
        }
        /// <summary>
        /// Builds the query from a fixed base that keeps only rows with IsUpload=0 and deleted=0.
        /// When complex is "1", or both deptid and jobid are empty, no further filter is added.
        /// Otherwise a non-empty deptid restricts DeptID to the integers ToIntList extracts, and
        /// failing that jobid must parse as an integer: "5" adds "and JobID = 5", while "x" adds
        /// "and 1=0" and yields no rows.
        /// </summary>
        public DataTable GetEmployeeIDbYouself(string deptid,string  jobid,string complex)
        {
            string sql = "select EmployeeID FROM TEmployee WHERE IsUpload=0 AND(deleted=0) ";
            if (complex != "1")
            {
                if(!string.IsNullOrEmpty(deptid))
                    sql = sql + " and DeptID in(" + ToIntList(deptid) + ")";
                else if(!string.IsNullOrEmpty(jobid))
                {
                    int jobValue;
                    sql = sql + (int.TryParse(jobid.Trim(), out jobValue) ? " and JobID = " + jobValue : " and 1=0");
                }
            }
            return DBSys.QueryDataTable(sql);
        }
        /// <summary>
        /// Keeps only comma-separated items that parse as integers, in their canonical form. For
        /// example " 3, x,07" gives "3,7". When nothing parses, it returns "NULL", so "DeptID
        /// in(NULL)" matches no rows instead of producing invalid SQL.
        /// </summary>
        private static string ToIntList(string ids)
        {
            List<string> list = new List<string>();
            foreach (string item in ids.Split(','))
            {
                int value;
                if (int.TryParse(item.Trim(), out value))
                    list.Add(value.ToString());
            }
            return list.Count > 0 ? string.Join(",", list) : "NULL";
        }
        /// <summary>
        /// Applies one field change to the selected employees, logs the change with their names,
        /// and for EmpEnable or EndDate queues those employees for controller distribution. An
        /// empty or null selection returns an empty string without editing or logging. t must not
        /// be null, because its ToString call builds the log text.
        /// </summary>
        public string BatchEditEmps<T>(string type, string UserID, object IDSelect, T t)
        {
            string ids = APExternal.ToString(IDSelect, "");
            if (ids == "")
                return "";
            ArrayList arry = APExternal.ToArrayList(ids);
            string idselect = APExternal.ObjToStr(arry);
            employee.BatchEditEmps<T>(type, UserID, idselect, t);

            // The log reads "type>value,name list:" followed by each found name and a comma, and
            // the final character is cut off. For example EmpEnable, 0 and names A and B give
            // "EmpEnable>0,name list:A,B". If no employee is found in memory, the cut removes the
            // colon instead.
            StringBuilder logstr = new StringBuilder();
            logstr.Append(type + ">" + t.ToString() + ",name list:");
            foreach (var item in arry)
            {
                Hashtable emp = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(item.ToString());
                if (emp != null && emp.Count > 0)
                {
                    logstr.Append(APExternal.ToString(emp["EmployeeName"], "") + ",");
                }
            }
            // Recorded under the caption "BatchEdit" with a result of true, whatever the employee
            // edit did.
            SaveLog(logstr.ToString().Substring(0, logstr.Length - 1), "BatchEdit", true);
            if (type == "EmpEnable" || type == "EndDate")
            {
                //when batch logout/change endate employee, should add to all controller 
                ArrayList empids = new ArrayList();
                // The ids to distribute come from splitting the string passed to the employee
                // handler on commas, not from the ArrayList above.
                string[] datas = idselect.Split(',');
                foreach (var item in datas)
                {
                    empids.Add(item);
                }
                WebServer.ControllerDistribute.ControllerAddDistribute.AddEmployeeDistribute(empids);
            }

            return "";
        }
        //中国第二代身份证制卡使用.
        public Hashtable PressXMChinaCard(Hashtable Emp, string PensonCode, string Sex, string Nation, DateTime Birthday, string Address)
        {
            return employee.PressXMChinaCard(Emp, PensonCode, Sex, Nation, Birthday, Address);
        }

        public Hashtable GetEmpPersonCode(string code)
        {

            return employee.GetEmpPersonCode(code);
        }

        public bool InsertEmp(Hashtable Emp)
        {
            return employee.InsertEmp(Emp);
        }

        public bool UpdateEmpNoPhoto(Hashtable Emp, bool asNew)
        {
            return employee.UpdateEmpNoPhoto(Emp, asNew);
        }

        public void UpdateEmpCard(Hashtable Emp, bool asNew)
        {
            employee.UpdateEmpCard(Emp, asNew);
        }
        public void UpdateEmpCard(string id, string newCard, string NewCode)
        {
            employee.UpdateEmpCard(id, newCard, NewCode);
        }
        public string SaveEmpsCards(ArrayList vData)
        {
            return employee.SaveEmpsCards(vData);
        }

        public void BatchSaveEmps(ref ArrayList data, int index, int size)
        {
            employee.BatchSaveEmps(ref data, index, size);
        }

        public void LogOffEmp(ref ArrayList data, int index, int size)
        {
            employee.LogOffEmp(ref data, index, size);
        }

        public string SaveEmps(ArrayList vData, object o)
        {
            return employee.SaveEmps(vData, o);
        }

        public string SendEmpCards(object Emplist, object Controllist)
        {


            return employee.SendEmpCards(Emplist, Controllist);
        }
        public string SendEmpALLCards(object Emplist)
        {
            return employee.SendEmpALLCards(Emplist);
        }



        public REmp BuildEmp(Hashtable Emp)
        {
            return employee.BuildEmp(Emp);
        }
        public Hashtable GetEmpCard(string card)
        {
            return employee.GetEmpCard(card);
        }
        public bool EmpCanDown(bool Enable, DateTime EndTime, bool Deleted)
        {
            return employee.EmpCanDown(Enable, EndTime, Deleted);
        }
        public Hashtable GetEmpCardReal(string card)
        {
            return employee.GetEmpCardReal(card);
        }
        public Hashtable GetEmpCode(string code)
        {
            return employee.GetEmpCode(code);
        }
        /// <summary>
        /// GetEmpQRCode and GetEmpQRCodeData both call employee.GetEmpQRCodeData, so they behave
        /// identically.
        /// </summary>
        public Hashtable GetEmpQRCode(String QRCode)
        {
            return employee.GetEmpQRCodeData(QRCode);
        }

        public string GetReCard(string Cardno)
        {
            return employee.GetReCard(Cardno);
        }

        public void ResetEmpID()
        {
            employee.ResetEmpID();
        }

        //add photo
        public Hashtable AddChinaCard(DateTime Datetime, byte Reader, string Name, string Sex, string Nation, DateTime Birthday, string Address, string Pensoncode, string Dept, DateTime DateFrm, DateTime DateTo, byte[] photo, bool isVisitor = false, bool isBase64 = false)
        {
            // Forwards every identity-card field and the photo bytes. isVisitor and isBase64
            // default to false when callers omit them.
            return employee.AddChinaCard(Datetime, Reader, Name, Sex, Nation, Birthday, Address, Pensoncode, Dept, DateFrm, DateTo, photo, isVisitor, isBase64);

        }
        public bool SetEmpNote1(string EmpID, string Note1)
        {
            return employee.SetEmpNote1(EmpID, Note1);
        }

        public Hashtable GetEmpQRCodeData(string Qrcode)
        {
            return employee.GetEmpQRCodeData(Qrcode);
        }

        public Hashtable GetEmpEmpIDData(string EmpID)
        {
            return employee.GetEmpEmpIDData(EmpID);
        }
        public Hashtable GetEmpEmployeeIDData(int EmployeeID)
        {
            return employee.GetEmpEmployeeIDData(EmployeeID);
        }
        public Hashtable GetEmpPINData(string Pin)
        {
            return employee.GetEmpPINData(Pin);
        }
        public Hashtable GetEmpData(string Card)
        {
            return employee.GetEmpData(Card);
        }
        public string SaveEmpAcs(string json)
        {
            return employee.SaveEmpAcs(json);
        }
        public Hashtable PressXMCard(Hashtable Emp, string Card)
        {
            return employee.PressXMCard(Emp, Card);
        }
        /// <summary>
        /// Restricts the count search to the departments that the requesting user, taken from
        /// page.Userid, may see. It passes the Id and department list as strings with empty
        /// defaults and encodes the resulting table as JSON. page must be non-null.
        /// </summary>
        public string SearchCountEmps(APPage page, object EventType, object Id, object deptList)
        {
            string ev = APExternal.ToString(Id, "");
            string deptlst = APExternal.ToString(deptList, "");
            string md = this.GetUser().GetUserDepts(page.Userid);
            Hashtable ret = DALMapItemSub.GetLikeRec(ev, page, deptlst, md);
            return APExternal.Encode(ret);
        }
        /// <summary>
        /// Same as the dated SetEmployee overload, but stamps the record with DateTime.Now.
        /// </summary>
        public REmpDownload SetEmployee(REmpDownload vEmp, uint id, Hashtable Emp)
        {
            return employee.SetEmployee(vEmp, id, Emp, DateTime.Now);
        }
        public byte SetEmpCard(ref REmpDownload vEmp)
        {
            return employee.SetEmpCard(ref vEmp);
        }
        public ArrayList GetEmpsToDownload()
        {
            return employee.GetEmpsToDownload();
        }

        /// <summary>
        /// Exceptions from the camera snapshot are logged to the websocket log and swallowed, so a
        /// failed snapshot never interrupts event handling.
        /// </summary>
        public void SnapVedio(ref RAcsEvent data)
        {
            try
            {
                video.SnapVideo(ref data);
            }

            catch (Exception ex)
            {
                WebSocketLog.SetLog("摄像头SnapVedio(ref RAcsEvent data): "+ex.Message);
            }
        }
        /// <summary>
        /// Returns false when the snapshot thread call throws. Otherwise it returns whatever the
        /// video handler returns.
        /// </summary>
        public bool SnapThread(RAcsEvent data)
        {
            try
            {
                return video.SnapThread(data);
            }

            catch (Exception ex)
            {
                WebSocketLog.SetLog("摄像头SnapVedio(ref RAcsEvent data): " + ex.Message);
                return false;
            }
        }
        public string SearchVideo(APPage page)
        {
            return video.SearchVideo(page);
        }
        public string TestVideoSnap(object Data)
        {
            return video.TestVideoSnap(Data);
        }
        public string TestVideoConnect(object Data)
        {
            return video.TestVideoConnect(Data);
        }

        public string RemoveVideo(object Id)
        {
            return video.RemoveVideo(Id);
        }

        public ArrayList GetSnapPathFiles(string rpath, DateTime eventTime, string PhotoFileName)
        {
            return video.GetSnapPathFiles(rpath, eventTime, PhotoFileName);
        }

        public string GetAllVideos()
        {

            return video.GetAllVideos();
        }

        public string GetAllOnlineVideos()
        {

            return video.GetAllOnlineVideos();
        }

        public string SaveVideo(object Data)
        {
            return video.SaveVideo(Data);
        }
        public string GetVideoByid(object Id)
        {
            return video.GetVideoByid(Id);
        }

        /// <summary>
        /// Fetches the camera record as JSON by id and decodes it back into a table before asking
        /// for the snapshot. VideoID must be non-null for ToString. If the decoded value is not a
        /// Hashtable, the as cast hands null to GetVideoSnapBase64.
        /// </summary>
        public string GetVideoSnapBase64(object VideoID)
        {
            string id = VideoID.ToString();
            string si = video.GetVideoByid(id);
            Hashtable table = APSystem.Decode(si) as Hashtable;
            return video.GetVideoSnapBase64(table);
        }
        

        /// <summary>
        /// The login and user methods all go through GetUser. They throw when the user handler is
        /// missing, after GetUser has logged that.
        /// </summary>
        public string Login(string UserCode, string UserPassWord, string rIP, bool isLoginKeep = false)
        {
            return GetUser().Login(UserCode, UserPassWord, rIP, isLoginKeep);
        }

        /// <summary>
        /// 单点登录不需要密码，直接用用户名登录的方法
        /// </summary>
        public string SingleSignLogin(string UserCode)
        {
            return GetUser().SingleSignLogin(UserCode);
        }
        public string GetLoginCode()
        {
            return GetUser().GetLoginCode();
        }
        public string GetLoginComputer()
        {
            return GetUser().GetLoginComputer();
        }
        public string SearchUsers(APPage page)
        {
            
            return APExternal.Encode(GetUser().SearchUsers(page));
        }
        public string SaveUserDept(object UserId, object Data, object SelAll)
        {
            return GetUser().SaveUserDept(UserId, Data, SelAll);
        }
        public string RemoveUsers(object Id)
        {
            return GetUser().RemoveUsers(Id);
        }
        public string GetUser(object Data)
        {
            return GetUser().GetUser(Data);
        }
        public ArrayList GetUserAreaArry(string userid)
        {
            return GetUser().GetUserAreaArry(userid);
        }
        public ArrayList GetUserDeptArry(string userid)
        {
            return GetUser().GetUserDeptArry(userid);
        }
        public string CheckUserCode(int UserID, string Code)
        {
            return GetUser().CheckUserCode(UserID, Code);
        }
        public string SaveUserArea(object UserId, object Data, object selAll)
        {
            return GetUser().UpdateUserArea(UserId, Data, selAll);
        }
        public string SearchOtherUsers(string id)
        {
            return APExternal.Encode(GetUser().SearchOtherUsers(id));
        }
        public string SaveUsers(object Data)
        {
            return GetUser().SaveUsers(APExternal.ToArrayList(Data));
        }

        public string SaveUserPower(object UserID, object Data)
        {
            return GetUser().SaveUserPower(UserID, Data);
        }
        public string UpdateUserPin(object Data, string userid)
        {
            return GetUser().UpdateUserPin(Data, userid);
        }
        public string GetUserAreas(string id)
        {
            return GetUser().GetUserAreas(id);
        }
        public string GetUserDept(string id)
        {
            return GetUser().GetUserDepts(id);
        }
        /// <summary>
        /// The object overloads of GetUserDepts and GetUserAreas convert a null id to "" and wrap
        /// the string result as {"data": ...} JSON. The string overloads return the raw text.
        /// </summary>
        public string GetUserDepts(object UserId)
        {
            string pUserId = APExternal.ToString(UserId, "");
            Hashtable hr = new Hashtable();
            hr["data"] = GetUserDept(pUserId);

            return APExternal.Encode(hr);
        }
        public string GetUserAreas(object UserId)
        {

            string pUserId = APExternal.ToString(UserId, "");
            Hashtable hr = new Hashtable();
            hr["data"] = GetUserAreas(pUserId);
            return APExternal.Encode(hr);
        }
        public string GetAreas()
        {
            ArrayList Done = area.GetData("");
            return APExternal.Encode(Done);
        }
        /// <summary>
        /// Returns the area list with one synthetic node appended at the end: AreaID 0, id 0, a
        /// blank name and UPAreaID -1. This gives tree views an extra root entry that GetAreas does
        /// not include.
        /// </summary>
        public string GetAreas1()
        {
            ArrayList Done = area.GetData("");
            Hashtable ht = new Hashtable();
            ht["AreaID"] = 0;
            ht["AreaName"] = " ";
            ht["UPAreaID"] = -1;
            ht["id"] = 0;
            ht["img"] = "group.png";
            Done.Add(ht);
            return APExternal.Encode(Done);
        }
        public string GetAreas_a()
        {
            return APExternal.Encode(area.GetArea_a(""));
        }
        public string GetAreasWAll()
        {
            return APExternal.Encode(area.GetAllNode());
        }
        public string SaveArea(object data, object Removed)
        {
            return area.SaveData(data, Removed);
        }

        /// <summary>
        /// The department methods forward to APDept, which is created on the background thread.
        /// </summary>
        public int AddDept(string dept1, string dept2, string dept3, string dept4)
        {
            return dept.AddDept(dept1, dept2, dept3, dept4);
        }
        public string GetDept1Name(string dept1, string dept2, string dept3, string dept4)
        {
            return dept.GetDeptName(dept1, dept2, dept3, dept4);
        }
        public string GetDepts()
        {
            return APExternal.Encode(dept.GetData(""));
        }
        public string GetDepts_D()
        {
            return APExternal.Encode(dept.GetData_D(""));
        }
        public ArrayList GetDept()
        {
            return dept.GetDept();
        }
        public string GetDeptAll()
        {
            return APExternal.Encode(dept.GetAllData());
        }
        public string SaveDepartment(object data, object Removed)
        {
            return dept.SaveData(data, Removed);
        }

        public string SearchJobs(APPage page)
        {
            return job.GetLikeData(page);
        }
        public string GetJob(object id)
        {
            return job.GetJob(id);
        }
        public string RemoveJob(object Id)
        {
            return job.RemoveData(Id);
        }
        public string SaveJob(object data)
        {
            // Passes an empty removal list, so saving a single job through this path never removes
            // any job.
            return job.SaveData(data, new ArrayList());
        }
        public string GetJobs()
        {
            return APExternal.Encode(job.GetData(""));
        }
        public string GetJobs_J()
        {
            return APExternal.Encode(job.GetData_J(""));
        }

        /// <summary>
        /// The SaveLog overloads differ only in parameters and all forward to TSysLog, which is
        /// null until the background thread creates it. BatchEditEmps relies on the (Log, Caption,
        /// result) form.
        /// </summary>
        public void SaveLog(string Caption, bool result, ArrayList oldObj, Hashtable newObj)
        {
            log.SaveLog(Caption, result, oldObj, newObj);
        }

        public void SaveLog(string Log, string Caption, bool result)
        {
            log.SaveLog(Log, Caption, result);
        }

        public void SaveLog(string Caption, bool result, Hashtable oldObj, Hashtable newObj)
        {
            log.SaveLog(Caption, result, oldObj, newObj);
        }

        public void SaveLog(string Log, string Caption, string computer, string usercode, bool result)
        {
            log.SaveLog(Log, Caption, computer, usercode, result);
        }
        public void SaveExceptLog(string Caption, string Detail)
        {
            log.SaveExceptLog(Caption, Detail);
        }
        public void SaveSystemLog(string Caption, string Log, bool result)
        {
            log.SaveSystemLog(Caption, Log, result);
        }

        /// <summary>
        /// The log search returns a table that is encoded to JSON here.
        /// </summary>
        public string SearchLogs(APPage page, string FrmDate, string ToDate)
        {
            Hashtable hs = log.SearchLogs(page, FrmDate, ToDate);
            return APExternal.Encode(hs);
        }

        /// <summary>
        /// Scheduling and attendance display forward a DataSet and time range to their handlers and
        /// return the resulting DataTable unchanged.
        /// </summary>
        public DataTable SchedulingShow(DataSet data, DateTime STime, DateTime ETime)
        {
            return scheduling.SchedulingShow(data, STime, ETime);
        }

        public DataTable KQHandleShow(DataSet data, DateTime STime, DateTime ETime)
        {
            return kqhandle.KQHandleShow(data, STime, ETime);
        }

        public void UpdateKQInfo(string json)
        {
            kqInfo.UpdateKQInfo(json);
        }

        public void RemoveKQInfo(string json)
        {
            kqInfo.RemoveKQInfo(json);
        }

        public string GetKQInfo(APPage page)
        {
            return APExternal.Encode(kqInfo.GetKQInfo(page));
        }

        /// <summary>
        /// GetKQTimeTable, SaveCard and RemoveCard parse the JSON into a Hashtable before calling
        /// KQInfo. The other attendance methods pass the raw JSON string through.
        /// </summary>
        public string GetKQTimeTable(string json)
        {
            return kqInfo.GetKQTimeTable(APExternal.ToHashtable(json));
        }
        public void UpdateKQInfoNote(string json)
        {
            kqInfo.UpdateNote(json);
        }
        public string GetKQCard(string json)
        {
            return kqInfo.GetKQCard(json);
        }

        public void BulkCopyKQInfo(string json)
        {
            kqInfo.BulkCopyKQInfo(json);
        }

        public void BulkCopyKQInfoNoThread(string json)
        {
            kqInfo.BulkCopyKQInfoNoThread(json);
        }

        /// <summary>
        /// Always passes false as the fourth argument of QueryKQInfo, and apPage may be omitted, in
        /// which case null is forwarded.
        /// </summary>
        public Hashtable QueryKQInfo(string json, string key, APPage apPage = null)
        {
            return kqInfo.QueryKQInfo(json, key, apPage, false);
        }

        public Hashtable QueryKQInfoCount(string json, string key, APPage apPage = null)
        {
            return kqInfo.QueryKQInfoCount(json, key, apPage);
        }

        public ArrayList QueryKQInfoSummary(string json, string key, string tableType, string ShowValueType)
        {
            return kqInfo.QueryKQInfoSummary(json, key, tableType, ShowValueType);
        }

        public void RecalculationKQ(string json)
        {
            kqInfo.RecalculationKQ(json);
        }

        public Hashtable GetKQInfoCount(string json, string key)
        {
            return kqInfo.GetKQInfoCount(json, key);
        }
        public void SaveCard(string json)
        {
            kqInfo.SaveCard(APExternal.ToHashtable(json));
        }
        public void RemoveCard(string json)
        {
            kqInfo.RemoveCard(APExternal.ToHashtable(json));
        }

        /// <summary>
        /// The time-standard, time-system and time-field methods forward to their handlers, all of
        /// which are created on the background thread.
        /// </summary>
        public string GetTimeFieldList(string TimeStandID)
        {
            return timestand.GetTimeFieldList(TimeStandID);
        }

        public string QueryObjectTimeSystemList(string json)
        {
            return timesystem.QueryObjectTimeSystemList(json);
        }

        public void RemoveTimeSystem(string ID)
        {
            timesystem.RemoveTimeSystem(ID);
        }

        public string QueryObjectTimeSystem(string json)
        {
            return timesystem.QueryObjectTimeSystem(json);
        }

        public void InsertTimeStand(string json)
        {
            timestand.InsertTimeStand(json);
        }
        public void UpdateTimeStand(string json)
        {
            timestand.UpdateTimeStand(json);
        }

        public void DeleteTimeStand(string json)
        {
            timestand.DeleteTimeStand(json);
        }
        public void SaveTimeStandField(string json)
        {
            timestandfield.SaveTimeStandField(json);
        }
        public string GetTimeStandField(APPage page, string Select)
        {
            return timestandfield.GetTimeStandField(page, Select);
        }
        public string SearchTimeStandField(string id)
        {
            return timestandfield.SearchTimeStandField(id);
        }

        public void AddTimeSystem(string json)
        {
            timesystem.AddTimeSystem(json);
        }
        public void RemoveTimeStandItem(string id)
        {
            timestandfield.RemoveTimeStandItem(id);
        }

        public string GetTsList()
        {
            return timestand.GetTsList();
        }

        /// <summary>
        /// The leave and business-trip methods forward to AskRecess and Evect. The review methods
        /// take the reviewing user id before the record id.
        /// </summary>
        public string SearchRecess(APPage page)
        {
            return askrecess.SearchRecess(page);
        }


        public void SaveAskRecess(string json)
        {
            askrecess.SaveAskRecess(json);
        }
        public string SearchAskRecess(string id)
        {
            return askrecess.SearchAskRecess(id);
        }

        public void RemoveAskRecess(string id)
        {
            askrecess.RemoveAskRecess(id);
        }

        public string GetEvect(APPage page)
        {
            return evect.GetEvect(page);
        }

        public void SaveEvect(string json)
        {
            evect.SaveEvect(json);
        }
        public string SearchEvect(string id)
        {
            return evect.SearchEvect(id);
        }

        public void RemoveEvect(string id)
        {
            evect.RemoveEvect(id);
        }

        public void ReviewEvect(string Userid, string id)
        {
            evect.ReviewEvect(Userid, id);
        }

        public void UnReviewEvect(string Userid, string id)
        {
            evect.UnReviewEvect(Userid, id);
        }

        public void ReviewRecess(string Userid, string id)
        {
            askrecess.ReviewRecess(Userid, id);
        }

        public void ReviewRecessNG(string Userid, string id)
        {
            askrecess.ReviewRecessNG(Userid, id);
        }

        public void UnReviewRecess(string Userid, string id)
        {
            askrecess.UnReviewRecess(Userid, id);
        }


        /// <summary>
        /// The KQPo, KQOption and THoliday methods forward JSON or ids unchanged and return their
        /// handlers' strings or tables.
        /// </summary>
        public void SavePo(string json)
        {
            kqpo.SavePo(json);
        }

        public void RemovePo(string id)
        {
            kqpo.RemovePo(id);
        }


        public string GetKQPo(APPage page)
        {
            return kqpo.GetKQPo(page);
        }

        public string SearchKQPo(string id)
        {
            return kqpo.SearchKQPo(id);
        }

        public string QueryKQPoList(string id, string KQObject)
        {
            return kqpo.QueryKQPoList(id, KQObject);
        }

        public string GetTimeSystem(string type)
        {
            return timesystem.GetTimeSystem(type);
        }

        public string GetKQOption()
        {
            return kqoption.GetKQOption();
        }

        public void SaveOption(string json)
        {
            kqoption.SaveOption(json);
        }

        public void SaveHoliday(string json)
        {
            holiday.SaveHoliday(json);
        }

        public string GetHolidayList()
        {
            return holiday.GetHolidayList();
        }

        public string QueryStrKQPo(string id)
        {
            return kqpo.QueryStrKQPo(id);
        }

        

        public void DeleteHoliday(string id)
        {
            holiday.DeleteHoliday(id);
        }

        public DataTable GetGroupHolidayList(string strGroup, string time)
        {
            return holiday.GetGroupHolidayList(strGroup, time);
        }

        public void TimeFieldNodeMove(string ID, string Type)
        {
            timestandfield.TimeFieldNodeMove(ID, Type);
        }

        /// <summary>
        /// Both third-party accessors build a new handler bound to this mediator on every call, so
        /// nothing is shared between calls.
        /// </summary>
        public ThirdEDU GetThirdEDU()
        {
            return new ThirdEDU(this);
        }

        public ThirdESD GetThirdESD()
        {
            return new ThirdESD(this);
        }

        /// <summary>
        /// Reads the ESD modes straight from DALEvent rather than through a handler.
        /// </summary>
        public DataTable GetESDMode()
        {
            return DALEvent.GetESDMode();
        }

        /// <summary>
        /// Both remaining controller methods forward to the hardware list and throw if it was never
        /// created.
        /// </summary>
        public List<APControl> GetCreateHardware()
        {
            return controllist.GetCreateHardware();
        }

        public void SendAllControlStatus()
        {
            controllist.SendAllControlStatus();
        }
    }
}
