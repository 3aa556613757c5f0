using System;

namespace AP_FaceDemo.Model
{
    /// <summary>
    /// Recognition record in which every field is a string. Time is 14 characters in yyyyMMddHHmmss
    /// form, and Type holds "48", "49" or "50" as text.
    /// </summary>
    public class MRecord
    {
        /// <summary>
        /// 工单号，心跳响应时返回
        /// </summary>
        public string taskNo { get; set; }
        ///<summary>
        ///   识别记录ID
        /// </summary>
        public string ID { get; set; }
        ///<summary>
        ///   识别记录时间，格式为yyyyMMddHHmmss
        /// </summary>
        public string Time { get; set; }
        ///<summary>
        ///   IP
        /// </summary>
        public string IP { get; set; }
        ///<summary>
        ///  设备序列号
        /// </summary>
        public string Serial { get; set; }

        ///<summary>
        ///识别记录类型"48"：注册人员
        ///"49"：陌生人
        ///"50"：黑名单人员
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 默认为"public"，需要与实际一致
        /// </summary>
        public string Baes64Type { get; set; }

        /// <summary>
        /// 识别记录抓拍图片
        /// </summary>
        public string SnapBaes64 { get; set; }
    }
}
