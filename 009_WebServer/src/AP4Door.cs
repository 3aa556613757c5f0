/*
 * Describes the four-door controller. Control type 2 goes into the packet and is reported, with 4
 * doors and 8 door time zones.
 */
using System;

namespace WebServer
{
    // 4门控制器
    public class AP4Door : THardwareType
    {
        public AP4Door(Mediator _mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(_mediator, onchange, onalarm, onreadcard)
        {
            pack.ControlType = 2;
        }
        /// <summary>
        /// Here each TZ entry holds one zone number, copied in order to TZ1 through TZ4;
        /// Convert.ToByte throws for a value above 255.
        /// </summary>
        public override void GetTZ(ref RDoorTZData data)
        {
            data.TZ1 = Convert.ToByte(data.TZ[0]);
            data.TZ2 = Convert.ToByte(data.TZ[1]);
            data.TZ3 = Convert.ToByte(data.TZ[2]);
            data.TZ4 = Convert.ToByte(data.TZ[3]);
        }
        // 一个控制器有4门
        public override byte GetDoorNumofControl()
        {
            return 4;
        }
        public override byte GetControlType()
        {
            return 2;
        }
        public override byte DoorTZNumOfController()
        {
            return 8;
        }

    }

}
