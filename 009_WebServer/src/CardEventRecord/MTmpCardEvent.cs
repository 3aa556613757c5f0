namespace WebServer.CardEventRecord
{
    /// <summary>
    /// One card swipe as received. ESDOtherHandle later copies the fields decoded from its ESD json
    /// onto an MTEvent.
    /// </summary>
    public class MTmpCardEvent
    {
        public string ID { get; set; }
        /// <summary>
        /// 指令来自Serial
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// 刷卡时间
        /// </summary>
        public string EventTime { get; set; }
        /// <summary>
        /// 刷卡卡号
        /// </summary>
        public string CardNo { get; set; }
        /// <summary>
        /// 刷卡 读卡器
        /// </summary>
        public int Reader { get; set; }

        /// <summary>
        /// 刷卡门
        /// </summary>
        public int DoorIndex { get; set; }
        /// <summary>
        /// 事件类型
        /// </summary>
        public int EventType { get; set; }
        /// <summary>
        /// 其他参数字段
        /// </summary>
        public string Other { get; set; }
        /// <summary>
        /// 图片文件名称
        /// </summary>
        public string PhotoFileName { get; set; }
        /// <summary>
        /// 刷卡描述
        /// </summary>
        public string HTMP { get; set; }

        /// <summary>
        /// 事件类型，用于查询说明用的
        /// </summary>
        public int HttpEventType { get; set; }

        /// <summary>
        /// esd的静电Json信息
        /// </summary>
        public string ESD { get; set; }
        /// <summary>
        /// Optional text fields start as empty strings rather than null, so a swipe with no extra
        /// data still carries an empty ESD and ESDOtherHandle skips it. HttpEventType starts at 0,
        /// as does GESD.
        /// </summary>
        public MTmpCardEvent()
        {
            this.Other = "";
            this.PhotoFileName = "";
            this.HTMP = "";
            this.HttpEventType = 0;
            this.ESD = "";
        }
        public int GESD { get; set; } = 0;
    }
}
