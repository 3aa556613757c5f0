/*
 * Builds and parses frames for the access controller TCP protocol. Each outgoing command starts
 * with SetBufCommand, which clears the 2048-byte BufferTX, writes the 7-byte header and records
 * LastCmd. The PutBuf helpers then append data at nBytesWrite, and CalcSum fills in the data
 * length, XOR checksum and end byte before the buffer is sent. Incoming frames are checked by
 * CheckSum and decoded by the unPack methods into RAcsEvent values. The heartbeat decoder also
 * stores the feature flags and cards-per-packet that AddCard and AddCards read, so a heartbeat
 * should be decoded before cards are downloaded.
 */
using AcsSystem;
using System;
using System.Text;
using WebServer.Controller.TcpHandle;

namespace WebServer
{
    /// <summary>
    /// 门禁控制器TCP协议的组包/解包。
    /// 帧：[0]0x02 [1]地址 [2]命令 [3]0 [4]门地址 [5..6]数据长度(高,低) [7..]数据 校验(前面全部字节异或) 0x03
    /// </summary>
    public class basePack
    {
        /// <summary>
        /// Header covers bytes 0 to 6 and data starts at offset 7; the decoders' offsets are
        /// counted from here.
        /// </summary>
        public const int HeadLen = 7;
        protected Mediator mediator;

        /// <summary>
        /// One shared transmit buffer: each new command overwrites the previous one, so a frame
        /// must be sent before the next is built. Writing past 2048 bytes throws
        /// IndexOutOfRangeException.
        /// </summary>
        public byte[] BufferTX = new byte[2048];
        /// <summary>已写字节数（下一个写入位置）</summary>
        public int nBytesWrite = 0;
        /// <summary>批量下载：包号</summary>
        public UInt16 PackIndex = 0;
        /// <summary>批量下载：包内卡序号</summary>
        public byte CardofPack = 0;
        /// <summary>批量下载：每包卡数（心跳上报）</summary>
        public byte CardNumInPack = 20;
        public byte FuntionByte = 0;
        public byte Ver = 0;
        /// <summary>
        /// Bits 0 to 3 of the heartbeat function byte set isEndDate, isShowName, isNameUtf8 and
        /// isCardorPIN; AddCard reads them to lay out the card record.
        /// </summary>
        public bool isEndDate = false;
        public bool isNameUtf8 = false;
        public bool isShowName = false;
        public bool isCardorPIN = false;
        /// <summary>每门时区个数</summary>
        public int DoorTZLen = 4;
        public byte ControlType = 0;
        /// <summary>最后发送的命令字，用于判断回应</summary>
        public byte LastCmd = 0;
        public int OEMCode = 23456;
        public RChinaCard ChinaCardEvent;

        public basePack(Mediator _mediator)
        {
            mediator = _mediator;
        }

        #region 帧
        /// <summary>校验：0x02开头、0x03结尾、异或校验正确</summary>
        public virtual bool CheckSum(byte[] buff, int len)
        {
            // A valid frame needs at least 9 bytes: the 7-byte header, the checksum and the end
            // byte. The checksum is the XOR of every byte before buff[len - 2] and must equal that
            // byte.
            if (buff == null || len < 9 || len > buff.Length || buff[0] != 0x02)
                return false;
            byte chkSum = 0;
            for (int i = 0; i < len - 2; i++)
                chkSum ^= buff[i];
            return chkSum == buff[len - 2];
        }

        /// <summary>填长度、校验和结束符，返回发送缓冲，len 为帧长</summary>
        public virtual byte[] CalcSum(ref int len)
        {
            // Data length is everything written after the header, stored big-endian in bytes 5 and
            // 6. Example: after SetBufCommand and one PutBuf, nBytesWrite is 8 and dataLen is 1;
            // the checksum goes to [8], 0x03 to [9], and len comes back as 10.
            int dataLen = nBytesWrite - HeadLen;
            BufferTX[0] = 0x02;
            BufferTX[5] = Convert.ToByte((dataLen >> 8) & 0xff);
            BufferTX[6] = Convert.ToByte(dataLen & 0xff);
            byte chkSum = 0;
            // The checksum covers header and data, including the length bytes just written, so
            // they must be set first.
            for (int i = 0; i < nBytesWrite; i++)
                chkSum ^= BufferTX[i];
            BufferTX[nBytesWrite] = chkSum;
            BufferTX[nBytesWrite + 1] = 0x03;
            len = nBytesWrite + 2;
            return BufferTX;
        }

