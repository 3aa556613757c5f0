/*
 * Describes controller status for monitoring. OpReportType gives alarm event numbers, Alarm holds
 * a controller's latest alarm, and ControlData holds a controller's online, fire and alarm state
 * with its list of DoorData. The constructors set defaults: offline, empty dates, and doors closed
 * and not locked.
 */
using System;
using System.Collections.Generic;

namespace WebServer.ExternalData.Model
{
    /// <summary>
    /// 控制器报警/火警类型（事件号，同控制器上传的报警事件类型）
    /// </summary>
    public enum OpReportType
    {
        /// <summary>
        /// These values are event numbers matched against what controllers report, so they must not
        /// be renumbered.
        /// </summary>
        Door_Alarm_Close = 40,
        Door_Passage_Timeout = 41,
        Door_Illegal_Invasion = 42,
        Alarm_Fireproof = 43,
        Door_Pushbutton_Unlock = 57,
        Door_Illegal_Locked = 65,
        Door_Long_Time_Locked = 90,
        Door_Duress_Alarm = 91,
        AlarmOutput = 92,
        Voltage_Reversed = 93,
    }

    /// <summary>
    /// 控制器最近一次报警
    /// </summary>
    public class Alarm
    {
        public int EventType { get; set; }
        public DateTime EventDate { get; set; }
        public int Door { get; set; }
    }

    /// <summary>
    /// 门状态：DoorState 0 开 1 关；DoorLock 1 锁定
    /// </summary>
    public class DoorData
    {
        public DoorData()
        {
            // 1 is closed and DoorLock 0 is not locked, so a new door shows closed and free until
            // real state arrives.
            DoorState = 1;
            DoorLock = 0;
            DoorName = "";
        }
        public int DoorNumber { get; set; }
        public string DoorName { get; set; }
        public int DoorState { get; set; }
        public int DoorLock { get; set; }
    }

    /// <summary>
    /// 控制器状态（在线、火警、报警、门）
    /// </summary>
    public class ControlData
    {
        public ControlData()
        {
            // The list starts empty rather than null, so doors can be added straight away.
            DoorData = new List<DoorData>();
            // Online is a string; "0" is the offline default.
            Online = "0";
            FireDate = "";
            AlarmDate = "";
        }
        public int ID { get; set; }
        public string Serial { get; set; }
        public string ControlName { get; set; }
        public string Online { get; set; }
        public int Fire { get; set; }
        public string FireDate { get; set; }
        public int Alarm { get; set; }
        public string AlarmDate { get; set; }
        public List<DoorData> DoorData { get; set; }
    }
}
