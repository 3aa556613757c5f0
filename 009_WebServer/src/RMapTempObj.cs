/*
 * One counted row in a map item's Items, holding the employee, the event's type, stamp, times,
 * controller, door and reader, and the Field and group it was counted under; it is stored under
 * the key MapObjID_EventStamp.
 */
using System;
using System.Web;

namespace WebServer
{
    public class RMapTempObj
    {
        public RMapTempObj()
        {
            MapObjID = "";
            EmpJson = "";
            EmployeeID = 0;
            CustomColor = "";
            CustomBackground = "";
        }
        public string MapObjID;

        public bool isAlarm;

        public string EmpID;

        public int EmployeeID;//empid->employeeid

        public byte EventType;

        public string EventStamp;

        public DateTime EventTime;

        public int ControlID;

        public string CustomColor;

        public string CustomBackground;

        public int DoorID;
        public byte Reader;

        /// <summary>
        /// Server time when the row was added or last updated; the CancelSame cleanup keeps the
        /// latest one per employee.
        /// </summary>
        public DateTime SysTime;

        public string Field;
        public string ByGroup;
        public string Name;

        public string EmpJson;
    }
}
