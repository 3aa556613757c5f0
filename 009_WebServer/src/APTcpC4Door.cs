
/*
 * Four-door variant of the two-door cloud controller. It swaps in the four-door packet builder and
 * reports 4 doors, controller type code 0x35 and 8 time zones; all other behaviour is inherited.
 */
namespace WebServer
{
    public class APTcpCloudC4Door : APTcpCloudC2Door
    {
        public APTcpCloudC4Door(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            pack = new basePackCloudC4(mediator);
        }

        public override byte GetDoorNumofControl()
        {
            return (byte)4;
        }

        public override byte GetControlType()
        {
            return (byte)0x35;
        }
        public override byte DoorTZNumOfController()
        {
            return 8;
        }
    }
}
