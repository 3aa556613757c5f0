/*
 * Names for the numeric DeviceType and PostType fields a cloud controller posts;
 * HttpCardHandle.PostCard reads both as plain ints, so these values name the numbers devices send.
 */
namespace WebServer.HttpCard
{
    /// <summary>
    /// HTTP 控制器的设备类型与推送类型
    /// </summary>
    public static class GlobalEnum
    {
        /// <summary>
        /// 设备类型（闸机机型），决定读头对应的进出与开门索引
        /// </summary>
        public enum DeviceTypeEnum
        {
            普通控制器 = 0,
            半快握手 = 1,
            经典六杆 = 2,
            理想六杆 = 3,
            经典四杆 = 4,
            理想四杆 = 5
        }

        /// <summary>
        /// 推送类型
        /// </summary>
        public enum PostTypeEnum
        {
            设备推送 = 0,
            通讯服务器推送身份证号 = 1,
            通讯服务器推送身份证号监护人 = 2
        }
    }
}
