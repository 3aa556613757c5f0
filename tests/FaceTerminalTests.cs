// Face terminals: 009 drivers against stubs/FaceTerminal, vendor SDK stand-ins, the dongle stand-in, and the
// /api/AcsFaceDataApi push parsers (each terminal's record body → the Hashtable the card-event pipeline takes).
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using FaceTerminal;
using Xunit;

namespace Tests
{
    public class FaceTerminalTests
    {
        // a JPEG whose Base64 has "+" (a form value that is not URL-encoded loses it)
        const string Jpeg = "/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//+++/////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA=";

        // One protocol family per case: a TControl row of the driver's type (Mediator.SaveHardware → THardwareList creates
        // the driver), two employees with photos downloaded as the program does (SentEmpAcsData), the door opened from the
        // site (OpenDoor; CY, HM001, XJC, YZT, DH and ZK drivers have no remote open). ip carries the port where the driver adds none (KS, DH).
        // No kind: the ZK SDK (zkemkeeper stand-in), its terminal put on the network at ip.
        // The face heartbeat (FaceHeartbeatTask, its period shortened) brings the terminal online first (HM001 logs in there).
        [Theory]
        [InlineData(20, Kind.Kf, 18090, "12345678", "127.0.0.1", 1)]   // KF form API (MFD, YF, GardaBex speak it too)
        [InlineData(22, Kind.Lk, 9090, "888888", "127.0.0.1", 1)]      // LK JSON API (YC speaks it too)
        [InlineData(42, Kind.Ks, 18081, "admin", "127.0.0.1:18081", 1)]
        [InlineData(29, Kind.Cy, 9000, "acs123", "127.0.0.1", 0)]
        [InlineData(23, Kind.Hm, 8080, "654321", "127.0.0.1", 0)]
        [InlineData(40, Kind.Xjc, 8088, "abc", "127.0.0.1", 0)]
        [InlineData(31, Kind.Dh, 18097, "admin", "127.0.0.1:18097", 0)]  // Dahua CGI
        [InlineData(32, Kind.G5, 18096, "admin123", "127.0.0.1", 1)]     // Hikvision ZH G5 JSON
        [InlineData(26, null, 0, "", "127.0.0.4", 0)]                    // ZK SDK (face; ZKFP and ZKFaceFP call it alike)
        [InlineData(38, Kind.Hq, 18038, "1234567", "127.0.0.1", 1)]    // HQ JSON API at the row's port
        [InlineData(24, Kind.Yzt, 8099, "FT-24", "127.0.0.1", 0)]      // YZT palm vein: the palm templates saved for the EmpID
        public void DriverFromControllerRowTakesTwoEmployeesAndOpensDoor(int type, Kind? kind, int port, string pass, string ip, int opens)
        {
            // Static settings are set before M() so the drivers it creates use these ports. They
            // match the Kf and G5 rows (18090, 18096).
            WebServer.KfFace.KfAPI.Port = "18090";
            WebServer.HKZH_G5Face.HKZH_G5API.Port = "18096";
            // A 300 ms heartbeat keeps the wait for Online short.
            WebServer.Controller.FaceHeartbeatTask.Sleep = 300;
            var m = MediatorServicesTests.M();   // started as the site has it before its pages are used (its start-up loads run first)
            string serial = "FT-" + type, dir = AppDomain.CurrentDomain.BaseDirectory + "ProjectData/EmpPhoto/";
            Directory.CreateDirectory(dir);
            // In the ZK case the device is registered at ip before the row is saved, so the driver
            // can reach it.
            var zk = kind == null ? zkemkeeper.ZKDevices.Add(ip) : null;
            // t is null in the ZK case; using accepts a null resource.
            using (var t = kind == null ? null : new Terminal(kind.Value, port, pass))
            {
                m.SaveHardware(new Hashtable { ["Name"] = serial, ["Serial"] = serial, ["Type"] = type, ["Enable"] = 1, ["IP"] = ip, ["port"] = port, ["ConnModel"] = 0, ["DeviceKey"] = pass });
                var c = m.GetControlBySerial(serial);
                // The driver class is "AP" plus the enum name without its first four characters.
                Assert.Equal("AP" + ((WebServer.TControlType)type).ToString().Substring(4), c.hardwareType.GetType().Name);
                // Allows up to 650 × 100 ms = 65 s to come online.
                for (int i = 0; i < 650 && !c.Status.Online; i++) System.Threading.Thread.Sleep(100);
                Assert.True(c.Status.Online);
                var rows = new ArrayList();
                foreach (var e in new[] { new[] { "1", "10001", "张三", "E001" }, new[] { "2", "10002", "李四", "E002" } })
                {
                    // The photo file is named after EmployeeCode, matching PhotoName.
                    File.WriteAllBytes(dir + e[3] + ".jpg", Convert.FromBase64String(Jpeg));
                    // Palm templates are saved only for YZT, under the same EmpID.
                    if (kind == Kind.Yzt) WebServer.DAL.DALPalmVein.AddPalmVein(e[3], "[\"PALM-" + e[3] + "\"]");
                    rows.Add(new Hashtable { ["EmployeeID"] = e[0], ["CardNo"] = e[1], ["EmployeeName"] = e[2], ["EmployeeCode"] = e[3], ["EmpID"] = e[3],
                        ["PhotoName"] = e[3] + ".jpg", ["PhotoBase64"] = Jpeg, ["EmpEnable"] = true });
                }
                m.SentEmpAcsData(c.Data.ControlID.ToString(), serial, rows);
                // Counts come from the terminal when there is one, otherwise from the ZK device's
                // users.
                Assert.Equal(2, t != null ? t.Persons.Count : zk.Users.Count);
                Assert.Equal(2, t != null ? t.Faces.Count : zk.Users.Values.Count(u => u.FacePhoto != null));
                Assert.Contains("李四", t != null ? string.Join(",", t.Persons.Values) : string.Join(",", zk.Users.Values.Select(u => u.Name)));
                // For drivers without remote open, the reply must contain "false" and no door open
                // may be recorded.
                Assert.Contains(opens == 1 ? "true" : "false", m.OpenDoor(serial, "", "0"));
                Assert.Equal(opens, t != null ? t.DoorOpens : 0);
            }
        }

