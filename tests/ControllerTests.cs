// Pending: enable once WebServer builds. Needs the SQL Server stand-in (stubs/SqlServer) with SQL/Build loaded,
// Ap.config Server.Port = port below, and stubs/DoorController. Controller row: TControl(Serial 'T00001', Type 0, Enable 1, ConnModel 0).
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using DoorController;
using WebServer;
using Xunit;

namespace Tests
{
    public class ControllerTests
    {
        const string Serial = "T00001";
        static Mediator M => Mediator.GetMediator();

        static DoorControllerStub Connect()
        {
            var d = new DoorControllerStub(Serial, 1000);
            d.Connect("127.0.0.1", AcsSystem.GlobalAPConfig.Server.DataModel.Port);
            return d;
        }

        static bool Wait(Func<bool> f, int ms = 5000)
        {
            for (int i = 0; i < ms / 50; i++) { if (f()) return true; Thread.Sleep(50); }
            return f();
        }

        [Fact]
        public void HeartbeatBringsControllerOnline()
        {
            using (var d = Connect())
                Assert.True(Wait(() => M.GetControlBySerial(Serial).Status.Online));
        }

        [Fact]
        public void OpenDoorReachesStandInAndIsAcknowledged()
        {
            using (var d = Connect())
            {
                Wait(() => M.GetControlBySerial(Serial).Status.Online);
                string r = M.OpenDoor(Serial, "", "0");
                Assert.Contains("true", r.ToLower());
                Assert.Contains(d.Received, f => f[2] == 44 && f[4] == 1);
            }
        }

        [Fact]
        public void CardSwipeBecomesTEventRow()
        {
            using (var d = Connect())
            {
                Wait(() => M.GetControlBySerial(Serial).Status.Online);
                DateTime t = DateTime.Now;
                // 0x53: card 4 bytes LE, s m h d mo yy, event|reader<<7, door, status, record index
                byte[] data = { 0x39, 0x30, 0, 0, (byte)t.Second, (byte)t.Minute, (byte)t.Hour, (byte)t.Day, (byte)t.Month, (byte)(t.Year - 2000), 1, 1, 1, 7 };
                d.Send(DoorControllerStub.Frame(0x53, data));
                Assert.True(Wait(() => d.Received.Any(f => f[2] == 0x53)));      // ACK with record index
                Assert.True(Wait(() => WebServer.DBSys.QueryDataTable("SELECT * FROM TEvent WHERE CardNo='12345'").Rows.Count > 0, 10000));
            }
        }

        [Fact]
        public void DownloadOfTwoEmployeesCarriesBothCards()
        {
            using (var d = Connect())
            {
                Wait(() => M.GetControlBySerial(Serial).Status.Online);
                var table = new ArrayList {
                    new Hashtable { ["EmployeeID"] = 1, ["CardNo"] = "1001", ["EmployeeName"] = "A", ["EmpEnable"] = true },
                    new Hashtable { ["EmployeeID"] = 2, ["CardNo"] = "1002", ["EmployeeName"] = "B", ["EmpEnable"] = true } };
                M.SentEmpAcsData(M.GetControlBySerial(Serial).Data.ControlID.ToString(), Serial, table);
                Assert.True(Wait(() => d.Received.Any(f => f[2] == 137)));
                byte[] frame = d.Received.Last(f => f[2] == 137);
                string hex = BitConverter.ToString(frame);
                Assert.Contains("E9-03-00-00", hex);   // 1001
                Assert.Contains("EA-03-00-00", hex);   // 1002
                Assert.Equal(1, frame[10]);            // last pack
            }
        }
    }
}
