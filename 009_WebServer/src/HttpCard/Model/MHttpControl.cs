using System;
using System.Collections;

namespace WebServer.HttpCard.Model
{
    /// <summary>
    /// 云HTTP控制器一次刷卡/上传的上下文（控制器、读头、门、事件、人员、返回）
    /// </summary>
    public class MHttpControl
    {
        public int ControlID { get; set; }
        public string Serial { get; set; } = "";
        /// <summary>
        /// Every MHttpCardReturn copies this value into its Reader field.
        /// </summary>
        public int Reader { get; set; }
        public int DoorIndex { get; set; }
        /// <summary>
        /// 设备类型，见 GlobalEnum.DeviceTypeEnum
        /// </summary>
        public int DeviceType { get; set; }
        /// <summary>
        /// 推送类型，见 GlobalEnum.PostTypeEnum
        /// </summary>
        public int PostType { get; set; }
        /// <summary>
        /// The reject constructor of MHttpCardReturn uses this as its event type.
        /// </summary>
        public int EventType { get; set; }
        public DateTime EventTime { get; set; } = DateTime.Now;
        /// <summary>
        /// 开门时长
        /// </summary>
        public string OpenTime { get; set; } = "";
        /// <summary>
        /// 体温/健康码
        /// </summary>
        public string HTMP { get; set; } = "";
        /// <summary>
        /// 数据类型（卡、二维码、身份证...）
        /// </summary>
        public string DataType { get; set; } = "";
        /// <summary>
        /// DoorData has no default and can be null. EmpData and HttpEmployee start non-null.
        /// </summary>
        public Hashtable DoorData { get; set; }
        public Hashtable EmpData { get; set; } = new Hashtable();
        public MHttpEmployee HttpEmployee { get; set; } = new MHttpEmployee();
        /// <summary>
        /// Null until an MHttpCardReturn is constructed with this context, which then sets it.
        /// </summary>
        public MHttpCardReturn HttpCardReturn { get; set; }
    }
}
