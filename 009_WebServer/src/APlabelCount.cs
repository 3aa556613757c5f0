/*
 * Counts people for a map item. Events that pass the item's filter reach OnEmpList, which hands
 * them to the base OnSaveEmpList; the AddEmplist and RemoveEmpList overrides here add or remove a
 * per-employee row in m_data.Items and move m_data.Value by one, and Result shows that value.
 * After each counted event the value is checked against OutValue under CountType, and with
 * TagerLock set the doors of the filtered controllers are told through the mediator to block or
 * allow passage. In boundary mode a person counted here is also dropped from the user's other
 * boundary labels. With CancelSame set, a background loop removes duplicate rows per employee
 * every TestingTime milliseconds; changes to Items are made under a lock on Items.
 */
using System;
using System.Management;
using System.Data;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Collections.Generic;
using WebServer.Map;

namespace WebServer
{
    public class APlabelCount : TEmpList
    {

        /// <summary>
        /// Set once the cleanup loop is queued and not cleared in this class, so each instance
        /// starts at most one loop.
        /// </summary>
        bool isTesting = false;
        /// <summary>
        /// Pause between cleanup passes, in milliseconds (60000 is one minute).
        /// </summary>
        int TestingTime = 60000;


        public APlabelCount()
            : base()
        {
        }


        /// <summary>
        /// Registers the record with MapCountTempCorrect and queues TestingTask on a thread-pool
        /// thread, both only on the first call.
        /// </summary>
        void LoadTesting()
        {
            if (!isTesting)
            {
                isTesting = true;
                Map.MapItem.MapCountTempCorrect.AddTask(m_data);
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(TestingTask));
            }
        }

        /// <summary>
        /// Runs forever: each pass, under the Items lock, finds employees with more than one row,
        /// keeps each one's row with the latest SysTime and removes the others by their
        /// MapObjID_EventStamp key, then sets Value to the row count plus BeginValue. Example:
        /// three rows, two of them for one employee, with BeginValue 2 leave two rows and Value 4.
        /// Exceptions are swallowed so the loop keeps running.
        /// </summary>
        void TestingTask(object o)
        {
            while (true)
            {
                try
                {
                    lock (this.m_data.Items)
                    {
                    // ToList takes the ids before any row is removed, because Items cannot change
                    // while it is being enumerated; the same holds for the ToList below.
                    List<string> empids = (from g in m_data.Items.Values.GroupBy(x => x.EmpID).Where(g => g.Count() > 1) select g.Key).ToList();
                    if (empids.Count() > 0)
                    {
                        foreach (string empid in empids)
                        {
                            IOrderedEnumerable<RMapTempObj> dtsRMapTempObj = from t in this.m_data.Items.Values.Where(x => x.EmpID == empid) orderby t.SysTime descending select t;
                            int i = 0;
                            foreach (RMapTempObj d in dtsRMapTempObj.ToList())
                            {
                                if (i == 0)
                                {
                                    i++;
                                    continue;
                                }
                                this.m_data.Items.Remove(d.MapObjID + "_" + d.EventStamp);
                            }
                            // Value is recomputed from the remaining rows, so this pass also
                            // replaces whatever running total it had.
                            this.m_data.Value = this.m_data.Items.Count + APExternal.ToInt(APExternal.ToHashtable(this.m_data.MapString)["BeginValue"], 0);
                            this.m_data.Result = this.m_data.Value.ToString();
                        }
                        // Runs only in passes that found duplicates.
                        EditEmplistSQL.TestingMapCountProcess(this.m_data.id);
                    }
                    }
                }
                catch (Exception)
                {
                }
                System.Threading.Thread.Sleep(TestingTime);
            }

        }

        /// <summary>
        /// BeginValue is added on top of the value from the base load; CancelSame decides whether
        /// the cleanup task is registered with MapCountTempCorrect or removed from it.
        /// </summary>
        protected override void LoadItemSub(int index)
        {
            base.LoadItemSub(index);
            Hashtable ht = APExternal.ToHashtable(this.m_data.MapString);
            int BeginValue = APExternal.ToInt(ht["BeginValue"], 0);
            this.m_data.Value = this.m_data.Value + BeginValue;
            bool CancelSame = APExternal.ToBoolean(ht["CancelSame"]);
            if (CancelSame)
            {
                LoadTesting();
            }
            else
            {
                Map.MapItem.MapCountTempCorrect.DeleteTask(m_data.id);
            }
        }

