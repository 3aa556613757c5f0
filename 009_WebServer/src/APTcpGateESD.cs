
/*
 * Single-channel gate controller. It plugs the ESD gate packet builder into SingleChannelType and
 * reports 1 door, controller type code 0x36 and 16 time zones.
 */
namespace WebServer
{
    public class APTcpGateESD : SingleChannelType
    {
        public APTcpGateESD(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            pack = new basePackTcpGateESD(mediator);
        }

        public override byte GetDoorNumofControl()
        {
            return (byte)1;
        }


        public override byte GetControlType()
        {
            return 0x36;
        }
        public override byte DoorTZNumOfController()
        {
            return 16;
        }
    }
}
