/*
 * Holds the controller id, serial and door address for an operate-controller request.
 */
namespace UploadEvent
{
    /// <summary>
    /// 接口：操作控制器（开门、关门等）的对象
    /// </summary>
    public class MOperationController
    {
        public string ControlID { get; set; }
        public string Serial { get; set; }
        public string DoorAddress { get; set; }
    }
}