        public virtual ECmd GetRecvCmd(byte[] BufferRX)
        {
            if (BufferRX == null || BufferRX.Length < 3)
                return ECmd.E_NONE;
            // Keeps the frame for unPackQRCode, which reads LastRX instead of taking a parameter.
            LastRX = BufferRX;
            return (ECmd)BufferRX[2];
        }

        /// <summary>收到的帧是否是最后所发命令的回应</summary>
        public virtual bool IsLastCmdAck(byte[] BufferRX)
        {
            // Only the command byte is compared, not the address or record index.
            return BufferRX != null && BufferRX.Length > 2 && BufferRX[2] == LastCmd;
        }

        public void SetBufCommand(byte cmd)
        {
            // Clearing the whole buffer makes every byte the new command does not write zero.
            Array.Clear(BufferTX, 0, BufferTX.Length);
            BufferTX[0] = 0x02;
            BufferTX[1] = 0;
            BufferTX[2] = cmd;
            BufferTX[3] = 0;
            BufferTX[4] = 0;
            // Data writing starts right after the header; IsLastCmdAck matches replies against
            // LastCmd.
            nBytesWrite = HeadLen;
            LastCmd = cmd;
        }

        public void SetBufDoorAddr(byte door)
        {
            BufferTX[4] = door;
        }

        public void PutBuf(byte data)
        {
            BufferTX[nBytesWrite++] = data;
        }

        public void PutBuf(byte[] data)
        {
            if (data == null) return;
            PutBuf(data, data.Length);
        }

        /// <summary>写入 data 的前 len 个字节；len 为 0 时写全部</summary>
        public void PutBuf(byte[] data, int len)
        {
            if (data == null) return;
            // Example: with 6 bytes of data, len 4 writes 4 bytes, and len 0 or 10 writes all 6.
            if (len <= 0 || len > data.Length) len = data.Length;
            for (int i = 0; i < len; i++)
                BufferTX[nBytesWrite++] = data[i];
        }

        public void PutBuf0(int count)
        {
            // Zero padding; a count of 0 or less writes nothing.
            for (int i = 0; i < count; i++)
                BufferTX[nBytesWrite++] = 0;
        }

        /// <summary>卡号4字节（低字节在前）</summary>
        public void PutBufCard(UInt64 card)
        {
            // Little-endian: 0x12345678 is written as 78 56 34 12, and bits above 32 are dropped.
            PutBuf(Convert.ToByte(card & 0xFF));
            PutBuf(Convert.ToByte((card >> 8) & 0xFF));
            PutBuf(Convert.ToByte((card >> 16) & 0xFF));
            PutBuf(Convert.ToByte((card >> 24) & 0xFF));
        }

        public void PutBufCard(UInt32 card)
        {
            PutBufCard((UInt64)card);
        }

        public void PutBufCard(string card)
        {
            PutBuf(TcpDataAlgorithm.PutBufCard(card));
        }

        public void PutBufPin4(string pin)
        {
            PutBuf(TcpDataAlgorithm.PutBufPin4(pin ?? ""));
        }

        public void PutBufPin2(string pin)
        {
            PutBuf(TcpDataAlgorithm.PutBufPin2(pin));
        }

        public void PutBufString(string data, int MaxLen)
        {
            PutBuf(TcpDataAlgorithm.PutBufString(data ?? "", MaxLen));
        }

        /// <summary>身份证号 BCD 9字节 + 末位字符</summary>
        public void PutBufChinaCard(string china)
        {
            PutBufString(china ?? "", 18);
        }

        /// <summary>日期 3字节：年(-2000) 月 日</summary>
        public void PutBufDate(DateTime dt)
        {
            // Example: 2024-03-05 is written as 24 3 5. A year before 2000 is written as its low
            // byte, so 1999 gives 207.
            PutBuf(Convert.ToByte(dt.Year >= 2000 ? (dt.Year - 2000) & 0xff : dt.Year & 0xff));
            PutBuf(Convert.ToByte(dt.Month));
            PutBuf(Convert.ToByte(dt.Day));
        }

        public void PutBufHourMinute(DateTime dt)
        {
            PutBuf(Convert.ToByte(dt.Hour));
            PutBuf(Convert.ToByte(dt.Minute));
        }

        /// <summary>姓名8字节（本地编码）</summary>
        public void PutBufCardName(string name)
        {
            PutBuf(TcpDataAlgorithm.PutBufCardName(name ?? ""));
        }

