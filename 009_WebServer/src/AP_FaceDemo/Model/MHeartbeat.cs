/*
 * MHeartbeat<T> wraps a payload of any type T with method, timestamp and version strings. The
 * other classes set their strings in their constructors, so new instances start with text rather
 * than null.
 */
namespace AP_FaceDemo.Model
{
    public class MHeartbeatData
    {
        public MHeartbeatData()
        {
            this.serial = "";
            this.taskNo = "";
            // Both result here and code in MHeartbeatRet start as "1", not as empty text.
            this.result = "1";
            this.message = "";
        }
        public string serial { get; set; }
        public string taskNo { get; set; }
        public string result { get; set; }
        public string message { get; set; }
    }

    public class MHeartbeat<T>
    {
        public string method { get; set; }
        public string timestamp { get; set; }
        public T data { get; set; }
        public string version { get; set; }
    }
    public class HeartbeatRetData
    {
        public HeartbeatRetData()
        {
            taskNo = "";
            taskJson = "";
        }
        public string taskNo { get; set; }
        /// <summary>
        /// taskJson is typed object but starts as an empty string, so it may hold text or any other
        /// value.
        /// </summary>
        public object taskJson { get; set; }
    }

    public class MHeartbeatRet
    {
        public MHeartbeatRet()
        {
            code = "1";
            message = "";
        }
        public string message { get; set; }
        public string code { get; set; }
        /// <summary>
        /// The constructor does not set data, so it stays null until assigned.
        /// </summary>
        public HeartbeatRetData data { get; set; }
    }
}
