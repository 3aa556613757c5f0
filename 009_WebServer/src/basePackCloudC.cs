/*
 * Builds and parses controller TCP frames for the CloudC family on top of basePackCloudB.
 * unPackHeartEvent reads clock, cards-per-pack, serial, OEM code, version and function flags from
 * a heartbeat. It also stores CardNumInPack and isNameUtf8, which the card-packing methods read
 * later. unPackReadEventCloudC decodes a swipe record, and AddCard, AddCards and SendEmpTcpOne
 * write user records into the transmit buffer. DoorStatusHandle, SetAddCardPutBuf0 and the two ESD
 * hooks are virtual, so subclasses can change door-bit handling, padding and ESD fields.
 */
using AcsSystem;
using static WebServer.APTcpCloudB;
using System;
using System.Text;

namespace WebServer
{
    /// <summary>
    /// Cloudc3正版
    /// </summary>
    public class basePackCloudC : basePackCloudB
    {
        /// <summary>
        /// 时区数据结构长度，三合一门控制器为2字节，双向控制器为4字节
        /// </summary>
        protected int TzLen = 2;
        /// <summary>
        /// Byte width of the QR field; it is private and fixed at 9, so the checks against 19 below
        /// always take the ID-field branch.
        /// </summary>
        private int QRcodeLen = 9;

        /// <summary>
        /// 管理类
        /// </summary>
        /// <param name="_mediator"></param>
        public basePackCloudC(Mediator _mediator)
            : base(_mediator)
        {
        }
        /// <summary>
        /// 解包心跳数据
        /// </summary>
        /// <param name="BufferRX"></param>
        /// <param name="Event"></param>
        /// <returns></returns>
        
        public override bool unPackHeartEvent(byte[] BufferRX, out RAcsEvent Event)
        {
            try
            {
                
                Event = new RAcsEvent();
                // Heartbeat fields sit after a 7-byte header, with the year stored as years since
                // 2000 at offset+1 and seconds at offset+6.
                byte offset = 7;
                Event.Second = BufferRX[0 + offset + 6];
                Event.Minute = BufferRX[0 + offset + 5];
                Event.Hour = BufferRX[0 + offset + 4];
                Event.Day = BufferRX[0 + offset + 3];
                Event.Month = BufferRX[0 + offset + 2];
                Event.Year = BufferRX[0 + offset + 1] + 2000;
                // Kept on the instance for AddCards' pack arithmetic.
                CardNumInPack = BufferRX[0 + offset + 8];//每包卡数
                byte[] sernumbuf = new byte[6];
                // The serial is the six ASCII bytes starting at offset+21.
                Array.ConstrainedCopy(BufferRX, 0 + offset + 21, sernumbuf, 0, 6);
                Event.Serial = System.Text.Encoding.ASCII.GetString(sernumbuf);
                // The OEM code is little-endian across offset+19 (low) and offset+20 (high): high
                // 0x12 and low 0x34 give 0x1234.
                byte H = System.Convert.ToByte(BufferRX[0 + offset + 20] & 0xff);
                int OEMCode = H * 256 + System.Convert.ToByte(BufferRX[0 + offset + 19] & 0xff);
                int OEM = GlobalAPConfig.View.DataModel.OEMCode;
                // With a configured OEM of 23456, every heartbeat is accepted except those whose
                // high OEM byte is 35; otherwise only an exact match passes. A rejected heartbeat
                // returns false with Event already partly filled.
                if (OEM == 23456)
                {
                    if(H==35) //跳过威尼斯控制器心跳
                    {
                        return false;
                    }
                }
                else
                {
                    if (OEMCode != OEM)
                    {
                        return false;
                    }
                }
                // The configured OEM value is stored, not the one read from the frame.
                Event.OEMCode = OEM;
                // Frames longer than 65 bytes carry a 5-byte command acknowledgement at offset+60,
                // mapped onto StructIndexCmd.
                if (BufferRX.Length > 65)
                {
                    byte[] structBy = new byte[5];
                    Array.ConstrainedCopy(BufferRX, 0 + offset + 60, structBy, 0, 5);
                    //向上传递命令标识
                    StructIndexCmd GateBackCmd = (StructIndexCmd)CmdClass.Controller.TCPBufAndStruct.ByteToStruct(structBy, typeof(StructIndexCmd));
                    Event.IndexCmd = GateBackCmd.IndexCmd;
                    Event.CmdOK = GateBackCmd.CmdOK;
                }
                byte DoorStatus = BufferRX[0 + offset + 7];
                Event.DoorStatus = DoorStatusHandle(DoorStatus);
         
                Event.FuntionByte = FuntionByte = BufferRX[0 + offset + 10]; //FuntionByte
                Event.Ver = BufferRX[0 + offset + 18]; //控制器版本
                Ver = Event.Ver;
                // Names use UTF-8 only when the version is 0x51 or above and the function byte has
                // bit 0x04 set: version 0x52 with function byte 0x06 enables it, and version 0x50
                // does not.
                bool isNameUtf8_ = Ver >= 0x51;
                isNameUtf8 = isNameUtf8_ & ((FuntionByte & 0x04) == 4);
                Event.Datetime = GetDatetime(Event.Second, Event.Minute, Event.Hour, Event.Day, Event.Month, Event.Year);
                Event.Online = true;
                Event.CardNumInPack = CardNumInPack;
                Event.EType = 0;
                Event.ESDValues.ESDOnline = BufferRX[0 + offset + 15] == 1;
                return true;
            }
            catch (Exception e)
            {
                // Any parse error, such as a frame too short for these indexes, yields an offline
                // event and false.
                Event = new RAcsEvent();
                Event.Online = false;
                WebSocketLog.SetLog("心跳解包：" + e.ToString());
                return false;
            }
        }