        /// <summary>姓名（UTF8，长度字节+最多15字节）</summary>
        public void PutBufCardNameUtf8(string name)
        {
            // The length byte plus up to 15 bytes always make 16 bytes. The loop steps back while
            // the byte at the cut is a UTF-8 continuation byte, so no character is split. For "a"
            // followed by five 3-byte characters (16 bytes), a[15] and a[14] are continuation
            // bytes, so the cut lands at 13.
            byte[] a = Encoding.UTF8.GetBytes(name ?? "");
            byte[] buffer = new byte[16];
            int len = Math.Min(a.Length, 15);
            while (len > 0 && len < a.Length && (a[len] & 0xC0) == 0x80) len--;
            buffer[0] = Convert.ToByte(len);
            Array.Copy(a, 0, buffer, 1, len);
            PutBuf(buffer);
        }

        /// <summary>写入时区（每个时区 len 中的一个字节）</summary>
        public void AddTZ(byte[] TZ, int len)
        {
            // Always writes exactly len bytes, padding with zeros when TZ is null or shorter.
            for (int i = 0; i < len; i++)
                PutBuf(TZ != null && i < TZ.Length ? TZ[i] : (byte)0);
        }

        public void PutTimeTcpESD(DateTime dt, int ESDMode)
        {
            // Date, hour and minute, then the low byte of the mode: 6 bytes in all.
            PutBufDate(dt);
            PutBufHourMinute(dt);
            PutBuf(Convert.ToByte(ESDMode & 0xff));
        }

        public DateTime GetDatetime(byte Second, byte Minute, byte Hour, byte Day, byte Month, int Year)
        {
            try
            {
                // Invalid fields, such as month 0 from an empty frame, give the current time
                // instead of throwing.
                return new DateTime(Year, Month, Day, Hour, Minute, Second);
            }
            catch
            {
                return DateTime.Now;
            }
        }
        #endregion

        #region 解包
        /// <summary>心跳(0x56)：[8..13]年月日时分秒 [14]门状态 [15]每包卡数 [17]功能字节 [22]ESD在线 [25]版本 [26..27]OEM码取反 [28..33]序列号</summary>
        public virtual bool unPackHeartEvent(byte[] BufferRX, out RAcsEvent Event)
        {
            Event = new RAcsEvent();
            try
            {
                // Offsets count from the data start, so o + 1 is byte 8, matching the layout in
                // the summary.
                int o = HeadLen;
                Event.Year = BufferRX[o + 1] + 2000;
                Event.Month = BufferRX[o + 2];
                Event.Day = BufferRX[o + 3];
                Event.Hour = BufferRX[o + 4];
                Event.Minute = BufferRX[o + 5];
                Event.Second = BufferRX[o + 6];
                byte[] sernumbuf = new byte[6];
                // Six ASCII bytes at 28..33 form the serial.
                Array.ConstrainedCopy(BufferRX, o + 21, sernumbuf, 0, 6);
                Event.Serial = Encoding.ASCII.GetString(sernumbuf);
                // The OEM code arrives bitwise inverted: both bytes are complemented and combined
                // high byte first. With the configured code at 23456, only a high byte of 35
                // rejects the frame; with any other configured code, the decoded value must match
                // it exactly.
                byte H = Convert.ToByte((~BufferRX[o + 19]) & 0xff);
                int code = H * 256 + Convert.ToByte((~BufferRX[o + 20]) & 0xff);
                int OEM = GlobalAPConfig.View.DataModel.OEMCode;
                if (OEM == 23456)
                {
                    if (H == 35) return false;
                }
                else if (code != OEM)
                {
                    return false;
                }
                Event.OEMCode = OEM;
                Event.DoorStatus = BufferRX[o + 7];
                // A zero cards-per-packet byte keeps the previous value.
                if (BufferRX[o + 8] > 0) CardNumInPack = BufferRX[o + 8];
                // These flags stay on the instance and govern later card records built by AddCard.
                Event.FuntionByte = FuntionByte = BufferRX[o + 10];
                Event.Ver = Ver = BufferRX[o + 18];
                isEndDate = (FuntionByte & 0x01) == 0x01;
                isShowName = (FuntionByte & 0x02) == 0x02;
                isNameUtf8 = (FuntionByte & 0x04) == 0x04;
                isCardorPIN = (FuntionByte & 0x08) == 0x08;
                Event.ESDValues.ESDOnline = BufferRX[o + 15] == 1;
                Event.ReturnIndex = BufferRX[o + 0];
                Event.Datetime = GetDatetime(Event.Second, Event.Minute, Event.Hour, Event.Day, Event.Month, Event.Year);
                Event.CardNumInPack = CardNumInPack;
                Event.Online = true;
                return true;
            }
            catch (Exception e)
            {
                Event.Online = false;
                WebSocketLog.SetLog("心跳解包：" + e.ToString());
                return false;
            }
        }

