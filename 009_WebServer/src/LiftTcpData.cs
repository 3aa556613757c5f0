/*
 * Encodes lift controller commands as byte frames: controller settings (command 99), per-door
 * settings (command 97) and one card record (command 193). Each method follows the same pattern. A
 * new TCPDataHandle writes fields into a BufferTXLen scratch buffer while m_TXDataLen, passed by
 * ref, tracks the length. BuildCS runs after the last field, and the first m_TXDataLen bytes are
 * copied into the returned array. Each call builds its frame from scratch and keeps nothing
 * between calls.
 */
using System;
using System.Collections;
namespace WebServer
{
    public class LiftTcpData : TcpBaseData
	{
		public override byte[] SetControl(Object o)
		{
			// o must be an RController; any other type leaves Data null, and the first member
			// access below throws.
			RController Data = o as RController;
			TCPDataHandle TcpHandle = new TCPDataHandle();
			byte[] txdatatemp = new byte[BufferTXLen];
			UInt32 m_TXDataLen = 0;
			TcpHandle.SetBufCommand(99, ref m_TXDataLen, txdatatemp);
			// A null DuressPIN is replaced by an empty string on the passed object itself, so the
			// caller sees the change.
			if (string.IsNullOrEmpty(Data.DuressPIN))
			{
				Data.DuressPIN = "";
			}

			TcpHandle.PutBuf(Convert.ToByte(Data.AlarmMast), ref m_TXDataLen, txdatatemp);
			// FloorDelay and OpenTime each take two bytes, low byte first; for example 300
			// (0x012C) is sent as 0x2C, 0x01.
			TcpHandle.PutBuf(Convert.ToByte((Data.FloorDelay) & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte((Data.FloorDelay)>>8), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte((Data.OpenTime) & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte((Data.OpenTime)>>8), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufPin2X(Data.DuressPIN, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte(Data.Group), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte(Data.is16), ref m_TXDataLen, txdatatemp);
			// OutPut is a hex string that always fills an eight-byte field; an empty string gives
			// eight zero bytes.
			if (Data.OutPut != "")
			{
				// With 16 hex characters the byte pairs are sent last pair first:
				// "0102030405060708" goes out as 08 07 06 05 04 03 02 01.
				if (Data.OutPut.Trim().Length == 16)
				{
					TcpHandle.PutBuf(Convert.ToByte(Data.OutPut.Substring(14, 2), 16), ref m_TXDataLen, txdatatemp);
					TcpHandle.PutBuf(Convert.ToByte(Data.OutPut.Substring(12, 2), 16), ref m_TXDataLen, txdatatemp);
					TcpHandle.PutBuf(Convert.ToByte(Data.OutPut.Substring(10, 2), 16), ref m_TXDataLen, txdatatemp);
					TcpHandle.PutBuf(Convert.ToByte(Data.OutPut.Substring(8, 2), 16), ref m_TXDataLen, txdatatemp);
					TcpHandle.PutBuf(Convert.ToByte(Data.OutPut.Substring(6, 2), 16), ref m_TXDataLen, txdatatemp);
					TcpHandle.PutBuf(Convert.ToByte(Data.OutPut.Substring(4, 2), 16), ref m_TXDataLen, txdatatemp);
					TcpHandle.PutBuf(Convert.ToByte(Data.OutPut.Substring(2, 2), 16), ref m_TXDataLen, txdatatemp);
					TcpHandle.PutBuf(Convert.ToByte(Data.OutPut.Substring(0, 2), 16), ref m_TXDataLen, txdatatemp);
				}
				else
				{
					// Otherwise only the first eight characters are read, reversed the same way
					// into four bytes, and four zero bytes pad the field; OutPut must then hold at
					// least eight characters for Substring to succeed.
					TcpHandle.PutBuf(Convert.ToByte(Data.OutPut.Substring(6, 2), 16), ref m_TXDataLen, txdatatemp);
					TcpHandle.PutBuf(Convert.ToByte(Data.OutPut.Substring(4, 2), 16), ref m_TXDataLen, txdatatemp);
					TcpHandle.PutBuf(Convert.ToByte(Data.OutPut.Substring(2, 2), 16), ref m_TXDataLen, txdatatemp);
					TcpHandle.PutBuf(Convert.ToByte(Data.OutPut.Substring(0, 2), 16), ref m_TXDataLen, txdatatemp);
					TcpHandle.PutBuf0(4, ref m_TXDataLen, txdatatemp);
				}
			}
			else
			{
				TcpHandle.PutBuf0(8, ref m_TXDataLen, txdatatemp);
			}

			TcpHandle.BuildCS(ref m_TXDataLen, txdatatemp);
			byte[] txdata = new byte[m_TXDataLen];
			Array.Copy(txdatatemp, txdata, m_TXDataLen);
			return txdata;
		}

		public override byte[] SetDoor(Object Data)
		{
			TCPDataHandle TcpHandle = new TCPDataHandle();
			byte[] txdatatemp = new byte[BufferTXLen];
			RDoor door = Data as RDoor;
			// The door's LiftDoorJson supplies the lift-specific fields; when it yields null, the
			// defaults below are used instead.
			LiftDoorJson ldj = APExternal.JsonToModel<LiftDoorJson>(door.LiftDoorJson);
			if (ldj == null)
			{
				ldj = new LiftDoorJson();
				ldj.TalkbackOpenTime = (byte)5;
				ldj.IsSubCard = (byte)0;
				ldj.MCardsOpenInOut = (byte)0;
				ldj.ProhibitCardsTime = (byte)5;
				ldj.Arbitrarily = (byte)0;
				ldj.AlertTime = (byte)10;
				ldj.MCardsOpen = (byte)0;
				ldj.No2InputTime = (byte)1;
			}

			// DuressPIN, OpenTime and AlarmMast always come from the door record, overriding
			// whatever the JSON held.
			ldj.DuressPIN = door.DuressPIN;
			ldj.OpenTime = door.OpenTime;
			ldj.AlarmMast = Convert.ToByte(door.AlarmMast);
			UInt32 m_TXDataLen = 0;
			TcpHandle.SetBufCommand(97, ref m_TXDataLen, txdatatemp);
			// The door address is sent one higher than stored, so DoorAddress 0 is sent as 1; this
			// call takes no length argument, so it does not advance m_TXDataLen.
			TcpHandle.SetBufDoorAddr(Convert.ToByte(door.DoorAddress + 1), txdatatemp);
			// OpenTime, TalkbackOpenTime and AlertTime are each sent as two bytes, low byte first.
			TcpHandle.PutBuf(Convert.ToByte(ldj.OpenTime & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte((ldj.OpenTime >> (8)) & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte(ldj.TalkbackOpenTime), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte((ldj.TalkbackOpenTime >> (8)) & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufPin4(APExternal.ToString(ldj.DuressPIN, ""), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(ldj.AlarmMast, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte(ldj.AlertTime), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte((ldj.AlertTime >> (8)) & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(ldj.ProhibitCardsTime, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(ldj.MCardsOpen, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(ldj.MCardsOpenInOut, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(ldj.No2InputTime, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(ldj.IsSubCard, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(ldj.Arbitrarily, ref m_TXDataLen, txdatatemp);
			TcpHandle.BuildCS(ref m_TXDataLen, txdatatemp);
			byte[] txdata = new byte[m_TXDataLen];
			Array.Copy(txdatatemp, txdata, m_TXDataLen);
			return txdata; ;
		}

		public override byte[] AddCard(UInt32 Index, string CardNo, string Pin, string Name, string QRCode, string ChinaCard, byte[] TZSelected, byte Status, DateTime StartTime, DateTime EnddTime, MPullPublicParam pp, Hashtable data = null)
		{
			TCPDataHandle TcpHandle = new TCPDataHandle();
			byte[] txdatatemp = new byte[BufferTXLen];
			UInt32 m_TXDataLen = 0;
			// data must be non-null and hold an RDoorTZData under "RDoorTZData"; otherwise the
			// indexer or the LTZ reads below throw.
			RDoorTZData rDoorTZData = data["RDoorTZData"] as RDoorTZData;
			// One is subtracted from Index before it is sent as three bytes, low byte first, so
			// Index 1 goes out as 0x00, 0x00, 0x00.
			Int32 Index_ = (Int32)(Index - 1);
			// A null or empty Pin is sent as "1234".
			if (String.IsNullOrEmpty(Pin))
			{
				Pin = "1234";
			}
			TcpHandle.SetBufCommand(193, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte(Index_ & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte((Index_ >> 8) & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(Convert.ToByte((Index_ >> 16) & 0xff), ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufCard(CardNo, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufString(QRCode, 9, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufString(ChinaCard, 18, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufPin4(Pin, ref m_TXDataLen, txdatatemp);

			// The eight LTZ bytes from RDoorTZData come before the TZSelected block.
			TcpHandle.PutBuf(rDoorTZData.LTZ1, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(rDoorTZData.LTZ2, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(rDoorTZData.LTZ3, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(rDoorTZData.LTZ4, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(rDoorTZData.LTZ5, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(rDoorTZData.LTZ6, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(rDoorTZData.LTZ7, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBuf(rDoorTZData.LTZ8, ref m_TXDataLen, txdatatemp);

			TcpHandle.AddTZ(TZSelected, 2, ref m_TXDataLen, txdatatemp);
			// Only the end date and time are encoded; StartTime and Status are accepted but not
			// written into this frame.
			TcpHandle.PutBufDate(EnddTime, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufHourMinute(EnddTime, ref m_TXDataLen, txdatatemp);
			TcpHandle.PutBufCardName(Name, ref m_TXDataLen, txdatatemp);
			TcpHandle.BuildCS(ref m_TXDataLen, txdatatemp);
			byte[] txdata = new byte[m_TXDataLen];
			Array.Copy(txdatatemp, txdata, m_TXDataLen);
			return txdata; ;
		}
	}
}