        protected virtual byte DoorStatusHandle(byte DoorStatus)
        {
            // Inverts the two low bits: 0x01 becomes 0x02 and 0x03 becomes 0x00.
            DoorStatus ^= 0x03;
            return DoorStatus;
        }

        /// <summary>
        /// 刷卡 Cloudc
        /// </summary>
        /// <param name="buffRX"></param>
        /// <returns></returns>
        public override CloudC_RTCPCardData unPackReadEventCloudC(byte[] buffRX, ref int xdataLen)
        {
            CloudC_RTCPCardData tCard = new CloudC_RTCPCardData();
            // Parse errors are swallowed, and the record comes back with whatever fields were
            // filled before the failure.
            try
            {
                // Swipe fields follow a 6-byte header: card at +1 to +4, then second, minute,
                // hour, day, month and year, the reverse of the heartbeat order.
                byte offset = 6;
                byte[] bCard = new byte[4]; // 得到卡号
                Array.ConstrainedCopy(buffRX, 0 + offset + 1, bCard, 0, 4);
                tCard.CardNo = WebServer.Controller.TcpHandle.TcpDataAlgorithm.GetCard(bCard);
                byte Second = buffRX[0 + offset + 5];
                byte Minute = buffRX[0 + offset + 6];
                byte Hour = buffRX[0 + offset + 7];
                byte Day = buffRX[0 + offset + 8];
                byte Month = buffRX[0 + offset + 9];
                int Year = buffRX[0 + offset + 10] + 2000;
                tCard.EventTime = GetDatetime(Second, Minute, Hour, Day, Month, Year);
                byte cardByte = buffRX[0 + offset + 11];
                // Bits 0–6 give the event type and bit 7 the reader; the masked bit is not
                // shifted, so 0x85 gives type 5 and Reader 128.
                tCard.EventType = System.Convert.ToInt32(System.Convert.ToByte(cardByte & 0x7f));
                tCard.Reader = System.Convert.ToInt32(System.Convert.ToByte(cardByte & 0x80));
                tCard.DoorIndex = System.Convert.ToInt32(buffRX[0 + offset + 12]);// 门序号
                tCard.RecordNumber = buffRX[0 + offset + 14];//读记录序号
                tCard.DataType = buffRX[0 + offset + 15];//读记录类型
                tCard.CardState = buffRX[0 + offset + 16];//读记录状态
                // DataType selects how the payload at offset+17 is read. 0x01 takes QRcodeLen
                // UTF-8 bytes, 0x06 and 0x1A take 8 BCD bytes plus two UTF-8 characters, and 0x09
                // takes QRcodeLen bytes passed through ToStringReplaceNRO. Other types leave
                // DataValue unset.
                switch (tCard.DataType)
                {
                    case 0x01:
                        {
                            byte[] QRcode = new byte[QRcodeLen];
                            Array.ConstrainedCopy(buffRX, 0 + offset + 17, QRcode, 0, this.QRcodeLen);
                            tCard.DataValue = System.Text.Encoding.UTF8.GetString(QRcode);
                            break;
                        }
                    case 0x06:
                    case 0x1A: //身份证数据 
                        {
                            byte[] cardNo = new byte[10];
                            Array.ConstrainedCopy(buffRX, 0 + offset + 17, cardNo, 0, 10);
                            tCard.DataValue = WebServer.Controller.TcpHandle.TcpDataAlgorithm.BcdToString(cardNo, 0, 8);
                            tCard.DataValue += System.Text.Encoding.UTF8.GetString(new byte[] { cardNo[8], cardNo[9] });
                            break;
                        }
                    case 0x09: //读NRO
                        {
                            byte[] icNo = new byte[QRcodeLen];
                            Array.ConstrainedCopy(buffRX, 0 + offset + 17, icNo, 0, this.QRcodeLen);
                            tCard.DataValue = System.Text.Encoding.UTF8.GetString(icNo);
                            tCard.DataValue = WebServer.Controller.TcpHandle.DataHandle.ToStringReplaceNRO(System.Text.Encoding.ASCII.GetString(icNo, 0, icNo.Length));
                            break;
                        }
                        
                }
                // Subclasses fill ESD data from the same buffer here; the base hook writes
                // nothing.
                SetEventESD(tCard, buffRX);
            }
            catch (Exception)
            { }
            return tCard;
        }

