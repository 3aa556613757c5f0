/*
 * Builds the byte frames sent to a controller over TCP, one override per command, each returning
 * the finished frame as a new array. Most builders take the same path: allocate a BufferTXLen
 * scratch buffer, pass a command code to SetBufCommand, and append fields through baseHandle while
 * the ref DataLen counter grows. They then call BuildCS and copy out the first DataLen bytes. Card
 * uploads differ: AddCards and the SendEmp helpers append records into cardsBuffer across several
 * calls, and EndSendCards closes that frame. Byte order differs from field to field, so each field
 * must keep the order shown.
 */
using System;
using System.Collections;
using TCPData;

namespace WebServer
{
    public class PullCloudTcpData : TcpBaseData
    {
        /// <summary>
        /// Answers only a received packet whose first byte is 0x02, and returns an empty array
        /// rather than null otherwise, so callers can test Length. The reply carries the OEM code,
        /// six zero bytes, five empty strings, the 32-bit indexCmd, and then the received packet
        /// appended in full, leading 0x02 included.
        /// </summary>
        public override byte[] AckHeart(uint indexCmd, uint OEMCode, byte[] rec)
        {
            // rec must be non-null with at least one byte, since rec[0] is read before anything
            // else.
            if (rec[0] != 0x02)
            {
                return new byte[0];
            }
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x56, ref DataLen, bufferTx);
            // OEMCode is written high byte first; OEMCode >> 8 is not masked, so a code above
            // 0xFFFF makes Convert.ToByte throw OverflowException.
            baseHandle.PutBuf(Convert.ToByte(OEMCode >> 8), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(OEMCode & 0xff), ref DataLen, bufferTx);

            baseHandle.PutBuf(Convert.ToByte(0), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref DataLen, bufferTx);
            // The widths 18, 40, 16, 32 and 20 are the same widths, in the same order, that
            // AnsEvent uses for card, voice, name, note and etime.
            baseHandle.PutBufString("", 18, ref DataLen, bufferTx);
            baseHandle.PutBufString("", 40, ref DataLen, bufferTx);
            baseHandle.PutBufString("", 16, ref DataLen, bufferTx);
            baseHandle.PutBufString("", 32, ref DataLen, bufferTx);
            baseHandle.PutBufString("", 20, ref DataLen, bufferTx);

            // indexCmd goes out low byte first, the reverse of OEMCode above: 0x01020304 is sent
            // as 04 03 02 01.
            baseHandle.PutBuf(Convert.ToByte(indexCmd & 0xff), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((indexCmd >> 8) & 0xff), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((indexCmd >> 16) & 0xff), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((indexCmd >> 24) & 0xff), ref DataLen, bufferTx);

            if (rec != null)
            {
                baseHandle.PutBuf(rec, ref DataLen, bufferTx);
            }

            // DataLen as updated by BuildCS sizes the returned copy, so the array holds only the
            // used part of the scratch buffer; every builder below ends the same way.
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// Command-only frame with code 0x17 and no payload.
        /// </summary>
        public override byte[] ClearAllCards()
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x17, ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }

