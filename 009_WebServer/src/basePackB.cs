/*
 * Turns raw controller frames into events and door settings into an outgoing command. Heartbeat
 * frames are decoded into an RAcsEvent with its time, door status, serial and OEM code, and the
 * frame is rejected when the OEM code does not match the configured one. Read-event replies are
 * padded and mapped onto the CloudB_RTCPCardData struct. Alarm frames are read from fixed offsets.
 * SetDoor writes door parameters through the inherited command and buffer helpers. The heartbeat
 * path also updates the CardNumInPack and Ver members.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using AcsSystem;
using WebServer.Controller.TcpHandle;
using static WebServer.basePackCloudB;

namespace WebServer
{
    /// <summary>
    /// 包头：    星位2 //排序
    /// 命令位：  星位1 //排序
    /// 车道号：  星位1 //
    /// 业务类型：星位1 //
    /// 长度：    星位2 //加checksum
    /// 数据：
    /// 校验码：  星位1
    /// 包尾：    1013
    /// 其中所有的星位，用256进制。
    /// </summary>

    public class basePackCloudB : basePack
    {

        /// <summary>
        /// Pack = 1 keeps IndexCmd and CmdOK adjacent, so the struct is 5 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StructIndexCmd
        {
            public uint IndexCmd;
            public byte CmdOK;
        }

        public basePackCloudB(Mediator _mediator) : base(_mediator)
        {
        }

        /// <summary>
        /// Fields are read at offsets after a 7-byte head. The year byte is an offset from 2000, so
        /// 24 becomes 2024.
        /// </summary>
        public override bool unPackHeartEvent(byte[] BufferRX, out RAcsEvent Event)
        {
            try
            {
                Event = new RAcsEvent();
                byte Headlen = 7;
                Event.Second = BufferRX[Headlen + 6];
                Event.Minute = BufferRX[Headlen + 5];
                Event.Hour = BufferRX[Headlen + 4];
                Event.Day = BufferRX[Headlen + 3];
                Event.Month = BufferRX[Headlen + 2];
                Event.Year = BufferRX[Headlen + 1] + 2000;
                CardNumInPack = BufferRX[Headlen + 8];
                byte[] SerLen = new byte[6];
                System.Array.ConstrainedCopy(BufferRX, Headlen + 21, SerLen, 0, 6);
                Event.Serial = Encoding.ASCII.GetString(SerLen);
                // The OEM code arrives bit-inverted, high byte first; for example 0xFF, 0xFE
                // invert to 0x00, 0x01, giving 1.
                byte oemCodeB16 = Convert.ToByte((~BufferRX[Headlen + 19]) & 0xff);
                int oemCode = oemCodeB16 * 256 + Convert.ToByte((~BufferRX[Headlen + 20]) & 0xff);
                int topOEMCOde = GlobalAPConfig.View.DataModel.OEMCode;
                // With a configured code of 23456 only the high byte is checked, and 35 is
                // refused; any other configured code needs an exact 16-bit match.
                if (topOEMCOde == 23456)
                {
                    if (oemCodeB16 == 35)
                    {
                        return false;
                    }
                }
                else
                {
                    if (oemCode != topOEMCOde)
                    {
                        return false;
                    }
                }
                Event.OEMCode = topOEMCOde;
                byte dorStatus = BufferRX[Headlen + 7];//门状态  7行
                // Flips bits 0 and 1, so 0x01 becomes 0x02.
                dorStatus ^= 0x03; //门1门2同步。
                Event.DoorStatus = dorStatus;
                Event.FuntionByte = 0;
                Ver = Event.Ver;
                Event.Datetime = GetDatetime(Event.Second, Event.Minute, Event.Hour, Event.Day, Event.Month, Event.Year);
                Event.CardNumInPack = CardNumInPack;
                Event.EType = (byte)EventType.EeventA;
                Event.ESDValues.ESDOnline = (BufferRX[Headlen + 15] == 1 ? true : false);
                Event.Online = true;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as an index past the end of a short frame, returns an
                // offline event and false.
                Event = new RAcsEvent();
                Event.Online = false;
                WebSocketLog.SetLog("心跳解包：" + ex.ToString());
                return false;
            }
        }

        public override APTcpCloudB.CloudB_RTCPCardData unPackReadEventCloudB(byte[] BufferRX, ref int xdataLen)
        {
            int GenertRepLen = 2098;
            // Bytes 5 and 6 hold a big-endian length. With 0x01, 0x00 and a 2098-byte buffer,
            // RepLen is 256, maxDataLen is 2048 and xdataLen is 213.
            int RepLen = BufferRX[5] * 256 + BufferRX[6];
            int maxDataLen = Math.Min(BufferRX.Length, GenertRepLen) - 7 - 43;
            xdataLen = Math.Max(0, Math.Min(RepLen - 43, maxDataLen));
            RepLen += 7;
            // Array.Resize replaces only this local reference, so the caller's array is unchanged.
            // It trims to the reported frame and then pads to 2098 so that ByteToStruct has enough
            // bytes.
            System.Array.Resize<byte>(ref BufferRX, RepLen);
            if (RepLen < GenertRepLen)
            {
                System.Array.Resize<byte>(ref BufferRX, GenertRepLen);
            }

            APTcpCloudB.CloudB_RTCPCardData RTCPCardData = (APTcpCloudB.CloudB_RTCPCardData)WebServer.Controller.TcpHandle.TcpDataAlgorithm.
                        ByteToStruct(BufferRX, typeof(APTcpCloudB.CloudB_RTCPCardData));
            return RTCPCardData;
        }

        /// <summary>
        /// Fields are read at fixed offsets, with seconds first and the year stored as an offset
        /// from 2000.
        /// </summary>
        public override void unPackAlarmEvent(byte[] BufferRX, out RAcsEvent Event)
        {
            RAcsEvent entity = new RAcsEvent();
            entity.Second = (BufferRX[7]);    // BYTE Second;          //当前记录的产生时间(秒)
            entity.Minute = (BufferRX[8]);    //        BYTE Minute;          //当前记录的产生时间(分)
            entity.Hour = BufferRX[9];   //  BYTE Hour;            //当前记录的产生时间(时)
            entity.Day = BufferRX[10];  //          BYTE Day;             //当前记录的产生时间(日)
            entity.Month = BufferRX[11];  //        BYTE Month;           //当前记录的产生时间(月)
            entity.Year = (BufferRX[12] + 2000);     //        BYTE Year;            //当前记录的产生时间(年)
            // Bit 7 marks a reader event and the low 7 bits are the type; 0x85 gives EventType 5
            // and Reader 1.
            entity.EventType = Convert.ToByte(BufferRX[13] & 0x7f);   //  BYTE EventType;       //事件类型（Bit7:  //1 =读卡器事件  //0 =控制器事件）
            entity.Reader = Convert.ToByte((BufferRX[13] & 0x80) >> 7);
            entity.Door = 0;
            entity.ReturnIndex = BufferRX[16];
            entity.Datetime = GetDatetime(entity.Second, entity.Minute, entity.Hour, entity.Day, entity.Month, entity.Year);
            entity.Online = true;
            entity.EType = (int)EventType.AlarmEvent;
            Event = entity;
        }
        public override void SetDoor(RDoor door)
        {
            SetBufCommand(0x61);
            // The door address is sent one-based.
            SetBufDoorAddr(Convert.ToByte(door.DoorAddress + 1));

            // 16-bit values go low byte first, so 300 is written as 0x2C, 0x01. A value whose high
            // part exceeds 255 makes Convert.ToByte throw OverflowException. The order of the
            // PutBuf calls sets the payload layout.
            PutBuf(Convert.ToByte((door.OpenTime) & 0xFF));
            PutBuf(Convert.ToByte((door.OpenTime) >> 8));
            PutBuf(Convert.ToByte(door.CloseOutTime));//持续时间结束发生关锁动作时间

            PutBuf(Convert.ToByte(door.DoorAlerm2Long));//BYTE  read2LongAlarm
            PutBuf(Convert.ToByte(door.AlarmMast));//BYTE alarm_select
            PutBuf(Convert.ToByte((door.AlarmTime) & 0xFF));
            PutBuf(Convert.ToByte((door.AlarmTime) >> 8));

            PutBuf(Convert.ToByte((door.fireTime) & 0xFF));
            PutBuf(Convert.ToByte((door.fireTime) >> 8));
            PutBuf(Convert.ToByte((door.ControlAlarmTime) & 0xFF));
            PutBuf(Convert.ToByte((door.ControlAlarmTime) >> 8));

            // The duress PIN is packed by PutBufPin4 and appended starting at its index 0.
            PutBuf(TcpDataAlgorithm.PutBufPin4(door.DuressPIN), 0);
            PutBuf(Convert.ToByte(door.MCardsOpen));
            PutBuf(Convert.ToByte(door.MCardsOpenInOut));
        }
    }
}
