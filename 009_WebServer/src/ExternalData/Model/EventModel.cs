/*
 * Holds one card event for monitoring statistics, with the person, department, job, controller,
 * door and area ids needed to group the counts.
 */
using System;

namespace WebServer.ExternalData.Model
{
    /// <summary>
    /// 实时监控统计用的一条刷卡事件
    /// </summary>
    public class EventModel
    {
        public string EventID { get; set; }
        public int EventType { get; set; }
        public DateTime EventTime { get; set; }
        public string EmpID { get; set; }
        public int DeptID { get; set; }
        public int JobID { get; set; }
        public int ControlID { get; set; }
        public int DoorID { get; set; }
        public int AreaID { get; set; }
    }
}
