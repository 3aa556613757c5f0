/*
 * Data shapes for a face-device record callback: an envelope with the device IP, serial number, a
 * type code and the record held as text in object, plus the fields of one record.
 */
namespace WebServer.FaceCallBack.kf.Model
{
    internal class MKF2Data
    {
        public string ip { get; set; }
        /// <summary>
        /// The @ prefix lets the keyword serve as a property name. KFDataHandle returns null for
        /// any text containing "object", so envelopes of this shape are not handled there.
        /// </summary>
        public string @object { get; set; }
        public string serialNumber { get; set; }
        public int type { get; set; }
    }
    /// <summary>
    /// 设备返回的记录数据
    /// </summary>
    internal class MKF2DataObject
    {
        public string createtime { get; set; }
        public string id { get; set; }
        public string idcard { get; set; }
        public string iccard { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public string personId { get; set; }
        public string persontype { get; set; }
        public string photoname { get; set; }
        public string recordId { get; set; }
        public string recordbase64 { get; set; }
        public string saved { get; set; }
        public double score { get; set; }
        public string success { get; set; }
        public double temperature { get; set; }
        public string uploaded { get; set; }
        public int verificationtype { get; set; }
    }
}
