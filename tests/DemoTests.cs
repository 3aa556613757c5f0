/*
 * Runs two end-to-end checks. WebSocketsHelper on a free port answers a "read" message with the
 * card data from FillIDCardData.GetJsonInfo. EmpOperation.BatchAddEmpInfo pushes two people to the
 * in-process HCNetDevice, whose static Cards, Faces and DeletedEmployeeNos collections the test
 * inspects afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ACSHKFACE.SDKHandle;
using CHCNet;
using Newtonsoft.Json.Linq;
using WebSockeTool;
using Xunit;

namespace Tests
{
    public class DemoTests
    {
        /// <summary>
        /// Binds port 0 so the OS picks a free loopback port, then releases it for the caller.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void WebSocketToolAnswersWithTheReaderCard()
        {
            int port = FreePort();
            var tool = new WebSocketsHelper(port);
            string reply = null;
            var got = new ManualResetEventSlim();
            try
            {
                using (var client = new WebSocketSharp.WebSocket("ws://127.0.0.1:" + port + "/"))
                {
                    // The handler stores the reply before setting the event, so reply is filled
                    // once Wait returns true.
                    client.OnMessage += (s, e) => { reply = e.Data; got.Set(); };
                    client.Connect();
                    client.Send("read");
                    Assert.True(got.Wait(5000));
                }
            }
            finally
            {
                // The server is stopped even when the wait or the connection fails.
                tool.StopServer();
            }
            JsonInfo card = FillIDCardData.GetJsonInfo();
            JObject j = JObject.Parse(reply);
            Assert.Equal(card.Name, (string)j["Name"]);
            Assert.Equal(card.IDCardNo, (string)j["IDCardNo"]);
            Assert.Equal(card.Address, (string)j["Address"]);
            Assert.Equal(card.UserLifeEnd, (string)j["UserLifeEnd"]);
        }

        [Fact]
        public void EmpOperationBatchReachesTheHikvisionStandIn()
        {
            // b is a plus one; Next excludes its upper bound, so a is at most 99999998 and b stays
            // at eight digits.
            string a = new Random().Next(10000000, 99999999).ToString(), b = (long.Parse(a) + 1).ToString();
            string photo = Path.GetTempFileName();
            byte[] face = new byte[2048];
            new Random().NextBytes(face);
            File.WriteAllBytes(photo, face);
            var people = new List<Hashtable>
            {
                new Hashtable { { "byCardNo", a }, { "byCardValid", "1" }, { "sTime", "2024-01-01" }, { "eTime", "2030-06-30" }, { "dwEmployeeNo", "501" }, { "byTempName", "张三" }, { "photoPath", photo } },
                new Hashtable { { "byCardNo", b }, { "byCardValid", "1" }, { "sTime", "2024-01-01" }, { "eTime", "2030-06-30" }, { "dwEmployeeNo", "502" }, { "byTempName", "李四" }, { "photoPath", "" } }
            };

            new EmpOperation(0, "HKTEST").BatchAddEmpInfo(people, "HKTEST");

            // Card numbers are looked up padded to ten digits with leading zeros.
            string cardA = a.PadLeft(10, '0'), cardB = b.PadLeft(10, '0');
            // Polls up to 500 × 10 ms, about 5 s, for the face to arrive.
            for (int i = 0; i < 500 && !HCNetDevice.Faces.ContainsKey(cardA); i++) Thread.Sleep(10);
            Assert.Equal(face, HCNetDevice.Faces[cardA]);
            // The second person has an empty photoPath, so no face is stored for card b.
            Assert.False(HCNetDevice.Faces.ContainsKey(cardB));
            Assert.Equal(501u, HCNetDevice.Cards[cardA].dwEmployeeNo);
            Assert.Equal(502u, HCNetDevice.Cards[cardB].dwEmployeeNo);
            Assert.Equal("李四", System.Text.Encoding.UTF8.GetString(HCNetDevice.Cards[cardB].byName).TrimEnd('\0'));
            Assert.Equal(2030, HCNetDevice.Cards[cardA].struValid.struEndTime.wYear);
            // The batch is expected to record employee 501 as deleted along the way.
            Assert.Contains("501", HCNetDevice.DeletedEmployeeNos);
            File.Delete(photo);
        }
    }
}
