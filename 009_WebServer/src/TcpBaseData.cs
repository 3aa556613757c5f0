/*
 * Builds the binary command frames sent to a controller and returns each as a byte array sized to
 * its exact length. Almost every method follows one pattern: it makes a fresh TCPDataHandle and a
 * scratch array, calls SetBufCommand with a command number, appends fields through helpers that
 * take DataLen by ref, and calls BuildCS. It then copies the first DataLen bytes into the returned
 * array. The card batch methods are the exception, because they share the cardsBuffer field across
 * calls. AddCards fills it one card at a time and EndSendCards turns it into the final frame, so
 * those calls must run in that order.
 */
using System;
using System.Collections;

namespace WebServer
{
    /// <summary>
    /// Base set of frame builders. Every builder is virtual, so a derived class can change the
    /// layout of any single command without touching the others.
    /// </summary>
    public class TcpBaseData
    {

        /// <summary>
        /// Size of the scratch array each single-frame builder allocates. Header plus payload must
        /// fit in it, or the helpers writing past it would fail.
        /// </summary>
        protected  int BufferTXLen = 2048;
        /// <summary>
        /// Size of the shared cardsBuffer used by the card batch methods. A batch of cards has to
        /// fit in this one array.
        /// </summary>
        protected  int BufferCardsTXLen = (2048);
        /// <summary>
        /// Holds the batch frame while it is being built. AddCards replaces it when a new pack
        /// starts (CardofPack 0) or when none exists yet. SendEmpTcpOne and SendEmpTcpOneCardAQR
        /// write into it, and EndSendCards finalizes it. The field is per instance, so two batches
        /// built at once on the same object would overwrite each other.
        /// </summary>
        protected byte[] cardsBuffer;
        /// <summary>
        /// Builds the reply to a received frame, but only when that frame's first byte is 2;
        /// otherwise it returns an empty array. The payload is the OEM code high byte first, two
        /// zero bytes, indexCmd low byte first, then the received bytes echoed back. For example,
        /// OEMCode 0x1234 gives 12 34, and indexCmd 0x01020304 gives 04 03 02 01.
        /// </summary>
        public virtual byte[] AckHeart(UInt32 indexCmd,UInt32 OEMCode, byte[] rec)
        {
            // rec must be non-null and hold at least one byte, because its first byte is read
            // before anything else.
            if(rec[0]!= 2)
                return new byte[] { };

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen =0;

            TxBuf.SetBufCommand(86, ref DataLen, buffer);
            // Convert.ToByte does range checking, so an OEMCode above 0xFFFF makes the shifted
            // value exceed 255 and throws OverflowException. Masking is applied only to the low
            // byte.
            TxBuf.PutBuf(Convert.ToByte(OEMCode >> 8), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(OEMCode & 0xff), ref DataLen, buffer);

            TxBuf.PutBuf((byte)0, ref DataLen, buffer);
            TxBuf.PutBuf((byte)0, ref DataLen, buffer);
            // The four indexCmd bytes are masked one at a time, so every 32-bit value fits without
            // an overflow.
            TxBuf.PutBuf((byte)(indexCmd & 0xff), ref DataLen, buffer);
            TxBuf.PutBuf((byte)(indexCmd >> 8 & 0xff), ref DataLen, buffer);
            TxBuf.PutBuf((byte)(indexCmd >> 16 & 0xff), ref DataLen, buffer);
            TxBuf.PutBuf((byte)(indexCmd >> 24 & 0xff), ref DataLen, buffer);
            if (rec != null)
            {
                TxBuf.PutBuf(rec , ref DataLen, buffer);
            }
            TxBuf.BuildCS(ref DataLen, buffer);
            // BuildCS leaves DataLen at the full frame length. Only that many bytes of the scratch
            // array are copied out, so the caller gets no trailing zeros.
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
     
        /// <summary>
        /// A command-only frame with no payload bytes.
        /// </summary>
        public virtual byte[] ClearAllCards()
        {
          
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(23, ref DataLen, buffer);

            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Builds a frame for one card. The 1-based Index becomes a zero-based slot written low
        /// byte first. The PIN width, the end-date block and the name are chosen by the flags in
        /// pp, so pp must not be null.
        /// </summary>
        public virtual byte[] AddCard(
          UInt32 Index,
            string CardNo,
            string Pin,
            string Name,
            string QRCode,
            string ChinaCard,
            byte[] TZSelected,
            byte Status,
            DateTime StartTime,
            DateTime EnddTime, MPullPublicParam pp,
            Hashtable data = null)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            // Index 1 becomes slot 0 (00 00), and Index 300 becomes 299 = 0x12B (2B 01). Index 0
            // becomes -1, and masking turns that into FF FF instead of throwing.
            int index = (int)Index - 1;
            // A null or empty PIN is replaced by "1234", so the frame always carries a PIN field.
            if(String.IsNullOrEmpty(Pin))
            {
                Pin = "1234";
            }
            TxBuf.SetBufCommand(98, ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte((index) & 0xFF), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(((index) >> 8) & 0xFF), ref DataLen, buffer);
            TxBuf.PutBufCard(CardNo, ref DataLen, buffer);
            // isCardorPIN selects the four-form PIN writer over the two-form one. The device must
            // expect the same form, because later fields shift with the width.
            if (pp.isCardorPIN)
            {
                TxBuf.PutBufPin4(Pin, ref DataLen, buffer);
            }
            else
            {
                TxBuf.PutBufPin2(Pin, ref DataLen, buffer);
            }
            TxBuf.AddTZ(TZSelected, (byte)2, ref DataLen, buffer);
            TxBuf.PutBuf0((byte)2, ref DataLen, buffer);
            // With isEndDate the expiry date, hour and minute are sent. Otherwise a zero block of
            // 4 and the Status byte take that place instead.
            if (pp.isEndDate)
            {
                TxBuf.PutBufDate(EnddTime, ref DataLen, buffer);
                TxBuf.PutBuf(Convert.ToByte(EnddTime.Hour), ref DataLen, buffer);
                TxBuf.PutBuf(Convert.ToByte(EnddTime.Minute), ref DataLen, buffer);
            }
            else
            {
                TxBuf.PutBuf0((byte)4, ref DataLen, buffer);
                TxBuf.PutBuf(Convert.ToByte(Status), ref DataLen, buffer);
            }
            // The name is appended only when isShowName is set. It is then written as UTF-8 or
            // through the other name writer, depending on isNameUtf8.
            if(pp.isShowName)
            {
                if(pp.isNameUtf8)
                    TxBuf.PutBufCardNameUtf8(Name, ref DataLen, buffer);
                else
                    TxBuf.PutBufCardName(Name, ref DataLen, buffer);
            }
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] result = new byte[DataLen];
            Array.Copy(buffer, result, DataLen);
            return result;
        }
        /// <summary>
        /// Appends one card to the shared batch frame and returns the running length. The caller
        /// must pass the returned DataLen back in on the next call and finally hand it to
        /// EndSendCards. CardofPack counts cards within the current pack from 0, and PackIndex
        /// counts packs from 0.
        /// </summary>
        public virtual UInt32 AddCards(
          ref UInt32 DataLen,bool isLast,UInt32 PackIndex,byte CardofPack,UInt32 CardIndex,string CardNo,string pin,string QRCode,string ChinaCard,
            UInt32 TZ, byte Status,string Name,DateTime StartTime,DateTime enddatetime)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            // A CardofPack of 0 always starts over with a new zeroed array. Later cards reuse the
            // same array so that their records follow the earlier ones.
            if (CardofPack == 0 || cardsBuffer == null) cardsBuffer = new byte[BufferCardsTXLen]; byte[] buffer = cardsBuffer;
            buffer[2] = (byte)137;
            // Addition binds tighter than &, so this is (PackIndex + 1) & 0xFF. Bytes 7 and 8
            // carry the 1-based pack number low byte first. PackIndex 0 gives 01 00, and PackIndex
            // 0xFFFF throws in Convert.ToByte on the next line.
            buffer[7] = Convert.ToByte(PackIndex + 1 & 0xFF);
            buffer[8] = Convert.ToByte((PackIndex + 1) >> 8);
            // Byte 9 is the number of cards in the pack so far, counting this one. The third card
            // (CardofPack 2) writes 3. CardofPack 255 makes this 256 and throws.
            buffer[9] = Convert.ToByte(CardofPack + 1);
            // Convert.ToByte on a bool writes 1 for the last pack and 0 otherwise. These header
            // bytes are rewritten on every call, so the values from the final card are the ones
            // sent.
            buffer[10] = Convert.ToByte(isLast);
            if (CardofPack == 0) //首次发送
            {
               TxBuf.SetBufCommand(137, ref DataLen, buffer);
                // Overrides the length left by SetBufCommand so that the body starts at offset 11,
                // past the pack fields at bytes 7 to 10. The three-byte starting CardIndex, low
                // byte first, is written only for the first card of a pack.
                DataLen = 11;
                TxBuf.PutBuf(Convert.ToByte(CardIndex & 0xFF), ref DataLen, buffer);
                TxBuf.PutBuf(Convert.ToByte((CardIndex >> 8) & 0xFF), ref DataLen, buffer);
                TxBuf.PutBuf(Convert.ToByte((CardIndex >> 16) & 0xFF), ref DataLen, buffer);
            }
            