        /// <summary>
        /// 单张人员卡下载
        /// </summary>
        /// <param name="vEmp"></param>
        /// <param name="TZ">卡权限时区</param>
        public override void AddCard(REmpDownload vEmp, byte[] TZ, byte Status)
        {
            

            // Device slots are zero-based and written as three little-endian bytes: EmployeeID 300
            // gives slot 299 = 0x012B, written as 0x2B, 0x01, 0x00.
            int emp = (int)vEmp.EmployeeID - 1;
            // An empty pin becomes "" here, whereas SendEmpTcpOne substitutes "1234".
            if (string.IsNullOrEmpty(vEmp.pin)) { vEmp.pin = ""; }
            SetBufCommand(0xC1);
            PutBuf(System.Convert.ToByte(emp & 0xFF));
            PutBuf(System.Convert.ToByte(emp >> 8));
            PutBuf(System.Convert.ToByte(emp >> 16));


            // CardNo must be a decimal string; Convert.ToUInt64 throws otherwise.
            PutBufCard(System.Convert.ToUInt64(vEmp.CardNo));
            PutBufString(vEmp.QRCode, this.QRcodeLen);
            if (this.QRcodeLen != 19)
            {
                PutBufString(vEmp.China, 18);
            }
            PutBufPin4(vEmp.pin);
            AddTZ(TZ, TzLen);
            // Validity starts one hour before now and ends at vEmp.EndDate, each written as a date
            // followed by an hour byte and a minute byte.
            DateTime vDate = System.DateTime.Now.AddHours(-1);
            PutBufDate(vDate);
            PutBuf(System.Convert.ToByte(vDate.Hour));
            PutBuf(System.Convert.ToByte(vDate.Minute));
            DateTime endDate = vEmp.EndDate;
            PutBufDate(endDate);
            
            PutBuf(System.Convert.ToByte(endDate.Hour));
            PutBuf(System.Convert.ToByte(endDate.Minute));
            // Padding hook: five zero bytes here, none in basePackCloudC2.
            SetAddCardPutBuf0();
            // The name encoding follows isNameUtf8 from the last parsed heartbeat.
            if (isNameUtf8 == true)
            {
                PutBufCardNameUtf8(vEmp.EmployeeName);
            }
            else
            {
                PutBufCardName(vEmp.EmployeeName);
            }
        }

