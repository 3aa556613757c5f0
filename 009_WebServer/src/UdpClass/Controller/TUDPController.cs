/*
 * Wraps a UdpClientClass connection and runs request/reply exchanges with a device. Each request
 * is built by ClassCmd and sent with command code 7. The call waits for the reply datagram, and
 * the reply is then passed to ClassCmd.CheckRxDataCS, whose result becomes the outcome. SendBytes
 * chains such exchanges into a begin/data/end packet sequence. GetPower, SetBright and
 * GetBoardParam first check the connection's isWorking flag and refuse to start while another
 * exchange is waiting for its reply.
 */
using System;

namespace UdpClass.Controller
{
    public class TUDPController
    {
        /// <summary>
        /// Command code passed with every request this class sends; GetBoardParam also expects it
        /// echoed in the reply's respond header.
        /// </summary>
        private const byte CMD_TRANSMIT_PACKET = 7;

        private UdpClientClass NetObj = new UdpClientClass();

        public void Free()
        {
            NetObj.Close();
        }

        /// <summary>
        /// Returns false if no reply arrived within the connection's wait time; otherwise returns
        /// CheckRxDataCS on the raw reply, with cmd passed by reference. oBytes keeps the reply
        /// either way.
        /// </summary>
        public bool Send(byte cmd, byte[] bytes, out byte[] oBytes)
        {
            bool ret = NetObj.Send(bytes, out oBytes);
            if (ret == true)
            {
                bool isok = CmdClass.Controller.ClassCmd.CheckRxDataCS(oBytes, oBytes.Length, ref cmd);
                return isok;
            }
            else
                return false;
        }

        /// <summary>
        /// Same exchange as the overload above, for callers that do not need the reply bytes.
        /// </summary>
        public bool Send(byte cmd, byte[] bytes)
        {
            byte[] oBytes;
            bool ret = NetObj.Send(bytes, out oBytes);
            if (ret == true)
            {
                bool isok = CmdClass.Controller.ClassCmd.CheckRxDataCS(oBytes, oBytes.Length, ref cmd);
                return isok;
            }
            else
                return false;
        }

        public void ShowDebugMsg(string value, byte[] buf = null)
        {
             
        }

        public bool Open(string ip, int port)
        {
            //实现一个连接的功能
            return NetObj.Open(ip, port);

        }

        public bool GetIsconnectSuccess()
        {
            return NetObj.GetIsconnectSuccess();
        }

        public bool Poll()
        {
            return NetObj.Poll();
        }

        public bool IsSocketConnected()
        {
            return NetObj.IsSocketConnected();
        }

        public bool Close()
        {
            //实现一个关闭连接
            return NetObj.Close();
        }

        /// <summary>
        /// Sends a begin packet, then data packets numbered 1 to GetDataPacketCount(root), then an
        /// end packet numbered one past the last. For example, 3 data packets give numbers 1, 2, 3
        /// and an end packet 4. The first exchange that fails stops the sequence and returns false.
        /// </summary>
        public bool SendBytes(CmdClass.Controller.TRoot root, byte[] buf)
        {
            const int PACK_BUF_SIZE = 6*1024;
            uint i, maxpacknum;
            byte[] sendBuf = new byte[PACK_BUF_SIZE];
            byte[] tmpbuf;
            bool ret;
            tmpbuf = CmdClass.Controller.ClassCmd.DoBeginPacket(0);
            ret = Send(CMD_TRANSMIT_PACKET, tmpbuf);
            if (ret == false)
                return false;
            maxpacknum = CmdClass.Controller.ClassCmd.GetDataPacketCount(root);
            for (i = 1; i <= maxpacknum; i++)
            {
                tmpbuf = CmdClass.Controller.ClassCmd.DoDataPacket(root, buf, i, 0);
                ret = Send(CMD_TRANSMIT_PACKET, tmpbuf);
                if (ret == false)
                    return false;
            }
            // With zero data packets the loop is skipped and the end packet is numbered 1.
            tmpbuf = CmdClass.Controller.ClassCmd.DoEndPacket(maxpacknum + 1, 0);
            ret = Send(CMD_TRANSMIT_PACKET, tmpbuf);
            return ret;

        }

        public bool GetPower()
        {
            // isWorking is true while UdpClientClass.Send waits for a reply, so a second request
            // is refused here instead of racing for the same reply event.
            if (NetObj.isWorking == true)
                return false;
            uint twCMD = 0;
            byte[] buf = CmdClass.Controller.ClassCmd.getpower(twCMD);
            twCMD = 1 - twCMD;
            return Send(CMD_TRANSMIT_PACKET, buf);
        }

        public bool SetBright(uint bright)
        {
            if (NetObj.isWorking == true)
                return false;
            byte[] dat = CmdClass.Controller.ClassCmd.SetBright(bright);
            return Send(CMD_TRANSMIT_PACKET, dat);
        }

        /// <summary>
        /// Obj is set to a default TBoardParam first, so it has a value on every false return.
        /// </summary>
        public bool GetBoardParam(out CmdClass.Controller.TBoardParam Obj)
        {
            byte[] aBytes;
            byte[] buff = new byte[1024];
            Obj = new CmdClass.Controller.TBoardParam();
            if (NetObj.isWorking == true)
                return false;
            byte[] dat = CmdClass.Controller.ClassCmd.GetBoardParam();
            bool ret = Send(CMD_TRANSMIT_PACKET, dat, out aBytes);
            if (ret == true)
            {
                // dePack writes the unpacked reply into buff (1024 bytes) and returns its length,
                // which is used below to size the payload.
                int packlen = CmdClass.Controller.ClassCmd.dePack(aBytes, ref buff, aBytes.Length);
                CmdClass.Controller.TPKG_Header header;
                header = new CmdClass.Controller.TPKG_Header();
                header = (CmdClass.Controller.TPKG_Header)CmdClass.Controller.TCPBufAndStruct.ByteToStruct(buff, typeof(CmdClass.Controller.TPKG_Header));
                // The reply must carry header command 3 and echo command 7 in its respond struct;
                // otherwise it is not treated as a board-parameter answer.
                if (header.Command != 3)
                    return false;
                CmdClass.Controller.TPKG_Respond res;
                res = new CmdClass.Controller.TPKG_Respond();
                res = (CmdClass.Controller.TPKG_Respond)CmdClass.Controller.TCPBufAndStruct.ByteToStruct(buff, typeof(CmdClass.Controller.TPKG_Respond));
                if (res.Command != CMD_TRANSMIT_PACKET)
                    return false;
                // The payload is whatever follows the TPKG_Respond struct. For example, if packlen
                // is 100 and the struct marshals to 8 bytes, 92 bytes are copied into bp.
                int resultlen = packlen - System.Runtime.InteropServices.Marshal.SizeOf(res);
                byte[] bp = new byte[resultlen];
                Array.Copy(buff, System.Runtime.InteropServices.Marshal.SizeOf(res), bp, 0, resultlen);
                // TBoardParam is only decoded when the payload holds at least its marshaled size;
                // a shorter payload returns false.
                if (bp.Length >= System.Runtime.InteropServices.Marshal.SizeOf(Obj))
                {
                    Obj = (CmdClass.Controller.TBoardParam)CmdClass.Controller.TCPBufAndStruct.ByteToStruct(bp, typeof(CmdClass.Controller.TBoardParam));
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
    }
}
