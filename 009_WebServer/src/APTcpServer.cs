/*
 * Wraps a client-side TCP transport for one device serial: the constructor builds it from
 * callbacks the base class prepared, and Start connects it to the stored address, logging failures
 * instead of throwing.
 */
using AcsTcp;
using AcsTcp.Client;
using System;

namespace WebServer
{
    public class APTcpServer: TAbsTcpComm
    {
        string ip;
        int port;

        public APTcpServer(string serial, string ip, int port, bool checkOffLine,TOnDisconnect ondisconnect, TOnReceive onRecvEvent = null) : base(ip,port, checkOffLine,ondisconnect, null)
        {
            this.ip = ip;
            this.port = port; 
            // InitSocket reads ondisconnect, onreceive and enabled, which are already set because
            // the base constructor runs before this body.
            InitSocket(serial);
        }
      
        private void InitSocket(string serial)
        {
            try
            {
                TcpBase client = new TcpClient(serial, ondisconnect, onreceive, enabled);
                itcp = client;
            }
            catch (Exception e)
            {
                APExternal.Error("APTcpServer", "Tcp", "InitSocket", e.StackTrace);
            }
        }
        public override void Start()
        {
            try
            {
                // If InitSocket failed, itcp is still null; that exception is caught and logged
                // below.
                itcp.Start(ip, port);
            }
            catch (Exception e)
            {
                APExternal.Error("APTcpServer", "Tcp", "Start", e.StackTrace);
            }
        }
    }
}
