/*
 * Enforces per-group head-count limits at access devices and drives two alarm doors from the same
 * counts. CustomizedAcsVerification2Task reads an INI file once, builds one
 * BaseCustomizedAcsVerification2 per group, maps each listed device serial to its group, and
 * routes Verification calls to that group. Each group instance queries live counts through
 * DAL_CustomizedAcsVerification2. Verification refuses entry for the first two departments once
 * their sum reaches AlertValue. AlertPolling opens or closes door 0 (first two departments) and
 * door 1 (all four) on AlertDevice, and shows or hides a warning map object. A one-second
 * background loop per group times how long doors stay open and when to poll again.
 */
using AcsSystem;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WebServer.BaseTask.DAL;
using WebServer.ExternalData;
using WebServer.ExternalData.Model;

namespace WebServer.BaseTask.CustomizedTask
{
	/// <summary>
	/// 电网防偷渡验证2版
	/// </summary>
	public class BaseCustomizedAcsVerification2
	{
		/// <summary>
		/// Group number, set by the loader before Start; its text form selects the warning map
		/// object in LoadConfigData.
		/// </summary>
		public int groups = 0;
        /// <summary>
        /// Map names whose counts are queried: A and B form the pair checked by Verification and by
        /// door 0, and all four form the total for door 1.
        /// </summary>
        public string DeptA = "作业值";
        public string DeptB = "维修值";
        public string DeptC = "管理值";
        public string DeptD = "访客值";
        /// <summary>
        /// Compared with '&gt;=' in both Verification and AlertPolling, so a sum exactly equal to
        /// it already triggers.
        /// </summary>
        public int AlertValue = 10;
        /// <summary>
        /// AlertTime is the number of seconds a door stays open after an alert, and
        /// AlertIntervalTime the number of seconds after closing before counts are polled again;
        /// TimeTask1 counts both down by one each second.
        /// </summary>
        public int AlertTime = 300;
        public int AlertIntervalTime = 300;
        /// <summary>
        /// Serials of the devices this group guards; Verification lets every other serial through.
        /// </summary>
        public string[] AccDevice = new string[0];
        /// <summary>
        /// Device whose doors 0 and 1 are opened and closed as alarm outputs.
        /// </summary>
        public string AlertDevice = "";

        /// <summary>
        /// Guards Start so that the DAL object and the timer task are created once.
        /// </summary>
        private bool IsRun = false;
        /// <summary>
        /// Countdown state shared by TimeTask1 and AlertPolling: the Open counters hold seconds
        /// left before a door is closed, the Close counters seconds left before the next poll;
        /// suffix 1 is door 0 and suffix 2 is door 1.
        /// </summary>
        private int OpenDoorTimeCount1 = 0;
        private int OpenDoorTimeCount2 = 0;
        private int CloseDoorTimeCount1 = 0;
        private int CloseDoorTimeCount2 = 0;
        /// <summary>
        /// Id of this group's warning map object, empty when none was found, in which case
        /// SetMapObjHide does nothing.
        /// </summary>
        private string MapObjID = "";

        DAL_CustomizedAcsVerification2 dAL_CustomizedAcsVerification2;

        public void Start()
        {
            if (!IsRun)
            {
                IsRun = true;
                // IsRun is set first, so if LoadConfigData fails the error is logged and a later
                // Start does not retry.
                LoadConfigData();
            }
        }

