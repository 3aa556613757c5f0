/*
 * Builds the byte frame that adds one card record to an ESD-checking device under command 193.
 * AddCard writes fields into a scratch buffer of BufferTXLen bytes through a new TCPDataHandle,
 * passing m_TXDataLen by ref so each helper can advance it. BuildCS runs after the last field, and
 * only the first m_TXDataLen bytes are copied out and returned.
 */
using System;
using System.Collections;

namespace WebServer
{
    public class PullCloudESDTcpip2 : PullCloudTcpDataC
    {
        public override byte[] AddCard(UInt32 Index, string CardNo, string Pin, string Name, string QRCode, string ChinaCard, byte[] TZSelected, byte Status, DateTime StartTime, DateTime EnddTime,MPullPublicParam pp, Hashtable data= null)
		{
			TCPDataHandle TcpHandle = new TCPDataHandle();
			byte[] txdatatemp = new byte[BufferTXLen];
			UInt32 m_TXDataLen = 0;
			Index--; //设备的流水号从0开始，所以需要-1操作
			TcpHandle.SetBufCommand(193, ref m_TXDataLen, txdatatemp);
			// The record index goes out as three bytes, low byte first: Index 70000 becomes 69999
			// = 0x01116F and is sent as 0x6F, 0x11, 0x01. An Index of 0 wraps to 0xFFFFFFFF and is
			// sent as three 0xFF bytes.
			TcpHandle.PutBuf(Convert.ToByte(Index & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte((Index >> 8) & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte((Index >> 16) & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufCard(CardNo, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufString(QRCode, 9, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufString(ChinaCard, 18, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufPin4(Pin, ref m_TXDataLen, txdatatemp);
			
			TcpHandle.AddTZ(TZSelected, 2, ref m_TXDataLen, txdatatemp);
			// ESDMode is read from data only when data is given; a null table, a missing key or an
			// empty value all fall back to "0,0,0,0", which APEsd turns into the check-item byte
			// written next.
			string mode = data != null ? APExternal.ToString(data["ESDMode"], "") : "";
			if (string.IsNullOrEmpty(mode))
			{
				mode = "0,0,0,0";
			}
			APEsd esd = new APEsd();
			esd.SetESDCheckItem(mode);
			TcpHandle.PutBuf(esd.CheckItem(), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf((byte)0, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufDate(StartTime, ref m_TXDataLen, txdatatemp);
			// Hour and minute follow each date as two separate bytes, for the start time here and
			// for the end time below.
			TcpHandle.PutBuf(Convert.ToByte(StartTime.Hour), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte(StartTime.Minute), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufDate(EnddTime, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte(EnddTime.Hour), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte(EnddTime.Minute), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf0(5, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufString(Name, 8, ref m_TXDataLen, txdatatemp);
			TcpHandle.BuildCS(ref m_TXDataLen, txdatatemp);
			byte[] txdata = new byte[m_TXDataLen];
			Array.Copy(txdatatemp, txdata, m_TXDataLen);
			return txdata;
		}
    }
}
