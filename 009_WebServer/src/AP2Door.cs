/*
 * Describes the two-door controller. Control type 1 is set on the packet and reported, with 2
 * doors and 16 door time zones, and GetTZ unpacks the time-zone numbers from two 16-bit words.
 */
using System;

namespace WebServer
{
    // 双门控制器
    public class AP2Door : THardwareType
    {
        public AP2Door(Mediator _mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(_mediator, onchange, onalarm, onreadcard)
        {
            pack.ControlType = 1;
        }
        /// <summary>
        /// Each TZ word holds two zone numbers, low byte first: TZ[0] = 0x0302 gives TZ1 = 2 and
        /// TZ2 = 3.
        /// </summary>
        public override void GetTZ(ref RDoorTZData data)
        {
            data.TZ1 = Convert.ToByte(data.TZ[0] & 0xff);
            data.TZ2 = Convert.ToByte(data.TZ[0] >> 8);
            data.TZ3 = Convert.ToByte(data.TZ[1] & 0xff);
            data.TZ4 = Convert.ToByte(data.TZ[1] >> 8);
        }
        // 一个控制器有2门
        public override byte GetDoorNumofControl()
        {
            return 2;
        }
        public override byte GetControlType()
        {
            return 1;
        }
        public override byte DoorTZNumOfController()
        {
            return 16;
        }

    }
}