            // The card record itself is written by SendEmpTcpOneCardAQR, which reads the
            // cardsBuffer field chosen above.
            SendEmpTcpOneCardAQR(ref DataLen, CardNo, pin, QRCode, ChinaCard, TZ,Status, Name, StartTime, enddatetime);

            return DataLen;
        }
        /// <summary>
        /// Finalizes the batch built by AddCards, using the length AddCards last returned.
        /// cardsBuffer is left in place, and the next AddCards call with CardofPack 0 replaces it.
        /// </summary>
        public virtual byte[] EndSendCards(UInt32 DataLen)
        {
           
            TCPDataHandle TxBuf = new TCPDataHandle();
            // If no batch was started, this falls back to a fresh zeroed array of the batch size.
            byte[] buffer = cardsBuffer ?? new byte[BufferCardsTXLen];

            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Appends a shorter card record to the batch buffer. The fields are card, four-form PIN,
        /// TZ1 low byte first, end date with hour and minute, and an 8-width name. TZ1 above 0xFFFF
        /// throws on the high byte.
        /// </summary>
        public virtual void SendEmpTcpOne(ref UInt32 DataLen, string CardNo,string pin,UInt32 TZ1,byte Status,string Name,DateTime StartTime,DateTime enddatetime)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = cardsBuffer ?? new byte[BufferCardsTXLen];


            TxBuf.PutBufCard(CardNo, ref DataLen, buffer);
            TxBuf.PutBufPin4(pin, ref DataLen, buffer);
            TxBuf.PutBuf((byte)(TZ1 & 0xFF), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(TZ1 >> 8), ref DataLen, buffer);
            TxBuf.PutBufDate(enddatetime, ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(enddatetime.Hour), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(enddatetime.Minute), ref DataLen, buffer);
            TxBuf.PutBufString(Name, 8, ref DataLen, buffer);
        }

