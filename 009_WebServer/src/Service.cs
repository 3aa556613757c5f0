/*
 * Thin entry point that fetches the Mediator singleton on every call. It forwards door, alarm,
 * fire, reset, card-download and parameter requests to it unchanged and returns Mediator's result
 * as is.
 */
namespace WebServer
{
    /// <summary>
    /// 服务入口（WebService/接口层用）：取 Mediator 单例，并转交控制器操作
    /// </summary>
    public class Service
    {
        /// <summary>
        /// 取服务 (Mediator 单例)
        /// </summary>
        public Mediator GetMediator()
        {
            return Mediator.GetMediator();
        }

        /// <summary>
        /// Serial, controller and door arrive as object and are passed through without conversion.
        /// </summary>
        public string OpenDoor(object Serial, object ControlID, object DoorAddress) { return GetMediator().OpenDoor(Serial, ControlID, DoorAddress); }
        public string CloseDoor(object Serial, object ControlID, object DoorAddress) { return GetMediator().CloseDoor(Serial, ControlID, DoorAddress); }
        public string OpenDoorLong(object Serial, object ControlID, object DoorAddress) { return GetMediator().OpenDoorLong(Serial, ControlID, DoorAddress); }
        public string LockORUnlock(object Serial, object ControlID, object DoorAddress, bool isLock) { return GetMediator().LockORUnlock(Serial, ControlID, DoorAddress, isLock); }
        public string SetAlarm(object Serial, object ControlID, object data) { return GetMediator().SetAlarm(Serial, ControlID, data); }
        public string SetFire(object Serial, object ControlID, object data) { return GetMediator().SetFire(Serial, ControlID, data); }
        public string ReSet(object Serial) { return GetMediator().ReSet(Serial); }
        public bool DownloadCard(string serial) { return GetMediator().DownloadCard(serial); }
        public bool SendPara(string serial) { return GetMediator().SendPara(serial); }
    }
}
