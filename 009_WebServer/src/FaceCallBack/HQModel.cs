/*
 * Shapes of the HQ callback payload: MHQData wraps the info record and the base64 snapshot in
 * SanpPic, and Info carries every device field as a string. HQDataHandle reads only DeviceID,
 * CreateTime, VerifyStatus, CustomizeID and Temperature.
 */
namespace WebServer.FaceCallBack
{
    public class MHQData
    {
        /// <summary>
        /// The @ prefix lets the C# keyword operator serve as the property name, so it can match
        /// the payload key.
        /// </summary>
        public string @operator { get; set; }
        public Info info { get; set; }
        /// <summary>
        /// Spelled as it stands; renaming it would stop the snapshot from being read.
        /// </summary>
        public string SanpPic { get; set; }
    }

    public class Info
    {
        public string DeviceID { get; set; }
        public string PersonID { get; set; }
        public string CreateTime { get; set; }
        public string Similarity1 { get; set; }
        public string Similarity2 { get; set; }
        public string VerifyStatus { get; set; }
        public string VerfyType { get; set; }
        public string PersonType { get; set; }
        public string Name { get; set; }
        public string Gender { get; set; }
        public string Nation { get; set; }
        public string CardType { get; set; }
        public string IdCard { get; set; }
        public string Birthday { get; set; }
        public string Telnum { get; set; }
        public string Native { get; set; }
        public string Address { get; set; }
        public string Notes { get; set; }
        public string MjCardFrom { get; set; }
        public string MjCardNo { get; set; }
        public string Tempvalid { get; set; }
        public string CustomizeID { get; set; }
        public string PersonUUID { get; set; }
        public string ValidBegin { get; set; }
        public string ValidEnd { get; set; }
        public string Temperature { get; set; }
    }


}
