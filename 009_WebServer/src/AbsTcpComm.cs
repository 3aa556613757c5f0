/*
 * Holds the shared plumbing for a device TCP channel: an ITcp transport, the disconnect and
 * receive callbacks wired into it, and a locked receive queue. Transport receive events enter
 * OnReceive, which decrypts the payload when AES is switched on in the global config and forwards
 * it to OnRecvEvent. Most operations delegate straight to itcp, so a subclass or SetITcp must set
 * it before use; the card methods return false unless overridden.
 */
using AcsSystem;
using AcsTcp;
using AcsTcp.Client;
using AcsTcp.Server;
using System.Collections;

namespace WebServer
{
    public class TAbsTcpComm
    {
        protected ITcp itcp = null;

        protected TOnDisconnect ondisconnect = null;
        private Queue queue = null;
        protected TOnReceive onreceive = null;
        public TOnReceive OnRecvEvent = null;
        protected bool enabled = false; //有离线命令时自动检测and把离线命令发送出去
        public string ip = "";

        

        public TAbsTcpComm(string ip, int port, bool checkOffLine, TOnDisconnect ondisconnect, TOnReceive onRecvEvent = null)
        {
            
            this.ondisconnect += ondisconnect;
            // Transport callbacks are bound to OnReceive, not the caller's handler, so each
            // payload passes the decryption step first.
            this.onreceive += OnReceive;
            this.enabled = checkOffLine;
            this.OnRecvEvent = onRecvEvent;
            queue = new Queue();
        }  
        public void Stop(string serial)
        {
            itcp.Stop(serial);
        }

        //2020-8-6 非TCP通讯的门禁是不需要等待设备回复的，清除等待队列中的命令
        public virtual void ClearWait(string serial)
        {
            itcp.ClearWait(serial);
        }

        public virtual void SetSerial(string ip, string serial, string uuid)
        {
            itcp.SetSerial(ip, serial, uuid);
        }

        public virtual void SetITcp(ITcp tcp)
        {
            // Callbacks are wired before the swap so the new transport reports into this object's
            // receive and disconnect paths.
            tcp.SetTOnReceive(OnReceive);
            tcp.SetTOnDisconnect(ondisconnect);
            itcp = tcp;
        }

        public virtual bool SendAndReturn(string serial, byte[] TX, int delay, bool fisWaiting = true)
        {
          // All of TX is sent; delay and fisWaiting pass through unchanged.
          return  itcp.SendAndReturn(serial, TX,TX.Length, delay,fisWaiting);
        }

        public virtual void Start()
        {

        }
     
        public virtual void RestartService(string LocalIP, int listenPort)
        {
            
        }
        public void OnReceive(string serial, byte[] buffRX, int len, string remoteip,ITcp controllerTCPChanne)
        { 
            if (OnRecvEvent != null)
            {
                if (GlobalAPConfig.TcpAes.DataModel.IsOpen == 1)
                {
                    // len is passed by reference so Decrypt can report the decrypted length
                    // forwarded with the buffer.
                    buffRX = GlobalData.dataEncryption.Decrypt(buffRX, GlobalAPConfig.TcpAes.DataModel.AesKey, ref len);//1-12 add for Client Data Encrypt
                }

                OnRecvEvent(serial, buffRX, len, remoteip, controllerTCPChanne);//1.17.5
            }
        }

        public TReceive Dequeue(ref int count)
        {
            lock(queue)
            {
                if (queue.Count > 0)
                {
                    // count is the size before removal: with three queued items it reports 3 and
                    // two remain.
                    count = queue.Count;//2020-4-10
                    return (TReceive)queue.Dequeue();
                }
                else
                {
                    count = 0;
                    // An empty queue yields a zero-length TReceive with empty serial and ip
                    // instead of null.
                    return new TReceive("", new byte[0], 0, "");
                }
            }
        }
 
        public virtual bool AddCardAQRCode(string serial, uint Index, ulong CardNo, string Pin, string Name, string QRCode, string ChinaCard, byte TZ1, byte TZ2, byte TZ3, byte TZ4, byte Status, System.DateTime StartTime, System.DateTime EnddTime)
        {
            return false;
        }
        public virtual bool AddCardQRCodes(string serial, bool isLastRecord, uint CardIndex, ulong CardNo, string Pin, string Name, string QRCode, string ChinaCard, byte TZ1, byte TZ2, byte TZ3, byte TZ4, byte Status, System.DateTime StartTime, System.DateTime EnddTime)
        {
            return false;
        }
    }


    //queue for receive
    public class TReceive
    {
        public string remoteip;
        public string serial;
        public byte[] buff;
        public int recvLen;
        public TReceive(string serial, byte[] buf, int len, string remoteip)
        {
            this.serial = serial;
            this.remoteip = remoteip;
            // Only the first len bytes are copied into a fresh array, so buf must hold at least
            // len bytes.
            buff = new byte[len];
            recvLen = len;
            for (int i = 0; i < len; i++)
                buff[i] = buf[i];
        }
    }

}
