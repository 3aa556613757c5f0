namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 卡配置0关闭1开启
    /// </summary>
    public class MChinaCard
    {
        /// <summary>
        /// 使用次数
        /// </summary>
        public bool UseCardTimes { get; set; }

        /// 0中国卡模式 
        /// 1中国卡自定义次数模式，2中国卡自定义次数模式（定制）
        /// 3 定制中国卡模式 
        /// 4定制卡模式 
        /// 5 定制中国卡模式
        /// <summary>
        /// 卡类型模式
        /// </summary>
        public int ChinaCardModel { get; set; }

        /// <summary>
        /// 二维码2代存在
        /// </summary>
        public bool QRCode2Exist { get; set; }

        /// <summary>
        /// 中国卡1代存在
        /// </summary>
        public bool ChinaCardExist { get; set; }

        /// <summary>
        /// 卡自定义次数集合
        /// </summary>
        public string ChinaCollect { get; set; }

        /// <summary>
        /// 自设卡是否自动加入全局中心中国卡中
        /// </summary>
        public bool AutoAddChinaCard { get; set; }

        /// <summary>
        /// 中国卡2代存在
        /// </summary>
        public bool ChinaCard2Exist { get; set; }

        ///0中国卡模式 1 1次出，1次入 2 2次出，1次入
        /// <summary>
        ///卡自定义次数，出入内容
        /// </summary>
        public int ChinaTimesInOut { get; set; }

        /// <summary>
        /// 卡自定义次数，跨夜清零时间点
        /// </summary>
        public int ChinaTimesReset { get; set; }

        /// <summary>
        /// 卡自定义次数默认值
        /// </summary>
        public int ChinaTimesDefault { get; set; }

    }
}