        /// <summary>电梯心跳：同普通心跳，[31..94]楼层状态</summary>
        public virtual bool unPackHeartEventLift(byte[] BufferRX, out RAcsEvent Event)
        {
            bool ret = unPackHeartEvent(BufferRX, out Event);
            if (ret)
            {
                // Floor bytes start at 31 and stop at the checksum and end byte, or when
                // LiftDoorStatus is full, whichever comes first.
                for (int i = 0; i < Event.LiftDoorStatus.Length && HeadLen + 24 + i < BufferRX.Length - 2; i++)
                    Event.LiftDoorStatus[i] = BufferRX[HeadLen + 24 + i];
            }
            return ret;
        }

        /// <summary>刷卡(0x53)：[7..10]卡号 [11..16]秒分时日月年 [17]事件(bit7读头) [18]门 [19]卡状态 [20]记录序号</summary>
        public virtual void unPackReadEvent(byte[] BufferRX, out RAcsEvent Event)
        {
            Event = new RAcsEvent();
            int o = HeadLen;
            byte[] bCard = new byte[4];
            Array.ConstrainedCopy(BufferRX, o, bCard, 0, 4);
            Event.CardNo = TcpDataAlgorithm.GetCard(bCard);
            Event.Second = BufferRX[o + 4];
            Event.Minute = BufferRX[o + 5];
            Event.Hour = BufferRX[o + 6];
            Event.Day = BufferRX[o + 7];
            Event.Month = BufferRX[o + 8];
            Event.Year = BufferRX[o + 9] + 2000;
            // Bit 7 of the event byte is the reader and the low 7 bits are the event type, so 0x85
            // gives type 5 on reader 1.
            Event.EventType = Convert.ToByte(BufferRX[o + 10] & 0x7f);
            Event.Reader = Convert.ToByte((BufferRX[o + 10] & 0x80) >> 7);
            Event.Door = BufferRX[o + 11];
            Event.CardStatus = BufferRX[o + 12];
            Event.ReturnIndex = BufferRX[o + 13];
            Event.Datetime = GetDatetime(Event.Second, Event.Minute, Event.Hour, Event.Day, Event.Month, Event.Year);
            Event.Online = true;
            // Hook for derived classes once the event is decoded; it does nothing in this class.
            SetGESDValue(Event);
        }

        public virtual void unPackReadLiftEvent(byte[] BufferRX, out RAcsEvent Event)
        {
            unPackReadEvent(BufferRX, out Event);
        }

        /// <summary>报警(0x54)：[7..12]秒分时日月年 [13]事件(bit7读头) [14]门 [16]记录序号</summary>
        public virtual void unPackAlarmEvent(byte[] BufferRX, out RAcsEvent Event)
        {
            // Offsets here are absolute, so the time starts at byte 7 right after the header.
            Event = new RAcsEvent();
            Event.Second = BufferRX[7];
            Event.Minute = BufferRX[8];
            Event.Hour = BufferRX[9];
            Event.Day = BufferRX[10];
            Event.Month = BufferRX[11];
            Event.Year = BufferRX[12] + 2000;
            Event.EventType = Convert.ToByte(BufferRX[13] & 0x7f);
            Event.Reader = Convert.ToByte((BufferRX[13] & 0x80) >> 7);
            Event.Door = BufferRX[14];
            Event.ReturnIndex = BufferRX[16];
            Event.Datetime = GetDatetime(Event.Second, Event.Minute, Event.Hour, Event.Day, Event.Month, Event.Year);
            Event.Online = true;
        }

        /// <summary>卡状态回传(0x52)：[7..9]卡序号 [10]状态 [11]记录序号；长帧带时间同步 [12]状态高 [13..16]时间 [17..21]</summary>
        public virtual void unPackDispBackPass(byte[] BufferRX, out RAcsEvent Event)
        {
            Event = new RAcsEvent();
            // 24-bit little-endian card index: bytes 01 02 00 give 0x0201, which is 513.
            Event.CardIndex = (UInt32)(BufferRX[7] + (BufferRX[8] << 8) + (BufferRX[9] << 16));
            Event.CardStatus = Event.CardStatusL = BufferRX[10];
            Event.ReturnIndex = BufferRX[11];
            // The header's data length decides what follows. At 15 or more, a high status byte and
            // 4 time bytes follow; at 20 or more, also 5 bytes from offset 17.
            int len = BufferRX[5] * 256 + BufferRX[6];
            if (len >= 15)
            {
                Event.IsSync = true;
                Event.CardStatusH = BufferRX[12];
                Array.ConstrainedCopy(BufferRX, 13, Event.TimeSync, 0, 4);
                if (len >= 20) Array.ConstrainedCopy(BufferRX, 17, Event.CardNtSync, 0, 5);
            }
            Event.Online = true;
        }