        protected virtual void SetAddCardPutBuf0()
        {
            PutBuf0(5);
        }
        /// <summary>
        /// 连续写卡200条
        /// </summary>
        /// <param name="CardIndex"></param>
        /// <param name="vEmp"></param>
        /// <param name="TZ"></param>
        /// <returns></returns>
        public override bool AddCards(uint CardIndex, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            if (string.IsNullOrEmpty(vEmp.pin)) { vEmp.pin = ""; }
            // Packs several cards into one 0x89 frame, turning CardIndex into a 1-based pack
            // number and a 1-based position. With 20 cards per pack, CardIndex 45 gives pack 3 and
            // position 6. CardNumInPack must be non-zero, so a heartbeat has to be parsed first.
            // Returns true when the card fills the pack.
            BufferTX[2] = 0x89;
            PackIndex = System.Convert.ToUInt16(System.Math.Floor(System.Convert.ToDouble(CardIndex / CardNumInPack)));//包号
            CardofPack = System.Convert.ToByte(CardIndex % CardNumInPack);//每包卡号
            if (CardofPack == 0)
            {
                SetBufCommand(0X89);
                // Only the first card of a pack starts a new frame, which carries the starting
                // CardIndex in three little-endian bytes; later calls append to the same buffer.
                nBytesWrite = 11;
                PutBuf(System.Convert.ToByte(CardIndex & 0xFF));
                PutBuf(System.Convert.ToByte((CardIndex >> 8) & 0xFF));
                PutBuf(System.Convert.ToByte((CardIndex >> 16) & 0xFF));
                BufferTX[10] = 0;
            }
            // Pack number (16-bit, little-endian) and position are rewritten for every card, so
            // the header reflects the latest card added.
            BufferTX[7] = System.Convert.ToByte((PackIndex + 1) & 0x00ff);
            BufferTX[8] = System.Convert.ToByte((PackIndex + 1) >> 8);
            BufferTX[9] = System.Convert.ToByte(CardofPack + 1);
            SendEmpTcpOne(vEmp, TZ, Status);
            return CardofPack + 1 == CardNumInPack;
        }
        /// <summary>
        /// 下载卡
        /// </summary>
        /// <param name="vEmp"></param>
        /// <param name="TZ"></param>
        /// <param name="Status"></param>
        public override void SendEmpTcpOne(REmpDownload vEmp, byte[] TZ, byte Status)
        {
            // The field order differs from AddCard: 32-bit card, pin, QR, ID field, time zones,
            // ESD hook, enable flag, start and end times, then name. An empty pin becomes "1234".
            if (string.IsNullOrEmpty(vEmp.pin)) { vEmp.pin = "1234"; }
            PutBufCard(System.Convert.ToUInt32(vEmp.CardNo));
            PutBufPin4(vEmp.pin);
            PutBufString(vEmp.QRCode, this.QRcodeLen);
            if (this.QRcodeLen != 19)
            {
                PutBufChinaCard(vEmp.China);
            }
            AddTZ(TZ, TzLen);
            // Subclasses insert ESD bytes between the time zones and the enable flag; the base
            // writes none.
            SetSendEmpTcpOneESD(vEmp);
            PutBuf(System.Convert.ToByte(vEmp.EmpEnable));
            DateTime vDate = System.DateTime.Now.AddHours(-1);
            PutBufDate(vDate);
            PutBuf(System.Convert.ToByte(vDate.Hour));//开始时间_小时
            PutBuf(System.Convert.ToByte(vDate.Minute));//开始时间_分
            DateTime endDate = vEmp.EndDate;
            PutBufDate(endDate); PutBuf(System.Convert.ToByte(endDate.Hour));
            PutBuf(System.Convert.ToByte(endDate.Minute));
            if (isNameUtf8 == true)
            {
                PutBufCardNameUtf8(vEmp.EmployeeName);
            }
            else
            {
                PutBufCardName(vEmp.EmployeeName);
            }
        }

        /// <summary>
        /// 设置卡的ESD元素
        /// </summary>
        /// <param name="data"></param>
        /// <param name="buffRX"></param>
        public virtual void SetEventESD(CloudC_RTCPCardData data, byte[] buffRX)
        { 
        
        }
       
        /// <summary>
        /// 下载卡中的ESD元素
        /// </summary>
        /// <param name="vEmp"></param>
        public virtual void SetSendEmpTcpOneESD(REmpDownload vEmp)
        {
            
        }

      
    }
}
