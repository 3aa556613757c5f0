/*
 * KFGetNewTask carries Time as a long plus LicenseCode, TaskID and Msg strings.
 */
namespace AP_FaceDemo.Model
{
    public class KFGetNewTask
    {
        public long Time { get; set; }
        public string LicenseCode { get; set; }
        public string TaskID { get; set; }
        public string Msg { get; set; }
    }
}