        /// <summary>二维码(0x55)：解包最近收到的帧</summary>
        public virtual void unPackQRCode(out RAcsEvent Event)
        {
            Event = new RAcsEvent();
            byte[] rx = LastRX ?? new byte[0];
            // Relies on GetRecvCmd having stored the frame. With no frame, or fewer than 9 bytes,
            // the event returns without time or online set.
            if (rx.Length < 9) return;
            int len = rx[5] * 256 + rx[6];
            if (len >= 3)
            {
                Event.Reader = rx[7];
                Event.Door = rx[8];
                // Odd reader numbers are treated as exit readers and even ones as entry readers.
                Event.EventType = (Event.Reader & 1) == 1 ? EVENT.PC_CARD_OUT : EVENT.PC_CARD_IN;
                // The text is the data minus the reader and door bytes, so a data length of 12
                // reads 10 bytes from offset 9. Trailing NULs are trimmed, and the text also
                // serves as the card number.
                Event.QRCode = Encoding.UTF8.GetString(rx, 9, Math.Max(0, len - 2)).TrimEnd('\0');
                Event.CardNo = Event.QRCode;
            }
            Event.Datetime = DateTime.Now;
            Event.Online = true;
        }

        /// <summary>最近一帧（供无参解包使用）</summary>
        public byte[] LastRX;

