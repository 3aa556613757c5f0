// Needs the SQL Server stand-in (stubs/SqlServer) with SQL/Build loaded and stubs/DoorController. The fixture adds the
// controller row TControl(Serial 'T00001', Type 0, Enable 1, ConnModel 0) and puts the Mediator's listener on a free loopback port.
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DoorController;
using WebServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit creates one Listener for this class and shares it across its tests, so they all use
    /// the same listener port and controller row.
    /// </summary>
    public class ControllerTests : IClassFixture<ControllerTests.Listener>
    {
        const string Serial = "T00001";
        /// <summary>
        /// Each use fetches the Mediator through GetMediator, and every test goes through it.
        /// </summary>
        static Mediator M => Mediator.GetMediator();

        /// <summary>Controller row T00001 and the Mediator's listener (Server.Port) on a free loopback port; stopped in Dispose.</summary>
        public class Listener : IDisposable
        {
            public Listener()
            {
                // Binding to port 0 lets the OS pick a free port; it is read, released, and then
                // handed to the server configuration.
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                AcsSystem.GlobalAPConfig.Server.DataModel.Server = "127.0.0.1";
                AcsSystem.GlobalAPConfig.Server.DataModel.Port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                // The row is added only when it is missing, so a database that already holds
                // T00001 is reused.
                if (M.GetControlBySerial(Serial) == null)
                    M.SaveHardware(new Hashtable { ["Name"] = "ctl-test", ["Serial"] = Serial, ["Type"] = 0, ["Enable"] = 1, ["ConnModel"] = 0 });
                Assert.NotNull(M.GetControlBySerial(Serial));
                M.StartListener();
                // Waits up to the default 5 seconds until a TCP connect to the configured port
                // succeeds, so the tests start only once the listener accepts connections.
                Assert.True(Wait(() => { try { using (new System.Net.Sockets.TcpClient("127.0.0.1", AcsSystem.GlobalAPConfig.Server.DataModel.Port)) return true; } catch (SocketException) { return false; } }));
            }

            public void Dispose()
            {
                APTcpClient.Stop();
            }
        }

        /// <summary>Stand-in connected; one heartbeat (a periodic one would race the command under test on the driver's shared buffer)</summary>
        static DoorControllerStub Connect()
        {
            // Each test opens its own connection under the same serial and closes it at the end of
            // its using block.
            var d = new DoorControllerStub(Serial);
            d.Connect("127.0.0.1", AcsSystem.GlobalAPConfig.Server.DataModel.Port);
            return d;
        }

        /// <summary>Online and its heartbeat acknowledged: the driver has finished with the heartbeat</summary>
        static void WaitOnline(DoorControllerStub d)
        {
            // Byte 2 of a received frame is the command code; every frame check in this class
            // reads it.
            Assert.True(Wait(() => M.GetControlBySerial(Serial).Status.Online && d.Received.Any(f => f[2] == DoorControllerStub.CMD_HEART)));
        }

        internal static bool Wait(Func<bool> f, int ms = 5000)
        {
            // Polls every 50 ms, ms/50 times (100 times for 5000), then checks once more, so a
            // condition that becomes true during the last sleep still counts.
            for (int i = 0; i < ms / 50; i++) { if (f()) return true; Thread.Sleep(50); }
            return f();
        }

        [Fact]
        public void HeartbeatBringsControllerOnline()
        {
            using (var d = Connect())
                WaitOnline(d);
        }

        [Fact]
        public void OpenDoorReachesStandInAndIsAcknowledged()
        {
            using (var d = Connect())
            {
                WaitOnline(d);
                // The reply must contain true, and the stub must have received a command-44 frame
                // with byte 4 set to 1.
                string r = M.OpenDoor(Serial, "", "0");
                Assert.Contains("true", r.ToLower());
                Assert.Contains(d.Received, f => f[2] == 44 && f[4] == 1);
            }
        }

        [Fact]
        public void CardSwipeOfAPersonSavedWithoutEndDateBecomesHisTEventRow()
        {
            // "76" plus six digits gives an 8-digit number of at most 76999999, which fits the
            // uint.Parse below.
            string card = "76" + new Random().Next(100000, 999999);
            var emp = MediatorServicesTests.SaveEmp("swipe" + card, card);      // the stored empty end date reads back as a date
            using (var d = Connect())
            {
                WaitOnline(d);
                d.Send(DoorControllerStub.CardSwipe(uint.Parse(card), DateTime.Now, 1, 0, 1, 1, 7));
                Assert.True(Wait(() => d.Received.Any(f => f[2] == 0x53)));      // ACK with record index
                // Allows 10 seconds for the event to be written and tied to the saved employee's
                // ID, not just to the card number.
                Assert.True(Wait(() => WebServer.DBSys.QueryDataTable("SELECT * FROM TEvent WHERE CardNo='" + card + "' AND EmployeeID=" + emp["EmployeeID"]).Rows.Count > 0, 10000));
            }
        }

        [Fact]
        public void AlarmRowIsFoundByTheTimeStampItCarries()
        {
            using (var d = Connect())
            {
                WaitOnline(d);
                DateTime t = DateTime.Now;
                // Bytes 0–5 carry the current time, seconds first, with the year as an offset from
                // 2000; byte 6 is the 16 that the query below reads as AlarmType.
                d.Send(DoorControllerStub.Frame(0x54, new byte[] { (byte)t.Second, (byte)t.Minute, (byte)t.Hour, (byte)t.Day, (byte)t.Month, (byte)(t.Year - 2000), 16, 1, 0, 9 }));
                string stamp = "";
                // The assignment inside the lambda keeps the last SaveTimeStamp read, so the
                // lookup below uses the stamp the server stored.
                Assert.True(Wait(() => (stamp = WebServer.DBSys.QueryDataTable("SELECT SaveTimeStamp FROM TAlarm WHERE AlarmType=16").Rows
                    .Cast<System.Data.DataRow>().Select(r => r[0].ToString()).FirstOrDefault() ?? "") != "", 10000));
                Assert.Contains("\"AlarmType\":16", M.GetAlarmEventSaveTimeStamp(stamp));
            }
        }

        [Fact]
        public void DownloadOfTwoEmployeesCarriesBothCards()
        {
            using (var d = Connect())
            {
                WaitOnline(d);
                var table = new ArrayList {
                    new Hashtable { ["EmployeeID"] = 1, ["CardNo"] = "1001", ["EmployeeName"] = "A", ["EmpEnable"] = true },
                    new Hashtable { ["EmployeeID"] = 2, ["CardNo"] = "1002", ["EmployeeName"] = "B", ["EmpEnable"] = true } };
                M.SentEmpAcsData(M.GetControlBySerial(Serial).Data.ControlID.ToString(), Serial, table);
                Assert.True(Wait(() => d.Received.Any(f => f[2] == 137)));
                // Checks the last 137 frame; the card numbers appear in it as 4-byte little-endian
                // values, for example 1001 = 0x03E9 giving E9-03-00-00.
                byte[] frame = d.Received.Last(f => f[2] == 137);
                string hex = BitConverter.ToString(frame);
                Assert.Contains("E9-03-00-00", hex);   // 1001
                Assert.Contains("EA-03-00-00", hex);   // 1002
                Assert.Equal(1, frame[10]);            // last pack
            }
        }
        [Fact]
        public void DownloadCardsSendsThePeopleOfAGroupWithItsDoor()
        {
            // a group with a door zone of T00001 (as SelectDoorTZ saves it) and two people saved in that group (as EditEmp saves them)
            string cid = M.GetControlBySerial(Serial).Data.ControlID.ToString();
            // Takes the first door time zone of T00001, so the controller must already have one.
            var tz = WebServer.DBSys.QueryDataTable("SELECT TOP 1 ID, DoorID, Item FROM TDoorTime WHERE ControlID=" + cid).Rows[0];
            int acs = SchemaSeedTests.Id("insert into TACCESS(AccessName, UpAccessID) values('dl-group', -1)");
            MediatorServicesTests.M().SaveAccessAllDoorTz(new APPage("1", "", null, null, 0, 0), acs,
                APExternal.Encode(new ArrayList { new Hashtable { ["id"] = tz["ID"], ["DoorID"] = tz["DoorID"], ["Item"] = tz["Item"], ["ControlID"] = 0 } }), "");
            // One card comes from below 500000 and the other from above, so the two random cards
            // always differ.
            uint[] cards = { (uint)new Random().Next(100000, 499999), (uint)new Random().Next(500000, 999999) };
            foreach (uint c in cards)
                MediatorServicesTests.SaveEmp("dl" + c, c.ToString(), "1", acs.ToString());
            using (var d = Connect())
            {
                WaitOnline(d);
                Assert.True(M.DownloadCard(Serial));
                // Each card must appear, as its BitConverter bytes in hyphenated hex, in some
                // received 137 frame; BitConverter uses the machine's byte order.
                Assert.True(Wait(() => cards.All(c => d.Received.Any(f => f[2] == 137 && BitConverter.ToString(f).Contains(BitConverter.ToString(BitConverter.GetBytes(c)))))));
            }
        }

        [Fact]
        public void DoorTZSaveUpdatesTheRowOfThePagesId()
        {
            string cid = M.GetControlBySerial(Serial).Data.ControlID.ToString();
            string did = ((Hashtable)DALHardware.GetControlDoor(cid)[0])["DoorID"].ToString();
            DBSys.Execute("insert into TDoorTime(ControlID,DoorID,Item,DoorTimeName,FrmTime,ToTime,EndDate) values(@c,@d,0,'tz','2000-01-01 08:00','2000-01-01 18:00','2099-01-01')",
                new Hashtable { ["c"] = cid, ["d"] = did });
            // The row just inserted is taken to be the one with the highest ID.
            string id = DBSys.QueryDataTable("select max(ID) from TDoorTime").Rows[0][0].ToString();
            var row = new Hashtable { ["ID"] = id, ["DoorTimeName"] = "tz-edited", ["FrmTime"] = "2000-01-01 07:00:00", ["ToTime"] = "2000-01-01 19:00:00",
                ["EndDate"] = "2099-01-01 00:00:00", ["Item"] = "0", ["Indetify"] = "0", ["Month"] = "", ["Group"] = "0" };
            foreach (string k in new[] { "Week1", "Week2", "Week3", "Week4", "Week5", "Week6", "Week7", "Holiday", "PassBack", "Deleted" })
                row[k] = k.StartsWith("Week") && k != "Week7" ? "true" : "false";      // what EditDoorTZ sends
            using (var d = Connect())
            {
                WaitOnline(d);
                // Saved while the controller is online; the check after the using block reads the
                // name back from the row with the same ID.
                M.SaveDoorTZ(APExternal.Encode(row), id, cid, did);
            }
            Assert.Equal("tz-edited", DBSys.QueryDataTable("select DoorTimeName from TDoorTime where ID=" + id).Rows[0][0]);
        }

        /// <summary>A pull controller's parameter frame (99) marks a duress PIN that is not set as 0xABCD.</summary>
        [Fact]
        public void PullControllerParameterFrameMarksUnsetDuressPin()
        {
            // A random serial gives each run a parameter set of its own.
            string serial = "P" + new Random().Next(10000, 99999);
            PullPublicParam.SetPullPublicParam(serial, false, false, false, false);
            byte[] frame = new SealType1Door().SetControl((object)new RController(new Hashtable { ["Serial"] = serial, ["Type"] = 1 }));
            // Skip(12).Take(2) selects frame bytes 12 and 13.
            Assert.Equal(new byte[] { 0xAB, 0xCD }, frame.Skip(12).Take(2));
        }

        [Fact]
        public void NewControllerDoorsGetTheirTimeZones()
        {
            string serial = "D" + new Random().Next(10000, 99999);
            M.SaveHardware(new Hashtable { ["Name"] = "tz-test", ["Serial"] = serial, ["Type"] = 1, ["Enable"] = 1, ["ConnModel"] = 0 });
            APControl c = M.GetControlBySerial(serial);
            var doors = WebServer.DBSys.QueryDataTable("SELECT DoorID FROM TDoor WHERE ControlID=" + c.Data.ControlID);
            // A type 1 controller gets two doors, and each door must have as many time-zone rows
            // as DoorTZNumOfController() reports.
            Assert.Equal(2, doors.Rows.Count);
            foreach (System.Data.DataRow d in doors.Rows)
                Assert.Equal(c.hardwareType.DoorTZNumOfController(), WebServer.DBSys.QueryDataTable("SELECT * FROM TDoorTime WHERE DoorID=" + d["DoorID"]).Rows.Count);
        }

        [Fact]
        public void ControllerListShowsOnline()
        {
            using (var d = Connect())
            {
                WaitOnline(d);
                // The decoded reply is a table holding a data list; the row for T00001 is picked
                // by its Serial and must show Online.
                Hashtable rs = (Hashtable)APExternal.Decode(M.SearchsPage(new APPage("1", Serial, "", "", 0, 10), "", true, false, false));
                Hashtable row = ((ArrayList)rs["data"]).Cast<Hashtable>().Single(r => APExternal.ToString(r["Serial"], "") == Serial);
                Assert.True(APExternal.ToBoolean(row["Online"]));
            }
        }

        [Fact]
        public void CloudHttpSwipeOfUnknownCardIsRepliedAndRecordedAtItsDoor()
        {
            // A fresh random serial and card number are used on each run.
            string serial = "H" + new Random().Next(10000, 99999), card = "77" + new Random().Next(100000, 999999);
            WebServer.MemoryTBHandle.EventType.QueryData();             // the event-name cache Global.asax loads at start
            M.SaveHardware(new Hashtable { ["Name"] = "http-test", ["Serial"] = serial, ["Type"] = 16, ["Enable"] = 1, ["ConnModel"] = 0 });
            // The caches are refreshed after the save so that the HTTP card handler can resolve
            // the new controller and its doors.
            MemoryTBHandle.vControl.QueryData();                        // as HardwareController.SaveController does
            MemoryTBHandle.VDoor.QueryData();
            string door = WebServer.DBSys.QueryDataTable("SELECT DoorID FROM TDoor WHERE ControlID=" + M.GetControlBySerial(serial).Data.ControlID).Rows[0][0].ToString();
            string reply = WebServer.HttpCard.BaseHandle.HttpCardHandle.PostCard(new Hashtable { ["type"] = "0", ["baseData"] = new Hashtable { ["Serial"] = serial, ["Card"] = card, ["Reader"] = "0" } });
            // The reply's Note field must carry the text for an unknown card.
            Assert.Equal("非法卡", ((Hashtable)APExternal.Decode(reply))["Note"]);
            // Exactly one matching row must appear within 10 seconds, so the swipe is recorded
            // once, as event type 1 at the controller's first door.
            Assert.True(Wait(() => WebServer.DBSys.QueryDataTable("SELECT * FROM VEventEmpOn WHERE CardNo='" + card + "' AND EventType=1 AND [Event]=N'非法卡' AND DoorID=" + door).Rows.Count == 1, 10000));
        }
    }
}