        /// <summary>
        /// One TCPDataHandle per instance encodes every field; each call is handed the target
        /// buffer and the DataLen counter explicitly.
        /// </summary>
        private TCPDataHandle baseHandle = new TCPDataHandle();
        /// <summary>
        /// Builds a single-card frame with code 0xc1: a 3-byte Index, card number, QRCode in 9
        /// bytes, ChinaCard in 18, Pin through PutBufPin4, TZSelected through AddTZ with count 2,
        /// start and end each as date plus hour and minute, five zero bytes, and Name in 8 bytes.
        /// </summary>
        public override byte[] AddCard(uint Index, string CardNo, string Pin, string Name, string QRCode, string ChinaCard, byte[] TZSelected, byte Status, DateTime StartTime, DateTime EnddTime, MPullPublicParam pp, Hashtable data = null)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;
            baseHandle.SetBufCommand(0xc1, ref DataLen, bufferTx);
            // Index goes out low byte first in three bytes; Index >> 8 is not masked, so
            // Convert.ToByte throws OverflowException for any Index of 65536 or more.
            baseHandle.PutBuf(Convert.ToByte(Index & 0xff), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(Index >> 8), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(Index >> 16), ref DataLen, bufferTx);
            baseHandle.PutBufCard(CardNo, ref DataLen, bufferTx);
            baseHandle.PutBufString(QRCode, 9, ref DataLen, bufferTx);
            baseHandle.PutBufString(ChinaCard, 18, ref DataLen, bufferTx);
            baseHandle.PutBufPin4(Pin, ref DataLen, bufferTx);
            baseHandle.AddTZ(TZSelected, 2, ref DataLen, bufferTx);
            baseHandle.PutBufDate(StartTime, ref DataLen, bufferTx);
            // Only hour and minute follow the date, so seconds are dropped: 08:30:59 and 08:30:00
            // encode the same.
            baseHandle.PutBuf(Convert.ToByte(StartTime.Hour), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(StartTime.Minute), ref DataLen, bufferTx);
            baseHandle.PutBufDate(EnddTime, ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(EnddTime.Hour), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(EnddTime.Minute), ref DataLen, bufferTx);
            baseHandle.PutBuf0(5, ref DataLen, bufferTx);
            baseHandle.PutBufString(Name, 8, ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }

