/*
 * Describes the single-door controller to the shared hardware base. The constructor sets the
 * packet's control type to 0, and the overrides report 1 door, control type 0 and 16 door time
 * zones.
 */
using NorleVo;
using Logger;

namespace WebServer
{   // 门禁
    // 单门控制器
    public class AP1Door : THardwareType
    {
        public AP1Door(Mediator _mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(_mediator, onchange, onalarm, onreadcard)
        {
            pack.ControlType = 0;
        }
        // 一个控制器有1门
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
