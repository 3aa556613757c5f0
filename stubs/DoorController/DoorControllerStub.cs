// Stand-in for a door controller (TCP-client mode), a plain stand-in for the device: it connects to the
// controller listener (006 AcsTcp, port from Ap.config Server.Port), sends heartbeats (cmd 0x56) carrying its
// 6-character serial at offset 28, sends events (card swipe 0x53), answers every other command frame with an
// acknowledgement frame (not the platform's acknowledgements of its own events), and records every frame it received. Frames: STX 0x02, [1] address, [2] command, [3..4] 0, [5..6] data length
// (big-endian), data from [7], XOR of all bytes before it, ETX 0x03 (as FirstHeartbeat and THardwareType check them).
// Pull mode (IsPullCmd): a heartbeat answer (0x56) carrying a command (data [4..7] its number, low byte first, the command
// frame from [8]) is recorded with that command frame, and the next heartbeats report the number done ([60..63], [64] = 1).
// Later developers extend Heartbeat/Ack for controller jobs (events, card downloads, door status).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DoorController
{
    /// <summary>
    /// 门禁控制器替身：连接监听服务，发心跳，应答命令，记录收到的帧
    /// </summary>
    public class DoorControllerStub : IDisposable
    {
        public const byte STX = 0x02, ETX = 0x03, CMD_HEART = 0x56;

        /// <summary>控制器序列号（6位ASCII）</summary>
        public string Serial { get; private set; }
        /// <summary>OEM码（平台默认 23456）</summary>
        public int OEMCode = 23456;
        /// <summary>心跳间隔毫秒，0 表示只在连接时发一次</summary>
        public int HeartbeatMs;

        private readonly List<byte[]> received = new List<byte[]>();
        private readonly HashSet<byte> sentCmds = new HashSet<byte>();
        private System.Net.Sockets.TcpClient client;
        private NetworkStream stream;
        private volatile bool running;
        private uint pulled;

        public DoorControllerStub(string serial, int heartbeatMs = 0)
        {
            Serial = serial;
            HeartbeatMs = heartbeatMs;
        }

        /// <summary>收到的全部帧（副本）</summary>
        public List<byte[]> Received
        {
            get { lock (received) return new List<byte[]>(received); }
        }

        /// <summary>
        /// 连接监听服务；sendHeartbeat 为真时立即发首帧心跳
        /// </summary>
        public void Connect(string host, int port, bool sendHeartbeat = true)
        {
            client = new System.Net.Sockets.TcpClient { NoDelay = true };
            client.Connect(host, port);
            stream = client.GetStream();
            running = true;
            new Thread(ReadLoop) { IsBackground = true, Name = "DoorController " + Serial }.Start();
            if (sendHeartbeat) SendHeartbeat();
            if (HeartbeatMs > 0)
            {
                new Thread(() => { while (running) { Thread.Sleep(HeartbeatMs); if (running) SendHeartbeat(); } }) { IsBackground = true }.Start();
            }
        }

        public void SendHeartbeat()
        {
            Send(Heartbeat(Serial, DateTime.Now, OEMCode, pulled));
        }

        public void Send(byte[] frame)
        {
            lock (this)
            {
                if (frame.Length > 2) sentCmds.Add(frame[2]);
                stream.Write(frame, 0, frame.Length);
            }
        }

        /// <summary>
        /// 刷卡事件帧(0x53)：卡号4字节低位在前，秒分时日月年-2000，事件类型(读头在bit7)，门，状态，记录序号
        /// </summary>
        public static byte[] CardSwipe(uint card, DateTime t, byte eventType, byte reader, byte door, byte status, byte index)
        {
            return Frame(0x53, new byte[] { (byte)card, (byte)(card >> 8), (byte)(card >> 16), (byte)(card >> 24),
                (byte)t.Second, (byte)t.Minute, (byte)t.Hour, (byte)t.Day, (byte)t.Month, (byte)(t.Year - 2000),
                (byte)((eventType & 0x7f) | (reader << 7)), door, status, index });
        }

        /// <summary>
        /// 组一帧：STX, 地址, 命令, 0, 0, 长度高, 长度低, 数据, XOR, ETX
        /// </summary>
        public static byte[] Frame(byte cmd, byte[] data, byte address = 0)
        {
            data = data ?? new byte[0];
            byte[] f = new byte[data.Length + 9];
            f[0] = STX; f[1] = address; f[2] = cmd;
            f[5] = (byte)(data.Length >> 8); f[6] = (byte)data.Length;
            Array.Copy(data, 0, f, 7, data.Length);
            f[f.Length - 2] = Xor(f, f.Length - 2);
            f[f.Length - 1] = ETX;
            return f;
        }

        /// <summary>
        /// 心跳帧(0x56)：[8..13] 年月日时分秒，[14] 门状态，[26..27] OEM码取反，[28..33] 序列号；拉取命令号 pulled 时数据区 [60..64] 回报执行结果
        /// </summary>
        public static byte[] Heartbeat(string serial, DateTime now, int oemCode = 23456, uint pulled = 0)
        {
            byte[] d = new byte[pulled > 0 ? 65 : 29];
            if (pulled > 0) { d[60] = (byte)pulled; d[61] = (byte)(pulled >> 8); d[62] = (byte)(pulled >> 16); d[63] = (byte)(pulled >> 24); d[64] = 1; }
            d[1] = (byte)(now.Year - 2000); d[2] = (byte)now.Month; d[3] = (byte)now.Day;
            d[4] = (byte)now.Hour; d[5] = (byte)now.Minute; d[6] = (byte)now.Second;
            d[19] = (byte)~(oemCode >> 8); d[20] = (byte)~oemCode;
            Encoding.ASCII.GetBytes((serial ?? "").PadRight(6).Substring(0, 6), 0, 6, d, 21);
            return Frame(CMD_HEART, d);
        }

        /// <summary>
        /// 命令的应答帧：同一命令码，数据两字节为命令的包号（[7],[8]）按高、低字节回送
        /// </summary>
        public virtual byte[] Ack(byte[] cmd)
        {
            bool hasData = cmd.Length >= 11 && (cmd[5] * 256 + cmd[6]) >= 2;
            byte[] f = Frame(cmd[2], new byte[] { hasData ? cmd[8] : (byte)0, hasData ? cmd[7] : (byte)1 }, cmd[1]);
            return f;
        }

        public static bool IsValid(byte[] f)
        {
            if (f == null || f.Length < 9 || f[0] != STX) return false;
            int total = f[5] * 256 + f[6] + 9;
            return total == f.Length && f[total - 1] == ETX && f[total - 2] == Xor(f, total - 2);
        }

        static byte Xor(byte[] f, int n)
        {
            byte x = 0;
            for (int i = 0; i < n; i++) x ^= f[i];
            return x;
        }

        private void ReadLoop()
        {
            var pending = new List<byte>();
            byte[] buf = new byte[4096];
            try
            {
                int n;
                while (running && (n = stream.Read(buf, 0, buf.Length)) > 0)
                {
                    for (int i = 0; i < n; i++) pending.Add(buf[i]);
                    while (pending.Count > 0)
                    {
                        if (pending[0] != STX) { pending.RemoveAt(0); continue; }
                        if (pending.Count < 7) break;
                        int total = pending[5] * 256 + pending[6] + 9;
                        if (pending.Count < total) break;
                        byte[] f = pending.GetRange(0, total).ToArray();
                        pending.RemoveRange(0, total);
                        lock (received) received.Add(f);
                        byte[] cmd = f.Length > 17 ? f.Skip(15).Take(f.Length - 17).ToArray() : null;
                        if (f[2] == CMD_HEART && IsValid(cmd))
                        {
                            pulled = (uint)(f[11] | f[12] << 8 | f[13] << 16 | f[14] << 24);
                            lock (received) received.Add(cmd);
                        }
                        bool own;
                        lock (this) own = sentCmds.Contains(f[2]); // 平台对本机事件的应答，不再回应
                        if (IsValid(f) && !own) Send(Ack(f));
                    }
                }
            }
            catch (Exception) { }
            running = false;
        }

        public void Dispose()
        {
            running = false;
            try { client?.Close(); } catch (Exception) { }
        }

        /// <summary>
        /// mono DoorController.exe &lt;host&gt; &lt;port&gt; &lt;serial&gt; [心跳毫秒, 默认5000]
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: DoorController.exe <host> <port> <serial> [heartbeat ms]");
                return 2;
            }
            var dc = new DoorControllerStub(args[2], args.Length > 3 ? int.Parse(args[3]) : 5000);
            dc.Connect(args[0], int.Parse(args[1]));
            Console.WriteLine("connected as " + dc.Serial);
            int seen = 0;
            while (dc.running)
            {
                Thread.Sleep(200);
                var got = dc.Received;
                for (; seen < got.Count; seen++) Console.WriteLine("recv " + BitConverter.ToString(got[seen]));
            }
            return 0;
        }
    }
}