        /// <summary>
        /// 加载ini数据
        /// </summary>
        private void LoadConfigData()
        {
            try
            {
                dAL_CustomizedAcsVerification2 = new DAL_CustomizedAcsVerification2(DeptA, DeptB, DeptC, DeptD);
                // Needs the DAL object built just above; the lookup passes the group number as
                // text.
                MapObjID = dAL_CustomizedAcsVerification2.QueryOverloadWarningMapObjID(groups.ToString());
                // Starts with the warning object hidden until AlertPolling finds a count at or
                // above the threshold.
                SetMapObjHide(true);
                // Only begins the countdown loop; the first poll comes from
                // CustomizedAcsVerification2Task.AlertPolling after all groups are loaded.
                Task.Factory.StartNew(TimeTask1);
            }
            catch (Exception ex)
            {
                TestLog.SetLog(ex.ToString());
            }
        }

        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="strDeptName"></param>
        /// <param name="strDeviceSerial"></param>
        /// <returns></returns>
        public bool Verification(string strDeptName, string strDeviceSerial)
        {

            try
            {
				// Only this group's devices are limited; a serial outside AccDevice passes.
				if (!AccDevice.Contains(strDeviceSerial))
				{
					return true;
				}
                //维修或作业值 进入人数
                if (strDeptName.Contains("维修") || strDeptName.Contains("作业"))
                {
                    // Department names containing neither keyword pass without a query. Example
                    // with AlertValue 10: counts 6 and 4 sum to 10, so entry is refused; 6 and 3
                    // sum to 9, so it is allowed.
                    DataTable dataTable = dAL_CustomizedAcsVerification2.QueryMapCount();
                    // A null or empty result is treated as no limit, and the person passes.
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        int old1 = int.Parse(dataTable.Rows[0][0].ToString());
                        int old2 = int.Parse(dataTable.Rows[0][1].ToString());
                        //人数小于预警值时可以过
                        if (old1 + old2 >= AlertValue)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
            }
            // Any exception, such as a non-numeric count or a DAL object that was never built,
            // ends here and refuses entry.
            return false;
        }

        /// <summary>
        /// 报警轮询处理
        /// </summary>
        public void AlertPolling()
        {
            try
            {
                // Polling is skipped until Start has run, and whenever the shared control switch
                // is anything other than "1".
                if (!IsRun || AcsSystem.GlobalAPConfig.CustomizedAcsVerification1.DataModel.IsControl != "1")
                {
                    return;
                }

                // Columns come back in DeptA, DeptB, DeptC, DeptD order; a missing row throws, and
                // the catch below leaves doors and timers as they were.
                DataTable dataTable = dAL_CustomizedAcsVerification2.QueryMapCount2();
                int old1 = int.Parse(dataTable.Rows[0][0].ToString());
                int old2 = int.Parse(dataTable.Rows[0][1].ToString());
                int old3 = int.Parse(dataTable.Rows[0][2].ToString());
                int old4 = int.Parse(dataTable.Rows[0][3].ToString());
                //维修或作业值 达到预警值
                if (old1 + old2 >= AlertValue)
                {
                    // Opening restarts the open countdown at AlertTime and clears any pending
                    // re-poll, so TimeTask1 closes the door AlertTime seconds from now.
                    OpenDoor(0);
                    OpenDoorTimeCount1 = AlertTime;
                    CloseDoorTimeCount1 = 0;
                    SetMapObjHide(false);
                }
                else
                {
                    // Below the threshold the door is closed and both counters are cleared, so no
                    // further poll happens until something calls AlertPolling again.
                    CloseDoor(0);
                    OpenDoorTimeCount1 = 0;
                    CloseDoorTimeCount1 = 0;
                    SetMapObjHide(true);
                }
                //总值 达到预警值
                if (old1 + old2 + old3 + old4 >= AlertValue) 
                {
                    // Door 1 uses the total of all four counts. Example with AlertValue 10 and
                    // counts 4, 5, 1, 0: the pair sums to 9, so door 0 closes; the total is 10, so
                    // door 1 opens.
                    OpenDoor(1);
                    OpenDoorTimeCount2 = AlertTime;
                    CloseDoorTimeCount2 = 0;
                    // This call runs after the one in the door 0 block, so the map object's final
                    // visibility follows the total-count check.
                    SetMapObjHide(false);
                }
                else
                {
                    CloseDoor(1);
                    OpenDoorTimeCount2 = 0;
                    CloseDoorTimeCount2 = 0;
                    SetMapObjHide(true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// MapObj隐藏、显示
        /// </summary>
        /// <param name="isHide"></param>
        private void SetMapObjHide(bool isHide)
        {
            // Skipped when no warning map object was found for this group.
            if (!string.IsNullOrEmpty(MapObjID))
            {
                Mediator.GetMediator().SetMapObjHide(MapObjID, isHide);
            }
        }

        /// <summary>
        /// 开门
        /// </summary>
        /// <param name="intDoorIndex"></param>
        private void OpenDoor(int intDoorIndex = 0)
        {
            // Passes the string "1" as the second argument; intDoorIndex selects door 0 or door 1
            // on AlertDevice.
            WebServer.Mediator.GetMediator().OpenDoorLong(AlertDevice, "1", intDoorIndex);
        }

        /// <summary>
        /// 关门
        /// </summary>
        /// <param name="intDoorIndex"></param>
        private void CloseDoor(int intDoorIndex = 0)
        {
            WebServer.Mediator.GetMediator().CloseDoor(AlertDevice, "1", intDoorIndex);
        }

        /// <summary>
        /// 1秒
        /// </summary>
        private void TimeTask1()
        {
            // Each tick, an open counter reaching zero closes its door and starts the matching
            // close counter. A close counter reaching zero calls AlertPolling, which reopens the
            // door if the counts are still high. Example with AlertTime and AlertIntervalTime both
            // 300: the door opens at second 0, closes at about 300, and counts are checked again
            // at about 600.
            bool closeDoor1 = false;
            while (true)
            {
                try
                {
                    closeDoor1 = false;
                    if (OpenDoorTimeCount1 > 0)
                    {
                        OpenDoorTimeCount1--;
                        if (OpenDoorTimeCount1 == 0)
                        {
                            CloseDoor(0);
                            CloseDoorTimeCount1 = AlertIntervalTime;
                        }
                    }
                    if (OpenDoorTimeCount2 > 0)
                    {
                        OpenDoorTimeCount2--;
                        if (OpenDoorTimeCount2 == 0)
                        {
                            CloseDoor(1);
                            CloseDoorTimeCount2 = AlertIntervalTime;
                        }
                    }
                    if (CloseDoorTimeCount1 > 0)
                    {
                        CloseDoorTimeCount1--;
                        if (CloseDoorTimeCount1 == 0)
                        {
                            // Records that this tick has already polled; one AlertPolling call
                            // refreshes both doors, so the second counter reaching zero in the
                            // same tick needs no second call.
                            closeDoor1 = true;
                            AlertPolling();
                        }
                    }
                    if (CloseDoorTimeCount2 > 0)
                    {
                        CloseDoorTimeCount2--;
                        if (CloseDoorTimeCount2 == 0)
                        {
                            if (!closeDoor1)
                            {
                                AlertPolling();
                            }
                        }
                    }
                }
                catch
                {
                }
                // The sleep is outside the try, so a failing tick still waits a second instead of
                // spinning.
                System.Threading.Thread.Sleep(1000);
            }
        }

    }

    /// <summary>
    /// 电网防偷渡验证2版
    /// </summary>
    public class CustomizedAcsVerification2Task
    {
        /// <summary>
        /// Maps a device serial to its group number as text; a serial listed in several groups ends
        /// up mapped to the last one.
        /// </summary>
        static Dictionary<string, string> SerialList = new Dictionary<string, string>();
        /// <summary>
        /// Maps a group number as text to its instance; filled by LoadConfigData, read by
        /// Verification and AlertPolling.
        /// </summary>
        static Dictionary<string, BaseCustomizedAcsVerification2> bcavList = new Dictionary<string, BaseCustomizedAcsVerification2>();

        private static bool IsRun = false;

        public static void Start()
        {
            // Runs only when the shared configuration selects mode "2", and at most once.
            if (AcsSystem.GlobalAPConfig.CustomizedAcsVerification1.DataModel.Open == "2")
            {
                if (!IsRun)
                {
                    IsRun = true;
                    LoadConfigData();
                }
            }
        }

        /// <summary>
        /// 加载ini数据
        /// </summary>
        private static void LoadConfigData()
        {
            try
            {
                string iniPath = AppDomain.CurrentDomain.BaseDirectory + "INI/CustomizedAcsVerification2Task.ini";
                // Without this file no groups are loaded, SerialList stays empty, and Verification
                // lets every device through.
                if (File.Exists(iniPath))
                {
                    TALSATOR.IniHandle mf = new TALSATOR.IniHandle(iniPath);
                    string section = "base";
                    // The group count defaults to 10. Groups are numbered from 1, and each reads
                    // its own section named "groups" plus the number, e.g. groups3.
                    int groups = APExternal.ToInt(mf.IniReadValue(section, "groups"), 10);
                    for (int i = 1; i <= groups; i++)
                    {
                        BaseCustomizedAcsVerification2 bcav = new BaseCustomizedAcsVerification2();

                        bcav.groups = i;

                        section = "groups" + i.ToString();
                        bcav.DeptA = APExternal.ToString(mf.IniReadValue(section, "DeptA"));
                        bcav.DeptB = APExternal.ToString(mf.IniReadValue(section, "DeptB"));
                        bcav.DeptC = APExternal.ToString(mf.IniReadValue(section, "DeptC"));
                        bcav.DeptD = APExternal.ToString(mf.IniReadValue(section, "DeptD"));
                        bcav.AlertValue = APExternal.ToInt(mf.IniReadValue(section, "AlertValue"), 10);
                        bcav.AlertTime = APExternal.ToInt(mf.IniReadValue(section, "AlertTime"), 300);
                        bcav.AlertIntervalTime = APExternal.ToInt(mf.IniReadValue(section, "AlertIntervalTime"), 300);
                        string _accDevice = APExternal.ToString(mf.IniReadValue(section, "AccDevice"));
                        // Serials are split on commas without trimming; an empty value splits into
                        // one empty string, which is registered like any other serial.
                        bcav.AccDevice = _accDevice.Split(',');
                        foreach (string s in bcav.AccDevice)
                        {
                            SerialList[s] = i.ToString();
                        }
                        bcav.AlertDevice = APExternal.ToString(mf.IniReadValue(section, "AlertDevice"));
                        // Start runs before the instance is added to bcavList.
                        bcav.Start();

                        bcavList[i.ToString()] = bcav;
                    }
                    // One poll after all groups are loaded sets the initial door and map-object
                    // state.
                    AlertPolling();
                }
            }
            catch (Exception ex)
            {
                TestLog.SetLog(ex.ToString());
            }
        }

        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="strDeptName"></param>
        /// <param name="strDeviceSerial"></param>
        /// <returns></returns>
        public static bool Verification(string strDeptName, string strDeviceSerial)
        {
            try
            {
                // Devices that belong to no group pass.
                if (!SerialList.ContainsKey(strDeviceSerial))
                {
                    return true;
                }

                string groups = SerialList[strDeviceSerial];
                if (!bcavList.ContainsKey(groups))
                {
                    TestLog.SetLog("CustomizedAcsVerification2Task:groups找不到对应的实例");
                    // A serial mapped to a group with no instance refuses entry.
                    return false;
                }

                return bcavList[groups].Verification(strDeptName, strDeviceSerial);
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static void AlertPolling()
        {
            foreach (BaseCustomizedAcsVerification2 bcav in bcavList.Values)
            {
                bcav.AlertPolling();
            }
        }
    }
}
