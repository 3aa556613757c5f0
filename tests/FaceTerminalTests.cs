// Pending (enable once WebServer builds): face-terminal drivers against stubs/FaceTerminal, vendor SDK stand-ins,
// and the /api/AcsFaceDataApi push parsers. Needs tests.csproj references to WebServer, stubs/FaceTerminal, stubs/ZKTeco,
// stubs/DahuaNetSDK, stubs/AcsDog.
using System;
using System.Collections;
using FaceTerminal;
using Xunit;

namespace Tests
{
    public class FaceTerminalTests
    {
        const string Jpeg = "/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA=";

        [Fact]
        public void KfDriverApiPushesTwoEmployeesWithPhoto()
        {
            WebServer.KfFace.KfAPI.Port = "18090";
            using (var t = new Terminal(Kind.Kf, 18090, "12345678"))
            {
                var api = new WebServer.KfFace.KfAPI();
                string msg = "", file = "";
                Assert.True(api.GetOnlineState("127.0.0.1"));
                Assert.True(api.AddEmp("127.0.0.1", "1", "10001", "E001", "张三", "男", ref msg, ref file));
                Assert.True(api.AddFace("127.0.0.1", "1", Jpeg, ref msg));
                Assert.True(api.AddEmp("127.0.0.1", "2", "10002", "E002", "李四", "女", ref msg, ref file));
                Assert.True(api.AddFace("127.0.0.1", "2", Jpeg, ref msg));
                Assert.Equal("张三", (string)t.Persons["1"]["name"]);
                Assert.Equal("10002", (string)t.Persons["2"]["iccardNum"]);
                Assert.Equal(2, t.Faces.Count);
                Assert.True(api.OpenDoor("127.0.0.1", "0", ref msg));
                Assert.Equal(1, t.DoorOpens);
            }
        }

        [Fact]
        public void LkDriverApiPushesTwoEmployeesWithPhoto()
        {
            using (var t = new Terminal(Kind.Lk, 9090, "888888"))
            {
                var api = new WebServer.LkFace.LkAPI();
                string msg = "";
                Assert.True(api.GetOnlineState("127.0.0.1"));
                Assert.True(api.AddEmp("127.0.0.1", "10001", "E001", "张三", Jpeg, "男", DateTime.Now.AddYears(1), ref msg));
                Assert.True(api.AddEmp("127.0.0.1", "10002", "E002", "李四", Jpeg, "女", DateTime.Now.AddYears(1), ref msg));
                Assert.Equal("10001", (string)t.Persons["E001"]["icno"]);
                Assert.Equal("李四", (string)t.Persons["E002"]["name"]);
                Assert.Equal(2, t.Faces.Count);
                Assert.True(api.DeleteEmp("127.0.0.1", "E001", ref msg));
                Assert.False(t.Persons.ContainsKey("E001"));
            }
        }

        [Fact]
        public void ZkTerminalKeepsUserCardAndTemplate()
        {
            zkemkeeper.ZKDevices.Add("127.0.0.1");
            var zk = new zkemkeeper.CZKEMClass();
            Assert.True(zk.Connect_Net("127.0.0.1", 4370));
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
            Assert.Equal(7, r["id"]);
            Assert.Equal("10001", Convert.ToString(r["card"]));
            Assert.Equal("36.5", Convert.ToString(r["temperature"]));
            Assert.StartsWith("2023-11-1", Convert.ToString(r["time"]));
        }

        [Fact]
        public void HqPushBecomesCardRecord()
        {
            var h = new WebServer.FaceCallBack.HQDataHandle();
            // HQ body (MHQData): the record in "info"; no card or ip in it: the pipeline finds the terminal by Serial, the person by id
            Hashtable r = h.DataToHashtable("{\"operator\":\"VerifyPush\",\"info\":{\"DeviceID\":\"1234567\",\"PersonID\":\"3\",\"CreateTime\":\"2024-01-01 08:00:00\",\"VerifyStatus\":\"1\",\"CustomizeID\":\"7\"},\"SanpPic\":\"\"}");
            Assert.NotNull(r);
            Assert.Equal("1234567", Convert.ToString(r["Serial"]));
            Assert.Equal("7", Convert.ToString(r["id"]));
            Assert.Equal("2024-01-01 08:00:00", Convert.ToString(r["time"]));
            Assert.Null(h.DataToHashtable("{\"info\":{\"DeviceID\":\"1234567\",\"CreateTime\":\"2024-01-01 08:00:00\",\"VerifyStatus\":\"2\",\"CustomizeID\":\"7\"}}"));
        }
    }
}
