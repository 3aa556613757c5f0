/*
 * Describes a pull-mode cloud controller to the framework: one door, controller type 0 and sixteen
 * door time zones. Its pack carries two time-zone bytes taken from the first TZ entry.
 */
using System;
using System.Windows.Forms;
using System.IO;//写文件
using AcsSystem;
using AcsTcp;
using NorleVo;
using WebServer.ControllerDistribute;

namespace WebServer
{
    public class APPullCloud : THardwareType
    {
        public APPullCloud(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            pack.DoorTZLen = 2; //只支持2个时段
        }
        public override void GetTZ(ref RDoorTZData data)
        {
            // Splits TZ[0] into TZ1 (low byte) and TZ2 (next byte), dropping higher bits. For
            // example, 0x0302 gives TZ1 2 and TZ2 3.
            data.TZ1 = Convert.ToByte((data.TZ[0] & 0xFF));
            data.TZ2 = Convert.ToByte(((data.TZ[0] >> 8) & 0xFF));
        }
        public override byte GetDoorNumofControl()
        {
            return 1;
        }
        public override byte GetControlType()
        {
            return 0;
        }
        public override byte DoorTZNumOfController()
        {
            return 16;
        }
    }
}
