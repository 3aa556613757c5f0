/*
 * Forwards remote door and controller commands to the Mediator singleton and returns its reply.
 * Door-level commands name a device by Serial, ControlID and DoorAddress. Area commands take an
 * AreaSel selection and the logged-in user ID instead. Reset, restart and downloads address a
 * whole controller by Serial alone. No argument is checked or converted here, so whatever shape
 * the caller sends reaches the service as is.
 */
namespace AcsBS
{
    /// <summary>
    /// 远程控制: 开门/关门/常开/锁定/区域控制/消防/报警/复位/重启/下载 → ServiceInterface
    /// </summary>
	public class DaACSServer
    {
        /// <summary>
        /// OpenDoor, OpenDoorLong and CloseDoor share the same device triple and differ only in the
        /// service call.
        /// </summary>
        public string OpenDoor(object Serial, object ControlID, object DoorAddress)
        {
            return ServiceInterface.GetService().OpenDoor(Serial, ControlID, DoorAddress);
        }
        public string OpenDoorLong(object Serial, object ControlID, object DoorAddress)
        {
            return ServiceInterface.GetService().OpenDoorLong(Serial, ControlID, DoorAddress);
        }
        public string CloseDoor(object Serial, object ControlID, object DoorAddress)
        {
            return ServiceInterface.GetService().CloseDoor(Serial, ControlID, DoorAddress);
        }
        /// <summary>
        /// 锁定(true)/解锁(false)
        /// </summary>
        public string LockORUnlock(object Serial, object ControlID, object DoorAddress, bool boolI)
        {
            return ServiceInterface.GetService().LockORUnlock(Serial, ControlID, DoorAddress, boolI);
        }
        /// <summary>
        /// SetFire and SetAlarm pass a data object for one controller, while the SetArea methods
        /// apply a command across AreaSel.
        /// </summary>
        public string SetFire(object Serial, object ControlID, object data)
        {
            return ServiceInterface.GetService().SetFire(Serial, ControlID, data);
        }
        public string SetAlarm(object Serial, object ControlID, object data)
        {
            return ServiceInterface.GetService().SetAlarm(Serial, ControlID, data);
        }
        public string SetAreaFire(object data, object AreaSel, string LoginUserID)
        {
            return ServiceInterface.GetService().SetAreaFire(data, AreaSel, LoginUserID);
        }
        public string SetAreaAlarm(object data, object AreaSel, string LoginUserID)
        {
            return ServiceInterface.GetService().SetAreaAlarm(data, AreaSel, LoginUserID);
        }
        public string SetAreaLong(object AreaSel, string LoginUserID)
        {
            return ServiceInterface.GetService().SetAreaLong(AreaSel, LoginUserID);
        }
        public string SetAreaLock(object data, object AreaSel, string LoginUserID)
        {
            return ServiceInterface.GetService().SetAreaLock(data, AreaSel, LoginUserID);
        }
        public string SetAreaDoor(object data, object AreaSel, string LoginUserID)
        {
            return ServiceInterface.GetService().SetAreaDoor(data, AreaSel, LoginUserID);
        }
        public string ReSet(object Serial)
        {
            return ServiceInterface.GetService().ReSet(Serial);
        }
        public string Restart(object Serial)
        {
            return ServiceInterface.GetService().Restart(Serial);
        }
        /// <summary>
        /// Unlike the others, SendPara and DownloadCard take the serial as a string and return the
        /// service's bool rather than a reply string.
        /// </summary>
        public bool SendPara(string Serial)
        {
            return ServiceInterface.GetService().SendPara(Serial);
        }
        public bool DownloadCard(string Serial)
        {
            return ServiceInterface.GetService().DownloadCard(Serial);
        }
        /// <summary>
        /// Both the employee list and the controller list are passed through untouched.
        /// </summary>
        public string SendEmpCards(object Emplist, object Controllist)
        {
            return ServiceInterface.GetService().SendEmpCards(Emplist, Controllist);
        }
    }
}
