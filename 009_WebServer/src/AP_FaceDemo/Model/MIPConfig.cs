/*
 * Network settings as five strings, DHCP included, with no validation or defaults.
 */
namespace AP_FaceDemo.Model
{
    public class MIPConfig
    {
        public string IP { get; set; }
        public string SubnetMask { get; set; }
        public string GateWay { get; set; }
        public string DNS { get; set; }
        public string DHCP { get; set; }
    }
}