        /// <summary>
        /// Appends one card to a multi-card frame held in cardsBuffer and returns the new length,
        /// which the caller must pass back as DataLen on the next call and finally to EndSendCards.
        /// CardofPack is the card's position in the pack counted from 0; the call with 0 starts the
        /// frame, later calls only append. Example: three cards go through AddCards with CardofPack
        /// 0, 1 and 2, each returning a larger DataLen, and EndSendCards receives the last one.
        /// </summary>
        public override uint AddCards(ref uint DataLen, bool isLast, uint PackIndex, byte CardofPack, uint CardIndex, string CardNo, string pin, string QRCode, string ChinaCard, uint TZ, byte Status, string Name, DateTime StartTime, DateTime enddatetime)
        {
            // A new buffer is allocated when CardofPack is 0 or none exists yet, discarding an
            // earlier pack; otherwise records keep accumulating in the same array.
            if (CardofPack == 0 || cardsBuffer == null) cardsBuffer = new byte[BufferCardsTXLen]; byte[] bufferTx = cardsBuffer;
            // These header bytes are rewritten on every call, so after the last AddCards they
            // describe the final card. Byte 9 holds CardofPack + 1, which is 3 for the third card,
            // and CardofPack 255 would give 256 and make Convert.ToByte throw. Byte 10 holds
            // isLast as 0 or 1. PackIndex + 1 is stored low byte first in bytes 7 and 8, so pack 0
            // writes 01 00.
            bufferTx[2] = 0x89;
            bufferTx[7] = Convert.ToByte((PackIndex + 1) & 0xff); ;
            bufferTx[8] = Convert.ToByte((PackIndex + 1) >> 8); ;
            bufferTx[9] = Convert.ToByte(CardofPack + 1); ;
            bufferTx[10] = Convert.ToByte(isLast); ;
            // Only the first card sets the command through SetBufCommand, then forces DataLen to
            // 11 so the data starts right after header bytes 0 to 10. The 3-byte CardIndex, low
            // byte first with anything above 24 bits masked off, is written once per pack.
            if (CardofPack == 0)
            {
                baseHandle.SetBufCommand(0x89, ref DataLen, bufferTx);
                DataLen = 11;
                baseHandle.PutBuf(Convert.ToByte(CardIndex & 0xff), ref DataLen, bufferTx);
                baseHandle.PutBuf(Convert.ToByte((CardIndex >> 8) & 0xff), ref DataLen, bufferTx);
                baseHandle.PutBuf(Convert.ToByte((CardIndex >> 16) & 0xff), ref DataLen, bufferTx);
            }
            // The card record itself is appended to cardsBuffer by SendEmpTcpOneCardAQR, which
            // advances DataLen through the same ref.
            SendEmpTcpOneCardAQR(ref DataLen, CardNo, pin, QRCode, ChinaCard, TZ, Status, Name, StartTime, enddatetime);
            return DataLen;
        }
        /// <summary>
        /// Closes a pack built by AddCards: BuildCS runs over the accumulated cardsBuffer at the
        /// DataLen the last AddCards returned, and the first DataLen bytes are returned.
        /// </summary>
        public override byte[] EndSendCards(uint DataLen)
        {
            byte[] bufferTx = cardsBuffer ?? new byte[BufferCardsTXLen];
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// Appends a shorter card record to cardsBuffer at DataLen: card number, Pin, 16-bit TZ1
        /// low byte first, end date with hour and minute, and an 8-byte Name. It has no QR code,
        /// ChinaCard, status or start time fields, so its records are laid out differently from
        /// those of SendEmpTcpOneCardAQR.
        /// </summary>
        public override void SendEmpTcpOne(ref uint DataLen, string CardNo, string pin, uint TZ1, byte Status, string Name, DateTime StartTime, DateTime enddatetime)
        {
            byte[] bufferTx = cardsBuffer ?? new byte[BufferCardsTXLen];
            baseHandle.PutBufCard(CardNo, ref DataLen, bufferTx);
            baseHandle.PutBufPin4(pin, ref DataLen, bufferTx);
            // TZ1 >> 8 is not masked, so TZ1 must be below 65536 or Convert.ToByte throws.
            baseHandle.PutBuf(Convert.ToByte(TZ1 & 0xff), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(TZ1 >> 8), ref DataLen, bufferTx);
            baseHandle.PutBufDate(enddatetime, ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(enddatetime.Hour), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(enddatetime.Minute), ref DataLen, bufferTx);
            baseHandle.PutBufString(Name, 8, ref DataLen, bufferTx);
        }

        /// <summary>
        /// Appends the full card record that AddCards uses, advancing the caller's DataLen. The
        /// record holds card and Pin, QRCode in 9 bytes, and chinaCard in 10 bytes here against 18
        /// in AddCard. Then come TZ1 as 16 bits low byte first, Status, start and end each as date,
        /// hour and minute, and an 8-byte Name.
        /// </summary>
        public override void SendEmpTcpOneCardAQR(ref uint DataLen, string CardNo, string pin, string QRCode, string chinaCard, uint TZ1, byte Status, string Name, DateTime StartTime, DateTime enddatetime)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] bufferCards = cardsBuffer ?? new byte[BufferCardsTXLen];
            baseHandle.PutBufCard(CardNo, ref DataLen, bufferCards);
            baseHandle.PutBufPin4(pin, ref DataLen, bufferCards);
            baseHandle.PutBufString(QRCode, 9, ref DataLen, bufferCards);
            baseHandle.PutBufString(chinaCard, 10, ref DataLen, bufferCards);
            baseHandle.PutBuf(Convert.ToByte(TZ1 & 0xff), ref DataLen, bufferCards);
            baseHandle.PutBuf(Convert.ToByte(TZ1 >> 8), ref DataLen, bufferCards);
            baseHandle.PutBuf(Convert.ToByte(Status), ref DataLen, bufferCards);
            baseHandle.PutBufDate(StartTime, ref DataLen, bufferCards);
            baseHandle.PutBuf(Convert.ToByte(StartTime.Hour), ref DataLen, bufferCards);
            baseHandle.PutBuf(Convert.ToByte(StartTime.Minute), ref DataLen, bufferCards);
            baseHandle.PutBufDate(enddatetime, ref DataLen, bufferCards);
            baseHandle.PutBuf(Convert.ToByte(enddatetime.Hour), ref DataLen, bufferCards);
            baseHandle.PutBuf(Convert.ToByte(enddatetime.Minute), ref DataLen, bufferCards);
            baseHandle.PutBufString(Name, 8, ref DataLen, bufferCards);
        }

        /// <summary>
        /// Accepts a reply when byte 6 is above 1 and bytes 7 and 8, read high byte first, equal
        /// PackIndex + 1; for PackIndex 0 that means 00 01. BufferRX must hold at least 9 bytes.
        /// </summary>
        public override bool CheckAddCardsResult(uint PackIndex, byte[] BufferRX)
        {
            if (BufferRX[6] > 1 && (BufferRX[7] * 256 + BufferRX[8]) == (PackIndex + 1))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Marshals the struct to its unmanaged byte layout, sized by Marshal.SizeOf, and appends
        /// it whole after command 0x82, so the struct's field order and packing decide the payload.
        /// </summary>
        public override byte[] SendLCDShow(TCPData.RCloudLCDShowPara Data)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] msg = TCPData.TCPBufAndStruct.StructToBytes(Data, System.Runtime.InteropServices.Marshal.SizeOf(Data));
            uint DataLen = 0;

            baseHandle.SetBufCommand(0x82, ref DataLen, bufferTx);
            baseHandle.PutBuf(msg, ref DataLen, bufferTx);

            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// Same command 0x82 as the struct overload but built field by field; DataLen is reset on
        /// entry and left equal to the returned array's length. Strings use fixed widths, card 18,
        /// name 16, note 32 and time 20, with Name written before Note, unlike the parameter order.
        /// </summary>
        public override byte[] SendLCDShow(ref uint DataLen, byte showTime, byte PassPage, string Card, string Note, string Name, string Time)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            DataLen = 0;

            baseHandle.SetBufCommand(0x82, ref DataLen, bufferTx);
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
        /// Command 0x83 with page, line and delay as single bytes and the text in a 32-byte field.
        /// </summary>
        public override byte[] ShowToLCDPage(byte page, byte line, byte delay, string value)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x83, ref DataLen, bufferTx);
            baseHandle.PutBuf(page, ref DataLen, bufferTx);

            baseHandle.PutBuf(line, ref DataLen, bufferTx);
            baseHandle.PutBuf(delay, ref DataLen, bufferTx);
            baseHandle.PutBufString(value, 32, ref DataLen, bufferTx);

            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// SetBufAddr takes no DataLen, so com lands in the header rather than the payload; value
        /// follows the command bytes with no length byte of its own.
        /// </summary>
        public override byte[] SendTo485(byte com, byte[] value)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0xB1, ref DataLen, bufferTx);
            baseHandle.SetBufAddr(com, bufferTx);
            baseHandle.PutBuf(value, ref DataLen, bufferTx);

            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// Payload is Reader, a length byte from GetStringLen with limit 40, a zero byte, then the
        /// text in a 40-byte field.
        /// </summary>
        public override byte[] Speek(byte Reader, string Speek)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            byte l = 0;

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x80, ref DataLen, bufferTx);
            l = baseHandle.GetStringLen(Speek, 40);

            baseHandle.PutBuf(Convert.ToByte(Reader), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(l), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref DataLen, bufferTx);
            baseHandle.PutBufString(Speek, 40, ref DataLen, bufferTx);

            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// Replies with a caller-chosen command code. Door goes into the header as Door + 1 but
        /// into the payload unchanged, so door 0 is addressed as 1 and reported as 0. time is sent
        /// as 16 bits low byte first, and time &gt;&gt; 8 is unmasked, so values of 65536 or more
        /// throw.
        /// </summary>
        public override byte[] AnsEvent(byte Command, byte Door, byte opendoor, uint time, byte reader, byte delay, string card, string voice, string name, string note, string etime)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            uint DataLen = 0;

            baseHandle.SetBufCommand(Command, ref DataLen, bufferTx);

            baseHandle.SetBufDoorAddr(Convert.ToByte(Door + 1), bufferTx);
            baseHandle.PutBuf(Convert.ToByte(opendoor), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(Door), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(time & 0xff), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(time >> 8), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(reader), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(delay), ref DataLen, bufferTx);
            // This byte is 0 here and in the string-card OpenToEvent, and 1 in the uint-card
            // overload; it is the only layout difference before the card field.
            baseHandle.PutBuf(Convert.ToByte(0), ref DataLen, bufferTx);
            baseHandle.PutBufString(card, 18, ref DataLen, bufferTx);
            baseHandle.PutBufString(voice, 40, ref DataLen, bufferTx);
            baseHandle.PutBufString(name, 16, ref DataLen, bufferTx);
            baseHandle.PutBufString(note, 32, ref DataLen, bufferTx);
            baseHandle.PutBufString(etime, 20, ref DataLen, bufferTx);

            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// Replies with the given command, door address 0 in the header, and a one-byte payload
        /// holding index.
        /// </summary>
        public override byte[] AnsHistoryEvent(byte Command, byte index)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            uint DataLen = 0;

            baseHandle.SetBufCommand(Command, ref DataLen, bufferTx);
            baseHandle.SetBufDoorAddr(0, bufferTx);
            baseHandle.PutBuf(index, ref DataLen, bufferTx);


            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }

        /// <summary>
        /// Same payload layout as AnsEvent, but with command 0x73, a fixed door address of 1, and
        /// relay in the byte where AnsEvent puts Door.
        /// </summary>
        public override byte[] OpenToEvent(byte relay, byte opendoor, uint time, byte reader, byte delay, string card, string voice, string name, string note, string etime)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            uint DataLen = 0;

            baseHandle.SetBufCommand(0x73, ref DataLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(1), bufferTx);
            baseHandle.PutBuf(Convert.ToByte(opendoor), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(relay), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(time & 0xff), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(time >> 8), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(reader), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(delay), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref DataLen, bufferTx);
            baseHandle.PutBufString(card, 18, ref DataLen, bufferTx);
            baseHandle.PutBufString(voice, 40, ref DataLen, bufferTx);
            baseHandle.PutBufString(name, 16, ref DataLen, bufferTx);
            baseHandle.PutBufString(note, 32, ref DataLen, bufferTx);
            baseHandle.PutBufString(etime, 20, ref DataLen, bufferTx);

            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// Sends the card as a number: byte 1, the four bytes of card high byte first, then 14 zero
        /// bytes. The 4 + 14 bytes span the 18-byte width that the string overload gives its card
        /// field. Example: card 0x00BC614E goes out as 00 BC 61 4E.
        /// </summary>
        public override byte[] OpenToEvent(byte relay, byte opendoor, uint time, byte reader, byte delay, uint card, string voice, string name, string note, string etime)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            uint DataLen = 0;

            baseHandle.SetBufCommand(0x73, ref DataLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(1), bufferTx);
            baseHandle.PutBuf(Convert.ToByte(opendoor), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(relay), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(time & 0xff), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(time >> 8), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(reader), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(delay), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(1), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((card >> 24) & 0xff), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((card >> 16) & 0xff), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte((card >> 8) & 0xff), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(card & 0xff), ref DataLen, bufferTx);
            baseHandle.PutBuf0(14, ref DataLen, bufferTx);
            baseHandle.PutBufString(voice, 40, ref DataLen, bufferTx);
            baseHandle.PutBufString(name, 16, ref DataLen, bufferTx);
            baseHandle.PutBufString(note, 32, ref DataLen, bufferTx);
            baseHandle.PutBufString(etime, 20, ref DataLen, bufferTx);

            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        //0x63
        public override byte[] SetControl(object Data)
        {
            // Data must be an object Marshal.SizeOf accepts, such as a struct or formatted class,
            // and null or a type without layout makes it throw. Its marshalled bytes form the
            // whole payload. SetDoor, SetUrgentCard, SetCOM485, SetRD485 and SetRFID below repeat
            // this pattern with their own codes.
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] msg = TCPData.TCPBufAndStruct.StructToBytes(Data, System.Runtime.InteropServices.Marshal.SizeOf(Data));
            uint DataLen = 0;

            baseHandle.SetBufCommand(0x63, ref DataLen, bufferTx);
            baseHandle.PutBuf(msg, ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }

        //0x61
        public override byte[] SetDoor(object Data)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] msg = TCPData.TCPBufAndStruct.StructToBytes(Data, System.Runtime.InteropServices.Marshal.SizeOf(Data));
            uint DataLen = 0;

            baseHandle.SetBufCommand(0x61, ref DataLen, bufferTx);
            baseHandle.PutBuf(msg, ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }

        //0x64
        public override byte[] SetUrgentCard(object Data)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] msg = TCPData.TCPBufAndStruct.StructToBytes(Data, System.Runtime.InteropServices.Marshal.SizeOf(Data));
            uint DataLen = 0;

            baseHandle.SetBufCommand(0x64, ref DataLen, bufferTx);
            baseHandle.PutBuf(msg, ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        //0x66
        public override byte[] SetCOM485(object Data)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] msg = TCPData.TCPBufAndStruct.StructToBytes(Data, System.Runtime.InteropServices.Marshal.SizeOf(Data));
            uint DataLen = 0;

            baseHandle.SetBufCommand(0x66, ref DataLen, bufferTx);
            baseHandle.PutBuf(msg, ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        //0x67
        public override byte[] SetRD485(object Data)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] msg = TCPData.TCPBufAndStruct.StructToBytes(Data, System.Runtime.InteropServices.Marshal.SizeOf(Data));
            uint DataLen = 0;

            baseHandle.SetBufCommand(0x67, ref DataLen, bufferTx);
            baseHandle.PutBuf(msg, ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        //0x65
        public override byte[] SetRFID(object Data)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            byte[] msg = TCPData.TCPBufAndStruct.StructToBytes(Data, System.Runtime.InteropServices.Marshal.SizeOf(Data));
            uint DataLen = 0;

            baseHandle.SetBufCommand(0x65, ref DataLen, bufferTx);
            baseHandle.PutBuf(msg, ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }

        /// <summary>
        /// Command-only frame with code 0x05; Reset below is the same with 0x04.
        /// </summary>
        public override byte[] Restart()
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x05, ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        public override byte[] Reset()
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x04, ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }

        /// <summary>
        /// Payload runs from seconds up to year: second, minute, hour, weekday, day, month and
        /// year. Weekday is DayOfWeek + 1, so Sunday sends 1 and Saturday 7. Years from 2000 on
        /// send Year - 2000 masked to one byte, and earlier years send the low byte of the year
        /// itself.
        /// </summary>
        public override byte[] SetTime(DateTime datetime)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            uint DataLen = 0;

            DateTime setTime = datetime;

            baseHandle.SetBufCommand(0x07, ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(setTime.Second), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(setTime.Minute), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(setTime.Hour), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(setTime.DayOfWeek + 1), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(setTime.Day), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(setTime.Month), ref DataLen, bufferTx);
            if (setTime.Year >= 2000)
            {
                baseHandle.PutBuf(Convert.ToByte((setTime.Year - 2000) & 0xff), ref DataLen, bufferTx);

            }
            else
            {
                baseHandle.PutBuf(Convert.ToByte((setTime.Year) & 0xff), ref DataLen, bufferTx);
            }
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// The door index is sent 1-based in the header, so index 0 becomes address 1, with no
        /// payload. Index 255 would become 256 and make Convert.ToByte throw. Closedoor and
        /// OpenDoorLong below differ only in command code, 0x2e and 0x2d.
        /// </summary>
        public override byte[] Opendoor(byte index)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x2c, ref DataLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(index + 1), bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        public override byte[] Closedoor(byte index)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x2e, ref DataLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(index + 1), bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        public override byte[] OpenDoorLong(byte index)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x2d, ref DataLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(index + 1), bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// Payload is 0, Reader, 0, then the inverse of Pass: true sends 0 and false sends 1.
        /// </summary>
        public override byte[] SetPass(byte index, byte Reader, bool Pass)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x5a, ref DataLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(index + 1), bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(Reader), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(!Pass), ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;

        }
        /// <summary>
        /// One payload byte, 1 when Lock is true and 0 otherwise, to the 1-based door address.
        /// </summary>
        public override byte[] LockDoor(byte index, bool Lock)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x2f, ref DataLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(index + 1), bufferTx);
            baseHandle.PutBuf(Convert.ToByte(Lock), ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }

        /// <summary>
        /// Two flag bytes, each 1 or 0, AClose first and ALong second; SetFire below sends the same
        /// layout under 0x19.
        /// </summary>
        public override byte[] SetAlarm(bool AClose, bool ALong)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x18, ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(AClose), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(ALong), ref DataLen, bufferTx);

            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        public override byte[] SetFire(bool AClose, bool ALong)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x19, ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(AClose), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(ALong), ref DataLen, bufferTx);

            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }

        /// <summary>
        /// Command-only frame with code 0x0f and no payload.
        /// </summary>
        public override byte[] DelTimeZone(int DoorAddress)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x0f, ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// Writes Index, the from and to times as hour and minute, Week, the reader byte, the end
        /// date and Group to door address Door + 1.
        /// </summary>
        public override byte[] AddTimeZone(byte Door, byte Index, DateTime frmtime, DateTime totime, byte Week, bool PassBack, byte Indetify, DateTime Enddatetime, byte Group)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;
            byte readerSet = Indetify;

            baseHandle.SetBufCommand(0x0d, ref DataLen, bufferTx);
            baseHandle.SetBufDoorAddr(Convert.ToByte(Door + 1), bufferTx);
            baseHandle.PutBuf(Convert.ToByte(Index), ref DataLen, bufferTx);
            baseHandle.PutBufHourMinute(frmtime, ref DataLen, bufferTx);
            baseHandle.PutBufHourMinute(totime, ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(Week), ref DataLen, bufferTx);

            // PassBack sets the top bit of the Indetify byte, so Indetify 0x03 with PassBack true
            // sends 0x83. PassBack false leaves the byte as given, so an Indetify that already has
            // 0x80 set still sends it.
            if (PassBack) readerSet |= 0x80;
            baseHandle.PutBuf(Convert.ToByte(readerSet), ref DataLen, bufferTx);
            baseHandle.PutBufDate(Enddatetime, ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(Group), ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }

        /// <summary>
        /// Sends one firmware chunk per call. crc is written straight into header bytes 3 and 4,
        /// high byte first. index follows as the first two payload bytes, also high byte first, and
        /// then every byte of value. Both are shifted without a mask, so values of 65536 or more
        /// make Convert.ToByte throw.
        /// </summary>
        public override byte[] UpdateSendFirmware(uint index, uint crc, byte[] value)
        {
            byte[] bufferTx = new byte[BufferTXLen];
            int i, l;
            uint DataLen = 0;

            baseHandle.SetBufCommand(0x11, ref DataLen, bufferTx);
            bufferTx[3] = Convert.ToByte(crc >> 8);
            bufferTx[4] = Convert.ToByte(crc & 0xff);
            baseHandle.PutBuf(Convert.ToByte(index >> 8), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(index & 0xff), ref DataLen, bufferTx);

            l = value.Length;
            for (i = 0; i < l; i++)
                baseHandle.PutBuf(Convert.ToByte(value[i]), ref DataLen, bufferTx);
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// Command 0x12 with a leading 0 byte, then crc high byte first. UpdateRestart uses the
        /// same code with a leading 1, so that first byte alone tells the two requests apart.
        /// </summary>
        public override byte[] UpdateCheckFirmware(uint crc)
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x12, ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(0), ref DataLen, bufferTx);//写文件头
            baseHandle.PutBuf(Convert.ToByte(crc >> 8), ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(crc & 0xff), ref DataLen, bufferTx);

            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;

        }
        public override byte[] UpdateRestart()
        {
            byte[] bufferTx = new byte[BufferTXLen];

            uint DataLen = 0;

            baseHandle.SetBufCommand(0x12, ref DataLen, bufferTx);
            baseHandle.PutBuf(Convert.ToByte(1), ref DataLen, bufferTx);//重启
            baseHandle.BuildCS(ref DataLen, bufferTx);
            byte[] buffer = new byte[DataLen];
            Array.Copy(bufferTx, buffer, DataLen);
            return buffer;
        }
        /// <summary>
        /// Builds nothing and returns null, not an empty array as AckHeart does for a rejected
        /// packet, so callers must check for null.
        /// </summary>
        public override byte[] SetCardStatus(uint Index, byte status)
        {
            return null;
        }

    }
}