        public virtual bool unPackIdentityCard(byte[] BufferRX, ref RChinaCard card)
        {
            try
            {
                LastRX = BufferRX;
                card.Reader = BufferRX[7];
                card.Datetime = DateTime.Now;
                // The 18 ASCII bytes from offset 8 are the ID number, and the other fields are
                // reset to empty or the current time. A frame shorter than 26 bytes throws and
                // returns false.
                card.Card = Encoding.ASCII.GetString(BufferRX, 8, 18).TrimEnd('\0');
                card.Name = "";
                card.Sex = "";
                card.Nation = "";
                card.Address = "";
                card.Dept = "";
                card.Birthday = DateTime.Now;
                card.DateFrm = DateTime.Now;
                card.DateTo = DateTime.Now;
                // The decoded card is also stored in ChinaCardEvent.
                ChinaCardEvent = card;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public virtual bool unPackIdentityImage(byte[] BufferRX)
        {
            RChinaCard card = new RChinaCard();
            // Decodes into a local card, so only LastRX and ChinaCardEvent show the result.
            return unPackIdentityCard(BufferRX, ref card);
        }

        public virtual APTcpCloudB.CloudB_RTCPCardData unPackReadEventCloudB(byte[] BufferRX, ref int xdataLen)
        {
            return new APTcpCloudB.CloudB_RTCPCardData();
        }

        public virtual APTcpCloudB.CloudC_RTCPCardData unPackReadEventCloudC(byte[] BufferRX, ref int xdataLen)
        {
            return new APTcpCloudB.CloudC_RTCPCardData();
        }
        #endregion

        #region 应答
        /// <summary>事件应答：同命令字，数据 [记录序号]</summary>
        public virtual void AckEvent(byte cmd, byte ReturnIndex)
        {
            SetBufCommand(cmd);
            PutBuf(ReturnIndex);
        }

        /// <summary>事件应答：同命令字，数据 [记录序号][继电器/读头][开门]，心跳带OEM码</summary>
        public virtual void AckEvent(byte cmd, byte ReturnIndex, byte Relay, bool Open)
        {
            SetBufCommand(cmd);
            // Heartbeat replies put the configured OEM code, high byte first, ahead of the record
            // index; other commands start with the index.
            if (cmd == (byte)ECmd.E_HEART)
            {
                int code = GlobalAPConfig.View.DataModel.OEMCode;
                PutBuf(Convert.ToByte((code >> 8) & 0xff));
                PutBuf(Convert.ToByte(code & 0xff));
            }
            PutBuf(ReturnIndex);
            PutBuf(Relay);
            PutBuf(Convert.ToByte(Open));
        }
        #endregion

        #region 命令
        public virtual void SetOEMCode(int code)
        {
            OEMCode = code;
        }

        public virtual void SetTime(DateTime dt)
        {
            // Seven bytes: second, minute, hour, weekday with Sunday as 1, day, month, year minus
            // 2000.
            SetBufCommand(7);
            PutBuf(Convert.ToByte(dt.Second));
            PutBuf(Convert.ToByte(dt.Minute));
            PutBuf(Convert.ToByte(dt.Hour));
            PutBuf(Convert.ToByte((int)dt.DayOfWeek + 1));
            PutBuf(Convert.ToByte(dt.Day));
            PutBuf(Convert.ToByte(dt.Month));
            PutBuf(Convert.ToByte(dt.Year >= 2000 ? (dt.Year - 2000) & 0xff : dt.Year & 0xff));
        }

        /// <summary>单卡下载(98)：[序号2][卡4][密码][时区][0 0][截止日期或0+状态][姓名]</summary>
        public virtual void AddCard(REmpDownload vEmp, byte[] TZ, byte Status)
        {
            // The slot index is the employee ID minus 1, little-endian in two bytes: ID 300 gives
            // slot 299, written as 2B 01, and ID 0 gives FF FF.
            int index = (int)vEmp.EmployeeID - 1;
            SetBufCommand(98);
            PutBuf(Convert.ToByte(index & 0xFF));
            PutBuf(Convert.ToByte((index >> 8) & 0xFF));
            PutBufCard(vEmp.CardNo);
            // PIN width follows the heartbeat flag; in the 2-byte form an empty PIN is sent as
            // 1234.
            if (isCardorPIN) PutBufPin4(vEmp.pin);
            else PutBufPin2(string.IsNullOrEmpty(vEmp.pin) ? "1234" : vEmp.pin);
            AddTZ(TZ, DoorTZLen);
            PutBuf0(2);
            // Always 5 bytes, so the status byte sits at the same offset whatever isEndDate is.
            SetEmpEndDate(vEmp.EndDate, vEmp.GESDMode);
            // A disabled employee is sent with status 0 regardless of Status.
            PutBuf(Convert.ToByte(vEmp.EmpEnable ? Status : (byte)0));
            // With isShowName off, no name bytes are written at all.
            if (isShowName)
            {
                if (isNameUtf8) PutBufCardNameUtf8(vEmp.EmployeeName);
                else PutBufCardName(vEmp.EmployeeName);
            }
        }

        /// <summary>截止日期：年月日时分</summary>
        protected virtual void SetEmpEndDate(DateTime dateTime, int ESDMedel = 0)
        {
            if (isEndDate)
            {
                PutBufDate(dateTime);
                PutBufHourMinute(dateTime);
            }
            else
            {
                PutBuf0(5);
            }
        }

        protected virtual void SetGESDValue(RAcsEvent vEvent)
        {
        }

        /// <summary>
        /// 批量下载(137)：[7..8]包号 [9]包内卡数 [10]末包 [11..13]首卡序号，之后每卡一条；返回本包是否已满
        /// </summary>
        public virtual bool AddCards(uint CardIndex, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            // A zero here falls back to 20, which keeps the division below from failing.
            if (CardNumInPack == 0) CardNumInPack = 20;
            // Example with 20 per packet: CardIndex 45 is packet 2, position 5; the header gets
            // packet number 3 and count 6, and false is returned. CardIndex 59 is position 19 and
            // returns true, telling the caller the packet is full.
            PackIndex = Convert.ToUInt16(CardIndex / CardNumInPack);
            CardofPack = Convert.ToByte(CardIndex % CardNumInPack);
            // Position 0 starts a new frame: bytes 7 to 10 are left for the header, and the 3-byte
            // little-endian index of the first card goes at 11..13. Later cards in the same packet
            // append to this buffer.
            if (CardofPack == 0)
            {
                SetBufCommand(137);
                nBytesWrite = 11;
                PutBuf(Convert.ToByte(CardIndex & 0xFF));
                PutBuf(Convert.ToByte((CardIndex >> 8) & 0xFF));
                PutBuf(Convert.ToByte((CardIndex >> 16) & 0xFF));
                // Byte 10 is the last-packet flag; AddLiftCards sets it to 1.
                BufferTX[10] = 0;
            }
            // Packet number and count are 1-based and rewritten for every card, so the header
            // always reflects the cards added so far.
            BufferTX[7] = Convert.ToByte((PackIndex + 1) & 0xff);
            BufferTX[8] = Convert.ToByte((PackIndex + 1) >> 8);
            BufferTX[9] = Convert.ToByte(CardofPack + 1);
            SendEmpTcpOne(vEmp, TZ, Status);
            return CardofPack + 1 == CardNumInPack;
        }

        /// <summary>批量下载中的一条：[卡4][密码4][时区][状态][截止日期5][姓名8]</summary>
        public virtual void SendEmpTcpOne(REmpDownload vEmp, byte[] TZ, byte Status)
        {
            PutBufCard(vEmp.CardNo);
            // Unlike AddCard, this record always uses the 4-byte PIN and always includes the end
            // date and an 8-byte name, whatever the heartbeat flags say.
            PutBufPin4(string.IsNullOrEmpty(vEmp.pin) ? "1234" : vEmp.pin);
            AddTZ(TZ, DoorTZLen);
            PutBuf(Convert.ToByte(vEmp.EmpEnable ? Status : (byte)0));
            PutBufDate(vEmp.EndDate);
            PutBufHourMinute(vEmp.EndDate);
            PutBufString(vEmp.EmployeeName, 8);
        }

        /// <summary>批量包是否还能放下一条</summary>
        public virtual bool CheckCardNumInPack()
        {
            // Keeps a 64-byte margin below the 2048-byte buffer for the next record, checksum and
            // end byte.
            return CardNumInPack > 0 && nBytesWrite + 64 < BufferTX.Length;
        }

        public virtual void AddHoliday(byte Index, DateTime frmdate, DateTime todate)
        {
            SetBufCommand(100);
            PutBuf(Index);
            PutBufDate(frmdate);
            PutBufDate(todate);
        }

        public virtual void DelHoliday()
        {
            SetBufCommand(101);
        }

        public virtual void ResetGroupCardState(byte group)
        {
            SetBufCommand(91);
            PutBuf(group);
        }

        public virtual void AddTimeZone(byte Door, RDoorTZ tz)
        {
            byte by = tz.Indetify;
            SetBufCommand(13);
            // Door numbers are 0-based here and sent 1-based in the header's door byte.
            SetBufDoorAddr(Convert.ToByte(Door + 1));
            PutBuf(tz.Item);
            PutBufHourMinute(tz.FrmTime);
            PutBufHourMinute(tz.ToTime);
            PutBuf(tz.week);
            // Bit 7 of the identify byte is set when PassBack is true.
            if (tz.PassBack) by |= 0x80;
            PutBuf(by);
            PutBufDate(tz.EndDate);
            PutBuf(tz.Group);
        }

        public virtual void DelTimeZone(byte Door)
        {
            SetBufCommand(15);
            SetBufDoorAddr(Convert.ToByte(Door + 1));
            PutBuf(Convert.ToByte(Door + 1));
        }

        public virtual void ClearAllCards()
        {
            SetBufCommand(23);
        }

        public virtual void DelCard(UInt16 Index)
        {
            // Deleting a card means setting its slot's status to 0.
            SetCardStatus(Index, 0);
        }

        public virtual void Opendoor(byte door)
        {
            SetBufCommand(44);
            SetBufDoorAddr(Convert.ToByte(door + 1));
        }

        public virtual void OpenDoorLong(byte door)
        {
            SetBufCommand(45);
            SetBufDoorAddr(Convert.ToByte(door + 1));
        }

        public virtual void Closedoor(byte door)
        {
            SetBufCommand(46);
            SetBufDoorAddr(Convert.ToByte(door + 1));
        }

        public virtual void LockDoor(byte door, bool Lock)
        {
            SetBufCommand(47);
            SetBufDoorAddr(Convert.ToByte(door + 1));
            PutBuf(Convert.ToByte(Lock));
        }

        public virtual void Reset()
        {
            SetBufCommand(4);
        }

        public virtual void Restart()
        {
            SetBufCommand(5);
        }

        public virtual void SetAlarm(bool AClose, bool ALong)
        {
            SetBufCommand(24);
            PutBuf(Convert.ToByte(AClose));
            PutBuf(Convert.ToByte(ALong));
        }

        public virtual void SetFire(bool AClose, bool ALong)
        {
            SetBufCommand(25);
            PutBuf(Convert.ToByte(AClose));
            PutBuf(Convert.ToByte(ALong));
        }

        public virtual void SetCardStatus(UInt16 Index, byte status)
        {
            SetBufCommand(102);
            PutBuf((byte)(Index & 0xff));
            PutBuf(Convert.ToByte(Index >> 8));
            PutBuf(status);
        }

        public virtual void SetPass(byte door, byte Reader, bool Pass, byte all = 0, byte Groups = 0)
        {
            SetBufCommand(90);
            SetBufDoorAddr(Convert.ToByte(door + 1));
            PutBuf(all);
            PutBuf(Reader);
            PutBuf(Groups);
            // Inverted on the wire: Pass true is sent as 0.
            PutBuf(Convert.ToByte(!Pass));
        }

        /// <summary>控制器参数(99)</summary>
        public virtual void SetControl(RController Data)
        {
            SetBufCommand(99);
            PutBuf(Data.Group);
            PutBuf(Data.LockEach);
            PutBuf(Convert.ToByte(Data.AlarmTime & 0xff));
            PutBuf(Convert.ToByte(Data.AlarmTime >> 8));
            PutBuf(Convert.ToByte(Data.fireTime & 0xff));
            PutBuf(Convert.ToByte(Data.fireTime >> 8));
            PutBufPin4(Data.DuressPIN ?? "");
            PutBuf(Convert.ToByte(Data.CardsOpenInOut & 0xff));
            // ESD settings are added only when present, through the SetESDControl hook, which
            // writes nothing in this class.
            if (Data.ESD != null)
            {
                APEsd esd = new APEsd();
                esd.SetControlESD(Data.ESD);
                SetESDControl(Data, esd);
            }
        }

        public virtual void SetESDControl(RController Data, APEsd value)
        {
        }

        public virtual void SetCloudControl(RController Data, RDoor door)
        {
            SetControl(Data);
        }

        /// <summary>门参数(97)</summary>
        public virtual void SetDoor(RDoor door)
        {
            SetBufCommand(97);
            SetBufDoorAddr(Convert.ToByte(door.DoorAddress + 1));
            // 16-bit values are written low byte first, here and in the other parameter frames.
            PutBuf(Convert.ToByte(door.OpenTime & 0xff));
            PutBuf(Convert.ToByte(door.OpenTime >> 8));
            PutBuf(door.CloseOutTime);
            PutBuf(Convert.ToByte(door.DoorAlerm2Long));
            PutBuf(door.AlarmMast);
            PutBuf(Convert.ToByte(door.AlarmTime & 0xff));
            PutBuf(Convert.ToByte(door.AlarmTime >> 8));
            PutBuf(Convert.ToByte(door.fireTime & 0xff));
            PutBuf(Convert.ToByte(door.fireTime >> 8));
            PutBuf(Convert.ToByte(door.ControlAlarmTime & 0xff));
            PutBuf(Convert.ToByte(door.ControlAlarmTime >> 8));
            PutBufPin4(door.DuressPIN ?? "");
            PutBuf(door.MCardsOpen);
            PutBuf(door.MCardsOpenInOut);
            PutBuf(Convert.ToByte(door.PassBack));
        }
        #endregion

        #region 电梯
        public virtual void SetLiftControl(RController Data)
        {
            SetBufCommand(99);
            PutBuf(Data.Group);
            PutBuf(Convert.ToByte(Data.OpenTime & 0xff));
            PutBuf(Convert.ToByte(Data.OpenTime >> 8));
            PutBuf(Convert.ToByte(Data.FloorDelay & 0xff));
            PutBuf(Convert.ToByte(Data.FloorDelay >> 8));
            PutBuf(Convert.ToByte(Data.is16 & 0xff));
            PutBufPin4(Data.DuressPIN ?? "");
        }

        public virtual void SetLiftDoor(RController Data)
        {
            SetBufCommand(97);
            PutBuf(Convert.ToByte(Data.AlarmMast & 0xff));
            string output = Data.OutPut ?? "";
            // Output is read as hex pairs, at most 8 bytes, and an odd trailing character is
            // ignored: "FF0A1" sends FF 0A. A non-hex pair makes Convert.ToByte throw.
            for (int i = 0; i + 1 < output.Length && i < 16; i += 2)
                PutBuf(Convert.ToByte(output.Substring(i, 2), 16));
        }

        public virtual void AddLiftCard(REmpDownload vEmp, byte[] TZ, byte Status)
        {
            AddCard(vEmp, TZ, Status);
        }

        public virtual bool AddLiftCards(UInt16 CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, bool isLast)
        {
            bool full = AddCards(CardIndex, vEmp, TZ, Status);
            // Marks the packet as the last one. This is set after AddCards, so the header reset
            // for a new packet cannot clear it.
            if (isLast) BufferTX[10] = 1;
            return full;
        }

        public virtual void DelLiftTimeZone(byte Door)
        {
            DelTimeZone(Door);
        }
        #endregion
    }
}
