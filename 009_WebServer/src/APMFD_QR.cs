/*
 * Defines an AP1Door variant whose constructor stamps control type 55 into the inherited packet.
 * Its overrides report one door, the same type code and 16 door time zones. Everything else is
 * inherited from AP1Door.
 */
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using AcsLanguage;
using AcsTcp;
using LJFace;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebServer.MfdFace;
using WebServer.ControllerDistribute.Model;
using WebServer.ControllerDistribute;
using Logger;

namespace WebServer
{
    //門口機/二維碼機/AI機
    public class APAIOTcp : AP1Door
    {
        public APAIOTcp(Mediator _mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard) :
            base(_mediator, onchange, onalarm, onreadcard)
        {
            // Keeps pack.ControlType equal to the value that GetControlType returns.
            pack.ControlType = 55;
        }

        //获取门控制器的最大门数量
        public override byte GetDoorNumofControl()
        {
            return 1;
        }

        public override byte GetControlType()
        {
            return 55;
        }

        public override byte DoorTZNumOfController()
        {
            return 16;
        }
    }
}
