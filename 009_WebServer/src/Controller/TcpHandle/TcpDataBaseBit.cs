namespace WebServer.Controller.TcpHandle
{
    /// <summary>
    /// TCP 包头比特位
    /// </summary>
    public class TcpDataBaseBit
    {
        /// <summary>
        /// 起始字符
        /// </summary>
        public const int STX = 0;

        /// <summary>
        /// 随机码
        /// </summary>
        public const int Rand = 1;

        /// <summary>
        /// 控制码
        /// </summary>
        public const int Command = 2;

        /// <summary>
        /// 控制器地址
        /// </summary>
        public const int Address = 3;

        /// <summary>
        /// 门号
        /// </summary>
        public const int Door = 4;

        /// <summary>
        /// 数据包长度低位
        /// </summary>
        public const int LengthL = 5;

        /// <summary>
        /// 数据包长度高位
        /// </summary>
        public const int lengthH = 6;

        /// <summary>
        /// 数据包起始位
        /// </summary>
        public const int Data = 7;
    }
}