        [Fact]
        public void ZkTerminalKeepsUserCardAndTemplate()
        {
            zkemkeeper.ZKDevices.Add("127.0.0.1");
            var zk = new zkemkeeper.CZKEMClass();
            Assert.True(zk.Connect_Net("127.0.0.1", 4370));
            // The card number is set before SSR_SetUserInfo, which stores it with user 7.
            zk.SetStrCardNumber("10001");
            Assert.True(zk.SSR_SetUserInfo(1, "7", "张三", "", 0, true));
            Assert.True(zk.SetUserTmpExStr(1, "7", 0, 0, "TPL"));
            var u = zkemkeeper.ZKDevices.ByIP["127.0.0.1"].Users["7"];
            Assert.Equal("10001", u.CardNumber);
            Assert.Equal("TPL", u.Templates[0]);
            Assert.False(new zkemkeeper.CZKEMClass().Connect_Net("127.0.0.2", 4370));
        }

        [Fact]
        public void DongleAlwaysRefuses()
        {
            int n = 5; string type = "x";
            // Besides returning false, Verification sets the ref count to 0 even though it is
            // passed 5.
            Assert.False(AcsDog.Dog2.Verification(ref n, ref type, "46F305AD", ""));
            Assert.Equal(0, n);
        }

        // Push parsers: each terminal's record body → the Hashtable the card-event pipeline takes (behind the dongle
        // check: the parser is called directly, not through FaceCallBackHandle's licensed path).
        [Fact]
        public void Kf2PushBecomesCardRecord()
        {
            var h = new WebServer.FaceCallBack.KF2DataHandle();
            // J1 body (MKF2Data): "object" is a string holding the JSON array of records (MKF2DataObject), createtime in ms
            Hashtable r = h.DataToHashtable("{\"ip\":\"127.0.0.1\",\"serialNumber\":\"KF-1\",\"type\":1,\"object\":\"[{\\\"id\\\":\\\"1\\\",\\\"personId\\\":\\\"7\\\",\\\"iccard\\\":\\\"10001\\\",\\\"createtime\\\":\\\"1700000000000\\\",\\\"score\\\":92.5,\\\"temperature\\\":36.5}]\"}");
            Assert.NotNull(r);
            Assert.Equal("127.0.0.1", Convert.ToString(r["ip"]));
            // id comes from personId "7" as an int, not from the record's own id "1".
            Assert.Equal(7, r["id"]);
            Assert.Equal("10001", Convert.ToString(r["card"]));
            Assert.Equal("36.5", Convert.ToString(r["temperature"]));
            Assert.StartsWith("2023-11-1", Convert.ToString(r["time"]));
        }