        /// <summary>
        /// Appends the full card record used by AddCards. The order is card, four-form PIN, QR code
        /// (width 9), second card code (width 10), TZ1 low byte first, status, start date with hour
        /// and minute, end date with hour and minute, and an 8-width name. Fields sit back to back,
        /// so changing any width shifts every later field.
        /// </summary>
        public virtual void SendEmpTcpOneCardAQR(ref UInt32 DataLen, string CardNo, string pin,string QRCode,string chinaCard, uint TZ1, byte Status, string Name, DateTime StartTime, DateTime enddatetime)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = cardsBuffer ?? new byte[BufferCardsTXLen];
            byte[] bufferTmp = new byte[BufferTXLen];//临时缓存
            TxBuf.PutBufCard(CardNo, ref DataLen, buffer);
            TxBuf.PutBufPin4(pin, ref DataLen, buffer);
            TxBuf.PutBufString(QRCode, 9, ref DataLen, buffer);
            TxBuf.PutBufString(chinaCard, 10, ref DataLen, buffer);
            TxBuf.PutBuf((byte)(TZ1 & 0xFF), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(TZ1 >> 8), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(Status), ref DataLen, buffer);
            TxBuf.PutBufDate(StartTime, ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(StartTime.Hour), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(StartTime.Minute), ref DataLen, buffer);
            TxBuf.PutBufDate(enddatetime, ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(enddatetime.Hour), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(enddatetime.Minute), ref DataLen, buffer);
            TxBuf.PutBufString(Name, 8, ref DataLen, buffer);
        }

        /// <summary>
        /// Checks a device reply to one batch pack. Byte 6 must exceed 1, and bytes 7 and 8, read
        /// high byte first, must equal the 1-based pack number. For PackIndex 0 the reply must hold
        /// 00 01 there. BufferRX needs at least 9 bytes.
        /// </summary>
        public virtual bool CheckAddCardsResult(uint PackIndex,byte[] BufferRX)
        {
            if (BufferRX[6] <= 1)
            {
                return false;
            }
            return (((BufferRX[7] * 0x100 + BufferRX[8]) == (PackIndex + 1)) ? true : false);
        }

        /// <summary>
        /// Sends command 130 with a marshaled struct as its payload. Marshal.SizeOf decides the
        /// byte count, so the struct's layout must match what the device expects.
        /// </summary>
        public virtual byte[] SendLCDShow(TCPData.RCloudLCDShowPara Data )
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer1 = new byte[BufferTXLen];
            byte[] buffer = TCPData.TCPBufAndStruct.StructToBytes(Data, (int)System.Runtime.InteropServices.Marshal.SizeOf(Data));

            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(130, ref DataLen, buffer1);


            TxBuf.PutBuf(buffer, ref DataLen, buffer1);

            TxBuf.BuildCS(ref DataLen, buffer1);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer1, data, DataLen);
            return data;
        }
        /// <summary>
        /// Builds the same command 130 from separate values. DataLen is reset to 0 here and returns
        /// the final frame length through ref. The text fields go out in the order Card (18), Name
        /// (16), Note (32), Time (20), which is not the parameter order.
        /// </summary>
        public virtual byte[] SendLCDShow( ref UInt32 DataLen, byte showTime, byte PassPage, 
            string Card, string Note, string Name, string Time)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            DataLen = 0;
            TxBuf.SetBufCommand(130, ref DataLen, buffer);

       
            TxBuf.PutBuf(showTime, ref DataLen, buffer);
            TxBuf.PutBuf(PassPage, ref DataLen, buffer);
            TxBuf.PutBufString(Card, 18, ref DataLen, buffer);
            TxBuf.PutBufString(Name, 16, ref DataLen, buffer);
            TxBuf.PutBufString(Note, 32, ref DataLen, buffer);
            TxBuf.PutBufString(Time, 20, ref DataLen, buffer);
            
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Command 131 writes one text line to a display. It sends page, line and delay bytes
        /// followed by a 32-width text field.
        /// </summary>
        public virtual byte[] ShowToLCDPage(byte page, byte line, byte delay, string value)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(131, ref DataLen, buffer);


            TxBuf.PutBuf(page, ref DataLen, buffer);
            TxBuf.PutBuf(line, ref DataLen, buffer);
            TxBuf.PutBuf(delay, ref DataLen, buffer);
            TxBuf.PutBufString(value, 32, ref DataLen, buffer);

            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// The com value goes into the frame's address field through SetBufAddr rather than into
        /// the payload. value is appended unchanged.
        /// </summary>
        public virtual byte[] SendTo485(byte com, byte[] value)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(177, ref DataLen, buffer);
            TxBuf.SetBufAddr(com, buffer);
            TxBuf.PutBuf(value, ref DataLen, buffer);

            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// The text length is measured with the same 40 limit used for the text field. It is sent
        /// before a zero byte and the padded text, so the device knows how much of the 40 is real
        /// text.
        /// </summary>
        public virtual byte[] Speek(byte Reader,string Speek)
        {
                TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            byte len = 0;
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(128, ref DataLen, buffer);
            len = TxBuf.GetStringLen(Speek, 40);
            TxBuf.PutBuf(Convert.ToByte(Reader), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(len), ref DataLen, buffer);

            TxBuf.PutBuf(Convert.ToByte(0), ref DataLen, buffer);
            TxBuf.PutBufString(Speek, 40, ref DataLen, buffer);



            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Builds an event reply with a caller-chosen command. The header gets the 1-based door
        /// address, while the payload carries the zero-based Door. time is sent low byte first, and
        /// values over 0xFFFF throw. A zero byte marks the card field as text before the
        /// fixed-width texts (18, 40, 16, 32, 20).
        /// </summary>
        public virtual byte[] AnsEvent(byte Command, byte Door, byte opendoor, UInt32 time, byte reader, byte delay, string card, string voice, string name, string note, string etime)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(Command, ref DataLen, buffer);
            TxBuf.SetBufDoorAddr(Convert.ToByte(Door + 1), buffer);
            TxBuf.PutBuf(Convert.ToByte(opendoor), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(Door), ref DataLen, buffer);
            TxBuf.PutBuf((byte)(time & 0xFF), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(time >> 8), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(reader), ref DataLen, buffer);

            TxBuf.PutBuf(Convert.ToByte(delay), ref DataLen, buffer);


            TxBuf.PutBuf(Convert.ToByte(0), ref DataLen, buffer);
            
            TxBuf.PutBufString(card,18, ref DataLen, buffer);
            TxBuf.PutBufString(voice, 40, ref DataLen, buffer);

            TxBuf.PutBufString(name, 16, ref DataLen, buffer);
            TxBuf.PutBufString(note, 32, ref DataLen, buffer);
            TxBuf.PutBufString(etime, 20, ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
       
        /// <summary>
        /// Reply to a history event: header door address 0 and a single index byte.
        /// </summary>
        public virtual byte[] AnsHistoryEvent(byte Command,byte index)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(Command, ref DataLen, buffer);
            TxBuf.SetBufDoorAddr(0, buffer);
            TxBuf.PutBuf(index, ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Command 115 with the door address fixed at 1 and relay in the payload. The layout
        /// matches AnsEvent, with the zero flag byte followed by an 18-width card text.
        /// </summary>
        public virtual byte[] OpenToEvent(byte relay, byte opendoor, UInt32 time, byte reader, byte delay,string card,string voice,string name,string note,string etime)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(115, ref DataLen, buffer);
            TxBuf.SetBufDoorAddr(Convert.ToByte(1), buffer);
            TxBuf.PutBuf(Convert.ToByte(opendoor), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(relay), ref DataLen, buffer);
            TxBuf.PutBuf((byte)(time & 0xFF), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(time >> 8), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(reader), ref DataLen, buffer);

            TxBuf.PutBuf(Convert.ToByte(delay), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(0), ref DataLen, buffer);

            TxBuf.PutBufString(card, 18, ref DataLen, buffer);
            TxBuf.PutBufString(voice, 40, ref DataLen, buffer);

            TxBuf.PutBufString(name, 16, ref DataLen, buffer);
            TxBuf.PutBufString(note, 32, ref DataLen, buffer);
            TxBuf.PutBufString(etime, 20, ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Numeric-card form of command 115. The flag byte is 1 instead of 0, and the card number
        /// follows high byte first, so 0x0A0B0C0D goes out as 0A 0B 0C 0D. The 4 card bytes plus
        /// the 14 passed to PutBuf0 add up to the 18 used for the text card field in the other
        /// overload.
        /// </summary>
        public virtual byte[] OpenToEvent(byte relay, byte opendoor, UInt32 time, byte reader, byte delay,UInt32 card, string voice, string name, string note, string etime)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(115, ref DataLen, buffer);
            TxBuf.SetBufDoorAddr(Convert.ToByte(1), buffer);
            TxBuf.PutBuf(Convert.ToByte(opendoor), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(relay), ref DataLen, buffer);
            TxBuf.PutBuf((byte)(time & 0xFF), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(time >> 8), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(reader), ref DataLen, buffer);

            TxBuf.PutBuf(Convert.ToByte(delay), ref DataLen, buffer);

            //is pin
            TxBuf.PutBuf(Convert.ToByte(1), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte((card>>24)&0xFF), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte((card >> 16) & 0xFF), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte((card >> 8) & 0xFF), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte((card >> 0) & 0xFF), ref DataLen, buffer);
            TxBuf.PutBuf0(14, ref DataLen, buffer);

            TxBuf.PutBufString(voice, 40, ref DataLen, buffer);



            TxBuf.PutBufString(name, 16, ref DataLen, buffer);
            TxBuf.PutBufString(note, 32, ref DataLen, buffer);
            TxBuf.PutBufString(etime, 20, ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        
        /// <summary>
        /// Command 99 with controller-wide settings taken from an RController: the lock byte, the
        /// fire time and alarm time (low byte first), and the duress PIN. If no MPullPublicParam
        /// exists for the controller's Serial, the bytes built so far are discarded and an empty
        /// array is returned.
        /// </summary>
        public virtual byte[] SetControl(object o)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            RController co = o as RController;
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(99, ref DataLen, buffer);
            // A null PIN is normalized to an empty string so that the PIN writers always receive a
            // string.
            if (String.IsNullOrEmpty(co.DuressPIN))
            {
                co.DuressPIN = "";
            }
            TxBuf.PutBuf(Convert.ToByte(co.LockEach), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(co.fireTime), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(co.fireTime >> 8), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(co.AlarmTime), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(co.AlarmTime >> 8), ref DataLen, buffer);

            var mPullPublicParam = PullPublicParam.GetMPullPublicParam(co.Serial);
            if (mPullPublicParam == null)
                return new byte[] { };
            // Like AddCard, the PIN form follows the controller's isCardorPIN setting, so card
            // frames and this frame agree on PIN width.
            if (mPullPublicParam.isCardorPIN)
            {
                TxBuf.PutBufPin4(co.DuressPIN, ref DataLen, buffer);
            }
            else
            {
                TxBuf.PutBufPin2X(co.DuressPIN, ref DataLen, buffer);
            }

            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Command 211 built from the controller's ESD value through APEsd. It sends an enabled
        /// flag as 1 or 0, the check delay, and then exactly the first 16 ESDRange entries in
        /// order. ESDRange must hold at least 16 entries.
        /// </summary>
        public virtual byte[] SetControlCESD(object o)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            RController co = o as RController;
            UInt32 DataLen = 0;
            APEsd apESD = new APEsd();
            apESD.SetControlESD(co.ESD);
            TxBuf.SetBufCommand(211, ref DataLen, buffer);
            if (apESD.ESDABCardEabled)
            {
                TxBuf.PutBuf((byte)1, ref DataLen, buffer);
            }
            else
            {
                TxBuf.PutBuf((byte)0, ref DataLen, buffer);
            }
            TxBuf.PutBuf(apESD.CheckDelay, ref DataLen, buffer);
            for (int i = 0; i < 16; i++)
            {
                TxBuf.PutBuf(apESD.ESDRange[i], ref DataLen, buffer);
            }

            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Command 97 with door settings, addressed to DoorAddress + 1. OpenTime is split across
        /// the payload: its low byte is sent first and its high byte fifth. OpenTime 300 (0x012C)
        /// puts 2C first and 01 fifth, so the field order must stay as written.
        /// </summary>
        public virtual byte[] SetDoor(object Data)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            RDoor rd = Data as RDoor;
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(97, ref DataLen, buffer);
            TxBuf.SetBufDoorAddr(Convert.ToByte(rd.DoorAddress + 1), buffer);
            TxBuf.PutBuf((byte)(rd.OpenTime & 0xFF), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(rd.CloseOutTime), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(rd.PassBack), ref DataLen, buffer);

            TxBuf.PutBuf(Convert.ToByte(rd.DoorAlerm2Long), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(rd.OpenTime >> 8), ref DataLen, buffer);

            TxBuf.PutBuf(Convert.ToByte(rd.AlarmMast), ref DataLen, buffer);
            // AlarmTime is written low byte first, and it is contiguous, unlike OpenTime.
            TxBuf.PutBuf((byte)(rd.AlarmTime & 0xFF), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(rd.AlarmTime >> 8), ref DataLen, buffer);

            TxBuf.PutBuf(Convert.ToByte(rd.MCardsOpen), ref DataLen, buffer);

            TxBuf.PutBuf(Convert.ToByte(rd.MCardsOpenInOut), ref DataLen, buffer);

            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Command 100 whose payload is Data marshaled as a struct. Data must be a type that
        /// Marshal.SizeOf and the struct converter accept.
        /// </summary>
        public virtual byte[] SetUrgentCard(object Data)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            byte[] ibuffer = TCPData.TCPBufAndStruct.StructToBytes(Data, System.Runtime.InteropServices.Marshal.SizeOf(Data));
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(100, ref DataLen, buffer);
            TxBuf.PutBuf(ibuffer, ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Command 102 with a marshaled struct payload. SetCardStatus uses the same command number,
        /// and only the payload tells them apart.
        /// </summary>
        public virtual byte[] SetCOM485(object Data)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            byte[] ibuffer = TCPData.TCPBufAndStruct.StructToBytes(Data, System.Runtime.InteropServices.Marshal.SizeOf(Data));
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(102, ref DataLen, buffer);
            TxBuf.PutBuf(ibuffer, ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Command 103 with a marshaled struct payload.
        /// </summary>
        public virtual byte[] SetRD485(object Data)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            byte[] ibuffer = TCPData.TCPBufAndStruct.StructToBytes(Data, System.Runtime.InteropServices.Marshal.SizeOf(Data));
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(103, ref DataLen, buffer);
            TxBuf.PutBuf(ibuffer, ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Command 101 with a marshaled struct payload.
        /// </summary>
        public virtual byte[] SetRFID(object Data)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            byte[] ibuffer = TCPData.TCPBufAndStruct.StructToBytes(Data, System.Runtime.InteropServices.Marshal.SizeOf(Data));
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(101, ref DataLen, buffer);
            TxBuf.PutBuf(ibuffer, ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Command-only frame with command 5.
        /// </summary>
        public virtual byte[] Restart()
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(5, ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Command-only frame with command 4.
        /// </summary>
        public virtual byte[] Reset()
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(4, ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Command 7 sends the time in the order second, minute, hour, weekday, day, month, year.
        /// DayOfWeek + 1 maps Sunday to 1 and Saturday to 7, so a Friday sends 6.
        /// </summary>
        public virtual byte[] SetTime(DateTime datetime)
        {
           
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            DateTime dt = datetime;
            TxBuf.SetBufCommand(7, ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(dt.Second), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(dt.Minute), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(dt.Hour), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(dt.DayOfWeek + 1), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(dt.Day), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(dt.Month), ref DataLen, buffer);
            // Years from 2000 are sent as Year - 2000 masked to a byte, so year 2000 + n sends n
            // and the count wraps past 255. Earlier years are sent as Year & 0xFF.
            if(dt.Year>=2000)
                TxBuf.PutBuf(Convert.ToByte((dt.Year- 2000) & 0xff), ref DataLen, buffer);//年
            else
                TxBuf.PutBuf(Convert.ToByte(dt.Year & 0xff), ref DataLen, buffer);//年
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Door commands take a zero-based index and put index + 1 in the header. Index 255 gives
        /// 256, which Convert.ToByte rejects with OverflowException.
        /// </summary>
        public virtual byte[] Opendoor(byte index)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(44, ref DataLen, buffer);
            TxBuf.SetBufDoorAddr(Convert.ToByte(index + 1), buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Same addressing as Opendoor, with command 46.
        /// </summary>
        public virtual byte[] Closedoor(byte index)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(46, ref DataLen, buffer);
            TxBuf.SetBufDoorAddr(Convert.ToByte(index + 1), buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Same addressing as Opendoor, with command 45.
        /// </summary>
        public virtual byte[] OpenDoorLong(byte index)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(45, ref DataLen, buffer);
            TxBuf.SetBufDoorAddr(Convert.ToByte(index + 1), buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Command 90 sends 0, the reader, 0, and the inverted Pass flag, so Pass true sends 0 and
        /// false sends 1.
        /// </summary>
        public virtual byte[] SetPass( byte index, byte Reader, bool Pass)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(90, ref DataLen, buffer);
            TxBuf.SetBufDoorAddr(Convert.ToByte(index + 1), buffer);
            TxBuf.PutBuf(Convert.ToByte(0), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(Reader), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(0), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(!Pass), ref DataLen, buffer);

            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Command 47 with the Lock flag as 1 or 0 for the 1-based door.
        /// </summary>
        public virtual byte[] LockDoor(byte index, bool Lock)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(47, ref DataLen, buffer);
            TxBuf.SetBufDoorAddr(Convert.ToByte(index + 1), buffer);
            TxBuf.PutBuf(Convert.ToByte(Lock), ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Command 24 with two flags, each sent as 1 or 0.
        /// </summary>
        public virtual byte[] SetAlarm(bool AClose,bool ALong)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(24, ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(AClose), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(ALong), ref DataLen, buffer);
   
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Command 25 with the same two-flag layout as SetAlarm.
        /// </summary>
        public virtual byte[] SetFire(bool AClose, bool ALong)
        {
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(25, ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(AClose), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(ALong), ref DataLen, buffer);

            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

   
        /// <summary>
        /// Command 15 puts DoorAddress + 1 in both the header address and the single payload byte.
        /// </summary>
        public virtual byte[] DelTimeZone(int DoorAddress)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(15, ref DataLen, buffer);
            TxBuf.SetBufDoorAddr(Convert.ToByte(DoorAddress + 1), buffer);
            TxBuf.PutBuf(Convert.ToByte(DoorAddress + 1), ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Command 13 defines one time zone for the 1-based door. It sends the slot index, the from
        /// and to hours and minutes, a week byte, the identify byte, an end date and a group byte.
        /// </summary>
        public virtual byte[] AddTimeZone(byte Door,byte Index, DateTime frmtime, DateTime totime, byte Week, bool PassBack, byte Indetify,DateTime Enddatetime,byte Group)
        {
         
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            byte by= Indetify;
            TxBuf.SetBufCommand(13, ref DataLen, buffer);
            TxBuf.SetBufDoorAddr(Convert.ToByte(Door + 1), buffer);
            TxBuf.PutBuf(Convert.ToByte(Index), ref DataLen, buffer);
           
            TxBuf.PutBufHourMinute(frmtime, ref DataLen, buffer);
            TxBuf.PutBufHourMinute(totime, ref DataLen, buffer);
            
            TxBuf.PutBuf(Convert.ToByte(Week), ref DataLen, buffer);
            // Bit 7 of the identify byte carries PassBack, so Indetify 3 with PassBack sends 0x83.
            // Indetify values that already have bit 7 set are sent with it set, whatever PassBack
            // is.
            if (PassBack)
                by |= 0x80;
            TxBuf.PutBuf(Convert.ToByte(by), ref DataLen, buffer);
            TxBuf.PutBufDate(Enddatetime, ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(Group), ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
      
        /// <summary>
        /// Command 17 sends one firmware chunk. The crc is written straight into bytes 3 and 4,
        /// high byte first, instead of being appended, and the chunk index follows high byte first.
        /// Index or crc above 0xFFFF throws. value is copied byte by byte, so header plus chunk
        /// must fit in BufferTXLen.
        /// </summary>
        public virtual byte[] UpdateSendFirmware(uint index, uint crc, byte[] value)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(17, ref DataLen, buffer);
            buffer[3] = Convert.ToByte((crc >> 8));
            buffer[4] = Convert.ToByte((crc & 0xff));
            TxBuf.PutBuf(Convert.ToByte((index >> 8)), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte((index & 0xff)), ref DataLen, buffer);
            for (int i = 0, j = value.Length; i < j; i++)
                TxBuf.PutBuf(Convert.ToByte((value[i])), ref DataLen, buffer);

            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Command 18 with sub-byte 0 followed by the crc high byte first. UpdateRestart shares
        /// command 18 with sub-byte 1, so the first payload byte selects the action.
        /// </summary>
        public virtual byte[] UpdateCheckFirmware(uint crc)
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(18, ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(0), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte((crc >> 8)), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte((crc & 0xff)), ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Command 18 with only sub-byte 1.
        /// </summary>
        public virtual byte[] UpdateRestart()
        {

            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(18, ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(1), ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
        /// <summary>
        /// Command 102 sends the slot Index low byte first with no -1 adjustment, unlike AddCard,
        /// and then the status byte. Index above 0xFFFF throws on the high byte.
        /// </summary>
        public virtual byte[] SetCardStatus(UInt32 Index,byte status)
        {
           
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(102, ref DataLen, buffer);
            TxBuf.PutBuf((byte)(Index & 0xff), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(Index >> 8), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(status), ref DataLen, buffer);
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Uses command 166 for ControllerType 37 or 38 and 102 for every other type, with the same
        /// payload either way. The payload is the slot low byte first, statusL, a zero byte,
        /// statusH, then the TimeSync and CardNtSync arrays appended as given.
        /// </summary>
        public virtual byte[] SetCardStatusTimeSync(UInt32 Index, byte statusL,byte statusH,byte[] TimeSync,byte[] CardNtSync, byte ControllerType)
        {
            byte cmd = 102;
            if (ControllerType == 37 || ControllerType == 38)
            {
                cmd = (byte)166;
            }

         TCPDataHandle TxBuf = new TCPDataHandle();
          byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(cmd, ref DataLen, buffer);
            TxBuf.PutBuf((byte)(Index & 0xff), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(Index >> 8), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(statusL), ref DataLen, buffer);
            TxBuf.PutBuf((byte)(0), ref DataLen, buffer);
            TxBuf.PutBuf(Convert.ToByte(statusH), ref DataLen, buffer);
           
            TxBuf.PutBuf(TimeSync, ref DataLen, buffer);
            TxBuf.PutBuf(CardNtSync, ref DataLen, buffer);

            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }

        /// <summary>
        /// Command 91 with a single group byte.
        /// </summary>
        public virtual byte[] SetResetGroupCardState(byte group)
        {
            
            TCPDataHandle TxBuf = new TCPDataHandle();
            byte[] buffer = new byte[BufferTXLen];
            UInt32 DataLen = 0;
            TxBuf.SetBufCommand(91, ref DataLen, buffer);
            TxBuf.PutBuf(group, ref DataLen, buffer);
      
            TxBuf.BuildCS(ref DataLen, buffer);
            byte[] data = new byte[DataLen];
            Array.Copy(buffer, data, DataLen);
            return data;
        }
    }
}
