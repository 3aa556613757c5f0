/*
 * Keeps an in-memory table of controllers keyed by ControlID, each paired with a driver chosen
 * from its model type, and routes commands, incoming frames and status changes between callers and
 * those drivers. The constructor loads the database rows before starting the listener and the
 * ten-second timer, so incoming frames and timeout checks find a filled table. Frames and
 * disconnects are matched by serial to a controller and handed to its driver, while the driver's
 * status, alarm and card callbacks come back here and go on to the event pool. Command methods
 * find controllers by ID or serial, run a driver call per door, area or serial, and answer with an
 * encoded success/msg table. The table has its own lock, and heartbeat times have a separate one.
 */
using AcsSystem;
using AcsTcp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using WebServer.Controller.DevicePermissions;

namespace WebServer
{
    /// <summary>
    /// 控制器列表：每条 TControl 记录按型号建一个驱动(THardwareType 子类)，
    /// 控制器经 AcsTcp 监听(APTcpClient)连入，按序列号把帧交给其驱动；Mediator 的控制器操作都经这里
    /// </summary>
    public class THardwareList
    {
        /// <summary>
        /// Handed to every driver and controller object; also used to show download logs and push
        /// the status list from SearchControl.
        /// </summary>
        private Mediator mediator;
        /// <summary>
        /// Receives alarm and card-read events and every status change that SendStatus pushes.
        /// </summary>
        private EventPool pool;
        /// <summary>
        /// ControlID to controller; every read or write goes through olock, and Reload replaces an
        /// entry by removing it and adding a fresh one.
        /// </summary>
        private Dictionary<int, APControl> list = new Dictionary<int, APControl>();
        /// <summary>
        /// Guards list; GetHardwareByIDNoLock exists for callers that already hold it.
        /// </summary>
        private readonly object olock = new object();
        /// <summary>
        /// Applied to each driver as it is created in AddControl; SetOEMCode changes it for both
        /// existing and later drivers.
        /// </summary>
        private int OEMCode = 23456;
        /// <summary>
        /// Kept in a field so the timer stays referenced and keeps firing for the life of this
        /// object.
        /// </summary>
        private Timer onlineTimer;
        /// <summary>心跳超时秒数（超时置离线）</summary>
        public static int OnlineTimeout = 60;
        /// <summary>
        /// Serial to the time of the last online status event; CheckOnline compares it with
        /// OnlineTimeout. Locked on itself because the timer callback and driver callbacks can
        /// touch it at the same time.
        /// </summary>
        private Dictionary<string, DateTime> lastHeart = new Dictionary<string, DateTime>();

        /// <summary>
        /// Order matters: Load fills the table before StartListener lets frames arrive, and the
        /// timer starts last.
        /// </summary>
        public THardwareList(Mediator _mediator, EventPool _pool)
        {
            mediator = _mediator;
            pool = _pool;
            Load();
            StartListener();
            // First check after 10 s, then every 10 s, so a silent controller is marked offline
            // between OnlineTimeout and OnlineTimeout + 10 seconds after its last heartbeat.
            onlineTimer = new Timer(o => CheckOnline(), null, 10000, 10000);
        }

        #region 驱动与连接
        /// <summary>按型号建驱动：TAP_X 建 APX（同 ReflexFactory.GetTcpBaseData 的命名），类名不同的型号在 switch 中</summary>
        public virtual IHardwareType CreateDriver(TControlType type)
        {
            // All three callbacks are bound to this instance, so every driver reports status,
            // alarms and card reads back through this list.
            OnStatusChange change = new OnStatusChange(OnStatusChange);
            OnAlarm alarm = new OnAlarm(OnAlarm);
            OnReadCard read = new OnReadCard(OnReadCard);
            // Models whose driver class name does not follow the TAP_X to APX rule are mapped here
            // and return early.
            switch (type)
            {
                case TControlType.TAP_Gate: return new APTcpCloudB(mediator, change, alarm, read);
                case TControlType.TAP_CloudC: return new APTcpCloudC(mediator, change, alarm, read);
                case TControlType.TAP_CloudC2Door: return new APTcpCloudC2Door(mediator, change, alarm, read);
                case TControlType.TAP_CloudC4Door: return new APTcpCloudC4Door(mediator, change, alarm, read);
                case TControlType.TAP_GateESD: return new APTcpGateESD(mediator, change, alarm, read);
                case TControlType.TAP_MfdQR: return new APAIOTcp(mediator, change, alarm, read);
            }
            // A name such as TAP_X splits into two parts and looks up WebServer.APX in this
            // assembly; a name with no underscore or more than one, or a value with no enum name
            // (empty string), gives no lookup.
            string[] names = (Enum.GetName(typeof(TControlType), type) ?? "").Split('_');
            Type t = names.Length == 2 ? typeof(THardwareList).Assembly.GetType("WebServer.AP" + names[1]) : null;
            // Falls back to AP1Door when no class is found; whichever class is used must have a
            // constructor taking (Mediator, OnStatusChange, OnAlarm, OnReadCard) or CreateInstance
            // throws.
            return (IHardwareType)Activator.CreateInstance(t ?? typeof(AP1Door), mediator, change, alarm, read);
        }

