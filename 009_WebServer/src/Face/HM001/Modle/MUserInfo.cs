/*
 * User record sent to a device, with defaults so unset fields serialize as empty strings, irisCode
 * 3 and permission 0 rather than null.
 */
namespace WebServer.Face.HM001.Modle
{
    class MUserInfo
    {
        public string faceFeature { get; set; } = "";
        public string faceImg { get; set; } = "";
        public string cardNum { get; set; } = "";
        public int irisCode { get; set; } = 3;
        public string leftIrisCode { get; set; } = "";
        public string rightIrisCode { get; set; } = "";
        public string fingerprint { get; set; } = "";
        public string name { get; set; } = "";
        public string password { get; set; } = "";
        public int permission { get; set; } = 0;
        public string workId { get; set; } = "";
    }
}
