/*
 * Wraps one AutoTime value, held as a string rather than a number.
 */
namespace AP_FaceDemo.Model
{
    public class MInfoAutoTime
    {
        /// <summary>
        /// 心跳信息发送间隔时间（单位：分钟）
        /// </summary>
        public string AutoTime { get; set; }
    }
}
