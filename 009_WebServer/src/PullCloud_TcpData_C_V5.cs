/*
 * Builds the byte frames the server sends to a door controller: heartbeat replies, card uploads,
 * LCD and voice prompts, door and alarm commands, parameter writes, clock setting and firmware
 * transfer. Most methods follow one path. They allocate a BufferTXLen buffer, let
 * baseHandle.SetBufCommand write the header and set the running length, and append fields with the
 * PutBuf helpers. They then call BuildCS and copy exactly the first WLen bytes into the returned
 * array. Bulk card upload is the exception: AddCards fills the inherited cardsBuffer across
 * several calls and EndSendCards closes and returns it, so those calls must run in that order for
 * each pack.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using TCPData;
using TCPIPCOMPOSE;

namespace WebServer
{
    /// <summary>
    /// Each override returns a finished frame, header through whatever BuildCS adds, as a new array
    /// sized to the frame, so the returned arrays never share storage with the work buffer.
    /// </summary>
    public class PullCloudTcpDataC : TcpBaseData
    {
        /// <summary>
        /// Single framing helper shared by every builder; each call passes the target buffer and
        /// the running length by ref, so the length after the last call is the frame size.
        /// </summary>
        private TCPDataHandle baseHandle = new TCPDataHandle();

        public PullCloudTcpDataC()
        {
        }

        public override byte[] AckHeart(uint indexCmd, uint OEMCode, byte[] rec)
        {
            // Only a network-type packet gets a reply; any other first byte returns a zero-length
            // array with no header at all, which a caller can test by Length == 0.
            if (rec[0] != (byte)TCPData.TCPControllerIncomingType.taType_Net)
                return new byte[0];
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_REQUEST_HEARTBEAT, ref WLen, bufferTx);
            // The OEM code goes high byte first: 0x1234 writes 0x12 then 0x34.
            baseHandle.PutBuf(Convert.ToByte(OEMCode >> 8), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((OEMCode & 0xff)), ref WLen, bufferTx);
            // Six zero bytes and five empty strings of widths 18, 40, 16, 32 and 20 keep the
            // serial number at a fixed offset; dropping or resizing any of them shifts everything
            // after it.
            baseHandle.PutBuf(Convert.ToByte(0), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref WLen, bufferTx);
            baseHandle.PutBufString("", 18, ref WLen, bufferTx);
            baseHandle.PutBufString("", 40, ref WLen, bufferTx);
            baseHandle.PutBufString("", 16, ref WLen, bufferTx);
            baseHandle.PutBufString("", 32, ref WLen, bufferTx);
            baseHandle.PutBufString("", 20, ref WLen, bufferTx);
            // The serial number is little-endian, the reverse of the OEM code: 0x01020304 writes
            // 04 03 02 01.
            baseHandle.PutBuf(Convert.ToByte(indexCmd & 0xff), ref WLen, bufferTx);//流水号
            baseHandle.PutBuf(Convert.ToByte((indexCmd >> 8) & 0xff), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((indexCmd >> 16) & 0xff), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((indexCmd >> 24) & 0xff), ref WLen, bufferTx);
            // The received packet is appended after the serial number, so the reply grows with the
            // size of the request.
            if (rec != null)
                baseHandle.PutBuf(rec, ref WLen, bufferTx);
            // WLen is read only after BuildCS, since BuildCS takes the length by ref and the final
            // value sizes the copy below.
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        /// <summary>
        /// Header-only frame with no payload, so its size is whatever SetBufCommand and BuildCS
        /// leave in WLen.
        /// </summary>
        public override byte[] ClearAllCards()
        {
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_DELETE_RECORD, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        /// <summary>
        /// 添加卡【卡内容若添加失败，返回值为0】
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="CardNo"></param>
        /// <param name="Pin"></param>
        /// <param name="Name"></param>
        /// <param name="QRCode"></param>
        /// <param name="ChinaCard"></param>
        /// <param name="TZSelected"></param>
        /// <param name="Status"></param>
        /// <param name="StartTime"></param>
        /// <param name="EnddTime"></param>
        /// <param name="pp"></param> 
        /// <param name="data"></param> 
        /// <returns></returns>
        public override byte[] AddCard(uint Index, 
            string CardNo, 
            string Pin, 
            string Name, 
            string QRCode, 
            string ChinaCard, 
            byte[] TZSelected, 
            byte Status, 
            DateTime StartTime, 
            DateTime EnddTime, MPullPublicParam pp, Hashtable  data = null)
        {
            // Single-card frame that owns its own buffer, so unlike AddCards it never touches
            // cardsBuffer or a bulk upload in progress there.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_ADD_RECORD, ref WLen, bufferTx);
            // The record index takes three bytes, low first: 0x1234 writes 34 12 00.
            baseHandle.PutBuf(Convert.ToByte(Index & 0xff), ref WLen, bufferTx);//卡片序号
            baseHandle.PutBuf(Convert.ToByte(Index >> 8), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((Index >> 16)), ref WLen, bufferTx);
            baseHandle.PutBufCard(CardNo, ref WLen, bufferTx);//卡号 (8)
            // The QR and second ID fields are 9 and 18 wide here, while the bulk record in
            // SendEmpTcpOneCardAQR uses 10 for the second one, so the two record layouts differ.
            baseHandle.PutBufString(QRCode, 9, ref WLen, bufferTx); //one (9)
            baseHandle.PutBufString(ChinaCard, 18, ref WLen, bufferTx);//two (18)
            baseHandle.PutBufPin4(Pin, ref WLen, bufferTx); //pin[4] (4)
            // TZSelected is handed to AddTZ with a count of 2, whereas the bulk records write a
            // UInt32 time zone as two bytes directly.
            baseHandle.AddTZ(TZSelected, 2, ref WLen, bufferTx);
            baseHandle.PutBufDate(StartTime, ref WLen, bufferTx); //Type为1时，这三个字节为开始月日年；Type为0时，填0
            // Start and end each carry a date followed by hour then minute; seconds are dropped,
            // so 08:30:45 is sent as 8, 30.
            baseHandle.PutBuf(Convert.ToByte(StartTime.Hour), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(StartTime.Minute), ref WLen, bufferTx);
            baseHandle.PutBufDate(EnddTime, ref WLen, bufferTx); //enddatetime
            baseHandle.PutBuf(Convert.ToByte(EnddTime.Hour), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(EnddTime.Minute), ref WLen, bufferTx);
            // Five zero bytes sit between the end time and the 8-wide name field.
            baseHandle.PutBuf0(5, ref WLen, bufferTx); //tem five
            baseHandle.PutBufString(Name, 8, ref WLen, bufferTx);//姓名
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        /// <summary>
        /// Appends one card to the pack held in cardsBuffer and returns the new length. Call it
        /// with CardofPack 0, 1, 2 and so on for the cards of one pack, passing back the returned
        /// DataLen each time, then hand the final length to EndSendCards.
        /// </summary>
        public override UInt32 AddCards(ref UInt32 DataLen, bool isLast, UInt32 PackIndex, byte CardofPack, UInt32 CardIndex, string CardNo, string pin, string QRCode, string ChinaCard, UInt32 TZ, byte Status, string Name, DateTime StartTime, DateTime enddatetime)
        {
            // CardofPack 0 starts a new pack with a fresh zeroed buffer and discards any
            // unfinished earlier pack; later cards keep writing into the same array.
            if (CardofPack == 0 || cardsBuffer == null) cardsBuffer = new byte[BufferCardsTXLen]; byte[] bufferTx = cardsBuffer;
            bufferTx[2] = (byte)TCPCommand.GP_ADD_RECORDS;
            // Bytes 7 to 10 are rewritten on every call, so the last card's values stand: pack
            // number PackIndex + 1 low byte first, card count CardofPack + 1, and isLast as 1 or
            // 0. Three cards in pack 0 end as 01 00 03.
            bufferTx[7] = Convert.ToByte((PackIndex + 1) & 0xff);
            bufferTx[8] = Convert.ToByte((PackIndex + 1) >> 8);
            bufferTx[9] = Convert.ToByte(CardofPack + 1);
            bufferTx[10] = Convert.ToByte(isLast);
            if (CardofPack == 0)
            {
                // SetBufCommand fills the header, then DataLen is forced to 11 so the payload
                // begins right after the four pack bytes above, whatever length SetBufCommand
                // left.
                baseHandle.SetBufCommand((byte)TCPCommand.GP_ADD_RECORDS, ref DataLen, bufferTx);
                DataLen = 11;
                // The starting record index, three bytes low first, is written once per pack,
                // ahead of the first record.
                baseHandle.PutBuf(Convert.ToByte(CardIndex & 0xff), ref DataLen, bufferTx);//卡片序号
                baseHandle.PutBuf(Convert.ToByte(CardIndex >> 8 & 0xff), ref DataLen, bufferTx);
                baseHandle.PutBuf(Convert.ToByte(CardIndex >> 16 & 0xff), ref DataLen, bufferTx);
            }
            // Every record, the first included, is appended at the current DataLen, which comes
            // back advanced past it.
            SendEmpTcpOneCardAQR(ref DataLen, CardNo, pin, QRCode, ChinaCard, TZ, Status, Name, StartTime, enddatetime);
            return DataLen;
        }

        public override byte[] EndSendCards(UInt32 DataLen)
        {
            // Closes the pack built by AddCards by running BuildCS on cardsBuffer at DataLen and
            // returning the first DataLen bytes. If no pack was started, a new zeroed buffer is
            // used, so the frame carries no header from SetBufCommand.
            byte[] bufferTx = cardsBuffer ?? new byte[BufferCardsTXLen];
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// Shorter record layout: card, pin, two time-zone bytes low first, end date, hour, minute
        /// and the 8-wide name, with no QR, second ID, status or start time. It writes into
        /// cardsBuffer at DataLen; when cardsBuffer is null it writes into a new array that is not
        /// kept, so only DataLen advances.
        /// </summary>
        public override void SendEmpTcpOne(ref UInt32 DataLen,
            string CardNo,
            string pin,
            UInt32 TZ1,
            byte Status,
            string Name,
            DateTime StartTime,
            DateTime enddatetime)
        {
            byte[] bufferCardsTx = cardsBuffer ?? new byte[BufferCardsTXLen];
            baseHandle.PutBufCard(CardNo, ref DataLen, bufferCardsTx);//卡号 (8)
            baseHandle.PutBufPin4(pin, ref DataLen, bufferCardsTx); //pin[4] (4)
            baseHandle.PutBuf(Convert.ToByte(TZ1 & 0xff), ref DataLen, bufferCardsTx);
            baseHandle.PutBuf(Convert.ToByte((TZ1 >> 8) & 0xff), ref DataLen, bufferCardsTx);
            baseHandle.PutBufDate(enddatetime, ref DataLen, bufferCardsTx); //enddatetime
            baseHandle.PutBuf(Convert.ToByte(enddatetime.Hour), ref DataLen, bufferCardsTx);
            baseHandle.PutBuf(Convert.ToByte(enddatetime.Minute), ref DataLen, bufferCardsTx);
            baseHandle.PutBufString(Name, 8, ref DataLen, bufferCardsTx);//姓名
        }
        /// <summary>
        /// Full bulk record used by AddCards. Fields run card, pin, QR (9), second ID (10), time
        /// zone low byte first, status, start date with hour and minute, end date with hour and
        /// minute, and name (8). Changing any width or the order moves the offset of every later
        /// record in the pack.
        /// </summary>
        public override void SendEmpTcpOneCardAQR(ref UInt32 DataLen,
            string CardNo,
            string pin,
            string QRCode,
            string chinaCard,
            UInt32 TZ1,
            byte Status,
            string Name,
            DateTime StartTime,
            DateTime enddatetime)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] bufferCardsTx = cardsBuffer ?? new byte[BufferCardsTXLen];
            baseHandle.PutBufCard(CardNo, ref DataLen, bufferCardsTx);//卡号 (8)
            baseHandle.PutBufPin4(pin, ref DataLen, bufferCardsTx); //pin[4] (4)
            baseHandle.PutBufString(QRCode, 9, ref DataLen, bufferCardsTx); //one (9)
            baseHandle.PutBufString(chinaCard, 10, ref DataLen, bufferCardsTx);//two (10)
            // Only the low 16 bits of TZ1 are sent: 0x00010203 writes 03 02.
            baseHandle.PutBuf(Convert.ToByte(TZ1 & 0xff), ref DataLen, bufferCardsTx);
            baseHandle.PutBuf(Convert.ToByte((TZ1 >> 8) & 0xff), ref DataLen, bufferCardsTx);
            baseHandle.PutBuf(Convert.ToByte(Status), ref DataLen, bufferCardsTx);
            baseHandle.PutBufDate(StartTime, ref DataLen, bufferCardsTx); //Type为1时，这三个字节为开始月日年；Type为0时，填0
            baseHandle.PutBuf(Convert.ToByte(StartTime.Hour), ref DataLen, bufferCardsTx);
            baseHandle.PutBuf(Convert.ToByte(StartTime.Minute), ref DataLen, bufferCardsTx);
            baseHandle.PutBufDate(enddatetime, ref DataLen, bufferCardsTx); //enddatetime
            baseHandle.PutBuf(Convert.ToByte(enddatetime.Hour), ref DataLen, bufferCardsTx);
            baseHandle.PutBuf(Convert.ToByte(enddatetime.Minute), ref DataLen, bufferCardsTx);
            baseHandle.PutBufString(Name, 8, ref DataLen, bufferCardsTx);//姓名
        }


        /// <summary>
        /// Accepts a reply as the acknowledgement for a pack when byte 6 exceeds 1 and bytes 7 and
        /// 8, read high byte first, equal PackIndex + 1. For PackIndex 0 the reply must carry 00 01
        /// there; any other value, or a byte 6 of 0 or 1, gives false. BufferRX must hold at least
        /// nine bytes.
        /// </summary>
        public override bool CheckAddCardsResult(UInt32 PackIndex, byte[] BufferRX)
        {
            if (BufferRX[6] > 1)
            {
                int uIndex;
                uIndex = BufferRX[7] * 256 + BufferRX[8];
                if (uIndex == PackIndex + 1)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Marshals the struct at its unmanaged size and sends those bytes whole as the LCD
        /// payload, so the struct layout fixes the wire layout.
        /// </summary>
        public override byte[] SendLCDShow(RCloudLCDShowPara Data)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] S = TCPBufAndStruct.StructToBytes(Data, Marshal.SizeOf<RCloudLCDShowPara>(Data));
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_PADDING_LCD, ref WLen, bufferTx);
            baseHandle.PutBuf(S, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        /// <summary>
        /// Text LCD frame. DataLen is reset to 0 and returned by ref holding the final frame size.
        /// After showTime and PassPage come card (18), name (16), note (32) and time (20), so Name
        /// is written before Note despite the parameter order.
        /// </summary>
        public override byte[] SendLCDShow(ref UInt32 DataLen, byte showTime, byte PassPage, string Card, string Note, string Name, string Time)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            DataLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_PADDING_LCD, ref DataLen, bufferTx);
            baseHandle.PutBuf(showTime, ref DataLen, bufferTx);
            baseHandle.PutBuf(PassPage, ref DataLen, bufferTx);
            baseHandle.PutBufString(Card, 18, ref DataLen, bufferTx);
            baseHandle.PutBufString(Name, 16, ref DataLen, bufferTx);
            baseHandle.PutBufString(Note, 32, ref DataLen, bufferTx);
            baseHandle.PutBufString(Time, 20, ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }

        /// <summary>
        /// Targets one line on a chosen LCD page: page, line and delay bytes, then the text in a
        /// 32-wide field.
        /// </summary>
        public override byte[] ShowToLCDPage(byte page, byte line, byte delay, string value)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_PADDING_LCD_PAGE, ref WLen, bufferTx);
            baseHandle.PutBuf(page, ref WLen, bufferTx);
            baseHandle.PutBuf(line, ref WLen, bufferTx);
            baseHandle.PutBuf(delay, ref WLen, bufferTx);
            baseHandle.PutBufString(value, 32, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }

        /// <summary>
        /// The port number goes into the header address slot through SetBufAddr, not into the
        /// payload; the value bytes follow unchanged.
        /// </summary>
        public override byte[] SendTo485(byte com, byte[] value)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_DOOR_TODATA, ref WLen, bufferTx);
            baseHandle.SetBufAddr(com, bufferTx);
            baseHandle.PutBuf(value, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        /// <summary>
        /// Voice prompt: reader, the text length from GetStringLen with a cap of 40, a zero byte,
        /// then the text in a 40-wide field. The length is computed before any text is written so
        /// that it can precede the text.
        /// </summary>
        public override byte[] Speek(byte Reader, string Speek)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte SLen = 0;
            UInt32 WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_PADDING_VOICE, ref WLen, bufferTx);
            SLen = baseHandle.GetStringLen(Speek, 40);
            baseHandle.PutBuf(Convert.ToByte(Reader), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(SLen), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref WLen, bufferTx);
            baseHandle.PutBufString(Speek, 40, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        /// <summary>
        /// Event reply with a caller-chosen command. Door is 0-based: the header address gets Door
        /// + 1, while the payload repeats the raw Door right after opendoor.
        /// </summary>
        public override byte[] AnsEvent(
            byte Command,
            byte Door,
            byte opendoor,
            UInt32 time,
            byte reader,
            byte delay,
            string card,
            string voice,
            string name,
            string note,
            string etime)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand(Command, ref WLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(Door + 1), bufferTx);//第几个门
            baseHandle.PutBuf(Convert.ToByte(opendoor), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(Door), ref WLen, bufferTx);
            // time is sent as two bytes low first, keeping only its low 16 bits: 300 writes 2C 01.
            baseHandle.PutBuf(Convert.ToByte(time & 0xff), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((time >> 8) & 0xff), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(reader), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(delay), ref WLen, bufferTx);
            // A zero byte precedes the 18-wide card string; the UInt32 OpenToEvent overload writes
            // 1 in the same place, followed by a binary card number.
            baseHandle.PutBuf(Convert.ToByte(0), ref WLen, bufferTx);
            baseHandle.PutBufString(card, 18, ref WLen, bufferTx);
            baseHandle.PutBufString(voice, 40, ref WLen, bufferTx);
            baseHandle.PutBufString(name, 16, ref WLen, bufferTx);
            baseHandle.PutBufString(note, 32, ref WLen, bufferTx);
            baseHandle.PutBufString(etime, 20, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        /// <summary>
        /// History acknowledgement with address 0 in the header and only the index byte as payload.
        /// </summary>
        public override byte[] AnsHistoryEvent(byte Command, byte index)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand(Command, ref WLen, bufferTx);
            baseHandle.SetBufDoorAddr(0, bufferTx); 
            baseHandle.PutBuf(index, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] OpenToEvent(
            byte relay,
            byte opendoor,
            UInt32 time,
            byte reader,
            byte delay,
            string card,
            string voice,
            string name,
            string note,
            string etime)
        {
            // Same payload as AnsEvent, but with the fixed command GP_LOCK_OPERATION_EX and header
            // address 1; relay takes the slot where AnsEvent puts the door.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_LOCK_OPERATION_EX, ref WLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(1), bufferTx);
            baseHandle.PutBuf(Convert.ToByte(opendoor), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(relay), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(time & 0xff), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((time >> 8) & 0xff), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(reader), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(delay), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref WLen, bufferTx);
            baseHandle.PutBufString(card, 18, ref WLen, bufferTx);
            baseHandle.PutBufString(voice, 40, ref WLen, bufferTx);
            baseHandle.PutBufString(name, 16, ref WLen, bufferTx);
            baseHandle.PutBufString(note, 32, ref WLen, bufferTx);
            baseHandle.PutBufString(etime, 20, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        //卡号+1=T
        public override byte[] OpenToEvent(
            byte relay,
            byte opendoor,
            UInt32 time,
            byte reader,
            byte delay,
            UInt32 card,
            string voice,
            string name,
            string note,
            string etime)
        {
            // Same command and header address 1 as the string overload; only the card field
            // differs.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_LOCK_OPERATION_EX, ref WLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(1), bufferTx);
            baseHandle.PutBuf(Convert.ToByte(opendoor), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(relay), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(time & 0xff), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((time >> 8) & 0xff), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(reader), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(delay), ref WLen, bufferTx);

            // Type byte 1 replaces the zero the string overloads write. The card number then takes
            // 4 bytes and 14 zeros pad it to the 18 bytes of the string field, so voice, name,
            // note and time keep their offsets.
            baseHandle.PutBuf(Convert.ToByte(1), ref WLen, bufferTx); //card Type 4

            // The card number goes high byte first, unlike time: 12345678 (0x00BC614E) writes 00
            // BC 61 4E.
            baseHandle.PutBuf(Convert.ToByte((card >> 24) & 0xff), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((card >> 16) & 0xff), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((card >> 8) & 0xff), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(card & 0xff), ref WLen, bufferTx);
            baseHandle.PutBuf0(14, ref WLen, bufferTx);

            baseHandle.PutBufString(voice, 40, ref WLen, bufferTx);
            baseHandle.PutBufString(name, 16, ref WLen, bufferTx);
            baseHandle.PutBufString(note, 32, ref WLen, bufferTx);
            baseHandle.PutBufString(etime, 20, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }

        public override byte[] SetControl(object Data)
        {
            // Generic parameter write: Data is marshalled at Marshal.SizeOf(Data) bytes and sent
            // as the whole payload. Data must therefore be a struct or a formatted class that
            // Marshal can size; otherwise Marshal.SizeOf throws ArgumentException.
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] S = TCPBufAndStruct.StructToBytes(Data, Marshal.SizeOf(Data));
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_WRITE_PARA, ref WLen, bufferTx);
            baseHandle.PutBuf(S, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] SetDoor(object Data)
        {
            // Same pattern as SetControl under GP_WRITE_PARA_EX; this and the four builders below
            // differ from it only in the command code.
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] S = TCPBufAndStruct.StructToBytes(Data, Marshal.SizeOf(Data));
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_WRITE_PARA_EX, ref WLen, bufferTx);
            baseHandle.PutBuf(S, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] SetUrgentCard(object Data)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] S = TCPBufAndStruct.StructToBytes(Data, Marshal.SizeOf(Data));
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_WRITE_TESTA, ref WLen, bufferTx);
            baseHandle.PutBuf(S, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] SetCOM485(object Data)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] S = TCPBufAndStruct.StructToBytes(Data, Marshal.SizeOf(Data));
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_WRITE_COMM2, ref WLen, bufferTx);
            baseHandle.PutBuf(S, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] SetRD485(object Data)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] S = TCPBufAndStruct.StructToBytes(Data, Marshal.SizeOf(Data));
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_WRITE_COMM4, ref WLen, bufferTx);
            baseHandle.PutBuf(S, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] SetRFID(object Data)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] S = TCPBufAndStruct.StructToBytes(Data, Marshal.SizeOf(Data));
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_WRITE_COMM, ref WLen, bufferTx);
            baseHandle.PutBuf(S, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] Restart()
        {
            // Header-only restart command with no payload.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_RESTART, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] Reset()
        {
            // Header-only frame that differs from Restart only in the command code.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_RESET, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] SetTime(DateTime datetime)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            DateTime dt = datetime;
            // Clock frame with one byte each for second, minute, hour, weekday, day, month and
            // year, in that order.
            baseHandle.SetBufCommand((byte)TCPCommand.GP_WRITE_TEMP, ref WLen, bufferTx);

            baseHandle.PutBuf(Convert.ToByte(dt.Second), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(dt.Minute), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(dt.Hour), ref WLen, bufferTx);
            // DayOfWeek counts Sunday as 0, so the weekday sent runs from 1 for Sunday to 7 for
            // Saturday.
            baseHandle.PutBuf(Convert.ToByte(dt.DayOfWeek + 1), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(dt.Day), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(dt.Month), ref WLen, bufferTx);
            // Years from 2000 on are sent as an offset: 2024 gives 24, and 2256 wraps to 0 through
            // the mask. Earlier years send the low byte of the full year, so 1999 gives 0xCF.
            if (dt.Year >= 2000)
                baseHandle.PutBuf(Convert.ToByte((dt.Year - 2000) & 0xff), ref WLen, bufferTx);
            else
                baseHandle.PutBuf(Convert.ToByte(dt.Year & 0xff), ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] Opendoor(byte index)
        {
            // Door commands take a 0-based index and put index + 1 in the header address, with no
            // payload. An index of 255 makes Convert.ToByte(256) throw OverflowException.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_OPEN, ref WLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(index + 1), bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] Closedoor(byte index)
        {
            // Same framing as Opendoor under GP_CLOSE.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_CLOSE, ref WLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(index + 1), bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] OpenDoorLong(byte index)
        {
            // Same framing as Opendoor under GP_OPEN_ALWAYS.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_OPEN_ALWAYS, ref WLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(index + 1), bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] SetPass(byte index, byte Reader, bool Pass)
        {
            // The payload is 0, Reader, 0 and the inverse of Pass: Pass true sends 0, false sends
            // 1.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_ACCESS_EX, ref WLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(index + 1), bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(Reader), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(!Pass), ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        /// <summary>
        /// 锁定和解锁(true 锁定|false 解锁)
        /// </summary>
        public override byte[] LockDoor(byte index, bool Lock)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand( (byte)TCPCommand.GP_BAN_ACCESS, ref WLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(index + 1), bufferTx);
            // The sole payload byte is 1 for lock and 0 for unlock, for door index + 1.
            baseHandle.PutBuf(Convert.ToByte(Lock), ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] SetAlarm(bool AClose, bool ALong)
        {
            // Two flag bytes, AClose then ALong, each 1 or 0; SetFire below sends the same payload
            // under GP_FIRE.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_ALARM, ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(AClose), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(ALong), ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] SetFire(bool AClose, bool ALong)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_FIRE, ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(AClose), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(ALong), ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }

        public override byte[] DelTimeZone(int DoorAddress)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            // Header-only frame under GP_WRITE_WEEK.
            baseHandle.SetBufCommand( (byte)TCPCommand.GP_WRITE_WEEK, ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] AddTimeZone(byte Door,
            byte Index,
            DateTime frmtime,
            DateTime totime,
            byte Week,
            bool PassBack,
            byte Indetify, 
            DateTime Enddatetime, byte Group)
        {
            // Time-zone entry for door Door + 1 in the header. The payload holds slot Index, the
            // from and to times as hour and minute, the week byte, the identify byte, the end date
            // and the group.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen = 0;
            byte xIndetify = Indetify;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_WRITE_TIMEZONE, ref WLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(Door + 1), bufferTx);//第几个门
            baseHandle.PutBuf(Convert.ToByte(Index), ref WLen, bufferTx);
            baseHandle.PutBufHourMinute(frmtime, ref WLen, bufferTx);
            baseHandle.PutBufHourMinute(totime, ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(Week), ref WLen, bufferTx);
            // PassBack sets the top bit of the identify byte: Indetify 3 with PassBack gives 0x83
            // (131), and without it 3 is sent as is. A top bit already set in Indetify is sent
            // whether PassBack is true or not.
            if (PassBack)
                xIndetify = (byte)(xIndetify | 128);
            baseHandle.PutBuf(Convert.ToByte(xIndetify), ref WLen, bufferTx);
            baseHandle.PutBufDate(Enddatetime, ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(Group), ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }

        public override byte[] UpdateSendFirmware(UInt32 index, UInt32 crc, byte[] value)
        {
            // Firmware block: the block index and then every byte of value are appended in order,
            // so the block must fit in BufferTXLen together with the header.
            byte[] bufferTx = new byte[BufferTXLen];
            int x, count;
            UInt32 WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_UPDATE_DATA, ref WLen, bufferTx);
            // crc goes straight into bytes 3 and 4 of the header rather than the payload, high
            // byte first: 0xABCD puts AB then CD.
            bufferTx[3] = Convert.ToByte(crc >> 8);
            bufferTx[4] = Convert.ToByte(crc & 0xff);
            // The block index is written high byte first: 0x0102 writes 01 02.
            baseHandle.PutBuf(Convert.ToByte(index >> 8), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(index & 0xff), ref WLen, bufferTx);
            count = value.Length;
            for (x = 0; x < count; x++)
                baseHandle.PutBuf(Convert.ToByte(value[x]), ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] UpdateCheckFirmware(UInt32 crc)
        {
            // Shares GP_UPDATE_RESTART with UpdateRestart; a first payload byte of 0 marks this
            // form, followed by crc high byte first.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_UPDATE_RESTART, ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(crc >> 8), ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(crc & 0xff), ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }
        public override byte[] UpdateRestart()
        {
            // Subcode 1 with no crc, so the receiver can tell this from the check frame by the
            // first payload byte alone.
            byte[] bufferTx = new byte[BufferTXLen];
            UInt32 WLen;
            WLen = 0;
            baseHandle.SetBufCommand((byte)TCPCommand.GP_UPDATE_RESTART, ref WLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(1), ref WLen, bufferTx);
            baseHandle.BuildCS(ref WLen, bufferTx);
            byte[] buffer = new byte[WLen];
            Array.Copy(bufferTx, buffer, WLen);
            return buffer;
        }

        public override byte[] SetCardStatus(uint Index, byte status)
        {
            return null;
        }
    }
}
