namespace WebServer.Controller.TcpHandle
{
    /// <summary>
    /// 读写卡相关返回码
    /// </summary>
    public class TcpDataBaseCommand
    {
        /// <summary>
        /// 复位
        /// </summary>
        public const byte DeviceReset = 0x04;

        /// <summary>
        /// 设备重启
        /// </summary>
        public const byte DeviceRestart = 0x05;

        /// <summary>
        /// 时间同步
        /// </summary>
        public const byte TimeSync = 0x07;

        /// <summary>
        /// 增加假日
        /// </summary>
        public const byte AddHoliday = 0x09;

        /// <summary>
        /// 删除全部假日
        /// </summary>
        public const byte ClearAllHoliday = 0x0C;

        /// <summary>
        /// 增加时段
        /// </summary>
        public const byte AddOpeningHours = 0x0D;

        /// <summary>
        /// 删除时段
        /// </summary>
        public const byte ClearOpeningHours = 0x0F;

        /// <summary>
        /// 删除卡
        /// </summary>
        public const byte DELCARD = 0x16;

        /// <summary>
        /// 清空卡
        /// </summary>
        public const byte ClearAllCard = 0x17;

        /// <summary>
        /// 外部控制报警输出
        /// </summary>
        public const byte AlertOutput = 0x18;

        /// <summary>
        /// 消防报警输出
        /// </summary>
        public const byte FireAlertOutput = 0x19;

        /// <summary>
        /// 开门
        /// </summary>
        public const byte OpenDoor = 0x2C;

        /// <summary>
        /// 长开门
        /// </summary>
        public const byte LongTimeOpenDoor = 0x2D;

        /// <summary>
        /// 关门
        /// </summary>
        public const byte CloseDoor = 0x2E;

        /// <summary>
        /// 锁门
        /// </summary>
        public const byte LockDoor = 0x2F;


        /// <summary>
        /// 控制器事件推送--卡状态
        /// </summary>
        public const byte EventCardState = 0x52;

        /// <summary>
        /// 请求推送卡
        /// </summary>
        public const byte EventCard = 0x53;

        /// <summary>
        /// 控制器事件推送--报警器状态
        /// </summary>
        public const byte EventAlert = 0x54;

        /// <summary>
        /// 提交二维码数据
        /// </summary>
        public const byte READQRCODE_EVENT = 0x55;

        /// <summary>
        /// 控制器心跳
        /// </summary>
        public const byte Heartbeat = 0x56;

        /// <summary>
        /// 身份证数据事件推送
        /// </summary>
        public const byte READ_IDENTITYCARD_EVENT = 0x58;
        /// <summary>
        /// 身份证头像事件推送
        /// </summary>
        public const byte READ_IDENTITY_IMAGE_EVENT = 0x59;

        /// <summary>
        /// 脱机卡交易记录
        /// </summary>
        public const byte OnlineCard = 0xE7;

        /// <summary>
        /// 发送超级卡
        /// </summary>
        public const byte SETPASS = 0x5A;

        /// <summary>
        /// 参数下载
        /// </summary>
        public const byte DownloadDoorParam = 0x61;

        /// <summary>
        /// These are wire values written to the Command byte, so changing one changes what is sent
        /// or matched, not just a name. The list is not in numeric order, so check the whole class
        /// for a clash before adding a value. DownloadDoorParam and DownloadControllerParameters
        /// share a summary but are distinct codes.
        /// </summary>
        public const byte SETLIFTDOOR = 0x69;

        /// <summary>
        /// 增加卡
        /// </summary>
        public const byte AddCard = 0x62;

        /// <summary>
        /// 参数下载
        /// </summary>
        public const byte DownloadControllerParameters = 0x63;

        /// <summary>
        /// 设置用户状态
        /// </summary>
        public const byte SETCARDSTATUS = 0x66;

        /// <summary>
        /// 批量增加卡
        /// </summary>
        public const byte ADDCARDS = 0x88;

        /// <summary>
        /// 批量增加二维码
        /// </summary>
        public const byte ADDQRCODES = 0x89;

        /// <summary>
        /// 增加二维码
        /// </summary>
        public const byte ADDQRCODE = 0xC1;
    }
}
