// Needs the SQL Server stand-in on 127.0.0.1,14330 with the product's SQL/Build schema and seed (admin/123456), as test.sh starts it.
using System;
using System.Collections;
using System.Threading;
using WebServer;
using WebServer.CardEventRecord;
using Xunit;

namespace Tests
{
    /// <summary>WebServer.Mediator: login, map items, browser push of card events on the event WebSocket port.</summary>
    public class MediatorTests
    {
        /// <summary>
        /// Same wait as in MediatorServicesTests: the single Mediator is polled every 100 ms for up
        /// to 30 seconds until Inited is set.
        /// </summary>
        static Mediator M()
        {
            Mediator m = Mediator.GetMediator();
            for (int i = 0; i < 300 && !m.Inited; i++)
                Thread.Sleep(100);                      // the Mediator thread builds the rest
            Assert.True(m.Inited);
            return m;
        }

        [Fact]
        public void LoginWithSeededUserAndWithWrongPassword()
        {
            // The seeded admin login answers error "0", UserID 1 and WebPower 1, and GetLoginCode
            // then gives "admin".
            Hashtable ok = (Hashtable)APExternal.Decode(M().Login("admin", "123456", "127.0.0.1"));
            Assert.Equal("0", APExternal.ToString(ok["error"], ""));
            Assert.Equal("1", APExternal.ToString(ok["UserID"], ""));
            Assert.Equal("1", APExternal.ToString(ok["WebPower"], ""));
            Assert.Equal("admin", M().GetLoginCode());

            // A wrong password answers error "-2" with no UserID. The stored Password must not be
            // the plain "123456".
            Hashtable bad = (Hashtable)APExternal.Decode(M().Login("admin", "wrong", "127.0.0.1"));
            Assert.Equal("-2", APExternal.ToString(bad["error"], ""));
            Assert.Null(bad["UserID"]);
            Assert.Equal("0", M().GetUserDept("1"));      // admin: all departments
            Assert.NotEqual("123456", DBSys.QueryDataTable("select Password from TUser where UserID=1").Rows[0][0].ToString());
        }

        [Fact]
        public void MapItemSavedAndReadBack()
        {
            string name = "label" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The item is a "label" for user "1" with JSON style text; the call answers its new
            // id.
            string id = M().InsertUserMap("1", "label", "{\"color\":\"red\"}", name, "");
            Assert.False(string.IsNullOrEmpty(id));

            Hashtable one = (Hashtable)APExternal.Decode(M().GetUserOneMap(id));
            Assert.Equal(name, APExternal.ToString(one["Name"], ""));
            Assert.Equal("label", APExternal.ToString(one["MapType"], ""));
            // GetUserMapArry answers a string that holds the id while the item exists and lacks it
            // after RemoveUserMap.
            Assert.Contains(id, M().GetUserMapArry("1"));

            M().UpdateUserMap("1", id, "label", "{\"color\":\"blue\"}", name + "x", "", null);
            one = (Hashtable)APExternal.Decode(M().GetUserOneMap(id));
            Assert.Equal(name + "x", APExternal.ToString(one["Name"], ""));
            M().RemoveUserMap("1", id);
            Assert.DoesNotContain(id, M().GetUserMapArry("1"));
        }

        [Fact]
        public void MapOpenedFromThePlanListIsEditedByItsGuid()
        {
            string name = "map" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The count of maps is taken after the insert, so an equal count at the end shows that
            // the later saves edited this map and added none.
            Assert.True(DALMap.InsertnNewMap(name));
            int count = DALMap.GetMapIDList().Rows.Count;
            // DataTable.Select picks the new map by name to get its id.
            string mapId = DALMap.GetMapIDList().Select("name='" + name + "'")[0]["id"].ToString();
            Hashtable map = (Hashtable)APExternal.Decode(AcsBS.MediatorAdapter.GetMap(M(), mapId));     // EditMap after UpdateMapModel
            string id = APExternal.ToString(map["id"], "");
            // The save and the size update use the id from GetMap, not mapId, yet the changes must
            // appear on the map read back by mapId.
            M().SaveMap(APExternal.Encode(new Hashtable { ["id"] = id, ["MapName"] = name + "x", ["Config"] = "{}" }));
            M().UpdateMapSize("1", id, "{\"width\":\"800px\"}");
            Hashtable back = DALMap.GetMapByMId(mapId);
            Assert.Equal(name + "x", back["MapName"]);
            Assert.Equal("{\"width\":\"800px\"}", back["MapSize"]);
            Assert.Equal(count, DALMap.GetMapIDList().Rows.Count);
        }

        [Fact]
        public void BrowserOnEventPortReceivesCardEvent()
        {
            M();
            // A serial built from the time down to milliseconds keeps this controller apart from
            // earlier runs.
            string serial = "T" + DateTime.Now.ToString("HHmmssfff");
            DBSys.Execute("insert into TControl(Name,Serial,Type,Enable,IP,port) values(@Name,@Serial,1,1,'127.0.0.1',8000)",
                new Hashtable { { "Name", "ws-test" }, { "Serial", serial } });
            // The controller cache is reloaded so card events with the new serial can be matched
            // to it.
            MemoryTBHandle.vControl.Load();

            string got = null;
            using (var ev = new ManualResetEvent(false))
            using (var ws = new WebSocketSharp.WebSocket("ws://127.0.0.1:" + WebSocketHandle.websocket8013.Port + "/"))
            {
                // Other pushes may arrive on the socket, so only a message holding "Event" and the
                // test card number is kept and signals the wait.
                ws.OnMessage += (s, e) => { if (e.Data.Contains("Event") && e.Data.Contains("99887766")) { got = e.Data; ev.Set(); } };
                ws.Connect();
                Assert.True(ws.IsAlive);

                Assert.True(CardEventRecordHandle.Add(new MTmpCardEvent
                {
                    Serial = serial,
                    CardNo = "99887766",
                    EventTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    Reader = 0,
                    DoorIndex = 1,
                    EventType = 14
                }, true));
                // The push must arrive within 30 seconds of Add returning true.
                Assert.True(ev.WaitOne(30000));
            }
            Hashtable msg = (Hashtable)APExternal.Decode(got);
            Assert.Equal("Event", msg["cmd"]);
            // The "value" member is itself a JSON string, so it is decoded a second time to read
            // CardNo.
            Hashtable value = (Hashtable)APExternal.Decode(APExternal.ToString(msg["value"], ""));
            Assert.Equal("99887766", APExternal.ToString(value["CardNo"], ""));
        }
    }
}