        // The parser FaceCallBackHandle picks for a push: "WebServer.FaceCallBack." + the controller's className + "DataHandle".
        static Hashtable Parse(string type, string body)
        {
            // Returns null when no type of that name exists, which the NotNull below catches.
            var h = (WebServer.FaceCallBack.DataHandle)System.Reflection.Assembly.Load("WebServer").CreateInstance("WebServer.FaceCallBack." + type + "DataHandle");
            Assert.NotNull(h);
            return h.DataToHashtable(body);
        }

        // expect: "key=value;..." compared as strings ("*" ends a prefix: ms timestamps are local times), or null for a dropped record.
        // 1700000000000 ms = 2023-11-14/15 in any time zone.
        [Theory]
        [InlineData("Mfd", "{\"ip\":\"127.0.0.1\",\"personId\":\"7\",\"time\":\"1700000000000\",\"temperature\":\"36.55\"}", "ip=127.0.0.1;id=7;temperature=36.6;time=2023-11-1*")]
        [InlineData("Mfd", "ip=127.0.0.1&personId=STRANGERBABY&time=1700000000000&temperature=", "ip=127.0.0.1;id=-1;temperature=;time=2023-11-1*")]
        [InlineData("YF", "{\"ip\":\"127.0.0.1\",\"personId\":\"STRANGERBABY\",\"time\":\"1700000000000\",\"path\":\"\"}", "ip=127.0.0.1;id=0;FaceSnap=-1;time=2023-11-1*")]
        [InlineData("KF", "{\"id\":\"7\",\"ip\":\"127.0.0.1\",\"Time\":\"1700000000000\",\"Score\":\"90\",\"Result\":\"succ\",\"description\":\"36.5\"}", "ip=127.0.0.1;id=7;temperature=36.5;time=2023-11-1*")]
        [InlineData("KF", "{\"ip\":\"127.0.0.1\",\"object\":\"[{\\\"id\\\":\\\"1\\\"}]\"}", null)]
        [InlineData("GardaBex", "{\"id\":\"7\",\"ip\":\"127.0.0.1\",\"Time\":\"1700000000000\",\"description\":\"36.5\"}", "ip=127.0.0.1;id=7;temperature=36.5;time=2023-11-1*")]
        [InlineData("GardaBex", "{\"ip\":\"127.0.0.1\"}", null)]
        [InlineData("LK", "{\"mac\":\"AA:BB:CC:DD:EE:FF\",\"time\":\"2024-01-01 08:00:00\",\"idNum\":\"10001\",\"Temp\":\"0.00\",\"resultStatus\":1}", "ip=;Serial=AABBCCDDEEFF;card=10001;id=;temperature=;time=2024-01-01 08:00:00")]
        [InlineData("KS", "{\"device_ip\":\"127.0.0.1\",\"device_sn\":\"KS-1\",\"person_id\":\"7\",\"card_number\":\"10001\",\"timestamp\":1700000000000}", "ip=127.0.0.1;Serial=KS-1;id=7;card=10001;time=2023-11-1*")]
        [InlineData("YC", "{\"SN\":\"YC-1\",\"time\":\"2024-01-01 08:00:00\",\"employee_number\":\"7\"}", "ip=;Serial=YC-1;id=7;time=2024-01-01 08:00:00")]
        [InlineData("Zk", "{\"ip\":\"127.0.0.1\",\"userid\":\"7\",\"time\":\"2024-1-1 8:0:0\"}", "ip=127.0.0.1;id=7;time=2024-1-1 8:0:0")]
        [InlineData("HKZHG5", "{\"userId\":\"7\",\"devSn\":\"G5-1\",\"time\":\"\"}", "Serial=G5-1;id=7")]
        [InlineData("HKZHG5", "{\"userId\":\"0\",\"devSn\":\"G5-1\"}", null)]
        // HQ (MHQData): the record in "info"; no card or ip in it: the pipeline finds the terminal by Serial, the person by id
        [InlineData("HQ", "{\"operator\":\"VerifyPush\",\"info\":{\"DeviceID\":\"1234567\",\"PersonID\":\"3\",\"CreateTime\":\"2024-01-01 08:00:00\",\"VerifyStatus\":\"1\",\"CustomizeID\":\"7\"},\"SanpPic\":\"\"}", "Serial=1234567;id=7;time=2024-01-01 08:00:00")]
        [InlineData("HQ", "{\"info\":{\"DeviceID\":\"1234567\",\"CreateTime\":\"2024-01-01 08:00:00\",\"VerifyStatus\":\"2\",\"CustomizeID\":\"7\"}}", null)]
        public void PushBecomesCardRecord(string type, string body, string expect)
        {
            Hashtable r = Parse(type, body);
            // A null expectation means the parser drops the record.
            if (expect == null) { Assert.Null(r); return; }
            Assert.NotNull(r);
            foreach (string kv in expect.Split(';'))
            {
                // Split at the first '='. Convert.ToString(null) gives "", so an empty expected
                // value also matches a key the parser did not set.
                string k = kv.Substring(0, kv.IndexOf('=')), v = kv.Substring(k.Length + 1), got = Convert.ToString(r[k]);
                // A trailing '*' turns the comparison into a prefix check.
                if (v.EndsWith("*")) Assert.StartsWith(v.TrimEnd('*'), got); else Assert.Equal(v, got);
            }
        }

