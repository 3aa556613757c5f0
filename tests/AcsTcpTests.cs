using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AcsTcp;
using DoorController;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 006 AcsTcp: the DotNetty controller listener (APTcpClient) with the door-controller stand-in on a loopback port.
    /// </summary>
    public class AcsTcpTests : IClassFixture<AcsTcpTests.Listener>
    {
        /// <summary>
        /// Static and shared by every test in the class. Each test uses its own serial and filters
        /// by it, so tests do not see each other's frames.
        /// </summary>
        static readonly ConcurrentQueue<Tuple<string, byte[]>> frames = new ConcurrentQueue<Tuple<string, byte[]>>();
        readonly int port;

        public AcsTcpTests(Listener listener)
        {
            port = listener.Port;
        }

        /// <summary>APTcpClient on a free loopback port for this class; stopped at the end so no DotNetty thread outlives the run.</summary>
        public class Listener : IDisposable
        {
            public readonly int Port;

            public Listener()
            {
                // Port 0 lets the OS choose a free port. It is released at once so APTcpClient can
                // bind to it.
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                Port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                WebServer.Mediator.GetMediator();   // its THardwareList starts the configured listener: done before, not during, this class
                Assert.True(WebServer.APTcpClient.Start("127.0.0.1", Port, OnReceive));
                // Waits until a connect succeeds, so no test races the listener's startup.
                Assert.True(Wait(() => { try { using (new TcpClient("127.0.0.1", Port)) return true; } catch (SocketException) { return false; } }));
            }

            public void Dispose()
            {
                WebServer.APTcpClient.Stop();
                Thread.Sleep(1500);
            }
        }

        /// <summary>
        /// Records every frame. Only a frame whose byte 2 is not a heartbeat ends the pending wait
        /// for that serial.
        /// </summary>
        static void OnReceive(string serial, byte[] buffRX, int len, string remoteip, ITcp channe)
        {
            // Only the first len bytes belong to this frame.
            byte[] f = buffRX.Take(len).ToArray();
            frames.Enqueue(Tuple.Create(serial, f));
            if (f.Length > 2 && f[2] != DoorControllerStub.CMD_HEART) channe.ClearWait(serial); // 命令应答，结束等待
        }

        static List<byte[]> Frames(string serial)
        {
            return frames.Where(t => t.Item1 == serial).Select(t => t.Item2).ToList();
        }

        static bool Wait(Func<bool> ok, int ms = 5000)
        {
            // Polls every 20 ms. A last check after the deadline lets a condition met right at the
            // end pass.
            for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20)) if (ok()) return true;
            return ok();
        }

        [Fact]
        public void HeartbeatReachesOnReceiveWithItsSerial_AndCommandsAreAcknowledged()
        {
            int p = port;
            using (var dc = new DoorControllerStub("AC0001"))
            {
                dc.Connect("127.0.0.1", p);
                // Exactly one frame, the heartbeat, must have arrived by now.
                Assert.True(Wait(() => Frames("AC0001").Count == 1));
                byte[] hb = Frames("AC0001")[0];
                Assert.Equal(DoorControllerStub.CMD_HEART, hb[2]);
                // The heartbeat must carry the serial as ASCII in bytes 28 to 33.
                Assert.Equal("AC0001", Encoding.ASCII.GetString(hb, 28, 6));

                // the controller is registered under its serial: a command through AcsTcp.Client.TcpClient reaches it,
                // and its acknowledgement (a later frame) reaches OnReceive, which ends the wait
                byte[] cmd = DoorControllerStub.Frame(0x20, new byte[] { 1, 0 });
                var client = new AcsTcp.Client.TcpClient("AC0001", null, null, true);
                Assert.True(client.SendAndReturn("AC0001", cmd, cmd.Length, 0));
                Assert.Contains(dc.Received, f => f.SequenceEqual(cmd));
                Assert.True(Wait(() => Frames("AC0001").Any(f => f[2] == 0x20 && DoorControllerStub.IsValid(f))));
            }
        }

        [Fact]
        public void FirstFrameWithBadXorIsRefused()
        {
            int p = port;
            using (var dc = new DoorControllerStub("BADX01"))
            {
                dc.Connect("127.0.0.1", p, false);
                byte[] bad = DoorControllerStub.Heartbeat("BADX01", DateTime.Now);
                // Flipping the byte before last makes the XOR check fail.
                bad[bad.Length - 2] ^= 0xFF;
                dc.Send(bad);
                Thread.Sleep(800);
                // The refused frame never reaches OnReceive.
                Assert.DoesNotContain(frames, t => t.Item2.SequenceEqual(bad));
                // The serial was not registered, so a send to it fails.
                Assert.False(new AcsTcp.Client.TcpClient("BADX01", null, null).SendAndReturn("BADX01", bad, bad.Length, 0, false));

                dc.SendHeartbeat(); // a valid frame on the same connection is then accepted
                // A count of one shows the bad frame was never counted.
                Assert.True(Wait(() => Frames("BADX01").Count == 1));
            }
        }
    }
}
