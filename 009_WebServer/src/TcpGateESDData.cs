/*
 * Builds the command-98 frame that adds one card record to a gate device with ESD support. The
 * flags in pp decide which variant of each field is written and whether the name is included, so
 * the frame length varies. Fields go into a scratch buffer through TCPDataHandle, are closed by
 * BuildCS and trimmed to m_TXDataLen.
 */
using System;
using System.Collections;
namespace WebServer
{
    public class TcpGateESDData : TcpBaseData
	{
		public override byte[] AddCard(UInt32 Index, string CardNo, string Pin, string Name, string QRCode, string ChinaCard, byte[] TZSelected, byte Status, DateTime StartTime, DateTime EnddTime, MPullPublicParam pp, Hashtable data = null)
		{
			TCPDataHandle TcpHandle = new TCPDataHandle();
			byte[] txdatatemp = new byte[BufferTXLen];
			UInt32 m_TXDataLen = 0;
			Int32 Index_ = (Int32)(Index - 1);
			if (String.IsNullOrEmpty(Pin))
			{
				Pin = "1234";
			}

			TcpHandle.SetBufCommand(98, ref m_TXDataLen, txdatatemp);
			// Only two index bytes are sent, so Index 70000 becomes 69999 = 0x01116F and goes out
			// as 0x6F, 0x11, with 0x01 dropped.
			TcpHandle.PutBuf(Convert.ToByte(Index_ & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte((Index_ >> 8) & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufCard(CardNo, ref m_TXDataLen, txdatatemp);
			// isCardorPIN selects PutBufPin4 over PutBufPin2; an empty Pin has already become
			// "1234".
			if (pp.isCardorPIN)
			{
				TcpHandle.PutBufPin4(Pin, ref m_TXDataLen, txdatatemp);
			}
			else
			{
				TcpHandle.PutBufPin2(Pin, ref m_TXDataLen, txdatatemp);
			}

			TcpHandle.AddTZ(TZSelected, 2, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf0(2, ref m_TXDataLen, txdatatemp);
			// With isEndDate the end time is written along with ESDMode read as an integer, or 0
			// when data is null; otherwise four zero bytes and the Status byte take its place.
			if (pp.isEndDate)
			{
				TcpHandle.PutTimeTcpESD(EnddTime, ref m_TXDataLen, txdatatemp, data != null ? APExternal.ToInt(data["ESDMode"], 0) : 0);
			}
			else
			{
				TcpHandle.PutBuf0(4, ref m_TXDataLen, txdatatemp);
				TcpHandle.PutBuf(Convert.ToByte(Status), ref m_TXDataLen, txdatatemp);
			}

			// The name is appended only when isShowName is set, in UTF-8 when isNameUtf8 is also
			// set.
			if (pp.isShowName)
			{
				if (pp.isNameUtf8)
				{
					TcpHandle.PutBufCardNameUtf8(Name, ref m_TXDataLen, txdatatemp);
				}
				else
				{
					TcpHandle.PutBufCardName(Name, ref m_TXDataLen, txdatatemp);
				}
			}

			TcpHandle.BuildCS(ref m_TXDataLen, txdatatemp);
			byte[] txdata = new byte[m_TXDataLen];
			Array.Copy(txdatatemp, txdata, m_TXDataLen);
			return txdata;
		}
	}
}