        /// <summary>读 TControl，建控制器与驱动</summary>
        public void Load()
        {
            // Rows are read before taking the lock, so the database call does not block lookups.
            ArrayList rows = DALHardware.GetHardware();
            lock (olock)
            {
                foreach (Hashtable row in rows)
                {
                    // Each row is tried on its own so one bad row is logged by serial and skipped
                    // while the rest still load.
                    try
                    {
                        AddControl(row);
                    }
                    catch (Exception e)
                    {
                        ControllerLog.SetLog("THardwareList.Load " + APExternal.ToString(row["Serial"], "") + ":" + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Callers must hold olock, as Load, Save and Reload do. The OEM code is set on the driver
        /// before its socket is created.
        /// </summary>
        private APControl AddControl(Hashtable row)
        {
            RController data = new RController(row);
            APControlStatus status = new APControlStatus(data.Serial, data.Enable);
            APControl control = new APControl(data, status, mediator);
            control.hardwareType = CreateDriver(data.ModeType);
            ControllerLog.SetLog("THardwareList " + data.Serial + " type " + (int)data.ModeType + ": " + control.hardwareType.GetType().Name);
            control.hardwareType.SetOEMCode(OEMCode);
            // A socket failure is only logged; the controller is still registered, so it still
            // shows in status lists and can be edited or reloaded.
            try
            {
                control.hardwareType.CreateSocket(data, data.Enable, new TOnDisconnect(OnDisconnect));
            }
            catch (Exception e)
            {
                ControllerLog.SetLog("CreateSocket " + data.Serial + ":" + e.Message);
            }
            // The indexer overwrites an existing entry with the same ControlID instead of
            // throwing, which Save and Reload rely on.
            list[data.ControlID] = control;
            return control;
        }

        /// <summary>开启控制器监听（配置 Server.Server/Port），帧按序列号交给驱动</summary>
        public void StartListener()
        {
            try
            {
                string ip = GlobalAPConfig.Server.DataModel.Server;
                int port = GlobalAPConfig.Server.DataModel.Port;
                // A port of zero or less starts no listener.
                if (port > 0)
                    APTcpClient.Start(ip, port, new TOnReceive(OnReceive), new TOnDisconnect(OnDisconnect));
            }
            catch (Exception e)
            {
                ControllerLog.SetLog("StartListener:" + e.Message);
            }
        }

        /// <summary>监听收到的帧：交给该序列号控制器的通讯对象(解密后进驱动)</summary>
        public void OnReceive(string serial, byte[] buffRX, int len, string remoteip, ITcp controllerTCPChanne)
        {
            // Frames from a serial with no loaded controller, or whose driver has no socket, are
            // dropped without a log.
            APControl control = GetHardwareBySerial(serial);
            if (control == null || control.hardwareType == null)
                return;
            TAbsTcpComm socket = control.hardwareType.GetSocket();
            if (socket == null)
                return;
            // The socket is given the channel that delivered this frame before it processes the
            // frame.
            socket.SetITcp(controllerTCPChanne);
            socket.OnReceive(serial, buffRX, len, remoteip, controllerTCPChanne);
        }

        /// <summary>
        /// Unknown serials are ignored; otherwise the driver handles its own disconnect.
        /// </summary>
        public void OnDisconnect(string serial)
        {
            APControl control = GetHardwareBySerial(serial);
            if (control != null && control.hardwareType != null)
                control.hardwareType.OnDisconnect(serial);
        }

        /// <summary>驱动回调：心跳(在线)、断线(离线)</summary>
        public void OnStatusChange(int type, RAcsEvent e, string from)
        {
            // Events with no serial, or for a controller not in the table, are ignored.
            if (e == null || string.IsNullOrEmpty(e.Serial)) return;
            APControl control = GetHardwareBySerial(e.Serial);
            if (control == null) return;
            APControlStatus s = control.Status;
            // Computed before the fields are overwritten. Example: a controller that was online
            // gets the blank event from CheckOnline (Online false), so changed is true and the new
            // status is pushed.
            bool changed = s.Online != e.Online || s.DoorStatus != e.DoorStatus;
            s.Online = e.Online;
            // Only online events refresh the heartbeat time and the detail fields; an offline
            // event changes Online alone and leaves the last known door state and version in
            // place.
            if (e.Online)
            {
                lock (lastHeart) lastHeart[e.Serial] = DateTime.Now;
                s.DoorStatus = e.DoorStatus;
                s.Datetime = e.Datetime;
                s.Ver = e.Ver;
                s.FuntionByte = e.FuntionByte;
                s.CardNumInPack = e.CardNumInPack;
                s.ESDOnline = e.ESDValues != null && e.ESDValues.ESDOnline;
                s.LiftDoorStatus = e.LiftDoorStatus;
            }
            // Repeated heartbeats with the same online and door state set IsStateChange false and
            // push nothing, which keeps the pool from being flooded.
            s.IsStateChange = changed;
            if (changed) SendStatus(control);
        }

        /// <summary>
        /// Exceptions are logged here so a failure in the pool does not propagate back into the
        /// driver callback or the timer.
        /// </summary>
        private void SendStatus(APControl control)
        {
            try
            {
                pool.Send2OtherObject(control.Data.Serial, new APControlStatus[] { control.Status }, 0, control.Data.ControlID);
            }
            catch (Exception e)
            {
                ControllerLog.SetLog("SendStatus:" + e.Message);
            }
        }

        /// <summary>心跳超时的控制器置离线</summary>
        private void CheckOnline()
        {
            // Iterates a snapshot so the table can change during the loop without breaking
            // enumeration.
            foreach (APControl c in GetCreateHardware())
            {
                // Already-offline controllers and TAP_Http controllers are never timed out here.
                if (!c.Status.Online || c.Data.ModeType == TControlType.TAP_Http) continue;
                DateTime t;
                bool has;
                lock (lastHeart) has = lastHeart.TryGetValue(c.Data.Serial, out t);
                // Controllers with no recorded heartbeat are never timed out. Example: with
                // OnlineTimeout 60, a last heartbeat 70 s ago marks the controller offline.
                if (has && (DateTime.Now - t).TotalSeconds > OnlineTimeout)
                {
                    // A new event carries Online false, so OnStatusChange marks the controller
                    // offline and pushes the change.
                    RAcsEvent e = new RAcsEvent();
                    e.Serial = c.Data.Serial;
                    OnStatusChange(0, e, "Timeout");
                }
            }
        }

        public void OnAlarm(string Serial, DateTime Datetime, byte Door, byte EventType, byte Reader)
        {
            pool.OnAlarmEvent(Serial, Datetime, Door, EventType, Reader);
        }

        public void OnReadCard(RAcsEvent data, out byte Reader, out bool Open)
        {
            pool.OnReadCardEvent(data, out Reader, out Open);
        }

        /// <summary>
        /// The new code is stored first so drivers created afterwards in AddControl also receive
        /// it.
        /// </summary>
        public void SetOEMCode(int code)
        {
            OEMCode = code;
            foreach (APControl c in GetCreateHardware())
                if (c.hardwareType != null) c.hardwareType.SetOEMCode(code);
        }
        #endregion

        #region 查找
        /// <summary>
        /// Linear scan over all controllers; empty or null serial returns null, and if two entries
        /// share a serial the first one found wins.
        /// </summary>
        public APControl GetHardwareBySerial(string serial)
        {
            if (string.IsNullOrEmpty(serial)) return null;
            lock (olock)
            {
                return list.Values.FirstOrDefault(c => c.Data.Serial == serial);
            }
        }

        public APControl GetHardwareByID(string id)
        {
            lock (olock)
            {
                return GetHardwareByIDNoLock(id);
            }
        }

        /// <summary>
        /// Caller must hold olock. A non-numeric id converts to 0, which finds the entry only if
        /// one is keyed 0.
        /// </summary>
        public APControl GetHardwareByIDNoLock(string id)
        {
            APControl c;
            list.TryGetValue(APExternal.ToInt(id, 0), out c);
            return c;
        }

        /// <summary>
        /// Returns a copy so callers can iterate it without holding the lock.
        /// </summary>
        public Dictionary<int, APControl> GetAllHardware()
        {
            lock (olock) return new Dictionary<int, APControl>(list);
        }

        public List<APControl> GetCreateHardware()
        {
            lock (olock) return list.Values.ToList();
        }

        /// <summary>
        /// The ID is preferred; empty, "0" and "-1" count as no ID, and a failed ID lookup also
        /// falls back to the serial.
        /// </summary>
        private APControl Find(object Serial, object ControlID)
        {
            APControl c = null;
            string id = APExternal.ToString(ControlID, "");
            if (id != "" && id != "0" && id != "-1") c = GetHardwareByID(id);
            if (c == null) c = GetHardwareBySerial(APExternal.ToString(Serial, ""));
            return c;
        }

        /// <summary>
        /// Every command reply is this encoded two-key table with success and msg.
        /// </summary>
        private static string Result(bool ok, string msg = "")
        {
            Hashtable ht = new Hashtable();
            ht["success"] = ok;
            ht["msg"] = msg;
            return APExternal.Encode(ht);
        }

        /// <summary>
        /// Non-list input is read as a string and parsed; a failed parse yields an empty list, so
        /// callers loop zero times.
        /// </summary>
        private static ArrayList ToList(object o)
        {
            if (o is ArrayList) return (ArrayList)o;
            ArrayList a = APExternal.ToArrayList(APExternal.ToString(o, ""));
            return a ?? new ArrayList();
        }
        #endregion

        #region 门操作
        /// <summary>
        /// Door "-1" runs the command on every door and reports success if any one door succeeded.
        /// Example: on a 4-door controller where only door 2 answers, the result is true. Any other
        /// value is parsed as one door address, with non-numbers becoming door 0.
        /// </summary>
        private string DoorCmd(object Serial, object ControlID, object DoorAddress, Func<APControl, byte, bool> cmd)
        {
            APControl c = Find(Serial, ControlID);
            if (c == null || c.hardwareType == null) return Result(false, "controller not found");
            string door = APExternal.ToString(DoorAddress, "0");
            bool ok;
            if (door == "-1")
            {
                ok = false;
                for (byte i = 0; i < c.hardwareType.GetDoorNumofControl(); i++) ok |= cmd(c, i);
            }
            else
            {
                ok = cmd(c, (byte)APExternal.ToInt(door, 0));
            }
            return Result(ok);
        }

        public string OpenDoor(object Serial, object ControlID, object DoorAddress)
        {
            return DoorCmd(Serial, ControlID, DoorAddress, (c, d) => c.hardwareType.Opendoor(c.Data, d));
        }

        public string CloseDoor(object Serial, object ControlID, object DoorAddress)
        {
            return DoorCmd(Serial, ControlID, DoorAddress, (c, d) => c.hardwareType.CloseDoor(c.Data, d));
        }

        public string OpenDoorLong(object Serial, object ControlID, object DoorAddress)
        {
            return DoorCmd(Serial, ControlID, DoorAddress, (c, d) => c.hardwareType.OpenDoorLong(c.Data, d));
        }

        public string LockORUnlock(object Serial, object ControlID, object DoorAddress, bool Lock)
        {
            return DoorCmd(Serial, ControlID, DoorAddress, (c, d) => c.hardwareType.LockDoor(c.Data, d, Lock));
        }

        /// <summary>data: 1 开始 0 解除</summary>
        public string SetFire(object Serial, object ControlID, object data)
        {
            // A data value of 1 passes (false, true) to the driver; any other value, including
            // missing, passes (true, false).
            APControl c = Find(Serial, ControlID);
            if (c == null) return Result(false, "controller not found");
            bool on = APExternal.ToInt(data, 0) == 1;
            return Result(c.hardwareType.SetFire(c.Data, !on, on));
        }

        public string SetAlarm(object Serial, object ControlID, object data)
        {
            APControl c = Find(Serial, ControlID);
            if (c == null) return Result(false, "controller not found");
            bool on = APExternal.ToInt(data, 0) == 1;
            return Result(c.hardwareType.SetAlarm(c.Data, !on, on));
        }

        /// <summary>
        /// Every serial is tried even after a failure; one unknown serial or failed reset makes the
        /// whole result false, and an empty list returns true.
        /// </summary>
        public string ReSet(object Serial)
        {
            bool ok = true;
            foreach (object s in SerialList(Serial))
            {
                APControl c = GetHardwareBySerial(APExternal.ToString(s, ""));
                ok &= c != null && c.hardwareType.Reset(c.Data.Serial);
            }
            return Result(ok);
        }

        public string Restart(object obj)
        {
            bool ok = true;
            foreach (object s in SerialList(obj))
            {
                APControl c = GetHardwareBySerial(APExternal.ToString(s, ""));
                ok &= c != null && c.hardwareType.Restart(c.Data.Serial);
            }
            return Result(ok);
        }

        /// <summary>
        /// Input starting with "[" is parsed as a list; otherwise it is split on commas with blanks
        /// dropped, so "A, B,,C" gives A, B, C.
        /// </summary>
        private static ArrayList SerialList(object o)
        {
            string s = APExternal.ToString(o, "");
            if (s.StartsWith("[")) return ToList(s);
            ArrayList a = new ArrayList();
            foreach (string x in s.Split(','))
                if (x.Trim() != "") a.Add(x.Trim());
            return a;
        }

        /// <summary>区域内控制器逐个执行</summary>
        private string AreaCmd(object AreaSel, Func<APControl, bool> cmd)
        {
            // Wrapping in commas makes matching exact: ",1,2," contains ",1," but not ",11,". An
            // empty selection becomes ",," and selects every controller.
            string areas = "," + APExternal.ToString(AreaSel, "") + ",";
            bool ok = true;
            foreach (APControl c in GetCreateHardware())
            {
                if (areas != ",," && !areas.Contains("," + c.Data.AreaID + ",")) continue;
                // Controllers that are disabled or have no driver are skipped and do not affect
                // the result; only ones that run count toward it.
                if (c.hardwareType == null || !c.Data.Enable) continue;
                ok &= cmd(c);
            }
            return Result(ok);
        }

        public string SetAreaLong(object AreaSel, string LoginUserID)
        {
            return AreaCmd(AreaSel, c => c.hardwareType.OpenDoorsLong(c.Data, c.hardwareType.GetDoorNumofControl()));
        }

        public string SetAreaDoor(object data, object AreaSel, string LoginUserID)
        {
            // 1, or an unparseable value, opens all doors; any other number closes them.
            int op = APExternal.ToInt(data, 1);
            return AreaCmd(AreaSel, c => op == 1 ? c.hardwareType.Opendoors(c.Data, c.hardwareType.GetDoorNumofControl()) : c.hardwareType.CloseDoors(c.Data, c.hardwareType.GetDoorNumofControl()));
        }

        public string SetAreaLock(object data, object AreaSel, string LoginUserID)
        {
            // 1 or unparseable locks; any other number unlocks.
            bool Lock = APExternal.ToInt(data, 1) == 1;
            return AreaCmd(AreaSel, c => c.hardwareType.LockDoors(c.Data, c.hardwareType.GetDoorNumofControl(), Lock));
        }

        public string SetAreaFire(object data, object AreaSel, string LoginUserID)
        {
            bool on = APExternal.ToInt(data, 1) == 1;
            return AreaCmd(AreaSel, c => c.hardwareType.SetFire(c.Data, !on, on));
        }

        public string SetAreaAlarm(object data, object AreaSel, string LoginUserID)
        {
            bool on = APExternal.ToInt(data, 1) == 1;
            return AreaCmd(AreaSel, c => c.hardwareType.SetAlarm(c.Data, !on, on));
        }
        #endregion

        #region 下载
        /// <summary>下载前：清批量包状态</summary>
        public void SandDownloadPreparation(string Serial)
        {
            APControl c = GetHardwareBySerial(Serial);
            if (c == null || c.hardwareType == null) return;
            // Pack index, cards in the pack and bytes written are zeroed so a batch download
            // starts with an empty first pack.
            basePack p = c.hardwareType.GetBasePack();
            if (p == null) return;
            p.PackIndex = 0;
            p.CardofPack = 0;
            p.nBytesWrite = 0;
        }

        /// <summary>人员行 → 下载结构</summary>
        public static REmpDownload ToEmpDownload(Hashtable Emp)
        {
            REmpDownload v = new REmpDownload();
            // Each field falls back to a default when the row lacks it, so partial rows from the
            // single-card path still convert.
            v.EmployeeID = (uint)APExternal.ToInt(Emp["EmployeeID"], 0);
            v.ACCESSID = APExternal.ToInt(Emp["ACCESSID"], 0);
            v.EmpID = APExternal.ToString(Emp["EmpID"], "");
            v.EmployeeName = APExternal.ToString(Emp["EmployeeName"], "");
            v.EmployeeCode = APExternal.ToString(Emp["EmployeeCode"], "");
            v.CardNo = APExternal.ToString(Emp["CardNo"], "0");
            // An empty card number is normalised to "0", the same value used below for people who
            // must not open doors.
            if (v.CardNo == "") v.CardNo = "0";
            v.pin = APExternal.ToString(Emp["pin"], "");
            v.China = APExternal.ToString(Emp["PersonCode"], "");
            v.QRCode = APExternal.ToString(Emp["QRCode"], "");
            v.phone = APExternal.ToString(Emp["Phone"], "");
            v.photo = APExternal.ToString(Emp["PhotoName"], "");
            v.PhotoBase64 = APExternal.ToString(Emp["PhotoBase64"], "");
            v.EndDate = APExternal.ToDate(Emp["EndDate"], new DateTime(2099, 12, 31));
            v.Deleted = APExternal.ToBoolean(Emp["Deleted"]);
            // A missing EmpEnable counts as enabled; only an explicit false disables the person.
            v.EmpEnable = Emp["EmpEnable"] == null || APExternal.ToBoolean(Emp["EmpEnable"]);
            v.ESDMode = APExternal.ToString(Emp["ESDMode"], "0,0,0,0");
            v.IsAdmin = APExternal.ToInt(Emp["IsAdmin"], 0);
            // Deleted or disabled people are still sent, but with card "0", so their record on the
            // controller is overwritten rather than left in place.
            if (v.Deleted || !v.EmpEnable) v.CardNo = "0";
            return v;
        }

        private byte[] GetTZ(APControl c, DeviceAcsHandle acs, REmpDownload v)
        {
            // At least four entries, or one per door when the controller has more. Example: a
            // 2-door controller gets 4 entries, an 8-door one gets 8.
            int n = Math.Max(4, (int)c.hardwareType.GetDoorNumofControl());
            byte[] tz = null;
            // Errors from the rights lookup are swallowed and fall through to the default below.
            try
            {
                if (acs != null)
                {
                    RDoorTZData d = acs.GetAcsByteArr((int)v.EmployeeID, v.ACCESSID);
                    if (d != null) tz = d.GetTZ();
                }
            }
            catch (Exception)
            {
            }
            // With no rights found, or rights that are all zero, every door gets value 1.
            if (tz == null || tz.All(b => b == 0))
            {
                tz = new byte[n];
                for (int i = 0; i < n; i++) tz[i] = 1;
            }
            return tz;
        }

        /// <summary>
        /// 向控制器下载人员：一人用单卡命令，多人用批量命令（每包 CardNumInPack 张）
        /// </summary>
        public void SendEmpToControl(string ControlID, string Serial, ArrayList table)
        {
            APControl c = Find(Serial, ControlID);
            if (c == null || c.hardwareType == null || table == null || table.Count == 0) return;
            DeviceAcsHandle acs = null;
            // If the rights handle cannot be built, acs stays null and GetTZ uses its default for
            // every person.
            try { acs = new DeviceAcsHandle(c); } catch (Exception) { }
            string serial = c.Data.Serial;
            // One record goes through the single-card command and skips the batch reset.
            if (table.Count == 1)
            {
                REmpDownload v = ToEmpDownload((Hashtable)table[0]);
                c.hardwareType.AddCard(serial, v, GetTZ(c, acs, v), (byte)(v.EmpEnable ? 1 : 0));
                return;
            }
            // The pack counters must be cleared before the first AddCards call or the batch would
            // continue from a previous download's position.
            SandDownloadPreparation(serial);
            bool isSend = false;
            for (int i = 0; i < table.Count; i++)
            {
                REmpDownload v = ToEmpDownload((Hashtable)table[i]);
                // The last flag tells the driver to send the final partial pack; it is passed for
                // both the send and final arguments.
                bool last = i == table.Count - 1;
                isSend = false;
                c.hardwareType.AddCards(serial, last, (UInt16)i, v, GetTZ(c, acs, v), (byte)(v.EmpEnable ? 1 : 0), ref isSend, last);
            }
            mediator.ShowLog(APExternal.SetShowString(DateTime.Now, c.Data.Name, "download " + table.Count), 0);
        }

        /// <summary>下载人员（ControlID 为 "0" 时按序列号找控制器）</summary>
        public void SentEmpAcsData(string ControlID, string Serial, ArrayList table)
        {
            // A ControlID of "0" or empty makes Find look the controller up by serial.
            SendEmpToControl(ControlID, Serial, table);
        }

        /// <summary>刷卡自动下载（APCode.SetDownLoadEmp）</summary>
        public void SentEmpAcsData(Hashtable emp, string Serial)
        {
            ArrayList a = new ArrayList();
            a.Add(emp);
            // An empty ControlID forces the serial lookup in Find.
            SendEmpToControl("", Serial, a);
        }

        /// <summary>控制器全部人员下载</summary>
        public bool DownloadCard(string serial)
        {
            APControl c = GetHardwareBySerial(serial);
            if (c == null) return false;
            // 本控制器的门：人员直接有门权限，或经权限组（TEmployee.ACCESSID / TEmpAccess.AccessNID）有门
            string doors = "SELECT DoorID FROM TDoor WHERE ControlID=" + c.Data.ControlID, groups = "SELECT AccessID FROM TAccessItems WHERE DoorID IN (" + doors + ")";
            // Selects people not marked deleted who reach this controller either through their
            // main group or through a TEmpAccess row naming the controller, one of its doors or
            // one of its groups.
            DataTable dt = DBSys.QueryDataTable("SELECT * FROM VEmployee WHERE ISNULL(Deleted,0)=0 AND (ACCESSID IN (" + groups + ") OR EmployeeID IN (SELECT EmployeeID FROM TEmpAccess WHERE ControlID=" + c.Data.ControlID + " OR DoorID IN (" + doors + ") OR AccessNID IN (" + groups + ")))");
            // Cards are cleared before sending, so the controller ends up holding only this set;
            // an empty result leaves it with no cards and still returns true.
            c.hardwareType.ClearAllCards(serial);
            SendEmpToControl(c.Data.ControlID.ToString(), serial, APExternal.DataTableToArrayList(dt));
            return true;
        }

        /// <summary>下发参数：时间、控制器参数、门参数</summary>
        public bool SendPara(string serial)
        {
            APControl c = GetHardwareBySerial(serial);
            if (c == null) return false;
            // Time, controller settings, then each door from the database. Because &= does not
            // short-circuit, every step runs even after a failure, and the result is false if any
            // step failed.
            bool ok = c.hardwareType.SetTime(serial, DateTime.Now);
            ok &= c.hardwareType.SetControl(c.Data);
            foreach (Hashtable d in DALHardware.GetControlDoor(c.Data.ControlID.ToString()))
                ok &= c.hardwareType.SetDoor(c.Data, new RDoor(d));
            return ok;
        }

        public string SetDownloadEmp(object data, object AreaSel, string LoginUserID)
        {
            bool ok = true;
            foreach (object o in ToList(data))
            {
                Hashtable h = o as Hashtable;
                // Each entry may be a table with a Serial key or a plain serial value; an unknown
                // serial makes the overall result false.
                ok &= DownloadCard(h != null ? APExternal.ToString(h["Serial"], "") : APExternal.ToString(o, ""));
            }
            return Result(ok);
        }

        public string SetDownloadSendPara(object data, object AreaSel, string LoginUserID)
        {
            bool ok = true;
            foreach (object o in ToList(data))
            {
                Hashtable h = o as Hashtable;
                ok &= SendPara(h != null ? APExternal.ToString(h["Serial"], "") : APExternal.ToString(o, ""));
            }
            return Result(ok);
        }

        public bool GetIsFaceControl(ArrayList controlList)
        {
            foreach (object o in controlList ?? new ArrayList())
            {
                Hashtable h = o as Hashtable;
                APControl c = h == null ? null : Find(h["Serial"], h["ControlID"]);
                // True as soon as any listed controller is TAP_HqFace or has a driver without a
                // TCP object; entries that are not tables or are not loaded are skipped.
                if (c != null && (c.Data.ModeType == TControlType.TAP_HqFace || !c.hardwareType.HasTcpObj()))
                    return true;
            }
            return false;
        }
        #endregion

        #region 控制器记录
        public string Save(object data)
        {
            Hashtable ht = data as Hashtable ?? APExternal.ToHashtable(data);
            if (ht == null) return Result(false);
            string id = APExternal.ToString(ht["id"], "");
            string serial = APExternal.ToString(ht["Serial"], "");
            // Rejects a serial already used by another record before anything is written.
            if (!CheckSerialOk(APExternal.ToInt(id, 0), serial)) return Result(false, "serial exists");
            // An empty or "0" id means a new controller; anything else is an update.
            if (id == "" || id == "0")
            {
                RController rc = new RController(ht);
                APControl c = new APControl(rc, new APControlStatus(serial, rc.Enable), mediator);
                c.InsertHardware(ht);
                c.hardwareType = CreateDriver(rc.ModeType);
                // One door row per driver door, with addresses from 0 and names from 1, each given
                // DoorTZNumOfController time-zone rows. Example: "Main" with 2 doors gives Main-1
                // at address 0 and Main-2 at address 1.
                int doors = c.hardwareType.GetDoorNumofControl();
                for (int i = 0; i < doors; i++)
                {
                    Hashtable d = new Hashtable(ht);
                    d["DoorAddress"] = i;
                    d["DoorName"] = rc.Name + "-" + (i + 1);
                    int doorId = c.hardwareType.InsertDoor(rc.ControlID, d, c);
                    for (int t = 0; t < c.hardwareType.DoorTZNumOfController(); t++)
                        DALHardware.InsertDoorTz(rc.ControlID, doorId, t);
                }
                // The saved row is read back so the in-memory record matches the database; the
                // submitted table is used if the read returns nothing.
                Hashtable row = DALHardware.GetController(rc.ControlID.ToString());
                lock (olock) AddControl(row ?? ht);
                return Result(true);
            }
            APControl old = GetHardwareByID(id);
            string oldSerial;
            // A loaded controller updates through its own object; one not in the table is updated
            // straight in the database. Either way Reload then rebuilds the entry.
            if (old != null) old.UpdateHardware(ht, out oldSerial);
            else DALHardware.UpdateHardware(ht);
            Reload(id);
            return Result(true);
        }

        private void Reload(string id)
        {
            Hashtable row = DALHardware.GetController(id);
            lock (olock)
            {
                APControl old;
                // The old driver is disconnected before its entry is dropped, so its connection is
                // closed before a new driver is created for the same serial.
                if (list.TryGetValue(APExternal.ToInt(id, 0), out old) && old.hardwareType != null)
                    old.hardwareType.Disconnect(old.Data.Serial);
                list.Remove(APExternal.ToInt(id, 0));
                // If the row no longer exists, the controller stays removed from the table.
                if (row != null && row.Count > 0) AddControl(row);
            }
        }

        public string EditParam(object data)
        {
            Hashtable ht = data as Hashtable ?? APExternal.ToHashtable(data);
            APControl c = ht == null ? null : GetHardwareByID(APExternal.ToString(ht["id"], ""));
            if (c == null) return Result(false);
            // Lift controllers take their own parameter layout; the result reflects whether the
            // controller accepted the new settings, not whether the edit was stored.
            if (c.Data.ModeType == TControlType.TAP_Lift) c.EditLiftParam(ht);
            else c.EditParam(ht);
            return Result(c.hardwareType.SetControl(c.Data));
        }

        public void EditESDParam(string ControlID, string EsdData)
        {
            APControl c = GetHardwareByID(ControlID);
            if (c != null) c.EditESDParam(ControlID, EsdData);
        }

        public string Remove(object Serial)
        {
            string serial = APExternal.ToString(Serial, "");
            APControl c = GetHardwareBySerial(serial);
            if (c == null) return Result(false);
            // Database removal, then driver disconnect, then removal from the table; an unknown
            // serial returns false and changes nothing.
            c.Remove(serial);
            if (c.hardwareType != null) c.hardwareType.Disconnect(serial);
            lock (olock) list.Remove(c.Data.ControlID);
            return Result(true);
        }

        private bool CheckSerialOk(int id, string serial)
        {
            // Negates DALHardware.CheckSerial, so Save goes ahead only when that call reports no
            // match.
            return !DALHardware.CheckSerial(id, serial);
        }

        public string CheckSerial(int id, string serial)
        {
            // "1" when the serial can be used for this id, "0" when it cannot.
            return CheckSerialOk(id, serial) ? "1" : "0";
        }

        public string GetStatusByID(string ControlID)
        {
            APControl c = GetHardwareByID(ControlID);
            return c == null ? "" : APExternal.Encode(StatusRow(c));
        }

        /// <summary>
        /// Shared by GetStatusByID and GetAllStatus, so both return the same keys.
        /// </summary>
        private Hashtable StatusRow(APControl c)
        {
            Hashtable ht = new Hashtable();
            ht["ControlID"] = c.Data.ControlID;
            ht["Serial"] = c.Data.Serial;
            ht["Name"] = c.Data.Name;
            ht["Online"] = c.Status.Online;
            ht["DoorStatus"] = c.Status.DoorStatus;
            ht["Enable"] = c.Data.Enable;
            ht["Ver"] = c.Status.Ver;
            ht["ESDOnline"] = c.Status.ESDOnline;
            return ht;
        }

        public string GetAllStatus()
        {
            ArrayList a = new ArrayList();
            foreach (APControl c in GetCreateHardware()) a.Add(StatusRow(c));
            return APExternal.Encode(a);
        }

        public void SendAllControlStatus()
        {
            // Pushes every controller's status whether or not it changed, unlike OnStatusChange.
            foreach (APControl c in GetCreateHardware()) SendStatus(c);
        }

        /// <summary>局域网搜索控制器（UDP 搜索由 SearchAllControl 完成，这里推送当前状态）</summary>
        public void SearchControl()
        {
            mediator.SendAllControlData(GetAllStatus());
        }

        private Hashtable AddOnline(Hashtable rs)
        {
            // Controllers not in the table are reported offline with door status 0.
            APControl c = GetHardwareByID(APExternal.ToString(rs["ControlID"], ""));
            rs["Online"] = c != null && c.Status.Online;
            rs["DoorStatus"] = c != null ? c.Status.DoorStatus : (byte)0;
            return rs;
        }

        public string Searchs(APPage page, object AreaSelect, bool Includedis, bool onlyEnble, bool isNoEnable)
        {
            ArrayList a = DALHardware.Searchs(page, APExternal.ToString(AreaSelect, ""), Includedis, onlyEnble, "", isNoEnable);
            foreach (Hashtable h in a) AddOnline(h);
            return APExternal.Encode(a);
        }

        public string SearchsPage(APPage page, object AreaSelect, bool Includedis, bool onlyEnble, bool isNoEnable)
        {
            Hashtable h = DALHardware.SearchsPage(page, APExternal.ToString(AreaSelect, ""), Includedis, onlyEnble, "", isNoEnable);
            // The data table is turned into a list of rows so each row can get live online and
            // door status before encoding.
            ArrayList a = h == null ? null : APExternal.DataTableToArrayList(h["data"] as DataTable);
            if (a != null)
            {
                foreach (Hashtable r in a) AddOnline(r);
                h["data"] = a;
            }
            return APExternal.Encode(h);
        }

        public Hashtable SearchsDT(APPage page, object AreaSelect, bool Includedis, bool onlyEnble, bool isNoEnable)
        {
            Hashtable h = new Hashtable();
            DataTable dt = DALHardware.SearchsDT(page, APExternal.ToString(AreaSelect, ""), Includedis, onlyEnble, "", isNoEnable);
            h["data"] = dt;
            // Total is the number of rows in the returned table.
            h["total"] = dt == null ? 0 : dt.Rows.Count;
            return h;
        }

        public string SearchChinaController(string UserID, string type)
        {
            return APExternal.Encode(DALHardware.SearchChinaController(UserID, type, ""));
        }

        public string SearchDoors(APPage page, object AreaSelect, bool Includedis)
        {
            return APExternal.Encode(DALHardware.SearchDoors(page, APExternal.ToString(AreaSelect, ""), Includedis, ""));
        }
        #endregion

        #region 门
        public void DoorNameFilter(ref ArrayList dataAll, string field)
        {
            // Rows are changed in place; rows that are not tables or whose serial is not loaded
            // keep their original value.
            foreach (object o in dataAll)
            {
                Hashtable h = o as Hashtable;
                if (h == null) continue;
                APControl c = GetHardwareBySerial(APExternal.ToString(h["Serial"], ""));
                if (c != null && c.hardwareType != null)
                    h[field] = c.hardwareType.GetDoorName(APExternal.ToString(h[field], ""), APExternal.ToInt(h["Reader"], 0));
            }
        }

        public void LiftDoorNameFilter(ref ArrayList dataAll, string field)
        {
            DoorNameFilter(ref dataAll, field);
        }

        /// <summary>事件补门信息（门名、控制器名、区域）</summary>
        public void SetDoorData(ref RAcsEvent data, string Serial, string Door)
        {
            // An unknown serial leaves the event untouched; door ID and name are filled only when
            // a matching door row is found.
            APControl c = GetHardwareBySerial(Serial);
            if (c == null) return;
            data.ControlID = c.Data.ControlID.ToString();
            data.ControlName = c.Data.Name;
            data.AreaID = c.Data.AreaID.ToString();
            Hashtable d = DALHardware.SearchControlDoor(Serial, Door);
            if (d != null)
            {
                data.DoorID = APExternal.ToString(d["DoorID"], "");
                data.DoorName = APExternal.ToString(d["DoorName"], "");
            }
        }

        public string SaveDoor(object Id, object data, object idoor)
        {
            Hashtable ht = data as Hashtable ?? APExternal.ToHashtable(data);
            if (ht == null) return Result(false);
            ht["DoorID"] = APExternal.ToString(Id, "");
            // The database is updated first; the stored row is then read back and sent to the
            // controller only if it is loaded. The reply is true regardless of the controller's
            // answer.
            DALHardware.UpdateDoor(ht);
            APControl c = GetHardwareByID(APExternal.ToString(ht["ControlID"], ""));
            if (c != null)
            {
                Hashtable row = DALHardware.GetDoor(APExternal.ToString(Id, ""));
                if (row != null) c.hardwareType.SetDoor(c.Data, new RDoor(row));
            }
            return Result(true);
        }

        public string GetDoorTZ(string id, string cid, string did)
        {
            Hashtable h = new Hashtable();
            h["ID"] = id; h["ControlID"] = cid; h["DoorID"] = did;
            return APExternal.Encode(DALHardware.GetDoorTZ(h));
        }

        public string GetDoorTZList(string Doorid, string controlid)
        {
            return APExternal.Encode(DALHardware.GetDoorTZ(Doorid));
        }

        public string SaveDoorTZ(object data, string id, string cid, string did)
        {
            Hashtable ht = data as Hashtable ?? APExternal.ToHashtable(data);
            if (ht == null) return Result(false);
            ht["id"] = id;
            DALHardware.UpdateDoorTZ(ht);
            APControl c = GetHardwareByID(cid);
            // The door's address comes from its database row; the time zone is sent only when both
            // the controller and the door are found.
            Hashtable door = DALHardware.GetDoor(did);
            if (c != null && door != null)
                c.hardwareType.AddTimeZone(c.Data.Serial, (byte)APExternal.ToInt(door["DoorAddress"], 0), new RDoorTZ(ht));
            return Result(true);
        }

        public string GetDoor(string data)
        {
            Hashtable ht = APExternal.ToHashtable(data) ?? new Hashtable();
            APControl c = GetHardwareByID(APExternal.ToString(ht["ControlID"], ""));
            // A loaded controller's driver formats the door; otherwise the raw database row is
            // encoded.
            if (c != null) return c.hardwareType.GetDoor(ht);
            return APExternal.Encode(DALHardware.GetDoor(APExternal.ToString(ht["DoorID"], "")));
        }

        public string GetDoorList(string arID)
        {
            return APExternal.Encode(DALHardware.GetControlDoor(arID));
        }

        public string GetLiftDoorList(string arID)
        {
            return APExternal.Encode(DALHardware.GetControlDoor(arID));
        }
        #endregion
    }
}
