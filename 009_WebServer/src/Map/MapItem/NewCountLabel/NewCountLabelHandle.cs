/*
 * Keeps in-memory count labels for map objects and updates them from live access events. Load
 * reads label rows and their counted people from the database and builds MNewCountLabel objects
 * keyed by map object ID. AddOneEvent filters an event by type and by each label's MMapFilter,
 * then passes matching labels to AddOneEventHandle, which each variant overrides to decide who is
 * removed, who is counted and which temporary rows are rewritten. The clear and delete methods
 * change the database and memory, then call SetPass, which does nothing in the base and, in the
 * in-control variant, opens or forbids controller passage at the OutValue limit.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WebServer.DAL;
using WebServer.Map.MapItem.NewCountLabel.Model;

namespace WebServer.Map.MapItem.NewCountLabel
{
    public class NewCountLabelHandle
    {
        /// <summary>
        /// Database access for labels. The clear and delete methods also use it, so stored counts
        /// change alongside memory.
        /// </summary>
        protected DALNewCountLabel dalNewCountLabel = new DALNewCountLabel();


        /// <summary>
        /// Only the keys matter: AddOneEvent ignores any event whose type, as text, is not a key
        /// here.
        /// </summary>
        protected Hashtable eventID = new Hashtable();//记录需处理的事件


        /// <summary>
        /// Keyed by map object ID and rebuilt entirely on each Load.
        /// </summary>
        protected Dictionary<string, MNewCountLabel> LabelList = new Dictionary<string, MNewCountLabel>();
        /// <summary>
        /// Empty table holding only the temporary-count columns. Each event clones its schema to
        /// collect new rows before a single batch insert.
        /// </summary>
        protected DataTable AddTMapCountTempModel = new DataTable();
        protected string LabelType = "NewCountLabel";
        /// <summary>
        /// Reader number whose events count as presence: 0 in the base, in-control and area
        /// variants, 1 in the out variant. The card variant reassigns it for each label.
        /// </summary>
        protected byte CountReader = 0;
        /// <summary>
        /// SetEventID, the row schema and Load all run here, before any subclass constructor body.
        /// CountReader, which subclasses assign, is therefore set only after Load; Load does not
        /// read it.
        /// </summary>
        public NewCountLabelHandle(string labelType)
        {
            this.LabelType = labelType;
            this.SetEventID();
            this.AddTMapCountTempModel = EditEmplistSQL.AddColumns();
            this.Load();
        }
        /// <summary>
        /// Entry and exit event codes. AddOneEvent accepts only these types, and an override
        /// changes that set.
        /// </summary>
        public virtual void SetEventID()
        {
            //进入
            eventID["11"] = 0;//不启用
            eventID["20"] = 0;//普通
            eventID["22"] = 0;//多卡配合
            eventID["24"] = 0;//首卡
            eventID["26"] = 0;//远程开门开启
            eventID["32"] = 0;//双重认证1/4
            eventID["62"] = 0;//多卡配合确认
            //退出    
            eventID["10"] = 0;//不启用
            eventID["21"] = 0;//普通
            eventID["23"] = 0;//多卡配合
            eventID["25"] = 0;//首卡
            eventID["27"] = 0;//远程开门开启
            eventID["63"] = 0;//多卡配合确认
            eventID["33"] = 0;//双重认证1/4
        }

        /// <summary>
        /// 从数据库重新加载并转成C#类
        /// </summary>
        public virtual void Load()
        {
            // The list is emptied under the LabelList lock first, so a failed or empty query
            // leaves no labels and AddOneEvent then returns at once.
            try
            {
                lock (LabelList)
                {
                    LabelList.Clear();
                    var ds = dalNewCountLabel.GetAllNewCountLabel(LabelType);
                    if (ds == null || ds.Tables.Count == 0)
                        return;

                    var dtMap = ds.Tables[0];
                    // Table 0 holds one row per label and table 1 the counted people. A result
                    // with only one table throws here; the exception is logged and the list stays
                    // empty.
                    var dtMapEmp = ds.Tables[1];
                    foreach (DataRow dr in dtMap.Rows)
                    {
                        MNewCountLabel nc = new MNewCountLabel();
                        nc.mapObjID = APExternal.ToString(dr["id"], "");
                        nc.Name = APExternal.ToString(dr["Name"], "");
                        nc.UserID = APExternal.ToString(dr["UserID"], "");
                        
                        nc.MapType = APExternal.ToString(dr["MapType"], "");
                        var map_size = APExternal.ToString(dr["MapSize"], "");
                        nc.MapSize = APExternal.JsonToModel<MMapSize>(map_size);
                        var map_strings = APExternal.ToString(dr["MapString"], "");
                        nc.MapString = APExternal.JsonToModel<MMapString>(map_strings)  ;
                        nc.Filter = new MMapFilter();
                        var filter = APExternal.ToString(dr["Filter"], "");
                        nc.Filter.SetMapFilter(filter);
                        //表示已经创建了
                        nc.EmpList = new Dictionary<string, List<MMapCountEmp>>();
                        
                        if (nc.EmpIDList == null)
                            nc.EmpIDList = new Dictionary<string, int>();
                        else
                            lock (nc.EmpIDList)
                                nc.EmpIDList = new Dictionary<string, int>();


                        // Scans the whole person table for each label. Each matching row goes
                        // through AddMapCountEmpID, so a person listed twice for one label counts
                        // once in EmpIDList but twice in EmpCount.
                        var q = from t in dtMapEmp.AsEnumerable()
                                where APExternal.ToString(t["MapObjID"], "") == nc.mapObjID
                                select t;
                        if (q.Count() > 0)
                        {
                            foreach (var e in q)
                            {
                                nc.AddMapCountEmpID(APExternal.ToString(e["EmpID"], ""));
                            }
                        }
                        // A later row with the same id replaces the earlier label.
                        this.LabelList[nc.mapObjID] = nc;
                    }
                }
            }
            catch (Exception ex)
            {
                BaseLog.SetLog(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the distinct headcount (EmpIDList size), not EmpCount; an unknown ID gives 0.
        /// The card variant returns EmpCount instead.
        /// </summary>
        public virtual int GetEmpCount(string mapObjID)
        {
            if (this.LabelList.ContainsKey(mapObjID))
                return this.LabelList[mapObjID].EmpIDList.Count;
            else
                return 0;
        }

        /// <summary>
        /// 处理一条实时记录
        /// </summary>
        /// <param name="Data"></param>
        public virtual void AddOneEvent(RAcsEvent Data)
        {
            try
            {
                // With no labels loaded there is nothing to do, so the filter work is skipped.
                if (this.LabelList.Count == 0)
                    return;

                // EventType is compared as its ToString text against the keys set in SetEventID.
                if (!this.eventID.ContainsKey(Data.EventType.ToString()))
                    return;
                // A label is kept only if its filter accepts all six fields of the event. A null
                // Emp throws here; the catch below logs it.
                var q = from t in this.LabelList.Values
                        where t.Filter.IsMapFilter(APExternal.ToString(Data.EventType,""),
                        APExternal.ToString(Data.Emp.DeptID,""),
                        APExternal.ToString(Data.DoorID,""),
                        APExternal.ToString(Data.Emp.JobID,""),
                        APExternal.ToString(Data.Emp.EmployeeID,""),
                        APExternal.ToString(Data.ControlID,""))
                        select t;


                // No matching label means no database work for this event.
                if (q.Count() == 0)
                    return;
                AddOneEventHandle(q.ToList(), Data);
            }
            catch (Exception ex)
            {
                BaseLog.SetLog(ex.ToString());
            }
        }
        /// <summary>
        /// Base rule: for each matched label, the person is removed first, then added back only if
        /// the event came from CountReader. With CountReader 0, a swipe on reader 1 removes E1 and
        /// deletes its temporary row; a swipe on reader 0 removes E1, then adds E1 back and writes
        /// a fresh row. Labels skipped by DvReCard or IsNotCountDept are left untouched.
        /// </summary>
        public virtual void AddOneEventHandle(List<MNewCountLabel> vCountLabelList, RAcsEvent Data)
        {
            try
            {
                var empid = Data.Emp.EmpID;
                var mapobjids = new List<string>();
                // Clone copies only the columns, so this event starts with no rows.
                var AddTemp = AddTMapCountTempModel.Clone();

                foreach (var MapObj in vCountLabelList)
                {
                    //判断是否只统计出 或者进
                    if (MapObj.MapString.DvReCard == "1" && Data.Reader != CountReader)
                        continue;

                    // With IsNotCountDept set, this label ignores people whose DeptID is non-zero.
                    if(APExternal.ToBoolean(MapObj.MapString.IsNotCountDept) && Data.Emp.DeptID != 0)
                        continue;

                    mapobjids.Add(MapObj.mapObjID);
                    // The person is removed before the reader is checked, so an event from another
                    // reader acts as leaving.
                    MapObj.DeleteMapCountEmpID(empid);

                    if (Data.Reader == CountReader)
                    {

                        DataRow dr = AddTemp.NewRow();
                        dr["MapObjID"] = MapObj.mapObjID;
                        dr["isAlarm"] = false;
                        dr["EmpID"] = empid;
                        dr["EventType"] = Data.EventType;
                        dr["EventStamp"] = Data.SaveTimeStamp;
                        dr["EventTime"] = Data.Datetime.ToString(AcsSystem.AcsTime.TimeLongFormat);
                        dr["SysTime"] = DateTime.Now.ToString(AcsSystem.AcsTime.TimeLongFormat);
                        dr["ControlID"] = Data.ControlID;
                        dr["DoorID"] = Data.DoorID;
                        dr["Reader"] = Data.Reader;
                        dr["Field"] = MapObj.MapString.Field;
                        dr["ByGroup"] = MapObj.MapString.Groups;
                        dr["Name"] = Data.Emp.EmployeeName;

                        AddTemp.Rows.Add(dr);

                        // Memory is updated label by label, while the database write waits until
                        // every label is processed.
                        MapObj.AddMapCountEmpID(empid);


                    }
                }
                

                //删除临时表数据
                EditEmplistSQL.DeleteTMapCountTemp(empid, mapobjids);

                // The delete above clears this person's old rows for every handled label. Only a
                // CountReader event then inserts the fresh batch, so the person ends with one row
                // per label they are counted in.
                if (Data.Reader == CountReader)
                    EditEmplistSQL.BatchAddTMapCountTemp(AddTemp);
            }
            catch (Exception ex)
            {
                BaseLog.SetLog(ex.ToString());
            }

        }

        /// <summary>
        /// Resets one label: deletes its stored counts, empties memory, reruns SetPass (in the
        /// in-control variant a count of 0 reopens passage for any positive limit), then resets
        /// group card state on each controller in the filter. isPullCmd true queues the reset
        /// through ControllerAddDistribute; false calls the controller hardware directly. An
        /// unknown mapObjID does nothing.
        /// </summary>
        public virtual void ClearOneMapObjEmpCount(string mapObjID, bool isPullCmd = false)
        {
            lock (LabelList)
            {
                if (LabelList.ContainsKey(mapObjID))
                {
                    dalNewCountLabel.ClearOneMapObjEmpCount(mapObjID);
                    var nc = LabelList[mapObjID];
                    lock (nc.EmpIDList)
                        nc.EmpIDList.Clear();
                    nc.EmpCount = 0;
                    SetPass(nc);
                    
                    foreach (var controlid in nc.Filter.Control)
                    {
                        try
                        {
                            if (isPullCmd)
                            {
                                WebServer.ControllerDistribute.ControllerAddDistribute.SetResetGroupCardState(controlid, nc.MapString.Groups);
                            }
                            else
                            {
                                var control = Mediator.GetMediator().GetControlByID(controlid);
                                // A non-numeric Groups value or a controller the mediator does not
                                // know makes this throw. The catch logs it and moves on to the
                                // next controller.
                                control.hardwareType.ResetGroupCardState(control.Data.Serial, Convert.ToByte(nc.MapString.Groups));
                            }
                        }
                        catch (Exception ex)
                        {
                            BaseLog.SetLog(ex.ToString());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 清除某个事实信息
        /// </summary>
        /// <param name="mapObjID"></param>
        /// <param name="empid"></param>
        public virtual void ClearOneMapObjEmpCount(string mapObjID, string empid)
        {
            // Removes one person from one label in both the database and memory. EmpCount is then
            // set back to the distinct count so the two counters agree, and SetPass is rerun.
            lock (LabelList)
            {
                if (LabelList.ContainsKey(mapObjID))
                {
                    dalNewCountLabel.DeleteAllMapObjOneEmpCount(mapObjID, empid);
                    LabelList[mapObjID].DeleteMapCountEmpID(empid);
                    // Example: EmpIDList {E1, E2, E3} with EmpCount 5; after removing E2, EmpCount
                    // becomes 2.
                    LabelList[mapObjID].EmpCount = LabelList[mapObjID].EmpIDList.Count();
                    SetPass(LabelList[mapObjID]);
                }
            }
           
        }
        /// <summary>
        /// 将删除的人员数据从数据库里删掉
        /// </summary>
        /// <param name="empid"></param>
        public virtual void DeleteAllMapObjOneEmpCountDB(string empid)
        {
            // Changes the database only. In-memory EmpIDList entries stay, so SetPass below
            // re-evaluates unchanged counts; DeleteAllMapObjOneEmpCount is the method that updates
            // memory. A null or empty ID is ignored.
            if (string.IsNullOrEmpty(empid))
                return;
            dalNewCountLabel.DeleteAllMapObjOneEmpCount(empid);
            foreach(var nc in LabelList.Values)
            {
                SetPass(nc);
            }
        }
        /// <summary>
        /// 当删除人员时，判断是否在某个 地图对象当中
        /// 如果在 删除数据
        /// 并判断事实数量为0 时 解顶区域对象
        /// </summary>
        /// <param name="empid"></param>
        public virtual void DeleteAllMapObjOneEmpCount(string empid)
        {
            // Changes memory only: removes the person from every label under both locks and reruns
            // SetPass. EmpCount is not changed. A null or empty ID is ignored.
            if (string.IsNullOrEmpty(empid))
                return;
            lock (LabelList)
            {

                // ToList takes a snapshot of the labels before the loop runs.
                this.LabelList.Values.ToList().ForEach(t => 
                {
                    lock (t.EmpIDList)
                        t.EmpIDList.Remove(empid);
                    SetPass(t);
                });
                
                
            }
        }

        /// <summary>
        /// Hook called after counts change. The base does nothing; the in-control variant drives
        /// controller passage from the count.
        /// </summary>
        public virtual void SetPass(MNewCountLabel nc)
        {
            
        }
        /// <summary>
        /// Reapplies SetPass to every loaded label, without taking the LabelList lock.
        /// </summary>
        public virtual void LoadSetPass()
        {
            foreach (var nc in LabelList.Values)
            {
                SetPass(nc);
            }
        }
    }

    /// <summary>
    /// Variant that counts entries on reader 0 and, after each label it handles, calls SetPass to
    /// open or forbid controller passage.
    /// </summary>
    public class NewCountLabelHandleInControl : NewCountLabelHandle
    {
        public NewCountLabelHandleInControl(string labelType) : base(labelType)
        {
            this.CountReader = 0;
        }
        
        /// <summary>
        /// Same remove-then-add flow as the base, but without the IsNotCountDept check. SetPass
        /// runs for each label not skipped by DvReCard, so an exit that drops the count below
        /// OutValue reopens passage at once.
        /// </summary>
        public override void AddOneEventHandle(List<MNewCountLabel> vCountLabelList, RAcsEvent Data)
        {
            try
            {
                var empid = Data.Emp.EmpID;
                var mapobjids = new List<string>();
                var AddTemp = AddTMapCountTempModel.Clone();

                foreach (var MapObj in vCountLabelList)
                {
                    //判断是否只统计出 或者进
                    if (MapObj.MapString.DvReCard == "1" && Data.Reader != CountReader)
                        continue;


                    mapobjids.Add(MapObj.mapObjID);
                    MapObj.DeleteMapCountEmpID(empid);

                    if (Data.Reader == CountReader)
                    {

                        DataRow dr = AddTemp.NewRow();
                        dr["MapObjID"] = MapObj.mapObjID;
                        dr["isAlarm"] = false;
                        dr["EmpID"] = empid;
                        dr["EventType"] = Data.EventType;
                        dr["EventStamp"] = Data.SaveTimeStamp;
                        dr["EventTime"] = Data.Datetime.ToString(AcsSystem.AcsTime.TimeLongFormat);
                        dr["SysTime"] = DateTime.Now.ToString(AcsSystem.AcsTime.TimeLongFormat);
                        dr["ControlID"] = Data.ControlID;
                        dr["DoorID"] = Data.DoorID;
                        dr["Reader"] = Data.Reader;
                        dr["Field"] = MapObj.MapString.Field;
                        dr["ByGroup"] = MapObj.MapString.Groups;
                        dr["Name"] = Data.Emp.EmployeeName;

                        AddTemp.Rows.Add(dr);
                        MapObj.AddMapCountEmpID(empid);
                    }
                    SetPass(MapObj);
                }
                

                //删除临时表数据
                EditEmplistSQL.DeleteTMapCountTemp(empid, mapobjids);

                if (Data.Reader == CountReader)
                    EditEmplistSQL.BatchAddTMapCountTemp(AddTemp);
            }
            catch (Exception ex)
            {
                BaseLog.SetLog(ex.ToString());
            }

        }

        /// <summary>
        /// Compares the distinct headcount with OutValue (default 10). With OutValue 3, the third
        /// counted person sends Mediator SetPass with false (the branch marked as forbidding doors)
        /// to every controller in the filter, turns the alarm on when OutputAlarm is 1, and copies
        /// LockDepartment. At two people the same calls go out with true and the alarm turns off.
        /// The calls repeat on every change, not only when the count crosses the limit.
        /// </summary>
        public override void SetPass(MNewCountLabel nc)
        {
            if (nc.EmpIDList.Count >= APExternal.ToInt(nc.MapString.OutValue, 10))
            {

                //设置区域对象下的门为禁止
                foreach (var controlid in nc.Filter.Control)
                {
                    try
                    {
                        string doorid = "0";
                        byte index = 0;
                        // Only the first door in the filter is used. Its cached DoorAddress 0 to 3
                        // maps to index 0, 2, 4 or 6; for example, address "2" gives 4. An unknown
                        // address, a missing cache entry or an empty door list leaves index 0.
                        if (nc.Filter.Door.Count > 0)
                        {
                            doorid = nc.Filter.Door[0];
                            var dicDoor = MemoryTBHandle.VDoor.GetCacheVDoor(doorid);
                            if (dicDoor != null)
                            {
                                doorid = APExternal.ToString(dicDoor["DoorAddress"], "0");
                                switch (doorid)
                                {
                                    case "0":
                                        index = 0;
                                        break;
                                    case "1":
                                        index = 2;
                                        break;
                                    case "2":
                                        index = 4;
                                        break;
                                    case "3":
                                        index = 6;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        // Groups goes through ToInt with default 0, so non-numeric text sends 0.
                        // Values over 255 make Convert.ToByte throw, and the exception is logged
                        // for this controller.
                        bool iscom = Mediator.GetMediator().SetPass("", 0, index, false, 0, controlid, Convert.ToByte(APExternal.ToInt(nc.MapString.Groups, 0)));

                        if (APExternal.ToInt(nc.MapString.OutputAlarm, 0) == 1)
                        {
                            Mediator.GetMediator().SetAlarm("", controlid, true);
                        }

                        // IsLimitEmpNum is cleared at the limit and set again below it. A
                        // controller the mediator does not know is skipped.
                        var control = Mediator.GetMediator().GetControlByID(controlid);
                        if (control != null)
                        {
                            control.Data.IsLimitEmpNum = false;
                            control.Data.LockDepartment = APExternal.ToBoolean(nc.MapString.LockDepartment);
                        }
                    }
                    catch (Exception ex)
                    {
                        BaseLog.SetLog(ex.ToString());
                    }
                }
            }
            else if (nc.EmpIDList.Count < APExternal.ToInt(nc.MapString.OutValue, 10))
            {

                // Below the limit: the same door index rule applies, SetPass goes out with true,
                // and the alarm turns off when OutputAlarm is 1. LockDepartment is not touched
                // here.
                foreach (var controlid in nc.Filter.Control)
                {
                    try
                    {
                        string doorid = "0";
                        byte index = 0;
                        if (nc.Filter.Door.Count > 0)
                        {
                            doorid = nc.Filter.Door[0];
                            var dicDoor = MemoryTBHandle.VDoor.GetCacheVDoor(doorid);
                            if (dicDoor != null)
                            {
                                doorid = APExternal.ToString(dicDoor["DoorAddress"], "0");
                                switch (doorid)
                                {
                                    case "0":
                                        index = 0;
                                        break;
                                    case "1":
                                        index = 2;
                                        break;
                                    case "2":
                                        index = 4;
                                        break;
                                    case "3":
                                        index = 6;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                        bool iscom = Mediator.GetMediator().SetPass("", 0, index, true, 0, controlid, Convert.ToByte(APExternal.ToInt(nc.MapString.Groups, 0)));


                        if (APExternal.ToInt(nc.MapString.OutputAlarm, 0) == 1)
                        {
                            Mediator.GetMediator().SetAlarm("", controlid, false);
                        }

                        var control = Mediator.GetMediator().GetControlByID(controlid);
                        if (control != null)
                        {
                            control.Data.IsLimitEmpNum = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        BaseLog.SetLog(ex.ToString());
                    }
                }
            }
        }
       
    }

    /// <summary>
    /// Variant that counts people per area. An event on a controller moves the person into the
    /// labels that list that controller and out of every label that does not.
    /// </summary>
    public class NewCountLabelHandleArea : NewCountLabelHandle
    {
        public NewCountLabelHandleArea(string labelType) : base(labelType)
        {
            this.CountReader = 0;
        }
        public override void AddOneEventHandle(List<MNewCountLabel> vCountLabelList, RAcsEvent Data)
        {
            try
            {
                // Labels with an empty Control list never pass IsContainsControlFilter, so they
                // are dropped here.
                vCountLabelList = (from t in vCountLabelList
                                   where t.Filter.IsContainsControlFilter(APExternal.ToString(Data.ControlID, ""))
                                   select t).ToList();

                if (vCountLabelList.Count() == 0)
                    return;

                var empid = Data.Emp.EmpID;
                var mapobjids = new List<string>();
                var AddTemp = AddTMapCountTempModel.Clone();

                foreach (var MapObj in vCountLabelList)
                {
                    //判断是否只统计出 或者进?
                    if (MapObj.MapString.DvReCard == "1" && Data.Reader != CountReader)
                        continue;


                    mapobjids.Add(MapObj.mapObjID);
                    MapObj.DeleteMapCountEmpID(empid);
                    //判断是否处于边界内
                    bool isboundary = true;
                    // With IsBoundary "1", only reader 0 adds the person back and any other reader
                    // leaves them removed. Otherwise any reader that passes the DvReCard check
                    // counts.
                    if (MapObj.MapString.IsBoundary == "1" && Data.Reader != 0)
                    {
                        isboundary = false;
                    }
                    if (isboundary)
                    {
                        DataRow dr = AddTemp.NewRow();
                        dr["MapObjID"] = MapObj.mapObjID;
                        dr["isAlarm"] = false;
                        dr["EmpID"] = empid;
                        dr["EventType"] = Data.EventType;
                        dr["EventStamp"] = Data.SaveTimeStamp;
                        dr["EventTime"] = Data.Datetime.ToString(AcsSystem.AcsTime.TimeLongFormat);
                        dr["SysTime"] = DateTime.Now.ToString(AcsSystem.AcsTime.TimeLongFormat);
                        dr["ControlID"] = Data.ControlID;
                        dr["DoorID"] = Data.DoorID;
                        dr["Reader"] = Data.Reader;
                        dr["Field"] = MapObj.MapString.Field;
                        dr["ByGroup"] = MapObj.MapString.Groups;
                        dr["Name"] = Data.Emp.EmployeeName;

                        AddTemp.Rows.Add(dr);

                        MapObj.AddMapCountEmpID(empid);
                    }
                }
                //判断是否在不同区域间进行转移
                var q = from t in this.LabelList.Values
                        where !t.Filter.IsContainsControlFilter(APExternal.ToString(Data.ControlID, ""))
                        select t;
                // Every loaded label not tied to this controller loses the person, including
                // labels with empty Control lists, and their IDs join the temporary-row delete.
                // Example: E1 is counted in area A and swipes on a controller of area B; A's entry
                // and row are removed and B gains E1.
                foreach (var t in q)
                {
                    mapobjids.Add(t.mapObjID);
                    t.DeleteMapCountEmpID(empid);
                }

                //删除临时表数据
                EditEmplistSQL.DeleteTMapCountTemp(empid, mapobjids);

                // The batch is inserted whenever at least one row was built, rather than only when
                // the event came from a particular reader.
                if (AddTemp.Rows.Count > 0)
                    EditEmplistSQL.BatchAddTMapCountTemp(AddTemp);
            }
            catch (Exception ex)
            {
                BaseLog.SetLog(ex.ToString());
            }

        }
    }
    /// <summary>
    /// Variant that keeps a running swipe total. People are never removed, EmpCount grows with each
    /// counted swipe, and GetEmpCount returns that total.
    /// </summary>
    public class NewCountLabelHandleCard : NewCountLabelHandle
    {
        public NewCountLabelHandleCard(string labelType) : base(labelType)
        {
        }

        public override void AddOneEventHandle(List<MNewCountLabel> vCountLabelList, RAcsEvent Data)
        {
            try
            {
                var empid = Data.Emp.EmpID;
                var mapobjids = new List<string>();
                var AddTemp = AddTMapCountTempModel.Clone();

                foreach (var MapObj in vCountLabelList)
                {
                    // Field picks the counting reader for each label: "in" gives 0, "out" gives 1,
                    // and "all" gives 2, which accepts any reader. CountReader is shared and
                    // overwritten per label, so afterwards it holds the last label's value.
                    switch (MapObj.MapString.Field)
                    {
                        case "in":
                            this.CountReader = 0;
                            break;
                        case "out":
                            this.CountReader = 1;
                            break;
                        case "all":
                            this.CountReader = 2;
                            break;
                        default:
                            this.CountReader = 0;
                            break;
                    }
                    //判断是否只统计出 或者进
                    if (MapObj.MapString.DvReCard == "1" && Data.Reader != CountReader && this.CountReader != 2)
                        continue;
                    // Example: with Field "out", a swipe on reader 1 adds a row and raises
                    // EmpCount by one, while reader 0 adds nothing. EmpIDList keeps one entry per
                    // person but EmpCount counts every swipe, so three swipes by E1 raise EmpCount
                    // by 3.
                    if (Data.Reader == CountReader || this.CountReader == 2)
                    {

                        DataRow dr = AddTemp.NewRow();
                        dr["MapObjID"] = MapObj.mapObjID;
                        dr["isAlarm"] = false;
                        dr["EmpID"] = empid;
                        dr["EventType"] = Data.EventType;
                        dr["EventStamp"] = Data.SaveTimeStamp;
                        dr["EventTime"] = Data.Datetime.ToString(AcsSystem.AcsTime.TimeLongFormat);
                        dr["SysTime"] = DateTime.Now.ToString(AcsSystem.AcsTime.TimeLongFormat);
                        dr["ControlID"] = Data.ControlID;
                        dr["DoorID"] = Data.DoorID;
                        dr["Reader"] = Data.Reader;
                        dr["Field"] = MapObj.MapString.Field;
                        dr["ByGroup"] = MapObj.MapString.Groups;
                        dr["Name"] = Data.Emp.EmployeeName;

                        AddTemp.Rows.Add(dr);
                        MapObj.AddMapCountEmpID(empid);
                    }
                }

                // No DeleteTMapCountTemp call here, so earlier rows for the same person stay and
                // each counted swipe adds one more.
                if (AddTemp.Rows.Count > 0)
                    EditEmplistSQL.BatchAddTMapCountTemp(AddTemp);
            }
            catch (Exception ex)
            {
                BaseLog.SetLog(ex.ToString());
            }

        }


        /// <summary>
        /// Returns the running total rather than the distinct count used by the base.
        /// </summary>
        public override int GetEmpCount(string mapObjID)
        {
            if (this.LabelList.ContainsKey(mapObjID))
                return this.LabelList[mapObjID].EmpCount;
            else
                return 0;
        }

        /// <summary>
        /// Empty override: deleting a person leaves card totals and EmpIDList untouched in memory.
        /// </summary>
        public override void DeleteAllMapObjOneEmpCount(string empid)
        {

        }  
    }
    /// <summary>
    /// Base behaviour with reader 1 as the counting reader, so reader 1 events add people and
    /// reader 0 events only remove them.
    /// </summary>
    public class NewCountLabelHandleOut : NewCountLabelHandle
    {
        public NewCountLabelHandleOut(string labelType) : base(labelType)
        {
            this.CountReader = 1;
        }
    }
}