        // A pushed snapshot (base64 in the field each format names) is saved where TVideoSnap reads it: ProjectData/Snap/yyyyMMdd/<FaceSnap>.jpg
        [Theory]
        [InlineData("KF", "{\"id\":\"7\",\"ip\":\"127.0.0.1\",\"Time\":\"1700000000000\",\"Score\":\"90\",\"photo\":\"{photo}\"}")]
        [InlineData("KF2", "{\"ip\":\"127.0.0.1\",\"object\":\"[{\\\"id\\\":\\\"1\\\",\\\"personId\\\":\\\"7\\\",\\\"createtime\\\":\\\"1700000000000\\\",\\\"recordbase64\\\":\\\"{photo}\\\"}]\"}")]
        [InlineData("LK", "{\"mac\":\"AA\",\"idNum\":\"10001\",\"scenePhoto\":\"{photo}\"}")]
        [InlineData("YF", "{\"ip\":\"127.0.0.1\",\"personId\":\"7\",\"time\":\"1700000000000\",\"base64\":\"data:image/jpeg;base64,{photo}\"}")]
        [InlineData("HQ", "{\"info\":{\"DeviceID\":\"1234567\",\"CreateTime\":\"2024-01-01 08:00:00\",\"CustomizeID\":\"7\"},\"SanpPic\":\"{photo}\"}")]
        [InlineData("HKZHG5", "{\"userId\":\"7\",\"devSn\":\"G5-1\",\"photo\":\"{photo}\"}")]
        public void PushedSnapshotIsSaved(string type, string body)
        {
            string photo;
            // A 4×4 JPEG is built in memory so the Base64 is real image data.
            using (var b = new Bitmap(4, 4)) using (var m = new MemoryStream()) { b.Save(m, ImageFormat.Jpeg); photo = Convert.ToBase64String(m.ToArray()); }
            Hashtable r = Parse(type, body.Replace("{photo}", photo));
            // FaceSnap holds the file name without ".jpg".
            string name = Convert.ToString(r["FaceSnap"]);
            Assert.NotEqual("", name);
            // The folder is named after today's local date.
            Assert.True(File.Exists(AppDomain.CurrentDomain.BaseDirectory + "ProjectData/Snap/" + DateTime.Now.ToString("yyyyMMdd") + "/" + name + ".jpg"));
        }
    }
}
