namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// Filled by UIMessageNode. All properties are ints, though most stored defaults are strings.
    /// ContinuedTime 3600 is one hour in seconds.
    /// </summary>
    public class MUIMessage
    {
        /// <summary>
        /// 报警消息1
        /// </summary>
        public int AlarmMessage1 { get; set; }
        /// <summary>
        /// 报警消息2
        /// </summary>
        public int AlarmMessage2 { get; set; }
        /// <summary>
        /// 报警消息3
        /// </summary>
        public int AlarmMessage3 { get; set; }
        /// <summary>
        /// 报警消息4
        /// </summary>
        public int AlarmMessage4 { get; set; }
        /// <summary>
        /// 报警消息5
        /// </summary>
        public int AlarmMessage5 { get; set; }
        /// <summary>
        /// 是否语音提示
        /// </summary>
        public int IsVoice { get; set; }
        /// <summary>
        /// 连续报警时间，默认1小时
        /// </summary>
        public int ContinuedTime { get; set; }
        /// <summary>
        /// 第三方聊天工具的实时报警
        /// </summary>
        public int ThirdAlarm { get; set; }
    }
}
