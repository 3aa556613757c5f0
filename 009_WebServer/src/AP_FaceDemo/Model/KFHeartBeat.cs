/*
 * Heartbeat data: Time as a long, with LicenseCode, Version and Msg strings that stay null until
 * set.
 */
using System;

namespace AP_FaceDemo.Model
{
    public class KFHeartBeat
    {
        public long Time { get; set; }
        public string LicenseCode { get; set; }
        public string Version { get; set; }
        public string Msg { get; set; }
    }
}