        /// <summary>
        /// 事件驱动刷新类
        /// </summary>
        /// <returns></returns>
        public override bool OnEmpList(RAcsEvent Data, bool isInit, string guid = null)
        {
            // Order: read the options, skip the event for IsNotCountDept, re-type it in boundary
            // mode, let OnSaveEmpList update Items and Value, then publish Result and check the
            // limit. False means the event was skipped, not saved, or threw.
            try
            {
                //人数统计类型
                Hashtable ht = APExternal.ToHashtable(this.m_data.MapString);
                bool DvReCard = APExternal.ToBoolean(ht["DvReCard"]);
                bool CancelSame = APExternal.ToBoolean(ht["CancelSame"]);
                bool IsNotCountDept = APExternal.ToBoolean(ht["IsNotCountDept"]);
                // MapInOut is filled from the Field setting once and kept; RemoveEmpList2 reads it
                // to pick out rows.
                if (this.m_data.MapInOut == null)
                {
                    this.m_data.MapInOut = APExternal.ToString(ht["Field"], "");
                }
                // With IsNotCountDept set, only employees whose DeptID is 0 are counted.
                if (IsNotCountDept && Data.Emp.DeptID != 0)
                {
                    return false;
                }
                if (m_data.BoundaryMode && !this.m_data.IsBoundary)
                {
                    // A non-boundary label in boundary mode sets the event's type to 11 before it
                    // is saved.
                    Data.EventType = 11;
                }
                bool isNotFindItems = false;
                if (!OnSaveEmpList(Data, ht, CancelSame, DvReCard, "EmpID", Data.Emp.EmployeeName, ref isNotFindItems, guid))
                {
                    return false;
                }
                // A negative Value is shown as "0" while Value itself is kept; example: Value -2
                // gives Result "0".
                this.m_data.Result = this.m_data.Value < 0 ? "0" : this.m_data.Value.ToString();
                CheckResultValue(Data, isNotFindItems, isInit);
                return true;
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Rechecks the limit without an event: with TagerLock set and Value past OutValue under
        /// CountType, each HTTP-mode controller among the filtered doors and controls gets
        /// IsLimitEmpNum cleared and LockDepartment taken from the settings. An unknown CountType
        /// never triggers. Example: "&gt;" with OutValue 10 triggers at Value 10.
        /// </summary>
        public override void CheckResultValue()
        {
            try
            {
                //人数统计类型
                Hashtable ht = APExternal.ToHashtable(this.m_data.MapString);
                string CountType = APExternal.ToString(ht["CountType"], "");
                int OutValue = APExternal.ToInt(ht["OutValue"], 0);
                bool TagerLock = APExternal.ToBoolean(ht["TagerLock"]);
                bool LockDepartment = APExternal.ToBoolean(ht["LockDepartment"]);
                if (!TagerLock)
                    return;
                //超人数报警事件
                bool isOut = false;
                switch (CountType)
                {
                    case ">":
                        isOut = this.m_data.Value >= OutValue;
                        break;
                    case "<":
                        isOut = this.m_data.Value <= OutValue;
                        break;
                    case "=":
                        isOut = this.m_data.Value == OutValue;
                        break;
                    default:
                        break;
                }
                if (!isOut)
                {
                    return;
                }


                ArrayList cs = DBUtil.GetFieldFilter("Control", this.m_data.Filter);
                ArrayList ds = DBUtil.GetFieldFilter("Door", this.m_data.Filter);
                ArrayList ats = DALHardware.GetCtrlsWDoorAControl(ds, cs);
                foreach (Hashtable t in ats)
                {
                    string serial = APExternal.ToString(t["Serial"], "");
                    try
                    {
                        // The mediator is created here if missing; a failure for one serial is
                        // swallowed so the other controllers are still handled.
                        if (this.mediator == null) this.mediator = Mediator.CreateSingleInstance();
                        APControl c = this.mediator.GetControlBySerial(serial);
                        if (c.Data.ModeType == TControlType.TAP_Http)
                        {
                            c.Data.IsLimitEmpNum = false;
                            c.Data.LockDepartment = LockDepartment;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog(ex.ToString());
            }
        }

        /// <summary>
        /// ot means the limit is reached; rot starts as the caller's not-found flag and stays true
        /// only when Value is just back across the limit. Example for "&gt;" with OutValue 10:
        /// Value 10 sets ot, while Value 9 with rot passed in true keeps rot. With ot set, reader 1
        /// returns early for "&gt;" and "="; with rot set, reader 0 returns early for "&lt;" and
        /// "=", so no door command is sent.
        /// </summary>
        void CheckResultValue(RAcsEvent Data, bool rot, bool isInit)
        {
            try
            {
                //人数统计类型
                Hashtable ht = APExternal.ToHashtable(this.m_data.MapString);
                string CountType = APExternal.ToString(ht["CountType"], "");
                int OutValue = APExternal.ToInt(ht["OutValue"], 0);
                bool TagerLock = APExternal.ToBoolean(ht["TagerLock"]);
                bool ot = false;
                //超人数报警事件
                switch (CountType)
                {
                    case ">":
                        ot = this.m_data.Value >= OutValue;
                        rot &= OutValue - 1 == this.m_data.Value;
                        if (ot)
                        {
                            if (Data.Reader == 1) return;
                        }
                        break;
                    case "<":
                        ot = this.m_data.Value <= OutValue;
                        rot &= OutValue + 1 == this.m_data.Value;
                        if (rot)
                        {
                            if (Data.Reader == 0) return;
                        }
                        break;
                    case "=":
                        ot = this.m_data.Value == OutValue;
                        rot &= OutValue != this.m_data.Value;
                        if (ot)
                        {
                            if (Data.Reader == 1) return;
                        }
                        if (rot)
                        {
                            if (Data.Reader == 0) return;
                        }
                        break;
                    default:
                        break;
                }

                RunSetPass(isInit, TagerLock, Data, ot, rot);
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog(ex.ToString());
            }
        }

        /// <summary>
        /// Acts only for live events (isInit false) with TagerLock set; ot leads to OnPass with
        /// false and rot to OnPass with true, on the controllers matching the item's Control and
        /// Door filters.
        /// </summary>
        void RunSetPass(bool isInit, bool TagerLock, RAcsEvent Data, bool ot, bool rot)
        {
            if (!isInit & TagerLock)
            {

                ArrayList cs = DBUtil.GetFieldFilter("Control", this.m_data.Filter);
                ArrayList ds = DBUtil.GetFieldFilter("Door", this.m_data.Filter);
                ArrayList ats = DALHardware.GetCtrlsWDoorAControl(ds, cs);
                if (ot)
                {
                    OnPass(ats, Data, false);
                }
                if (rot)
                {
                    OnPass(ats, Data, true);
                }
            }
        }

        /// <summary>
        /// Calls mediator.SetPass on the event's door for each controller serial; a failure on one
        /// serial is swallowed so the rest still run.
        /// </summary>
        void OnPass(ArrayList Serials, RAcsEvent Data, bool pass)
        {
            foreach (Hashtable t in Serials)
            {
                string serial = APExternal.ToString(t["Serial"], "");
                try
                {
                    byte tempReder = Data.Reader;
                    // When allowing passage, readers 0 and 1 are swapped first, so the command
                    // goes to the other reader; example: reader 1 becomes 0. Other reader values
                    // pass through.
                    if (pass)
                    {
                        if (tempReder == 1) tempReder = 0;
                        else if (tempReder == 0) tempReder = 1;
                    }
                    this.mediator.SetPass(serial, Convert.ToByte(Data.Door),
                                tempReder, pass, 1, "", 0);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 检查是否重刷卡
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Field"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        protected override bool CheckRePass(RAcsEvent Data, string Field, string guid = null)
        {//true 重刷卡 
            // A repeat is a row with the same EmpID and Field. When found, the stored entry is
            // updated, the row takes the new event's type, stamp, times, controller, door and
            // reader, and true is returned with Value unchanged. No match, or an exception, gives
            // false.
            bool repass;
            IEnumerable<RMapTempObj> dts;
            RMapTempObj row;
            try
            {
                lock (this.m_data.Items)
                {
                    dts = this.m_data.Items.Values.Where(t => t.EmpID == Data.Emp.EmpID && t.Field == Field);
                    if (dts.Count() > 0)
                    {
                        row = dts.First<RMapTempObj>();
                        if (row.EmpID == null)
                        {
                            WebServerLog.SetLog("CheckRePass:1");
                        }
                        if (Data.Emp.EmpID == null)
                        {
                            WebServerLog.SetLog("CheckRePass:2");
                        }
                        if (row.Field == null)
                        {
                            WebServerLog.SetLog("CheckRePass:3");
                        }
                        if (Field == null)
                        {
                            WebServerLog.SetLog("CheckRePass:4");
                        }
                        if (row.EmpID == Data.Emp.EmpID && row.Field == Field)//检查重刷卡
                        {
                            DALMapItemSub.UpdateEmpListDT(row, Data, guid, m_data.IsBoundary);
                            // The row is removed before EventStamp changes, because its key is
                            // MapObjID_EventStamp; it is then stored again under the new stamp.
                            m_data.Items.Remove(row.MapObjID + "_" + row.EventStamp);
                            row.EventType = Data.EventType;
                            row.EventStamp = Data.SaveTimeStamp;
                            row.EventTime = Data.Datetime;
                            row.SysTime = DateTime.Now;
                            row.ControlID = Convert.ToInt32(Data.ControlID);
                            row.DoorID = Convert.ToInt32(Data.DoorID);
                            row.Reader = Data.Reader;
                            row.Field = Field;
                            m_data.Items[row.MapObjID + "_" + row.EventStamp] = row;
                            repass = true;
                        }
                        else
                        {
                            repass = false;
                        }
                    }
                    else
                    {
                        repass = false;
                    }
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog(ex.ToString());
                repass = false;
            }

            return repass;
        }




        /// <summary>
        /// 事件驱动刷新类
        /// </summary>
        /// <returns></returns>
        public override bool EventDispatch(ref RAcsEvent Data, string fhead, string guid = null)
        {
            //终端 门 映射
            if (!map.Filter.Filter(this.m_data.Filter, Data))
                return false;

            // Filtered events are handled as live (isInit false), so reaching the limit can send
            // door commands.
            return OnEmpList(Data, false, guid);
        }

        public override RMapRealData GetRealData()
        {
            // Result already holds the count, so the record is copied as it is.
            return new RMapRealData(this.m_data);
        }



        /// <summary>
        /// Under the Items lock the entry is saved through the boundary or the normal
        /// EditEmplistSQL3 call, a row is built from the event, added under its MapObjID_EventStamp
        /// key, and Value and Result go up by one. Dictionary.Add throws ArgumentException when
        /// that key already exists, and only MyException is caught here.
        /// </summary>
        public override void AddEmplist(ref RMapObject m_data, RAcsEvent Data, string Field, string ByGroup, string Name, string guid = null)
        {
            try
            {

                lock (m_data.Items)
                {
                    if (m_data.Items != null)
                    {
                        if (m_data.IsBoundary)
                        {
                            EditEmplistSQL3.AddBJEmplist(ref m_data, Data, Field, ByGroup, Name, guid);
                        }
                        else
                        {
                            EditEmplistSQL3.AddEmplist(ref m_data, Data, Field, ByGroup, Name, guid);
                        }
                        RMapTempObj row = new RMapTempObj();
                        row.MapObjID = m_data.id;
                        row.isAlarm = false;
                        row.EmpID = Data.Emp.EmpID;

                        // EmployeeID comes from the in-memory employee data and stays 0 when the
                        // employee is not found.
                        List<Hashtable> empData = MemoryTBHandle.VEmployee.GetEmpData(row.EmpID);
                        if (empData.Count > 0)
                        {
                            row.EmployeeID = APExternal.ToInt(empData[0]["EmployeeID"], 0);
                        }

                        row.EventType = Data.EventType;
                        row.EventStamp = Data.SaveTimeStamp;
                        row.EventTime = Data.Datetime;
                        row.SysTime = DateTime.Now;
                        row.ControlID = Convert.ToInt32(Data.ControlID);
                        row.DoorID = Convert.ToInt32(Data.DoorID);
                        row.Reader = Data.Reader;
                        row.Field = Field;
                        row.ByGroup = ByGroup;
                        row.Name = Name;
                        //添加到实时集合
                        m_data.Items.Add(row.MapObjID + "_" + row.EventStamp, row);
                        m_data.Value = m_data.Value + 1;
                        m_data.Result = m_data.Value.ToString();
                        // 处理边界模式
                        if (m_data.BoundaryMode)
                        {
                            BoundaryModeHandle(m_data, Data, row.ControlID, row.Reader, Field, guid);
                        }
                    }
                    else
                    {
                        WebServerLog.SetLog("AddEmplist:插入sql失败");
                    }
                }
            }
            catch (MyException ex)
            {
                WebServerLog.SetLog("AddEmplist:" + ex.ToString());
            }
        }

        /// <summary>
        /// Takes every boundary count label of this record's user through the mediator and, for
        /// each whose control filter lacks ControlID, deletes the employee from its stored list and
        /// its Items. Example: an event on controller 7 removes the person from every such label
        /// whose filter does not include 7.
        /// </summary>
        void BoundaryModeHandle(RMapObject m, RAcsEvent Data, int ControlID, byte Reader, string Field, string guid)
        {
            Mediator mediator = Mediator.CreateSingleInstance();
            TMapItem[] maps = mediator.GetCountLabelBJItem(m.UserID);
            IEnumerable<TMapItem> ds = maps.Where<TMapItem>(t => !t.m_data.intFilterControlID.Contains(ControlID));
            foreach (TMapItem d in ds)
            {
                EditEmplistSQL3.DeleteEmp(d.m_data.id, Data.Emp.EmpID, guid);
                DeleteBoundaryEmp(ref  d.m_data, Data.Emp.EmpID);
            }
        }


        /// <summary>
        /// Removes the employee's first row from that label and lowers its Value by one; nothing
        /// happens when the employee has no row there.
        /// </summary>
        void DeleteBoundaryEmp(ref RMapObject m_data, string empid)
        {
            lock (m_data.Items)
            {
                IEnumerable<RMapTempObj> ds = m_data.Items.Values.Where<RMapTempObj>(t => t.EmpID == empid);
                if (ds.Count() > 0)
                {
                    RMapTempObj row = ds.First<RMapTempObj>();
                    //删除
                    m_data.Items.Remove(row.MapObjID + "_" + row.EventStamp);
                    m_data.Value = m_data.Value - 1;
                    m_data.Result = m_data.Value.ToString();
                }
            }
        }


        /// <summary>
        /// Boundary cleanup runs first; the removal then looks for an "in" row whatever Field was
        /// passed, and RemoveEmpList2 switches that to "out" when MapInOut is out.
        /// </summary>
        public override void RemoveEmpList(ref RMapObject m_data, RAcsEvent Data,
             string Field, string guid = null, bool isBoundaryRemove = false, bool isCancelSame = true)
        {
            try
            {
                // 处理边界模式
                if (m_data.BoundaryMode)
                {
                    BoundaryModeHandle(m_data, Data, Convert.ToInt32(Data.ControlID), Data.Reader, Field, guid);
                }
                RemoveEmpList2(ref m_data, Data, "in", guid, isCancelSame);
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("RemoveEmpList:" + ex.ToString());
            }
        }

        /// <summary>
        /// Under the Items lock, removes the first row matching the employee and Field, lowers
        /// Value by one (it can go below zero), updates Result, then removes the stored entry
        /// through the boundary or the normal EditEmplistSQL3 call. With no matching row nothing
        /// changes.
        /// </summary>
        void RemoveEmpList2(ref RMapObject m_data, RAcsEvent Data, string Field, string guid = null, bool isCancelSame = true)
        {
            try
            {
                if (m_data == null || m_data.Items == null)
                {
                    WebServerLog.SetLog("RemoveEmpList:m_data isNull");
                }
                lock (m_data.Items)
                {
                    if (Data == null)
                    {
                        WebServerLog.SetLog("RemoveEmpList:3");
                    }
                    if (Data.Emp.EmpID == null)
                    {
                        WebServerLog.SetLog("RemoveEmpList:4");
                    }
                    if (Field == null)
                    {
                        WebServerLog.SetLog("RemoveEmpList:6");
                    }
                    if (m_data.id == null)
                    {
                        WebServerLog.SetLog("RemoveEmpList:8");
                    }
                    // Labels whose MapInOut is out look up rows under Field "out".
                    if (m_data.MapInOut == "out")
                    {
                        Field = "out";
                    }
                    IEnumerable<RMapTempObj> dts = m_data.Items.Values.Where<RMapTempObj>(t => t.EmpID == Data.Emp.EmpID && t.Field == Field);
                    if (dts.Count() > 0)
                    {
                        RMapTempObj row = dts.First<RMapTempObj>();
                        if (row != null)
                        {
                            if (row.EmpID == null)
                            {
                                WebServerLog.SetLog("RemoveEmpList:2");
                            }
                            if (row.Field == null)
                            {
                                WebServerLog.SetLog("RemoveEmpList:5");
                            }
                            if (row.EventStamp == null)
                            {
                                WebServerLog.SetLog("RemoveEmpList:7");
                            }
                            //删除
                            m_data.Items.Remove(row.MapObjID + "_" + row.EventStamp);

                            m_data.Value = m_data.Value - 1;

                            m_data.Result = m_data.Value.ToString();


                            if (m_data.IsBoundary)
                            {
                                EditEmplistSQL3.RemoveBJEmpList(ref m_data, row.EventStamp, m_data.id, guid, isCancelSame, row.EmpID);
                            }
                            else
                            {
                                EditEmplistSQL3.RemoveEmpList(ref m_data, row.EventStamp, m_data.id, guid, isCancelSame, row.EmpID);
                            }
                        }
                        else
                        {
                            WebServerLog.SetLog("RemoveEmpList:RMapTempObj row为null");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("RemoveEmpList:" + ex.ToString());
            }
        }


    }
}
