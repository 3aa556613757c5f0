/*
 * Area linkage variant that always works per area and takes its action per controller from an INI
 * file rather than always firing. The constructor reads INI/CustomizedAreaAlarm2.ini under the
 * application base directory and maps each serial listed in OutputType1 to OutputType3 to that
 * index. SendAreaAlarm applies a 60-second hold-off per area and fetches the area's controllers.
 * For each controller whose serial is mapped, it calls SetAlarm (1), SetFire (2) or OpenDoorLong
 * on every relay (3). Controllers with unmapped serials are left untouched.
 */
using System;
using System.Collections.Generic;
using AcsSystem;
using System.Data;
using System.IO;
namespace WebServer.Controller
{
    /// <summary>
    /// 區域聯動處理-自定義2
    /// </summary>
    public class CustomizedAreaAlarm2 : BaseAreaAlarm
    {
        /// <summary>
        /// Kept separately from the base class's private table, so only this override's hold-off
        /// applies.
        /// </summary>
        private Dictionary<int, DateTime> dicAreaAvoidTime = new Dictionary<int, DateTime>();//存放各區域的回避時間
        /// <summary>
        /// Maps serial to output type 1 to 3. A serial listed under several keys keeps the highest
        /// index. For example, OutputType1=A,B plus OutputType3=B maps B to 3.
        /// </summary>
        private Dictionary<string, int> dicOutputType = new Dictionary<string, int>();
        /// <summary>
        /// Receives exceptions thrown while acting on a single control.
        /// </summary>
        private NewBaseLog newBaseLog = new NewBaseLog("CustomizedAreaAlarm2", 2);
        /// <summary>
        /// 區域聯動處理-自定義2
        /// </summary>
        public CustomizedAreaAlarm2()
        {
            // The configuration is read only once, here. AreaAlarmHandle keeps a single instance,
            // so INI edits are not seen until a new instance is created.
            LoadConfigData();
        }
        private void LoadConfigData()
        {
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory;
                string fileName = path +"INI/CustomizedAreaAlarm2.ini";
                // Without the file the map stays empty, and SendAreaAlarm then acts on no
                // controller.
                if (File.Exists(fileName))
                {
                    TALSATOR.IniHandle iniFiles = new TALSATOR.IniHandle(fileName);
                    string session = "base";
                    // Reads the keys OutputType1, OutputType2 and OutputType3 from section base.
                    int count = 3;
                    for (int i = 1; i <= count; i++)
                    {
                        string OutputType = APExternal.ToString(iniFiles.IniReadValue(session, "OutputType" + i), "");
                        // Missing or empty keys contribute no serials.
                        if (!String.IsNullOrEmpty(OutputType))
                        {
                            // Entries are not trimmed. "A, B" stores " B", which will not match a
                            // serial "B".
                            string[] lists = OutputType.Split(new char[] { ',' });
                            foreach (string sn in lists)
                            {
                                dicOutputType[sn] = i;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ee)
            {
                // A failure while loading keeps whatever entries were already added.
                TestLog.SetLog(ee.ToString());
            }
        }
        /// <summary>
        /// 發送區域聯動
        /// </summary>
        /// <param name="ControlID"></param>
        /// <param name="AreaID"></param>
        public override void SendAreaAlarm(int ControlID, int AreaID)
        {
            // Uses the same global switch as the base handler.
            if (GlobalAPConfig.BaseController.DataModel.IsLinkageFireAlarm != 1)
            {
                return;
            }
            // Area IDs below 1 are always rejected here, whatever the linkage mode.
            if (AreaID < 1)
            {
                return;
            }
            //全區域聯動判斷需識別區域
            if (dicAreaAvoidTime.ContainsKey(AreaID))
            {
                DateTime time = dicAreaAvoidTime[AreaID];
                // If the area was last sent at t, calls before t+60 s return.
                if (DateTime.Now < time.AddSeconds(60d))
                {
                    return;
                }
            }
            DataTable dataTable = null;
            //其它模式
            dataTable = DALHardware.GetAreaControl(ControlID, AreaID);
            // An empty result leaves no timestamp, so the area can be retried at once.
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                return;
            }
            Mediator mediator = Mediator.GetMediator();
            // The timestamp is stored before any control acts, so failures still start the
            // 60-second hold-off.
            dicAreaAvoidTime[AreaID] = DateTime.Now;
            foreach (DataRow row in dataTable.Rows)
            {
                int ControlIDAreaID = APExternal.ToInt(row["ControlID"], 0);
                APControl control = mediator.GetControlByID(ControlIDAreaID.ToString());
                try
                {
                    if (control.Data == null || control.Data.ControlID == 0)
                    {
                        continue;
                    }
                    string serial = control.Data.Serial;
                    // A serial that is not in the map leaves its controller untouched.
                    if (dicOutputType.ContainsKey(serial))
                    {
                        int outType = dicOutputType[serial];
                        switch (outType)
                        {
                            case 1:
                                control.hardwareType.SetAlarm(control.Data, false, true);
                                break;
                            case 2:
                                control.hardwareType.SetFire(control.Data, false, true);
                                break;
                            case 3:
                                {
                                    byte controlType = control.hardwareType.GetControlType();
                                    int relaysCount = 0;
                                    // Type 10 is fixed at two relays; every other type uses the
                                    // door count reported by the hardware.
                                    switch (controlType)
                                    {
                                        case 10://梯控
                                            relaysCount = 2;
                                            break;
                                        default:
                                            relaysCount = control.hardwareType.GetDoorNumofControl();
                                            break;
                                    }
                                    // Relay indexes run from 0 to relaysCount-1. For example, a
                                    // four-door controller gets OpenDoorLong for 0, 1, 2 and 3.
                                    for (int j = 0; j < relaysCount; j++)
                                    {
                                        control.hardwareType.OpenDoorLong(control.Data, (byte)j);
                                    }
                                }
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged, and the loop moves on to the next row.
                    newBaseLog.SetLog(ex.ToString(), true);
                }
            }
        }
    }
}
